// Stand-in for the drop event data of the WPF.JoshSmith drag-and-drop library, in the modified
// form Window1 uses (the dragged data is a list of items; foreign drops carry their data object).
// Written from its caller (Window1). The handler sets Effects to what it did with the drop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;

namespace WPF.JoshSmith.ServiceProviders.UI
{
	public class ProcessDropEventArgs<ItemType> : EventArgs where ItemType : class
	{
		internal ProcessDropEventArgs(IEnumerable itemsSource, IList<ItemType> dataItem, int newIndex, DragDropEffects allowedEffects)
		{
			ItemsSource = itemsSource;
			DataItem = dataItem;
			NewIndex = newIndex;
			AllowedEffects = allowedEffects;
		}

		public IEnumerable ItemsSource { get; private set; }

		/// <summary>
		/// The dragged items, in the order of the list they came from.
		/// </summary>
		public IList<ItemType> DataItem { get; private set; }

		/// <summary>
		/// The index the items are dropped at; the item count for the end of the list.
		/// </summary>
		public int NewIndex { get; private set; }

		/// <summary>
		/// The effect the user asked for: Copy or Move.
		/// </summary>
		public DragDropEffects AllowedEffects { get; private set; }

		public DragDropEffects Effects { get; set; }
	}

	public class ProcessForeignDropEventArgs<ItemType> : EventArgs where ItemType : class
	{
		internal ProcessForeignDropEventArgs(IEnumerable itemsSource, IDataObject dataObject, int index)
		{
			ItemsSource = itemsSource;
			DataObject = dataObject;
			Index = index;
		}

		public IEnumerable ItemsSource { get; private set; }

		public IDataObject DataObject { get; private set; }

		/// <summary>
		/// The index the data is dropped at; the item count for the end of the list.
		/// </summary>
		public int Index { get; private set; }

		public DragDropEffects Effects { get; set; }
	}
}
