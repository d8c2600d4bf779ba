/*
 * Routes error text to the main window, which must implement IApplicationErrorHandler; otherwise
 * the call fails.
 */
using System.Windows;

namespace Valdaro.Utils
{
    public class ApplicationErrorHandler
    {
        public static void ShowError(string text)
        {
            (Application.Current.MainWindow as IApplicationErrorHandler).ShowError(text);
        }
    }
}
