using System.Windows.Controls;

namespace Valdaro
{
    /// <summary>
    /// A plain list view mode; its subclasses give the style key that lays out the items.
    /// </summary>
    public class PlainView : ViewBase
    {
    }
}
