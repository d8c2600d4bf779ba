/*
 * Converts a System.Drawing.Color into an eight-digit hexadecimal ARGB string for WPF binding, and
 * parses such a string back into a Color.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace DalsaZo.Licensing.UI
{
    [ValueConversion(typeof(System.Drawing.Color), typeof(string))]
    public class ColorToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Opaque red, for example, gives ToArgb 0xFFFF0000 and formats as "FFFF0000". X8 pads
            // smaller values to eight digits.
            return (((System.Drawing.Color)value).ToArgb().ToString("X8"));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string str = value.ToString();
            int intColor;

            // Under AllowHexSpecifier, "FFFF0000" parses to a negative int that FromArgb turns
            // back into the same color. A string that fails to parse, such as one with a "0x"
            // prefix, is returned unchanged.
            if (Int32.TryParse(str, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out intColor))
            {
                return (System.Drawing.Color.FromArgb(intColor));
            }

            return (value);
        }
    }
}
