/*
 * Multi-binding converters that turn a set of bound values into a double. Every bool among the
 * values is ANDed together. When the result equals the subclass's VisibleValue, the string
 * parameter is parsed as the output; otherwise the output is 0. The two subclasses fix
 * VisibleValue to true or to false.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace Valdaro.Controls
{
    abstract public class BooleanMultiValueToDoubleBaseConverter : IMultiValueConverter
    {
        abstract protected bool VisibleValue { get; }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Starts true, so an empty array or one holding no bools counts as true; non-bool
            // entries are skipped rather than failing.
            bool visible = true;

            foreach (var value in values)
            {
                if (value is bool)
                {
                    visible &= (bool)value;
                }
            }

            if (visible == this.VisibleValue)
            {
                double i;
                // A non-string parameter becomes null and fails the parse, giving 0. For example,
                // values {true, true} with parameter "12.5" give 12.5 in the true variant and 0 in
                // the false variant.
                if (double.TryParse(parameter as string, out i))
                {
                    return i;
                }
                else
                {
                    return 0d;
                }
            }
            else
            {
                return 0d;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Conversion is one-way only; a binding that writes back reaches this throw.
            throw new NotImplementedException();
        }
    }//end-class

    public class BooleanMultiValueToDoubleConverter : BooleanMultiValueToDoubleBaseConverter
    {
        protected override bool VisibleValue
        {
            get { return true; }
        }
    }//end-class

    public class BooleanMultiValueFalseToDoubleConverter : BooleanMultiValueToDoubleBaseConverter
    {
        protected override bool VisibleValue
        {
            get { return false; }
        }
    }//end-class
}//end-namespace
