using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace Valdaro.Controls
{
    /// <summary>
    /// Interaction logic for ProgressCover.xaml
    /// </summary>
    public partial class ProgressCover : UserControl
    {
        public ProgressCover()
        {
            // This creates the named elements, so it must run before CancelButton or
            // OperationTextBlock are used.
            InitializeComponent();
        }

        /// Progress percentage: 0%..100%
        public int ProgressPercentage
        {
            // The cast cannot fail: the property is registered as int, and its default is 0.
            get { return (int)GetValue(ProgressPercentageProperty); }
            set { SetValue(ProgressPercentageProperty, value); }
        }

        // Using a DependencyProperty as the backing store for ProgressPercentage.
        // This enables animation, styling, binding,
        public static readonly DependencyProperty ProgressPercentageProperty =
            DependencyProperty.Register("ProgressPercentage", typeof(int),
                typeof(ProgressCover));

        private void ProgressCover_KeyboardFocusChanged
            (object sender, KeyboardFocusChangedEventArgs e)
        {
            // Pull focus back to Cancel only while shown, so focus is left alone once the cover is
            // hidden.
            if (this.Visibility == Visibility.Visible) {
                // This will focus cancel button in an active panel. 
                // You need to do something when loses focus.
                CancelButton.Focus();
            }
        }

        private void ProgressCover_IsVisibleChanged
            (object sender, RoutedEventArgs e)
        {
            // Visible is checked explicitly rather than trusting the event, so this does nothing
            // while the cover is hidden or collapsed.
            if (this.Visibility == Visibility.Visible) {
                // This will focus cancel button in an already active panel (sitting on top of a WebBrowser). 
                // You need to do something when loses focus.
                CancelButton.Focus();
            }
        }

        //<summary>
        //This method returns true if there is an active job in progress.
        // E.g. Performing a background upload.
        //</summary>
        public bool IsActive()
        {
            // Only Visible counts as active; both Hidden and Collapsed report no job.
            return (this.Visibility == Visibility.Visible);
        }

        //<summary>
        //This method introduces the start of a job to the user.
        //This screen fades up and serves as an "interruption" screen
        // to permit the caller to perform actions while user waits.
        //</summary>
        public void StartProgress(string text)
        {
            // Set the text and reset to 0 before showing, so the overlay never appears with a
            // previous job's text or percentage.
            OperationTextBlock.Text = text;
            ProgressPercentage = 0;

            // Make the cover visible before calling Focus, because WPF will not move focus to an
            // element that is not visible.
            this.Visibility = Visibility.Visible;

            // This will focus cancel button that is sitting on top of a WebBrowser. 
            // You need to do something when loses focus.
            CancelButton.Focus();
        }

        //<summary>
        //This method records progress. When 100% is reached the job is complete.
        //</summary>
        public void RecordProgress(int percentage)
        {
            // Just control min-max in a reasonable way. 
            ProgressPercentage = Math.Min(Math.Max(percentage, 0), 100);
        }

        //<summary>
        //This method requests that the job is stopped.
        //</summary>
        public void StopProgress()
        {
            // Hidden keeps the control's layout space but stops it drawing, and IsActive returns
            // false from here on.
            this.Visibility = Visibility.Hidden;
        }

        private void CancelButton_Click(object sender, EventArgs e)
        {
        }
    }
}
