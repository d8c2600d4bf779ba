/*
 * List item for the now-showing cue list that keeps an existing selection intact on a plain press
 * and shows the item's cue on double-click. Mouse-enter handling is suppressed, and left-button
 * presses and releases are always marked handled.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using Valdaro.CuesNew;

namespace Valdaro
{
    public class NowShowingListViewItem : System.Windows.Controls.ListViewItem
    {
        public NowShowingListViewItem()
        {
            this.MouseDoubleClick += new System.Windows.Input.MouseButtonEventHandler(OnCueDoubleClick);
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            // do nothing... we don't want to set the system focus to this item
        }

        protected override void OnMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            // Default press handling, which updates the selection, runs only for an unselected
            // item or while Shift or Ctrl is held; a plain press on a selected item is swallowed.
            if (!this.IsSelected || Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightShift) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                base.OnMouseLeftButtonDown(e);                                                        
            }
            e.Handled = true;            
        }

        protected override void OnMouseLeftButtonUp(System.Windows.Input.MouseButtonEventArgs e)
        {
            if (!this.IsSelected || Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightShift) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                base.OnMouseLeftButtonUp(e);                                                        
            }
            else
            {
                // For a plain click on an already selected item, the press-time selection logic
                // runs on release instead. With three items selected, for example, the set is left
                // alone until the button comes up.
                base.OnMouseLeftButtonDown(e);
            }
            e.Handled = true;
        }

        public void OnCueDoubleClick(Object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (typeof(ICue).IsInstanceOfType(this.Content))            
                (this.Content as ICue).ShowCue(true, CueMoveDirection.Requested);
        }
    }
}
