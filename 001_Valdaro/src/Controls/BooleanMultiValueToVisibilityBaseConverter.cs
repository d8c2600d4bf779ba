/*
 * Combines the bound values of a multi-binding into one boolean and maps it to a WPF Visibility.
 * Subclasses choose which boolean shows the element and may switch the combination from AND to OR.
 * Values that are not bool are skipped. A mismatching result becomes the Visibility named by the
 * converter parameter, or Hidden.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace Valdaro.Controls
{
    public abstract class BooleanMultiValueToVisibilityBaseConverter : IMultiValueConverter
    {
        /// <summary>
        /// Subclasses state whether a true or a false combined result makes the element Visible.
        /// </summary>
        protected abstract bool VisibleValue { get; }

        protected enum OperationType { AndOperation, OrOperation };

        protected virtual OperationType Operation
        {
            get { return OperationType.AndOperation; }
        }

        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            bool result;
            switch (Operation)
            {
                case OperationType.AndOperation:
                    // AND starts at true, so an empty array or one with no bools yields true;
                    // {true, "x", false} yields false.
                    result = true;
                    foreach (object value in values)
                    {
                        if (value is bool)
                        {
                            result = result && (bool)value;
                        }
                    }

                    break;

                case OperationType.OrOperation:
                    // OR starts at false, so an empty array or one with no bools yields false.
                    result = false;
                    foreach (object value in values)
                    {
                        if (value is bool)
                        {
                            result = result || (bool)value;
                        }
                    }
                    break;
                default:
                    result = false;
                    break;
            }

            // With VisibleValue false, a combined false gives Visible.
            if (result == VisibleValue)
            {
                return Visibility.Visible;
            }
            try
            {
                if (parameter != null)
                {
                    // The parse ignores case, so "collapsed" gives Collapsed. A non-string
                    // parameter or an unknown name throws and falls to the catch below.
                    return Enum.Parse(typeof(Visibility), parameter as string, true);
                }
                return Visibility.Hidden;
            }
            catch (Exception)
            {
                return Visibility.Hidden;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // The converter is one-way.
            throw new NotSupportedException();
        }

        #endregion
    }
}
