/*
 * List view for a cue's sub-cues that creates SubCueListViewItem containers. When bound to a
 * SubCueCollection, it scrolls to the sub-cue that the parent cue reports as now showing.
 * Property-change subscriptions follow ItemsSource: the old collection's parent cue is detached
 * and the new one attached.
 */
using System.Collections.Generic;
using System.Windows;
using System.ComponentModel;
using System.Collections;
using Valdaro.CuesNew;

namespace Valdaro
{
    public class SubCueListView : System.Windows.Controls.ListView
    {
        public static readonly DependencyProperty ViewerStyleProperty =
           DependencyProperty.Register("ViewerStyle", typeof(SubCueViewerStyle), typeof(SubCueListView), new PropertyMetadata(SubCueViewerStyle.Horizontal));

        public SubCueListView()
        {
            // do nothing
        }

        public SubCueViewerStyle ViewerStyle
        {
            get { return (SubCueViewerStyle)GetValue(ViewerStyleProperty); }
            set { SetValue(ViewerStyleProperty, value); }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            // Makes each generated row a SubCueListViewItem, which adds double-click to show the
            // sub-cue.
            return new SubCueListViewItem();
        }

        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);
            if (oldValue is SubCueCollection)
                (oldValue as SubCueCollection).ParentCue.PropertyChanged -= new PropertyChangedEventHandler(ParentCue_PropertyChanged);
            if (newValue is SubCueCollection)
                (newValue as SubCueCollection).ParentCue.PropertyChanged += new PropertyChangedEventHandler(ParentCue_PropertyChanged);
        }

        /// <summary>
        /// Reacts to every property change of the parent cue, not only a now-showing change. When
        /// no container has been generated for that sub-cue, ContainerFromItem returns null and
        /// nothing scrolls.
        /// </summary>
        private void ParentCue_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ISubCue NowShowing = null;

            if (this.ItemsSource != null)
                NowShowing = (this.ItemsSource as SubCueCollection).ParentCue.SubCueNowShowing;

            if (NowShowing != null)
            {
                System.Windows.Controls.ListViewItem NewItem =
                    this.ItemContainerGenerator.ContainerFromItem(NowShowing) as System.Windows.Controls.ListViewItem;
                if (NewItem != null)
                {
                    NewItem.BringIntoView();
                }                    
            }

        }

    }
}
