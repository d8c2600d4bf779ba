using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Valdaro.ApplicationFramework;

namespace Valdaro
{
    /// <summary>
    /// A dialog for the user to input details
    /// </summary>
    public partial class InputCover : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// A method to handle input
        /// </summary>
        public delegate void InputCoverEventHandler(object sender, InputCoverEventArgs e);
        /// <summary>
        /// Raised when the user hits the OK button
        /// </summary>
        public event InputCoverEventHandler InputCoverEvent;

        /// <summary>
        /// A method to handle validation
        /// </summary>
        public delegate void InputCoverValidationEventHandler(object sender, InputCoverValidationEventArgs e);
        /// <summary>
        /// Raised when the user hits the OK button and the various input elements
        /// have been selected and the current values posted
        /// Rasing this event allows for any custom / cross-field validation
        /// </summary>
        public event InputCoverValidationEventHandler InputCoverValidationEvent;

        /// <summary>
        /// Raises InputCoverEvent for both outcomes; OK passes true and Cancel passes false, and a
        /// handler may set Succeeded to false to keep the dialog open.
        /// </summary>
        private void OnInputCoverEvent(InputCoverEventArgs e)
        {
            if (this.InputCoverEvent != null)
                this.InputCoverEvent(this, e);
        }

        /// <summary>
        /// Runs any cross-field checks the caller has attached; with no handler attached the
        /// default IsValid of the event args decides the result.
        /// </summary>
        private void OnInputCoverValidationEvent(InputCoverValidationEventArgs e)
        {
            if (InputCoverValidationEvent != null)
            {
                InputCoverValidationEvent(this, e);
            }
        }

        /// <summary>
        /// Stays false until OK is first pressed, so edits made before that do not trigger
        /// validation or show errors on fields the user has not finished.
        /// </summary>
        private bool PerformValidation = false;

        /// <summary>
        /// HasError and ErrorValue are computed getters with no backing field, so the binding only
        /// refreshes when these notifications are raised by hand.
        /// </summary>
        internal void UpdateErrorStatus()
        {
            OnPropertyChanged("HasError");
            OnPropertyChanged("ErrorValue");
        }

        ObservableCollection<InputDescriptor> descriptors = new ObservableCollection<InputDescriptor>();

        /// <summary>
        /// The descriptions of the various inputs that the user is making
        /// </summary>
        public ReadOnlyObservableCollection<InputDescriptor> Descriptors
        {
            // A new read-only wrapper is built on every read; it still tracks changes to the same
            // underlying collection, so bindings see items added later.
            get
            {
                return new ReadOnlyObservableCollection<InputDescriptor>(descriptors);
            }
        }

        /// <summary>
        /// Reset the dialog to its defaults
        /// </summary>
        public void Reset()
        {
            // Validation is switched off again so that the fields of the next use do not show
            // errors before OK is pressed.
            PerformValidation = false;
            Parameter = null;
            InternalErrorValue = null;
            descriptors.Clear();
            UpdateErrorStatus();
            // Re-arms the one-time initial focus so the next set of items gets the focus once they
            // are laid out.
            _focusFirstNeeded = true;
        }

