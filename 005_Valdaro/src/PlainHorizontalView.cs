/*
 * A horizontal PlainView whose default style is looked up by a ComponentResourceKey built from its
 * runtime type.
 */
using System.Windows;
using System.Windows.Controls;

namespace Valdaro
{
    public class PlainHorizontalView : PlainView
    {
        protected override object DefaultStyleKey
        {
            get { return new ComponentResourceKey(this.GetType(), "myPlainHorizontalViewDSK"); }
        }

    }
}
