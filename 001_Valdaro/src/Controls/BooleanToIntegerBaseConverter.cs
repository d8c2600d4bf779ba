using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace Valdaro.Controls
{
    /// <summary>
    /// When the bound bool equals SetValue, it returns the parameter as an int, otherwise 0.
    /// </summary>
    [ValueConversion(typeof(bool), typeof(int))]
    abstract public class BooleanToIntegerBaseConverter : IValueConverter
    {
        abstract protected bool SetValue { get; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool && (bool)value == this.SetValue)
            {
                int i;
                // A missing, decimal or out-of-range parameter gives 0, as in the multi-value
                // converters.
                if (int.TryParse(parameter as string, out i))
                {
                    return i;
                }
            }

            return 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }//end-class
}//end-namespace
