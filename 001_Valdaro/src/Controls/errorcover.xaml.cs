/*
 * Shows one error message in a cover with a single OK button, which hides the cover when clicked.
 * While the cover is visible, it keeps keyboard focus on OK. The input covers check IsActive so
 * they don't take focus away from it.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Valdaro.Controls
{
  /// <summary>
  /// Interaction logic for ErrorCover.xaml
  /// </summary>
  public partial class ErrorCover : UserControl
  {
    public ErrorCover()
    {
      InitializeComponent();
      // Both handlers pull focus straight back to OK whenever it leaves while the cover is
      // visible, so the controls underneath can't be reached until OK hides it.
      OKButton.LostFocus += new RoutedEventHandler(OKButton_LostFocus);
      OKButton.LostKeyboardFocus += new System.Windows.Input.KeyboardFocusChangedEventHandler(OKButton_LostKeyboardFocus);
    }

    // focus logic
    void OKButton_LostKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
    {
      if (this.Visibility == System.Windows.Visibility.Visible) { OKButton.Focus(); }
    }

    // focus logic
    void OKButton_LostFocus(object sender, RoutedEventArgs e)
    {
      if (this.Visibility == System.Windows.Visibility.Visible) { OKButton.Focus(); }
    }

    public bool IsActive()
    {
      return this.Visibility == System.Windows.Visibility.Visible;
    }

    public void ShowError(string text)
    {
      // While a message is already showing, later calls are ignored. The first error stays on
      // screen and the new text is dropped.
      if (!IsActive())
      {
        ErrorTextBlock.Text = text;
        this.Visibility = System.Windows.Visibility.Visible;
        OKButton.Focus();
      }
    }

    private void OKButton_Click(object sender, EventArgs e)
    {
      this.Visibility = System.Windows.Visibility.Hidden;
    }
  }
}
