using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Valdaro.ApplicationFramework;
using Valdaro.CuesNew;
using Valdaro.Utils;

namespace Valdaro
{
	/// <summary>
	/// An item of an EditableListBox. While IsEditing is set the item shows a text box with the
	/// name of its cue list; Return or leaving the box renames the cue list, Escape keeps the old
	/// name.
	/// </summary>
	public class EditableListBoxItem : ListBoxItem
	{
		public static readonly DependencyProperty IsEditingProperty =
			DependencyProperty.Register("IsEditing", typeof(bool), typeof(EditableListBoxItem), new UIPropertyMetadata(false, OnIsEditingChanged));

		public bool IsEditing
		{
			get { return (bool)GetValue(IsEditingProperty); }
			set { SetValue(IsEditingProperty, value); }
		}

		private static void OnIsEditingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			EditableListBoxItem item = d as EditableListBoxItem;
			if ((bool)e.NewValue)
				item.ShowEditor();
			else
				item.ClearValue(ContentTemplateProperty);
		}

		/// <summary>
		/// The editor is a template of its own, which takes the place of the list's display
		/// template until editing ends.
		/// </summary>
		private void ShowEditor()
		{
			ICuelist cuelist = Content as ICuelist;
			FrameworkElementFactory editor = new FrameworkElementFactory(typeof(TextBox));
			editor.SetValue(TextBox.TextProperty, cuelist != null ? cuelist.Name : "");
			editor.AddHandler(FrameworkElement.LoadedEvent, new RoutedEventHandler(Editor_Loaded));
			editor.AddHandler(UIElement.KeyDownEvent, new KeyEventHandler(Editor_KeyDown));
			editor.AddHandler(UIElement.LostKeyboardFocusEvent, new KeyboardFocusChangedEventHandler(Editor_LostKeyboardFocus));
			ContentTemplate = new DataTemplate() { VisualTree = editor };
		}

		private void Editor_Loaded(object sender, RoutedEventArgs e)
		{
			TextBox editor = sender as TextBox;
			editor.SelectAll();
			Keyboard.Focus(editor);
		}

		private void Editor_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				Rename((sender as TextBox).Text);
				e.Handled = true;
			}
			else if (e.Key == Key.Escape)
			{
				IsEditing = false;
				e.Handled = true;
			}
		}

		private void Editor_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			if (IsEditing)
				Rename((sender as TextBox).Text);
		}

		/// <summary>
		/// Editing ends first, so the focus loss that removing the editor causes renames nothing
		/// again. A blank or unchanged name leaves the cue list as it is.
		/// </summary>
		private void Rename(string newName)
		{
			IsEditing = false;
			ICuelist cuelist = Content as ICuelist;
			newName = newName.Trim();
			if (cuelist == null || newName.Length == 0 || newName == cuelist.Name)
				return;
			try
			{
				cuelist.Rename(newName);
			}
			catch (PlaylistRenameFailedException)
			{
				ApplicationErrorHandler.ShowError(ObjectFactory.AppResources.GetString("Catalog_Errors_RenameFailed"));
			}
		}
	}
}
