/*
 * List item for a sub-cue that, on double-click, shows its content as a requested cue move when
 * that content implements ICue; any other content is ignored.
 */
using System;
using System.Windows.Controls;
using Valdaro.CuesNew;


namespace Valdaro
{
    public class SubCueListViewItem : System.Windows.Controls.ListViewItem
    {        
        public SubCueListViewItem()
        {
            this.MouseDoubleClick += new System.Windows.Input.MouseButtonEventHandler(OnSubCueDoubleClick);
        }

        private void OnSubCueDoubleClick(Object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (typeof(ICue).IsInstanceOfType(this.Content))
                (this.Content as ICue).ShowCue(true, CueMoveDirection.Requested);
        }

    }
}
