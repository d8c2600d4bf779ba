/*
 * Picks a style for context-menu entries by item type: MenuItem and Separator items get the styles
 * named by MenuItemStyleName and SeparatorStyleName, and any other item falls back to the base
 * selector. A name is looked up first in the main window's resources, then in the application's.
 * Each dictionary is checked directly and then through its merged dictionaries, depth first in
 * collection order. The first non-null hit wins, and a miss everywhere yields a null style.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace Valdaro
{
    /// <summary>
    /// StyleSelector si means by which different style can be applied to the MenuItems used in the
    /// right-click context menu and directory menu.
    /// </summary>
    public class MenuItemStyleSelector : StyleSelector
    {
        private string _menuItemStyleName;

        public string MenuItemStyleName
        {
            get => _menuItemStyleName;

            set => _menuItemStyleName = value;
        }

        private string _separatorStyleName;

        public string SeparatorStyleName
        {
            get => _separatorStyleName;

            set => _separatorStyleName = value;
        }

        public override Style SelectStyle(object item, DependencyObject container)
        {
            if (typeof (MenuItem).IsInstanceOfType(item))
                return FindResource(MenuItemStyleName) as Style;
            if (typeof (Separator).IsInstanceOfType(item))
                return FindResource(SeparatorStyleName) as Style;

            // Reached for items that are neither MenuItem nor Separator.
            return base.SelectStyle(item, container);
        }

        private object FindResource(string resourceName) =>
            FindResource(resourceName, Application.Current.MainWindow.Resources) ??
            FindResource(resourceName, Application.Current.Resources);

        /// <summary>
        /// Recursion ends at dictionaries whose MergedDictionaries collection is empty.
        /// </summary>
        private object FindResource(string resourceName, ResourceDictionary dict) =>
            dict[resourceName] ??
            FindResource(resourceName, dict.MergedDictionaries);

        /// <summary>
        /// Returns the first match found while walking the dictionaries in order, so an earlier
        /// merged dictionary shadows a later one with the same key.
        /// </summary>
        private object FindResource(string resourceName, Collection<ResourceDictionary> dicts)
        {
            object retVal;

            foreach (ResourceDictionary dict in dicts)
            {
                retVal = FindResource(resourceName, dict);
                if (retVal != null)
                    return retVal;
            }

            return null;
        }
    }
}
