/*
 * Binding converter that passes a bound value through only when it is an IList and yields null for
 * anything else; converting back is not supported and any call throws.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;
using System.Collections;

namespace Valdaro
{
    [ValueConversion(typeof(IList), typeof(IEnumerable))]
    class CollectionViewFactoryConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (value as IList);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new Exception("The method or operation is not implemented.");
        }



        #endregion
    }
}
