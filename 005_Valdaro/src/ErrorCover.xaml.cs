/*
 * Overlay control that shows one error message at a time and keeps keyboard focus on its OK button
 * until it is dismissed. ShowError fills the text and makes the overlay visible only when it is
 * not already showing, so a second error arriving while one is displayed is dropped rather than
 * replacing it. Clicking OK hides the overlay again. While it is visible, both focus-loss handlers
 * pull focus back to OK.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Valdaro
{
    /// <summary>
    /// Interaction logic for ErrorCover.xaml
    /// </summary>
    public partial class ErrorCover : UserControl
    {
        public ErrorCover()
        {
            InitializeComponent();
            OKButton.LostFocus += OKButton_LostFocus;
            OKButton.LostKeyboardFocus += OKButton_LostKeyboardFocus;
        }

        private void OKButton_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (this.Visibility == Visibility.Visible)
                OKButton.Focus();
        }

        private void OKButton_LostFocus(object sender, RoutedEventArgs e)
        {
            if (this.Visibility == Visibility.Visible)
                OKButton.Focus();
        }

        public bool IsActive()
        {
            return this.Visibility == Visibility.Visible;
        }

        public void ShowError(string text)
        {
            if (!IsActive())
            {
                ErrorTextBlock.Text = text;
                this.Visibility = Visibility.Visible;
                OKButton.Focus();
            }
        }

        private void OKButton_Click(object sender, EventArgs e)
        {
            this.Visibility = Visibility.Hidden;
        }
        
        
    }
}
