namespace Valdaro.Utils
{
    /// <summary>
    /// The main window shows errors that ApplicationErrorHandler passes on.
    /// </summary>
    public interface IApplicationErrorHandler
    {
        void ShowError(string text);
    }
}
