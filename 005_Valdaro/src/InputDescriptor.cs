using System.ComponentModel;

namespace Valdaro
{
    /// <summary>
    /// Base class for descriptors of inputs that appear in <see cref="Valdaro.InputCover"/> instances.
    /// </summary>
    public abstract class InputDescriptor : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets the key for the field. Must be unique within the input cover. May be null.
        /// </summary>
        internal string Key { get; set; }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public InputDescriptor()
            : this(null)
        {
        }

        /// <summary>
        /// Descriptor constructor.
        /// </summary>
        /// <param name="label">Text for the field's label.</param>
        public InputDescriptor(string label)
        {
            // Label is set only here, so ShowLabel is false for the parameterless constructor,
            // which passes null.
            Label = label;
            // No handler can be subscribed yet, so this only sets the error text to null without
            // raising events.
            ClearError();
        }

        /// <summary>
        /// Gets the text label for the field.
        /// </summary>
        public string Label { get; private set; }

        /// <summary>
        /// Gets a value indicating if the descriptor has a label.
        /// </summary>
        public bool ShowLabel { get { return !string.IsNullOrEmpty(Label); } }

        /// <summary>
        /// Gets a value indicating if the field accepts user input. 
        /// False fields display in a read-only state
        /// </summary>
        public virtual bool AcceptsInput { get { return true; } }

        /// <summary>
        /// Gets a value indicating if the field has an error condition.
        /// </summary>
        public bool HasError { get { return !string.IsNullOrEmpty(ErrorText); } }

        private string _ErrorText;
        /// <summary>
        /// Gets/sets a text value indicating if the field has an error condition.
        /// The label can use data binding to show the error state.
        /// </summary>
        public string ErrorText
        {
            get { return _ErrorText; }
            set
            {
                // HasError has no setter, so its change is announced here whenever ErrorText is
                // assigned. Both events fire even when the value is unchanged.
                _ErrorText = value;
                OnPropertyChanged("HasError");
                OnPropertyChanged("ErrorText");
            }
        }

        /// <summary>
        /// Clears any error states on the field.
        /// </summary>
        internal void ClearError()
        {
            // Null and empty text both mean no error, since HasError tests with IsNullOrEmpty.
            ErrorText = null;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Invokes the property changed event.
        /// </summary>
        /// <param name="propertyName"></param>
        protected void OnPropertyChanged(string propertyName)
        {
            // PropertyChanged is null while nothing is subscribed.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Descriptor for a multiline text input. This classes supports the standard string type but does not extend it.
    /// </summary>
    public class MultilineStringInputDescriptor : StringInputDescriptor
    {
        /// <summary>
        /// This type differs from StringInputDescriptor only by its type; each constructor passes
        /// its arguments unchanged to the matching base constructor.
        /// </summary>
        public MultilineStringInputDescriptor()
            : base()
        {
        }

        public MultilineStringInputDescriptor(string label)
            : base(label)
        {
        }

        public MultilineStringInputDescriptor(string label, string value)
            : base(label, value)
        {
        }

        public MultilineStringInputDescriptor(string label, string value, int maxLength)
            : base(label, value, maxLength)
        {
        }
    }
}
