/*
 * Provides a text prompt laid over other content. Show sets a title and starting text, makes the
 * cover visible and focuses the edit box. OK passes the box text to TextInputValidation
 * subscribers, which may reject it with a message shown through ErrorValue and HasError, or
 * replace it. Accepted input hides the cover and raises TextInputEvent with OKClicked true, while
 * Cancel raises it with an empty value and false. While visible, the cover keeps taking focus back
 * unless a linked ErrorCover is showing.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Valdaro.Controls
{
  /// <summary>
  /// Interaction logic for TextInputCover.xaml
  /// </summary>
  public partial class TextInputCover : UserControl
  {
    /// <summary>
    /// Identifies the ErrorCover dependency property.
    /// </summary>
    public static readonly DependencyProperty ErrorCoverObjectProperty =
        DependencyProperty.Register("ErrorCoverObject", typeof(object), typeof(TextInputCover),
            new PropertyMetadata((PropertyChangedCallback)null));
    public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(TextInputCover), new UIPropertyMetadata(""));
    public static readonly DependencyProperty ErrorValueProperty = DependencyProperty.Register("ErrorValue", typeof(string), typeof(TextInputCover), new UIPropertyMetadata(""));
    public static readonly DependencyProperty HasErrorProperty = DependencyProperty.Register("HasError", typeof(bool), typeof(TextInputCover), new UIPropertyMetadata(false));
    public static readonly DependencyProperty StringValueProperty = DependencyProperty.Register("StringValue", typeof(string), typeof(TextInputCover), new UIPropertyMetadata("", StringValuePropertyChanged));

    private string saveInitialText;
    /// <summary>
    /// Stored by Show and handed back unchanged through Parameter; the cover itself never reads it.
    /// </summary>
    private object parameter;

    public delegate void TextInputValidationEventHandler(object sender, TextInputValidationEventArgs e);
    public delegate void TextInputEventHandler(object sender, TextInputEventArgs e);

    public TextInputCover()
    {
      InitializeComponent();
      // Makes the control its own data context, so bindings inside it resolve against its own
      // dependency properties.
      this.DataContext = this;
      this.LostFocus += new RoutedEventHandler(UserControl_LostFocus);
      this.LostKeyboardFocus += new System.Windows.Input.KeyboardFocusChangedEventHandler(TextInputCover_LostKeyboardFocus);
    }

    #region Focus handling

    /// <summary>
    /// Both focus-loss handlers send focus back to the edit box while the cover is visible, so
    /// typing stays in the prompt.
    /// </summary>
    void TextInputCover_LostKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
    {
      if (this.Visibility == System.Windows.Visibility.Visible) { FocusEdit(); }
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
        EditBox.Focus();
      }
    }

#endregion

    public bool IsActive()
    {
      return this.Visibility == System.Windows.Visibility.Visible;
    }

    public object ErrorCoverObject
    {
      get { return (object)GetValue(ErrorCoverObjectProperty); }
      set { SetValue(ErrorCoverObjectProperty, value); }
    }

    public void Show(string title)
    {
      Show(title, "", null);
    }

    public void Show(string title, string initialText, object parameter)
    {
      // Clears any error left by an earlier rejected entry, so each prompt starts without a
      // message.
      this.Title = title;
      this.saveInitialText = initialText;
      this.StringValue = initialText;
      this.ErrorValue = "";
      this.HasError = false;
      // Handlers of either event can read this back through Parameter.
      this.Parameter = parameter;
      this.Visibility = System.Windows.Visibility.Visible;
      EditBox.Focus();
    }

    public object Parameter
    {
      get { return parameter; }
      set { parameter = value; }
    }

    public event TextInputValidationEventHandler TextInputValidation;
    protected virtual void OnTextInputValidation(TextInputValidationEventArgs e)
    {
      if (TextInputValidation != null)
        TextInputValidation(this, e);
    }

    public event TextInputEventHandler TextInputEvent;
    protected virtual void OnTextInputEvent(TextInputEventArgs e)
    {
      if (TextInputEvent != null)
        TextInputEvent(this, e);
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

    public string StringValue
    {
      get { return (string)GetValue(StringValueProperty); }
      set { SetValue(StringValueProperty, value); }
    }

    static void StringValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      (d as TextInputCover).OnStringValueChanged(e);
    }

    private void OnStringValueChanged(DependencyPropertyChangedEventArgs e)
    {
    }

    private void OKButton_Click(object sender, EventArgs e)
    {
      ValidateAndRaiseEvent();
    }

    private void ValidateAndRaiseEvent()
    {
      // Reads the live EditBox text, not StringValue. With no validation subscribers the args stay
      // valid, so any text, empty included, is accepted.
      TextInputValidationEventArgs e = new TextInputValidationEventArgs(EditBox.Text);
        OnTextInputValidation(e);
        if (e.IsValid)
        {
          // A handler's rewrite applies only when it also sets ValueChanged; setting ProposedValue
          // alone leaves the box as typed. For example, a handler trimming " abc " must set both
          // for the box and the event to carry "abc".
          if (e.ValueChanged)
            EditBox.Text = e.ProposedValue;

          // The cover is hidden before the event is raised, so handlers see IsActive false and can
          // call Show again.
          this.Visibility = System.Windows.Visibility.Hidden;
          OnTextInputEvent(new TextInputEventArgs(EditBox.Text, true));
        }
        else
        {
          // The cover stays open with the typed text intact. HasError is cleared again only by the
          // next Show.
          this.ErrorValue = e.ValidationFailureText;
          this.HasError = true;
          EditBox.Focus();
        }
    }

    private void CancelButton_Click(object sender, EventArgs e)
    {
        // Cancel skips validation, and the event carries an empty value whatever was typed.
        this.Visibility = System.Windows.Visibility.Hidden;
        OnTextInputEvent(new TextInputEventArgs("", false));
    }
  }

  public class TextInputValidationEventArgs : EventArgs
  {
    /// <summary>
    /// Starts valid and unchanged, so a handler only needs to act to reject or rewrite the text.
    /// </summary>
    public TextInputValidationEventArgs(string proposedValue)
    {
      this.proposedValue = proposedValue;
      this.valueChanged = false;
      this.isValid = true;
      this.validationFailureText = "";
    }

    private String proposedValue;
    public String ProposedValue
    {
      get { return proposedValue; }
      set { proposedValue = value; }
    }

    private bool valueChanged;
    public bool ValueChanged
    {
      get { return valueChanged; }
      set { valueChanged = value; }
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

  public class TextInputEventArgs : EventArgs
  {
    /// <summary>
    /// Both values are fixed at construction. OK passes the accepted text and Cancel passes an
    /// empty string.
    /// </summary>
    public TextInputEventArgs(string value, bool okClicked)
    {
      this.value = value;
      this.okClicked = okClicked;
    }

    private String value;
    public String Value
    {
      get { return value; }
    }

    private bool okClicked;
    public bool OKClicked
    {
      get { return okClicked; }
    }
  }
}
