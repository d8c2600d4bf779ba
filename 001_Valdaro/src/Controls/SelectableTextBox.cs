/*
 * A TextBox that selects all its text on the first left click after its text changes. That click
 * is swallowed; later clicks place the caret normally until the text changes again.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Valdaro.Controls
{
    public class SelectableTextBox : TextBox
    {
        /// <summary>
        /// This is set by every text change, including the user's own typing, and cleared by the
        /// click that consumes it.
        /// </summary>
        bool InvokeSelectAll { get; set; }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if (InvokeSelectAll)
            {
                InvokeSelectAll = false;
                this.SelectAll();
                this.Focus();
                // Handling the preview event keeps the base TextBox from turning this click into a
                // caret move that would undo the selection.
                e.Handled = true;
            }
            else
            {
                base.OnPreviewMouseLeftButtonDown(e);
            }
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            this.InvokeSelectAll = true;
            base.OnTextChanged(e);
        }
    }//end-class
}//end-namespace
