/*
 * Maps a cue type to its small icon by looking up Image elements named microImage, microVideo and
 * microURL in the application main window's resources and returning their Source.
 */
using System;
using System.Windows.Data;
using Valdaro.CuesNew;
using System.Windows;
using System.Windows.Media;

namespace Valdaro
{
    [ValueConversion(typeof(CueType), typeof(ImageSource))]
    public class CueTypeToMicroImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            System.Windows.Controls.Image img = null;
            switch ((CueType)value)
            {
                case CueType.Image: img = Application.Current.MainWindow.Resources["microImage"] as System.Windows.Controls.Image; break;
                case CueType.Movie: img = Application.Current.MainWindow.Resources["microVideo"] as System.Windows.Controls.Image; break;
                case CueType.URL: img = Application.Current.MainWindow.Resources["microURL"] as System.Windows.Controls.Image; break;
            }
            // Any other cue type, or a resource that is missing or is not an Image, yields null.
            if (img != null)
                return img.Source;
            return null;
        }

        /// <summary>
        /// The conversion is one-way; binding back throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) { throw new NotSupportedException(); }
    }
}
