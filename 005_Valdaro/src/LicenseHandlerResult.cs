namespace Valdaro
{
    /// <summary>
    /// Result container for license conversion process.
    /// </summary>
    public class LicenseHandlerResult
    {
        /// <summary>
        /// Indicates whether the conversion process completed successfully.
        /// </summary>
        public bool IsConversionSuccessful { get; internal set; }

        /// <summary>
        /// Optional message about the conversion (e.g., failure or instructions).
        /// </summary>
        public string Message { get; internal set; }
    }
}
