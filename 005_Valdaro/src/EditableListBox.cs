using System.Windows;
using System.Windows.Controls;

namespace Valdaro
{
	/// <summary>
	/// A list box whose items can be renamed in place: setting an item container's IsEditing
	/// shows an editor for its name (see EditableListBoxItem).
	/// </summary>
	public class EditableListBox : ListBox
	{
		protected override DependencyObject GetContainerForItemOverride()
		{
			return new EditableListBoxItem();
		}

		protected override bool IsItemItsOwnContainerOverride(object item)
		{
			return item is EditableListBoxItem;
		}

		/// <summary>
		/// True while one of the items is being renamed.
		/// </summary>
		public bool IsEditing()
		{
			foreach (object item in Items)
			{
				EditableListBoxItem container = ItemContainerGenerator.ContainerFromItem(item) as EditableListBoxItem;
				if (container != null && container.IsEditing)
					return true;
			}
			return false;
		}
	}
}
