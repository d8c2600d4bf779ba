/*
 * Shows the cue held as its DataContext and keeps that cue informed of which viewers display it.
 * When the DataContext changes, the viewer is removed from the old cue and added to the new one.
 * Its buttons flip the cue's IsContracted and ShowInSeparateWindow flags. Close, move and
 * contract/expand requests are only raised as events for the host to act on. Each click and
 * mouse-down is marked handled so it does not bubble further.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Valdaro.CuesNew;

namespace Valdaro
{
    /// <summary>
    /// Interaction logic for SubCueViewer.xaml
    /// </summary>
    public partial class SubCueViewer : UserControl
    {
        /// <summary>
        /// Carries the contracted or expanded state the host window is asked to take.
        /// </summary>
        public delegate void WindowRequestedStateChangedEventHandler(Object sender, WindowRequestedStateChangedEventArgs e);
        public event EventHandler CloseRequested;
        public event EventHandler MoveRequested;
        public event WindowRequestedStateChangedEventHandler WindowRequestedStateChanged;
        
        /// <summary>
        /// Defaults to Horizontal when not set.
        /// </summary>
        public static readonly DependencyProperty ViewerStyleProperty =
            DependencyProperty.Register("ViewerStyle", typeof(SubCueViewerStyle), typeof(SubCueViewer), new PropertyMetadata(SubCueViewerStyle.Horizontal));
        
        public SubCueViewer()
        {
            InitializeComponent();

            DataContextChanged += SubCueViewer_DataContextChanged;
        }

        /// <summary>
        /// A DataContext that is not an ICue is ignored on either side, so moving from a cue to
        /// null only unregisters, and from null to a cue only registers.
        /// </summary>
        private void SubCueViewer_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is ICue)
                ((ICue)e.OldValue).RemoveSubCueViewer(this);
            if (e.NewValue is ICue)
                ((ICue)e.NewValue).AddSubCueViewer(this);
        }

        public SubCueViewerStyle ViewerStyle
        {
            get => (SubCueViewerStyle)GetValue(ViewerStyleProperty);
            set => SetValue(ViewerStyleProperty, value);
        }
        
        /// <summary>
        /// The cue's flag is flipped first and the event reports its new value: a cue that was
        /// expanded becomes contracted and raises Contracted.
        /// </summary>
        private void RollUpDownButton_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is ICue)
            {
                ICue cue = DataContext as ICue;
                cue.IsContracted = !cue.IsContracted;
                if (cue.IsContracted)
                {
                    OnWindowRequestedStateChanged(WindowRequestedState.Contracted);
                }
                else
                {
                    OnWindowRequestedStateChanged(WindowRequestedState.Expanded);
                }
            }

            e.Handled = true;
        }

        /// <summary>
        /// Opens a SubCueWindow owned by the main window only when the flag turns true; turning it
        /// off opens nothing here.
        /// </summary>
        private void ShiftButton_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is ICue)
            {
                ICue cue = DataContext as ICue;
                cue.ShowInSeparateWindow = !cue.ShowInSeparateWindow;
                if (cue.ShowInSeparateWindow)
                    SubCueWindow.OpenWindow(Application.Current.MainWindow, cue);
            }

            e.Handled = true;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // The viewer only raises CloseRequested; closing is up to the host.
            OnCloseRequested(new EventArgs());
            e.Handled = true;
        }

        private void Grid_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The host drags the window, which it can only do while the left button is down.
            if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
                OnMoveRequested(new EventArgs());
            // Marked handled for every button, not only the left one.
            e.Handled = true;
        }
        
        private void OnCloseRequested(EventArgs e)
        {
            CloseRequested?.Invoke(this, e);
        }
        
        private void OnMoveRequested(EventArgs e)
        {
            MoveRequested?.Invoke(this, e);
        }

        private void OnWindowRequestedStateChanged(WindowRequestedState newState)
        {
            WindowRequestedStateChangedEventArgs e = new WindowRequestedStateChangedEventArgs(newState);
            WindowRequestedStateChanged?.Invoke(this, e);
        }
    }
}
