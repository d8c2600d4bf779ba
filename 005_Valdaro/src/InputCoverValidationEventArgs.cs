using System;

namespace Valdaro
{
    /// <summary>
    /// Data bundle for InputCover validation events.
    /// </summary>
    public class InputCoverValidationEventArgs : EventArgs
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public InputCoverValidationEventArgs()
            : this(true)
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="updatesPermitted"></param>
        public InputCoverValidationEventArgs(bool updatesPermitted)
        {
            // Data starts out valid; a handler reports invalid data by setting IsValid to false
            // and, optionally, ValidationErrorText.
            IsValid = true;
            // Fixed for the life of the args; the parameterless constructor passes true.
            UpdatesPermitted = updatesPermitted;
        }

        /// <summary>
        /// Gets a value indicating if updates are permitted on the cover.
        /// </summary>
        public bool UpdatesPermitted { get; private set; }

        /// <summary>
        /// Gets/sets a value indicating if the input data is valid.
        /// </summary>
        public bool IsValid { get; set; }

        /// <summary>
        /// Gets/sets a text indicating details of the reason for invalidity. Only meaningful if <see cref="IsValid"/> is false.
        /// </summary>
        public string ValidationErrorText { get; set; }
    }
}
