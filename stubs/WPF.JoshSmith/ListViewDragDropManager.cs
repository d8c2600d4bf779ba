// Stand-in for the ListViewDragDropManager of the WPF.JoshSmith drag-and-drop library, in the
// modified form Window1 uses: it drags the selected items of a ListView together as a list, hands
// a drop inside the list to ProcessDrop with the index it lands at, and hands a drop of data in a
// permitted foreign format to ProcessForeignDrop. Written from its callers (Window1, and
// CuelistCatalogListBox, which takes the dragged list under DragFormat).
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WPF.JoshSmith.ServiceProviders.UI
{
	public class ListViewDragDropManager<ItemType> where ItemType : class
	{
		/// <summary>
		/// The format the dragged List&lt;ItemType&gt; travels under.
		/// </summary>
		public const string DragFormat = "Valdaro.InternalDrag";

		private ListView listView;
		private List<string> permittedForeignDrops = new List<string>();
		private Point? dragStart;
		private List<ItemType> draggedItems;

		public ListViewDragDropManager(ListView listView)
		{
			this.listView = listView;
			listView.AllowDrop = true;
			listView.PreviewMouseLeftButtonDown += ListView_PreviewMouseLeftButtonDown;
			listView.PreviewMouseMove += ListView_PreviewMouseMove;
			listView.DragOver += ListView_DragOver;
			listView.Drop += ListView_Drop;
		}

		/// <summary>
		/// When set, a drop on the lower half of an item lands after it rather than before it.
		/// </summary>
		public bool InterpolateItems { get; set; }

		public event EventHandler<ProcessDropEventArgs<ItemType>> ProcessDrop;
		public event EventHandler<ProcessForeignDropEventArgs<ItemType>> ProcessForeignDrop;

		public void AddPermittedForeignDrop(string format)
		{
			permittedForeignDrops.Add(format);
		}

		private void ListView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// A drag can start only from an item, not from a scroll bar or the empty area.
			if (ItemsControl.ContainerFromElement(listView, e.OriginalSource as DependencyObject) is ListViewItem)
				dragStart = e.GetPosition(listView);
			else
				dragStart = null;
		}

		private void ListView_PreviewMouseMove(object sender, MouseEventArgs e)
		{
			if (dragStart == null || e.LeftButton != MouseButtonState.Pressed)
				return;
			Vector moved = e.GetPosition(listView) - dragStart.Value;
			if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance
				&& Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
				return;
			dragStart = null;

			// The selected items are dragged in the order of the list.
			List<ItemType> items = new List<ItemType>();
			foreach (object item in listView.Items)
			{
				if (item is ItemType && listView.SelectedItems.Contains(item))
					items.Add(item as ItemType);
			}
			if (items.Count == 0)
				return;

			draggedItems = items;
			try
			{
				DragDrop.DoDragDrop(listView, new DataObject(DragFormat, items), DragDropEffects.Move | DragDropEffects.Copy);
			}
			finally
			{
				draggedItems = null;
			}
		}

		/// <summary>
		/// Items dragged from this list are copied while Ctrl is held and moved otherwise; foreign
		/// data is copied when it comes in a permitted format.
		/// </summary>
		private DragDropEffects DropEffect(DragEventArgs e)
		{
			if (draggedItems != null && e.Data.GetDataPresent(DragFormat))
				return ((e.KeyStates & DragDropKeyStates.ControlKey) != 0 ? DragDropEffects.Copy : DragDropEffects.Move) & e.AllowedEffects;
			foreach (string format in permittedForeignDrops)
			{
				if (e.Data.GetDataPresent(format, true))
					return DragDropEffects.Copy & e.AllowedEffects;
			}
			return DragDropEffects.None;
		}

		/// <summary>
		/// The index of the item the pointer is over, or the end of the list when it is over none.
		/// </summary>
		private int DropIndex(DragEventArgs e)
		{
			ListViewItem container = ItemsControl.ContainerFromElement(listView, e.OriginalSource as DependencyObject) as ListViewItem;
			if (container == null)
				return listView.Items.Count;
			int index = listView.ItemContainerGenerator.IndexFromContainer(container);
			if (InterpolateItems && e.GetPosition(container).Y > container.ActualHeight / 2)
				index++;
			return index;
		}

		private void ListView_DragOver(object sender, DragEventArgs e)
		{
			e.Effects = DropEffect(e);
			e.Handled = true;
		}

		private void ListView_Drop(object sender, DragEventArgs e)
		{
			DragDropEffects effect = DropEffect(e);
			e.Effects = DragDropEffects.None;
			e.Handled = true;
			if (effect == DragDropEffects.None)
				return;

			if (draggedItems != null && e.Data.GetDataPresent(DragFormat))
			{
				ProcessDropEventArgs<ItemType> args = new ProcessDropEventArgs<ItemType>(listView.ItemsSource, draggedItems, DropIndex(e), effect);
				if (ProcessDrop != null)
					ProcessDrop(this, args);
				e.Effects = args.Effects;
			}
			else
			{
				ProcessForeignDropEventArgs<ItemType> args = new ProcessForeignDropEventArgs<ItemType>(listView.ItemsSource, e.Data, DropIndex(e));
				if (ProcessForeignDrop != null)
					ProcessForeignDrop(this, args);
				e.Effects = args.Effects;
			}
		}
	}
}