        /// <summary>
        /// Add an item to the dialog
        /// </summary>
        /// <param name="key"></param>
        /// <param name="item"></param>
        public void Add(string key, InputDescriptor item)
        {
            // Keys are not checked for duplicates; Get returns the first match, so a repeated key
            // hides the later item.
            item.Key = key;
            descriptors.Add(item);

            // attach an event to listen for whether error text is set
            item.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == "ErrorText")
                {
                    UpdateErrorStatus();
                }
                else if (e.PropertyName == "Value")
                {
                    // attempt revalidation
                    Validate();
                }
            };
        }

        /// <summary>
        /// Get an item from the list
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public InputDescriptor Get(string key)
        {
            // Linear search in the order items were added; returns null when no item has the key.
            foreach (var desc in descriptors)
            {
                if (desc.Key == key)
                    return desc;
            }
            return null;
        }

        bool _focusFirstNeeded = true;

        /// <summary>
        /// Runs from LayoutUpdated, which fires often, so the flag makes sure focus is placed only
        /// once per Reset.
        /// </summary>
        void FocusFirstItem()
        {
            if (!_focusFirstNeeded)
                return;

            foreach (var desc in Descriptors)
            {
                // Fixed text items are skipped, so focus goes to the first control that can take
                // input.
                if (desc.AcceptsInput)
                {
                    // The container may not exist yet if the list has not been generated; the flag
                    // is still cleared, so the focus attempt is not repeated in that case.
                    var item = DialogContents.ItemContainerGenerator.ContainerFromItem(desc) as ListBoxItem;
                    if (item != null)
                    {
                        var visual = FindFocusVisual(item) as FrameworkElement;
                        if (visual != null)
                            visual.Focus();
                    }
                    _focusFirstNeeded = false;
                    return;
                }
            }
            // No item accepts input, so stop trying on later layout passes.
            _focusFirstNeeded = false;
        }

        /// <summary>
        /// Depth-first search for the element marked with InitialFocus in the templates; returns
        /// the first match in child order.
        /// </summary>
        object FindFocusVisual(FrameworkElement item)
        {
            if (item == null)
                return null;
            // GetInitialFocus reads an attached property, so every FrameworkElement can be tested,
            // not only the controls in the templates.
            if (InputCoverExtension.GetInitialFocus(item))
                return item;
            for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(item); i++)
            {
                var child = System.Windows.Media.VisualTreeHelper.GetChild(item, i) as FrameworkElement;
                var focusTest = FindFocusVisual(child);
                if (focusTest != null)
                    return focusTest;
            }
            return null;
        }

        /// <summary>
        /// Show the dialog with the specified title
        /// </summary>
        /// <param name="title"></param>
        public void Show(string title)
        {
            // Button texts come from application resources, so they can be translated, unlike the
            // fixed "OK" and "Cancel" defaults of the dependency properties.
            Show(title, ObjectFactory.AppResources.GetString("OK"), ObjectFactory.AppResources.GetString("Cancel"));
        }

        /// <summary>
        /// Show with title and button texts specfied
        /// </summary>
        /// <param name="title"></param>
        /// <param name="okText"></param>
        /// <param name="cancelText"></param>
        public void Show(string title, string okText, string cancelText)
        {
            this.Title = title;
            this.OKText = okText;
            this.CancelText = cancelText;
            // Showing the cover does not clear earlier items or errors; the caller is expected to
            // call Reset and Add first.
            this.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Dependency Property OKText
        /// </summary>
        public static readonly DependencyProperty OKTextProperty =
            DependencyProperty.Register("OKText", typeof(string), typeof(InputCover), 
                new UIPropertyMetadata("OK"));

        /// <summary>
        /// Gets or sets the OKText property. This dependency property 
        /// indicates what text to use on the OK button.
        /// </summary>
        public string OKText
        {
            get { return (string)GetValue(OKTextProperty); }
            set { SetValue(OKTextProperty, value); }
        }

        /// <summary>
        /// Dependency Property CancelText
        /// </summary>
        public static readonly DependencyProperty CancelTextProperty =
            DependencyProperty.Register("CancelText", typeof(string), typeof(InputCover),
                new UIPropertyMetadata("Cancel"));

        /// <summary>
        /// Gets or sets the CancelText property. This dependency property 
        /// indicates what text to use on the cancel button.
        /// </summary>
        public string CancelText
        {
            get { return (string)GetValue(CancelTextProperty); }
            set { SetValue(CancelTextProperty, value); }
        }

        /// <summary>
        /// Dependency Property Title
        /// </summary>
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(InputCover), 
                new UIPropertyMetadata(""));

        /// <summary>
        /// Gets or sets the Title property. This dependency property 
        /// indicates what text to use for the title above the content area.
        /// </summary>
        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        object _Parameter;
        /// <summary>
        /// Any parameter that the creator wants to associate with this control
        /// </summary>
        public object Parameter
        {
            get { return _Parameter; }
            set { _Parameter = value; }
        }

        string _InternalErrorValue;

        /// <summary>
        /// Error on the overall dialog (might be set during validation)
        /// </summary>
        public string ErrorValue
        {
            // Builds the dialog-level error first, then one line for each item error in the order
            // of the items, with line breaks only between entries. For example, a dialog error
            // "Bad input" plus one failing field "Name required" gives two lines.
            get
            {
                StringBuilder sb = new StringBuilder();
                if (!string.IsNullOrEmpty(InternalErrorValue))
                    sb.Append(this.InternalErrorValue);
                foreach (var item in descriptors)
                {
                    if (item.HasError)
                    {
                        if (sb.Length > 0)
                            sb.AppendLine();
                        sb.Append(item.ErrorText);
                    }
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// Get or set an error explicitly
        /// Throwing an error during the OKClicked event causes an error,
        /// but this allows you to add text containing more detail
        /// </summary>
        public string InternalErrorValue
        {
            get { return _InternalErrorValue; }
            set
            {
                _InternalErrorValue = value;
                UpdateErrorStatus();
            }
        }

        /// <summary>
        /// True if there is an error on the overall dialog or any of the inputs
        /// </summary>
        public bool HasError
        {
            get
            {
                // Must agree with ErrorValue so that the red error text is shown exactly when
                // there is text to show.
                if (!string.IsNullOrEmpty(this.InternalErrorValue))
                {
                    return true;
                }
                foreach (var item in descriptors)
                {
                    if (item.HasError)
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Dependency Property ErrorCoverObject
        /// </summary>
        public static readonly DependencyProperty ErrorCoverObjectProperty =
            DependencyProperty.Register("ErrorCoverObject", typeof(object), typeof(InputCover),
                new PropertyMetadata(null));

        /// <summary>
        /// The property that controls whether an error cover is in the way
        /// </summary>
        public object ErrorCoverObject
        {
            get { return (object)GetValue(ErrorCoverObjectProperty); }
            set { SetValue(ErrorCoverObjectProperty, value); }
        }

        /// <summary>
        /// Dependency Property BottomObjectToAvoid
        /// </summary>
        public static readonly DependencyProperty BottomObjectToAvoidProperty =
            DependencyProperty.Register("BottomObjectToAvoid", typeof(object), typeof(InputCover),
                new PropertyMetadata(null));

        /// <summary>
        /// The bottom of the object that the input cover should position above
        /// </summary>
        public object BottomObjectToAvoid
        {
            get { return (object)GetValue(BottomObjectToAvoidProperty); }
            set { SetValue(BottomObjectToAvoidProperty, value); }
        }

        /// <summary>
        /// Dependency Property RightObjectToAvoid
        /// </summary>
        public static readonly DependencyProperty RightObjectToAvoidProperty =
            DependencyProperty.Register("RightObjectToAvoid", typeof(object), typeof(InputCover),
                new PropertyMetadata(null));

        /// <summary>
        /// The right object that the input cover should position to the left of
        /// </summary>
        public object RightObjectToAvoid
        {
            get { return (object)GetValue(RightObjectToAvoidProperty); }
            set { SetValue(RightObjectToAvoidProperty, value); }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public InputCover()
        {
            InitializeComponent();
            // The control binds to itself, so the XAML bindings for Title, the button texts,
            // Descriptors and the error properties resolve here.
            this.DataContext = this;    // for the title
            this.LayoutUpdated += new EventHandler(InputCover_LayoutUpdated);
            this.LostFocus += new RoutedEventHandler(InputCover_LostFocus);
            this.LostKeyboardFocus += new System.Windows.Input.KeyboardFocusChangedEventHandler(InputCover_LostKeyboardFocus);
            // Both sizes feed the centring arithmetic, so a change to either the content box or
            // the host grid must reposition the box.
            InternalContent.SizeChanged += new SizeChangedEventHandler(RelocateContent);
            ContentGrid.SizeChanged += new SizeChangedEventHandler(RelocateContent);
        }

        void InputCover_LayoutUpdated(object sender, EventArgs e)
        {
            FocusFirstItem();
        }

        void InputCover_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.IsVisible)
                FocusFirstItem();
        }

        void InputCover_GotFocus(object sender, RoutedEventArgs e)
        {
            FocusFirstItem();
        }

        void RelocateContent(object sender, SizeChangedEventArgs e)
        {
            // Centres the box within the grid; for example a 800-wide grid and a 300-wide box
            // gives left = 250.
            var left = (ContentGrid.ActualWidth - InternalContent.ActualWidth) / 2;
            var top = (ContentGrid.ActualHeight - InternalContent.ActualHeight) / 2;
            var bottomObjectToAvoid = BottomObjectToAvoid as FrameworkElement;
            var rightObjectToAvoid = RightObjectToAvoid as FrameworkElement;
            if (bottomObjectToAvoid != null)
            {
                // TranslatePoint with null gives the position relative to the root, while the box
                // is placed in canvas coordinates; the two only agree when the canvas sits at the
                // root origin.
                var bottomPoint = bottomObjectToAvoid.TranslatePoint(new Point(0, 0), null);
                // Moves the box up so its bottom clears the object, but never above 0. For example
                // top 200, box height 150 and object top 300 give min(200, 150) = 150.
                Canvas.SetTop(InternalContent, Math.Max(Math.Min(top, bottomPoint.Y - InternalContent.ActualHeight), 0));
            }
            else
                Canvas.SetTop(InternalContent, top);
            if (rightObjectToAvoid != null)
            {
                var rightPoint = rightObjectToAvoid.TranslatePoint(new Point(0, 0), null);
                // Same clamp on the horizontal axis: the box is pushed left of the object, never
                // past the left edge.
                Canvas.SetLeft(InternalContent, Math.Max(Math.Min(left, rightPoint.X - InternalContent.ActualWidth), 0));
            }
            else
                Canvas.SetLeft(InternalContent, left);
        }

        void InputCover_Loaded(object sender, RoutedEventArgs e)
        {
            FocusFirstItem();
        }

        /// <summary>
        /// Try and keep the keyboard focus on something on me
        /// </summary>
        void InputCover_LostKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // While the cover is shown, focus is pulled back so that keyboard input cannot reach
            // the page behind it.
            if (this.Visibility == Visibility.Visible)
                RegainFocus();
        }

        void InputCover_LostFocus(object sender, RoutedEventArgs e)
        {
            if (this.Visibility == Visibility.Visible)
                RegainFocus();
        }

        /// <summary>
        /// The cast gives null if the object is not an ErrorCover, and IsActive would then throw;
        /// only ErrorCover instances should be assigned.
        /// </summary>
        private void RegainFocus()
        {
            // if theres an error cover active, we want to allow focus to go there
            if (ErrorCoverObject == null || !(ErrorCoverObject as ErrorCover).IsActive())
                this.Focus();
        }

        /// <summary>
        /// Property which indicates whether or not the control is currently visible
        /// </summary>
        public bool IsActive()
        {
            return this.Visibility == System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Event handler raised when OK is clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OKButton_Click(object sender, EventArgs e)
        {
            // From this point on, every edit revalidates through the Value change handler.
            PerformValidation = true;
            ProcessInput();
        }

        /// <summary>
        /// Validate and report the input
        /// </summary>
        private void ProcessInput()
        {
            if (Validate())
            {
                // Hidden before the event is raised, so a handler that opens another dialog is not
                // blocked by this one.
                this.Visibility = System.Windows.Visibility.Hidden;
                InputCoverEventArgs args = new InputCoverEventArgs(true);
                OnInputCoverEvent(args);

                // an event handler that reports failure keeps the dialog displayed
                if (!args.Succeeded)
                {
                    // A failed handler's message is shown as the dialog-level error and the cover
                    // is made visible again so the user can correct the input.
                    this.InternalErrorValue = args.FailureErrorMessage;
                    this.Visibility = System.Windows.Visibility.Visible;
                }
            }
        }

        bool Validate()
        {
            // Before OK, and during a pass already under way, this reports success without
            // checking anything.
            if (!PerformValidation)
            {
                return true;
            }
            try
            {
                // Cleared while posting values, because setting Value raises PropertyChanged,
                // which would call Validate again and recurse.
                PerformValidation = false;

                // The dialog-level error of an earlier pass or handler is dropped as well, so it
                // does not stay shown once the input is valid.
                this.InternalErrorValue = null;

                // Ensure no item has a set error when we first apply Validate to them
                foreach (var desc in descriptors)
                {
                    // Old errors are dropped first so that only errors set by the current handlers
                    // remain.
                    desc.ClearError();

                    // If this descriptor is a password one the user may have input to, get their input
                    // and place within the value
                    if (desc is PasswordInputDescriptor)
                    {
                        // PasswordBox.Password cannot be bound, so the text is copied from the
                        // control into the descriptor at validation time.
                        PostPasswordValue(desc as PasswordInputDescriptor);
                    }
                    // Only combos of string are posted here; other type arguments keep only what
                    // the SelectedValue binding supplies.
                    if (desc is ComboInputDescriptor<string>)
                    {
                        PostComboValue(desc as ComboInputDescriptor<string>);
                    }
                }

                InputCoverValidationEventArgs e = new InputCoverValidationEventArgs();
                OnInputCoverValidationEvent(e);
                if (e.IsValid)
                {
                    return true;
                }

                this.InternalErrorValue = e.ValidationErrorText;
                return false;
            }
            finally
            {
                // Turned back on even if a handler throws, so later edits still revalidate.
                PerformValidation = true;
            }
        }

        /// <summary>
        /// Post the value of a password input item from the dialog into
        /// its respective descriptor
        /// </summary>
        /// <param name="desc"></param>
        void PostPasswordValue(PasswordInputDescriptor desc)
        {
            // Returns null if the item's container has not been generated, and in that case the
            // value is left unchanged.
            var item = DialogContents.ItemContainerGenerator.ContainerFromItem(desc) as ListBoxItem;
            if (item != null)
            {
                var passwordBox = FindVisualByType(item, typeof(PasswordBox)) as PasswordBox;
                if (passwordBox != null)
                    desc.Value = passwordBox.Password;
            }
        }

        /// <summary>
        /// Post the value of a combo input item from the dialog into
        /// its respective descriptor
        /// </summary>
        /// <param name="desc"></param>
        void PostComboValue(ComboInputDescriptor<string> desc)
        {
            var item = DialogContents.ItemContainerGenerator.ContainerFromItem(desc) as ListBoxItem;
            if (item != null)
            {
                var comboBox = FindVisualByType(item, typeof(ComboBox)) as ComboBox;
                if (comboBox != null)
                {
                    // With SelectedValuePath set to "Value", this is the dictionary value for the
                    // chosen key.
                    if (comboBox.SelectedValue != null)
                    {
                        ObjectFactory.Trace().TraceInfo("Posting combo value - " + comboBox.SelectedValue.ToString());
                        desc.Value = (string)comboBox.SelectedValue;
                    }
                    else
                    {
                        ObjectFactory.Trace().TraceInfo("Posting combo value - but it's null");
                        if (comboBox.SelectedItem != null)
                        {
                            // Fallback for a combo filled with ComboBoxItem elements; the cast
                            // throws if the Content is not a string.
                            desc.Value = (string)((comboBox.SelectedItem as ComboBoxItem).Content);
                        }
                        else
                        {
                            ObjectFactory.Trace().TraceInfo("Combo selected item is null too");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Depth-first search for the first element of the given type, including the starting
        /// element itself.
        /// </summary>
        object FindVisualByType(FrameworkElement item, Type requiredType)
        {
            if (item == null)
                return null;
            if (requiredType.IsInstanceOfType(item))
                return item;
            for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(item); i++)
            {
                var child = System.Windows.Media.VisualTreeHelper.GetChild(item, i) as FrameworkElement;
                var typeTest = FindVisualByType(child, requiredType);
                if (typeTest != null)
                    return typeTest;
            }
            return null;
        }

        /// <summary>
        /// Cancel was clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CancelButton_Click(object sender, EventArgs e)
        {
            // Cancel hides the dialog without validation and reports OKClicked as false.
            this.Visibility = Visibility.Hidden;
            OnInputCoverEvent(new InputCoverEventArgs(false));
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Describes an input with a typed value
    /// </summary>
    public abstract class InputDescriptor<T> : InputDescriptor
    {
        private T _Value;

        /// <summary>
        /// Constructor
        /// </summary>
        public InputDescriptor()
            : this(null)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public InputDescriptor(string label)
            : base(label)
        {
        }

        public virtual T Value
        {
            get
            {
                return _Value;
            }
            set
            {
                // Password text is kept out of the trace; every other value is written out in
                // full.
                if (this is PasswordInputDescriptor)
                    ObjectFactory.Trace().TraceInfo("Set value of " + GetType().ToString());
                else
                    ObjectFactory.Trace().TraceInfo("Set value of " + GetType().ToString() + "=" + value);
                _Value = value;
                // The Value change handler in InputCover listens for this name to trigger
                // revalidation.
                OnPropertyChanged("Value");
            }
        }
    }

    /// <summary>
    /// A string value descriptor
    /// </summary>
    public class StringInputDescriptor : InputDescriptor<string>
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public StringInputDescriptor()
            : this(null, "")
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public StringInputDescriptor(string label)
            : this(label, "")
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public StringInputDescriptor(string label, string value)
            : this(label, value, 255)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public StringInputDescriptor(string label, string value, int maxLength)
            : base(label)
        {
            // Value is assigned before MaxLength, so the trace and change notice happen while
            // MaxLength is still 0; no change notice is raised for MaxLength.
            Value = value;
            MaxLength = maxLength;
        }

        int _maxLength;

        /// <summary>
        /// The maximum length that can be entered into this field
        /// </summary>
        public int MaxLength
        {
            get { return _maxLength; }
            set { _maxLength = value; }
        }
    }

    /// <summary>
    /// An uneditable text string
    /// </summary>
    public class FixedStringDescriptor : StringInputDescriptor
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public FixedStringDescriptor(string label, string value)
            : base(label)
        {
            // Uses the default maximum length of 255, which has no effect because the fixed
            // template shows a TextBlock.
            Value = value;
        }

        /// <summary>
        /// Never accepts input
        /// </summary>
        public override bool AcceptsInput
        {
            get
            {
                return false;
            }
        }
    }

    /// <summary>
    /// An text descriptor for a password
    /// </summary>
    public class PasswordInputDescriptor : StringInputDescriptor
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public PasswordInputDescriptor()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public PasswordInputDescriptor(string label)
            : base(label)
        {
        }
    }

    /// <summary>
    /// Input descriptor for a combobox
    /// </summary>
    public class ComboInputDescriptor<T> : InputDescriptor<T>
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ComboInputDescriptor(System.Collections.Generic.IDictionary<string, T> values)
            : this(null, values)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public ComboInputDescriptor(string label, System.Collections.Generic.IDictionary<string, T> values)
            : base(label)
        {
            // Value keeps default(T) until the user picks an item, so for strings it starts as
            // null.
            Values = values;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public ComboInputDescriptor(string label, System.Collections.Generic.IDictionary<string, T> values, T value)
            : base(label)
        {
            Values = values;
            Value = value;
        }

        private System.Collections.Generic.IDictionary<string, T> _Values;

        /// <summary>
        /// The values that can be selected in the combo box
        /// </summary>
        public System.Collections.Generic.IDictionary<string, T> Values
        {
            get
            {
                return _Values;
            }
            private set
            {
                _Values = value;
            }
        }
    }

    /// <summary>
    /// Input descriptor for a checkbox
    /// </summary>
    public class CheckboxInputDescriptor : InputDescriptor<bool>
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public CheckboxInputDescriptor()
            : this(null, null, false)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public CheckboxInputDescriptor(string label, string descriptionText)
            : this(label, descriptionText, false)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public CheckboxInputDescriptor(string label, bool value)
            : this(label, null, value)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public CheckboxInputDescriptor(string label, string descriptionText, bool value)
            : base(label)
        {
            DescriptionText = descriptionText;
            Value = value;
        }

        private string _DescriptionText;
        /// <summary>
        /// Optional text that is displayed next to the checkbox
        /// </summary>
        public string DescriptionText
        {
            get { return _DescriptionText; }
            set { _DescriptionText = value; }
        }
    }

    /// <summary>
    /// The datatemplate selector for the dialogbox
    /// </summary>
    public class InputCoverDataTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Override for SelectTemplate
        /// </summary>
        /// <param name="item"></param>
        /// <param name="container"></param>
        /// <returns></returns>
        public override DataTemplate SelectTemplate(object item, System.Windows.DependencyObject container)
        {
            var control = container as FrameworkElement;
            if (control != null)
            {
                // Order matters: the derived string types must be tested before
                // StringInputDescriptor, or they would get the plain text box template.
                if (item is MultilineStringInputDescriptor)
                    return control.FindResource("MultilineStringDialogItemDataTemplate") as DataTemplate;
                if (item is PasswordInputDescriptor)
                    return control.FindResource("PasswordDialogItemDataTemplate") as DataTemplate;
                if (item is FixedStringDescriptor)
                    return control.FindResource("FixedStringItemDataTemplate") as DataTemplate;
                if (item is StringInputDescriptor)
                    return control.FindResource("StringDialogItemDataTemplate") as DataTemplate;
                // Matched by name because the type argument is open; any generic type whose name
                // starts this way gets the combo template.
                if (item.GetType().IsGenericType && item.GetType().Name.StartsWith("ComboInputDescriptor"))
                    return control.FindResource("ComboDialogItemDataTemplate") as DataTemplate;
                if (item is CheckboxInputDescriptor)
                    return control.FindResource("CheckboxDialogItemDataTemplate") as DataTemplate;
                return base.SelectTemplate(item, container);
            }
            return base.SelectTemplate(item, container);
        }
    }

    /// <summary>
    /// Event that's raised when the user has completed the dialog
    /// </summary>
    public class InputCoverEventArgs : EventArgs
    {
        private bool _okClicked;
        /// <summary>
        /// Returns whether OK was clicked
        /// </summary>
        public bool OKClicked
        {
            get { return _okClicked; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public InputCoverEventArgs(bool okClicked)
        {
            _okClicked = okClicked;
            // Handlers start out successful, so a handler that does nothing accepts the input.
            Succeeded = true;
        }


        bool _Succeeded;
        /// <summary>
        /// A property for event handlers to use to indicate that succeeded
        /// Designed so that if someone reports an exception in an event handler the
        /// dialog remains displayed
        /// </summary>
        public bool Succeeded
        {
            get { return _Succeeded; }
            set { _Succeeded = value; }
        }


        string _FailureErrorMessage;
        /// <summary>
        /// If failed - this optional piece of error text will display
        /// with the dialog when returned to the user
        /// </summary>
        public string FailureErrorMessage
        {
            get { return _FailureErrorMessage; }
            set { _FailureErrorMessage = value; }
        }
    }

    /// <summary>
    /// Attached property that marks which element in an item template receives the initial keyboard
    /// focus.
    /// </summary>
    public static class InputCoverExtension
    {
        //Boolean For whether to focus on item by default

        //DependencyProperty
        public static readonly DependencyProperty InitialFocusProperty =
            DependencyProperty.RegisterAttached("InitialFocus", typeof(bool), typeof(InputCoverExtension), new PropertyMetadata(false));

        //SetInitialFocus
        public static void SetInitialFocus(UIElement element, bool value)
        {
            element.SetValue(InitialFocusProperty, value);
        }

        //GetInitialFocus
        public static bool GetInitialFocus(UIElement element)
        {
            return (bool)element.GetValue(InitialFocusProperty);
        }
    }
}
