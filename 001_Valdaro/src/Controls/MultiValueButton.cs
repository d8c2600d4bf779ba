using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Valdaro.Controls
{
    /// <summary>
    /// A button whose Value steps to the next entry of Values on each click, after the last back
    /// to the first; a Value not in Values steps to the first. Value binds two-way by default, so
    /// with Values holding the values of a bool or enum property, each click sets that property.
    /// The step is made before the Click handlers run.
    /// </summary>
    public class MultiValueButton : Button
    {
        public static readonly DependencyProperty ValueProperty
            = DependencyProperty.Register("Value", typeof(object), typeof(MultiValueButton),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty ValuesProperty
            = DependencyProperty.Register("Values", typeof(IList), typeof(MultiValueButton),
            new PropertyMetadata(null));

        public MultiValueButton()
        {
            // Each button gets its own list, which XAML property elements add to.
            Values = new List<object>();
        }

        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public IList Values
        {
            get { return (IList)GetValue(ValuesProperty); }
            set { SetValue(ValuesProperty, value); }
        }

        protected override void OnClick()
        {
            if (Values != null && Values.Count > 0)
            {
                // IndexOf compares with Equals, so a boxed bool or enum from a binding matches.
                Value = Values[(Values.IndexOf(Value) + 1) % Values.Count];
            }

            base.OnClick();
        }
    }//end-class
}//end-namespace
