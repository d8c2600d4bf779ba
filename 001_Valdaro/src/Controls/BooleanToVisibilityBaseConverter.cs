/*
 * Maps a bool to a Visibility for bindings. A value equal to VisibleValue gives Visible; any other
 * value gives the Visibility named by the parameter, or Hidden by default. ConvertBack reverses
 * the mapping so two-way bindings work. The two subclasses choose whether true or false counts as
 * visible.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace Valdaro.Controls
{
    [ValueConversion(typeof(bool), typeof(Visibility))]
    abstract public class BooleanToVisibilityBaseConverter : IValueConverter
    {
        abstract protected bool VisibleValue { get; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value is unboxed directly, so it must be a bool; null or another type makes this
            // cast throw.
            if ((bool)value == this.VisibleValue)
            {
                return Visibility.Visible;
            }
            else
            {
                try
                {
                    if (parameter != null)
                    {
                        // The name is matched case-insensitively, so "collapsed" gives Collapsed.
                        // A non-string parameter becomes null, and that or an unknown name throws,
                        // which falls through to Hidden below.
                        return Enum.Parse(typeof(Visibility), parameter as string, true);
                    }
                    else
                    {
                        return Visibility.Hidden;
                    }
                }
                catch (Exception)
                {
                    return Visibility.Hidden;
                }
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything not Visible, including Hidden, Collapsed or an unknown value, maps back to
            // the non-visible bool. For example, in the false variant Collapsed gives true.
            switch ((Visibility)value)
            {
                case Visibility.Hidden:
                case Visibility.Collapsed:
                    return !this.VisibleValue;
                case Visibility.Visible:
                    return this.VisibleValue;
                default:
                    return !this.VisibleValue;
            }//end-switch
        }
    }//end-class

    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class BooleanToVisibilityConverter : BooleanToVisibilityBaseConverter
    {
        protected override bool VisibleValue
        {
            get { return true; }
        }
    }//end-class

    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class BooleanFalseToVisibilityConverter : BooleanToVisibilityBaseConverter
    {
        protected override bool VisibleValue
        {
            get { return false; }
        }
    }//end-class
}//end-namespace
