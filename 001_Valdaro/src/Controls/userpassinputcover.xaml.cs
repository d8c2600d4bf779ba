/*
 * Prompts for a user name and password in a cover laid over other content. Show clears both fields
 * and any error, then focuses the user box. OK disables the inputs and asks
 * UserPassInputValidation subscribers to accept or reject the pair. If accepted, the cover hides
 * and raises UserPassInputEvent with OKClicked true; if rejected, it shows the failure text and
 * focuses the user box again. Cancel hides the cover and reports empty values with OKClicked
 * false. While visible, focus that leaves the cover is brought back to the user box unless a
 * linked ErrorCover is active.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Valdaro.Controls
{
  /// <summary>
  /// Interaction logic for UserPassInputCover.xaml
  /// </summary>
  public partial class UserPassInputCover : UserControl
  {
    /// <summary>
    /// Identifies the ErrorCover dependency property.
    /// </summary>
    public static readonly DependencyProperty ErrorCoverObjectProperty =
        DependencyProperty.Register("ErrorCoverObject", typeof(object), typeof(UserPassInputCover),
            new PropertyMetadata((PropertyChangedCallback)null));
    public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(UserPassInputCover), new UIPropertyMetadata(""));
    public static readonly DependencyProperty ErrorValueProperty = DependencyProperty.Register("ErrorValue", typeof(string), typeof(UserPassInputCover), new UIPropertyMetadata(""));
    public static readonly DependencyProperty HasErrorProperty = DependencyProperty.Register("HasError", typeof(bool), typeof(UserPassInputCover), new UIPropertyMetadata(false));
    public static readonly DependencyProperty UserValueProperty = DependencyProperty.Register("UserValue", typeof(string), typeof(UserPassInputCover), new UIPropertyMetadata(""));

    /// <summary>
    /// Plain fields with no change notification, given their default texts in the constructor.
    /// </summary>
    private string userLabel;
    private string passwordLabel;
    private string okLabel;
    private string cancelLabel;

    public delegate void UserPassInputValidationEventHandler(object sender, UserPassInputValidationEventArgs e);
    public delegate void UserPassInputEventHandler(object sender, UserPassInputEventArgs e);

    public UserPassInputCover()
    {
      InitializeComponent();
      this.UserLabel = "Username";
      this.PasswordLabel = "Password";
      this.OKLabel = "OK";
      this.CancelLabel = "Cancel";
      // The inputs start enabled. ValidateAndRaiseEvent disables them while validation runs and
      // enables them again afterwards.
      UserEditBox.IsEnabled = true;
      PasswordEditBox.IsEnabled = true;
      OKButton.IsEnabled = true;
      this.DataContext = this;
      // Only keyboard focus loss is hooked here. The check on the new focus target lets the user
      // move between the fields and buttons inside the cover.
      this.LostKeyboardFocus += new System.Windows.Input.KeyboardFocusChangedEventHandler(UserPassInputCover_LostKeyboardFocus);
    }

    private void UserPassInputCover_LostKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
    {
      if (this.Visibility == System.Windows.Visibility.Visible)
      {
        // Focus is pulled back only when it leaves the cover: to nothing, to an element that isn't
        // a Visual, or to a Visual outside this control. Tabbing from the user box to the password
        // box keeps focus where it went.
        if (e.NewFocus == null || !(e.NewFocus is Visual) || !((Visual)e.NewFocus).IsDescendantOf(this))
          FocusEdit();
      }
    }

    void UserControl_LostFocus(object sender, RoutedEventArgs e)
    {
      if (this.Visibility == System.Windows.Visibility.Visible) { FocusEdit(); }
    }

    void FocusEdit()
    {
      // An active error cover keeps focus. The linked object is used as an ErrorCover, so it must
      // be one or null.
      if (this.ErrorCoverObject == null || !(this.ErrorCoverObject as ErrorCover).IsActive())
      {
        UserEditBox.Focus();
      }
    }

    public bool IsActive()
    {
      return this.Visibility == System.Windows.Visibility.Visible;
    }

    public string UserLabel
    {
      get { return userLabel; }
      set { userLabel = value; }
    }

    public string PasswordLabel
    {
      get { return passwordLabel; }
      set { passwordLabel = value; }
    }

    public string OKLabel
    {
      get { return okLabel; }
      set { okLabel = value; }
    }

    public string CancelLabel
    {
      get { return cancelLabel; }
      set { cancelLabel = value; }
    }

    public object ErrorCoverObject
    {
      get { return (object)GetValue(ErrorCoverObjectProperty); }
      set { SetValue(ErrorCoverObjectProperty, value); }
    }

    public void Show(string title)
    {
      this.Title = title;
      // Every Show starts from blank fields and no error, so nothing typed in the previous prompt
      // carries over.
      this.UserValue = "";
      this.PasswordValue = "";
      this.ErrorValue = "";
      this.HasError = false;

      this.Visibility = System.Windows.Visibility.Visible;
      UserEditBox.Focus();
    }

    public string Title
    {
      get { return (string)GetValue(TitleProperty); }
      set { SetValue(TitleProperty, value); }
    }

    public string ErrorValue
    {
      get { return (string)GetValue(ErrorValueProperty); }
      set { SetValue(ErrorValueProperty, value); }
    }

    public bool HasError
    {
      get { return (bool)GetValue(HasErrorProperty); }
      set { SetValue(HasErrorProperty, value); }
    }

    public string UserValue
    {
      get { return (string)GetValue(UserValueProperty); }
      set { SetValue(UserValueProperty, value); }
    }

    /// <summary>
    /// Wraps the PasswordBox directly instead of a dependency property. In WPF,
    /// PasswordBox.Password is not a dependency property and cannot be bound.
    /// </summary>
    public string PasswordValue
    {
      get { return PasswordEditBox.Password; }
      set { PasswordEditBox.Password = value; }
    }

    private void OKButton_Click(object sender, EventArgs e)
    {
      ValidateAndRaiseEvent();
    }

    private void ValidateAndRaiseEvent()
    {
      // The inputs are disabled while validation subscribers run. Those subscribers run
      // synchronously within this call, and all three controls are enabled again at the end on
      // both paths.
      this.UserEditBox.IsEnabled = false;
      this.PasswordEditBox.IsEnabled = false;
      this.OKButton.IsEnabled = false;

      // Values are read straight from the controls. The validation args expose them read-only, so
      // a handler can accept or reject the pair but not rewrite it.
      UserPassInputValidationEventArgs e = new UserPassInputValidationEventArgs(UserEditBox.Text, PasswordEditBox.Password);
      OnUserPassInputValidation(e);
      if (e.IsValid)
      {
        // The cover is hidden before the event is raised, so handlers see IsActive false and can
        // call Show again.
        this.Visibility = System.Windows.Visibility.Hidden;
        OnUserPassInputEvent(new UserPassInputEventArgs(UserEditBox.Text, PasswordEditBox.Password, true));
      }
      else
      {
        this.ErrorValue = e.ValidationFailureText;
        this.HasError = true;
        // A disabled box cannot take focus, so it is enabled first.
        UserEditBox.IsEnabled = true;
        UserEditBox.Focus();
      }

      // Re-enabled on both paths, so the next Show after an accepted prompt finds the inputs
      // usable.
      UserEditBox.IsEnabled = true;
      PasswordEditBox.IsEnabled = true;
      OKButton.IsEnabled = true;
    }

    private void CancelButton_Click(object sender, EventArgs e)
    {
      this.Visibility = System.Windows.Visibility.Hidden;
      // Cancel skips validation and reports empty user and password values, whatever was typed.
      OnUserPassInputEvent(new UserPassInputEventArgs("", "", false));
    }

    public event UserPassInputValidationEventHandler UserPassInputValidation;
    protected virtual void OnUserPassInputValidation(UserPassInputValidationEventArgs e)
    {
      if (UserPassInputValidation != null)
        UserPassInputValidation(this, e);
    }

    public event UserPassInputEventHandler UserPassInputEvent;
    protected virtual void OnUserPassInputEvent(UserPassInputEventArgs e)
    {
      if (UserPassInputEvent != null)
        UserPassInputEvent(this, e);
    }
  }

  public class UserPassInputValidationEventArgs : EventArgs
  {
    /// <summary>
    /// Starts valid with no failure text, so with no subscribers any pair, even two empty strings,
    /// is accepted.
    /// </summary>
    public UserPassInputValidationEventArgs(string userValue, string passwordValue)
    {
      this.userValue = userValue;
      this.passwordValue = passwordValue;
      this.isValid = true;
      this.validationFailureText = "";
    }

    private String userValue;
    public String UserValue
    {
      get { return userValue; }
    }

    private String passwordValue;
    public String PasswordValue
    {
      get { return passwordValue; }
    }

    private bool isValid;
    public Boolean IsValid
    {
      get { return isValid; }
      set { isValid = value; }
    }

    private String validationFailureText;
    public String ValidationFailureText
    {
      get { return validationFailureText; }
      set { validationFailureText = value; }
    }
  }

  public class UserPassInputEventArgs : EventArgs
  {
    /// <summary>
    /// All three values are fixed at construction. In this control, OKClicked false comes only from
    /// Cancel, with both values empty.
    /// </summary>
    public UserPassInputEventArgs(string userValue, string passwordValue, bool okClicked)
    {
      this.userValue = userValue;
      this.passwordValue = passwordValue;
      this.okClicked = okClicked;
    }

    private String userValue;
    public String UserValue
    {
      get { return userValue; }
    }

    private String passwordValue;
    public String PasswordValue
    {
      get { return passwordValue; }
    }

    private bool okClicked;
    public bool OKClicked
    {
      get { return okClicked; }
    }
  }
}
