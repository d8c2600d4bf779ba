/*
 * Shows a catalog's playlists as an editable WPF list and carries out the catalog commands on
 * them: new, rename, copy, import, delete, export and upload. Each command is bound twice, once
 * acting on the command parameter and once on the selected item, with a CanExecute handler that
 * checks the box has a bound collection and, for most commands, that the main window is not a
 * viewer. Drops, copies and deletes take the catalog's database lock and release it in a finally
 * block. Import, export and upload run as background tasks whose callbacks report status. Delete
 * and upload go through the main window's shared response and input covers, whose handlers are
 * attached per use and detached on the first response.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Valdaro.Controls;
using System.Collections.Generic;
using System;
using Valdaro.Utils;
using Valdaro.CuesNew;
using Valdaro.ApplicationFramework;
using Valdaro.MyValdaro;

namespace Valdaro
{
	/// <summary>
	/// A control that lists cue playlists from a given collection.
	/// </summary>
	public class CuelistCatalogListBox : EditableListBox
	{
		#region Private variables
		/// <summary>
		/// Read once in the constructor; the drag-over handler asks it whether playlist drops are
		/// turned off by configuration.
		/// </summary>
		private Valdaro.Interfaces.ISystemConfigurator _configurator;

		// Whether or not to suppress the selection change event.
		private bool suppressSelectionChanged;

		// These buttons are used for deleting playlists.
		private List<ResponseCover.ButtonSpec> DeleteButtons = new List<ResponseCover.ButtonSpec>();
		#endregion

		#region Initiaisation
		/// <summary>
		/// Create a new instance of the control.
		/// </summary>
		public CuelistCatalogListBox()
		{
			// Add commands that this control responds to.
			CommandBindings.Add(new CommandBinding(ValdaroCommands.NewCmd, NewCmdExecuted, NewCmdCanExecute));
			// Each command has a Parameter form, which acts on the playlist passed as the command
			// parameter, and a Selected form, which acts on the list's SelectedItem; both forms of
			// a command share the same worker method.
			CommandBindings.Add(new CommandBinding(ValdaroCommands.RenameParameterCmd, RenameParameterCmdExecuted, RenameParameterCanExecute));
			CommandBindings.Add(new CommandBinding(ValdaroCommands.RenameSelectedCmd, RenameSelectedCmdExecuted, RenameSelectedCanExecute));
			CommandBindings.Add(new CommandBinding(ValdaroCommands.CopyParameterCmd, CopyParameterCmdExecuted, CopyParameterCanExecute));
			CommandBindings.Add(new CommandBinding(ValdaroCommands.CopySelectedCmd, CopySelectedCmdExecuted, CopySelectedCanExecute));
			// Import and delete check only that a collection is bound (and, for delete, that a
			// playlist is given), without the viewer test the other CanExecute handlers apply.
			CommandBindings.Add(new CommandBinding(ValdaroCommands.ImportCmd, ImportCmdExecuted, CatalogValid));
			CommandBindings.Add(new CommandBinding(ValdaroCommands.DeleteParameterCmd, DeleteParameterCmdExecuted, ParameterCuelistValid));
			CommandBindings.Add(new CommandBinding(ValdaroCommands.DeleteSelectedCmd, DeleteSelectedCmdExecuted, SelectedCuelistValid));
			CommandBindings.Add(new CommandBinding(ValdaroCommands.ExportParameterCmd, ExportParameterCmdExecuted, ExportParameterCanExecute));
			CommandBindings.Add(new CommandBinding(ValdaroCommands.ExportSelectedCmd, ExportSelectedCmdExecuted, ExportSelectedCanExecute));
			CommandBindings.Add(new CommandBinding(ValdaroCommands.UploadParameterCmd, UploadParameterCmdExecuted, UploadParameterCanExecute));
			CommandBindings.Add(new CommandBinding(ValdaroCommands.UploadSelectedCmd, UploadSelectedCmdExecuted, UploadSelectedCanExecute));

			// Initialise the buttons for the playlist deletion warning cover.
			DeleteButtons.Add(new ResponseCover.ButtonSpec(
				ObjectFactory.AppResources.GetString("Catalog_DeleteWarning_Delete"),
				"Delete",
				ObjectFactory.AppResources.GetString("Catalog_DeleteWarningTooltip_Delete"),
				false));
			// The second argument of each ButtonSpec ("Delete", "Cancel") is the name
			// cover_ResponseClick receives as ButtonName; only "Delete" removes playlists, so the
			// two strings must stay in step.
			DeleteButtons.Add(new ResponseCover.ButtonSpec(
				ObjectFactory.AppResources.GetString("Catalog_DeleteWarning_Cancel"),
				"Cancel",
				ObjectFactory.AppResources.GetString("Catalog_DeleteWarningTooltip_Cancel"),
				true));

			// Preview (tunnelling) events let this control handle drags before its items do, and
			// both handlers mark the event handled.
			this.PreviewDragOver += new DragEventHandler(CuelistCatalogListBox_DragOver);
			this.PreviewDrop += new DragEventHandler(CuelistCatalogListBox_PreviewDrop);

			_configurator = ObjectFactory.SystemConfigurator();
		}
		#endregion

		#region Properties
		/// <summary>
		/// Get the main window.
		/// </summary>
		private Window1 MainWindow
		{
			// Yields null when the application's main window is of another type.
			get { return Application.Current.MainWindow as Window1; }
		}

		/// <summary>
		/// Get the underlying playlist catalog.
		/// </summary>
		private ICuelistCatalog Catalog
		{
			// Null when no items source is bound; otherwise the catalog behind the bound
			// CuelistCollection.
			get
			{
				if (this.ItemsSource != null)
				{
					return (this.ItemsSource as CuelistCollection).Catalog;
				}
				return null;
			}
		}

		/// <summary>
		/// Moves the CollectionChanged subscription from the old collection to the new one, so only
		/// the currently bound collection can trigger the auto-select in
		/// newCollection_CollectionChanged and the old collection stops calling into this control.
		/// </summary>
		protected override void OnItemsSourceChanged(System.Collections.IEnumerable oldValue, System.Collections.IEnumerable newValue)
		{
			base.OnItemsSourceChanged(oldValue, newValue);
			if (oldValue != null)
			{
				CuelistCollection oldCollection = oldValue as CuelistCollection;
				oldCollection.CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(newCollection_CollectionChanged);
			}
			if (newValue != null)
			{
				CuelistCollection newCollection = newValue as CuelistCollection;
				newCollection.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(newCollection_CollectionChanged);
			}
		}

		/// <summary>
		/// Gets or sets whether to suppress the SelectionChanged event.
		/// </summary>
		protected bool SuppressSelectionChanged
		{
			get { return suppressSelectionChanged; }
			set { suppressSelectionChanged = value; }
		}
		/// <summary>
		/// While SuppressSelectionChanged is true the base call is skipped, so no SelectionChanged
		/// event is raised; cover_ResponseClick uses this to fold the changes caused by deleting
		/// playlists into one event raised afterwards.
		/// </summary>
		protected override void OnSelectionChanged(SelectionChangedEventArgs e)
		{
			if (!SuppressSelectionChanged)
			{
				base.OnSelectionChanged(e);
			}
		}
		#endregion

		#region Event handlers
		/// <summary>
		/// Selects the first playlist only when an Add leaves the collection with exactly one item,
		/// meaning it was empty before; e.g. adding to an empty catalog selects index 0, while
		/// adding a second playlist leaves the selection alone. Other actions are ignored.
		/// </summary>
		private void newCollection_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			// If we are currently empty, then select the first item to come into the collection.
			System.Collections.Specialized.NotifyCollectionChangedAction action;
			action = e.Action;
			CuelistCollection coll = sender as CuelistCollection;
			if (action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
			{
				if (coll.Count == 1)
				{
					this.SelectedIndex = 0;
				}
			}
		}
		#endregion

		#region Support for drag/drop playlist editing
		/// <summary>
		/// Allows only copy drops. Handled is set first and Effects starts as None, so when the
		/// NoPlaylistDrop feature is on or the source does not offer Copy, the cursor shows that no
		/// drop is possible.
		/// </summary>
		private void CuelistCatalogListBox_DragOver(object sender, DragEventArgs e)
		{
			e.Handled = true;
			e.Effects = DragDropEffects.None;

			// don't set effects
			if (_configurator.HasFeature(Valdaro.Interfaces.ConfigurationFeatures.NoPlaylistDrop))
			{
				return;
			}

			if ((e.AllowedEffects & DragDropEffects.Copy) == DragDropEffects.Copy)
				e.Effects = DragDropEffects.Copy;
			else
				e.Effects = DragDropEffects.None;

			if (e.Effects == DragDropEffects.None) return;

			ListBoxItem listBoxItem;
			// Selects the item under the mouse so the user sees which playlist the drop will go
			// to; an item already selected is passed over, and the loop stops after the first item
			// whose selection it changes.
			foreach (object item in this.Items)
			{
				listBoxItem = this.GetListBoxItem(item);
				if (this.IsMouseOver(listBoxItem))
				{
					// Make sure the item under the cursor is selected.
					if (this.SelectedItem != item)
					{
						this.SelectedItem = item;
						break;
					}
				}
			}
		}
		/// <summary>
		/// Finds the playlist under the mouse and, holding the database lock, adds the dropped data
		/// to it: an internal list of cues is pasted, dropped files are appended as file cues, and
		/// text or a link is appended as a URL cue. The formats are tried in that order and only
		/// the first one present is used.
		/// </summary>
		private void CuelistCatalogListBox_PreviewDrop(object sender, DragEventArgs e)
		{
			e.Handled = true;
			e.Effects = DragDropEffects.None;

			// Try to find out the playlist we're dropping on to.
			ICuelist targetPlaylist = null;
			ListBoxItem listBoxItem;
			foreach (object item in this.Items)
			{
				listBoxItem = this.GetListBoxItem(item);
				if (this.IsMouseOver(listBoxItem))
				{
					targetPlaylist = listBoxItem.Content as ICuelist;
					break;
				}
			}

			// Nothing is added, and the effect stays None, when the drop lands outside every item
			// or the source does not allow Copy.
			if ((targetPlaylist != null) && ((e.AllowedEffects & DragDropEffects.Copy) == DragDropEffects.Copy))
			{
				bool locked = false;
				try
				{
					// If the lock is refused the method returns from inside the try, and the
					// finally below unlocks only a lock that was taken.
					if (!Catalog.LockDatabase())
					{
						ApplicationErrorHandler.ShowError(ObjectFactory.AppResources.GetString("Application_Busy"));
						return;
					}
					locked = true;
					// Copy is reported as soon as the lock is held; the error branches below for
					// cues and files set None again so the source sees the drop as failed.
					e.Effects = DragDropEffects.Copy;
					if (e.Data.GetDataPresent("Valdaro.InternalDrag"))
					{
						List<ICue> dragCues = e.Data.GetData("Valdaro.InternalDrag") as List<ICue>;
						if (dragCues != null)
						{
							foreach (ICue dragCue in dragCues)
							{
								try
								{
									// Cues are pasted in list order with a null first argument;
									// the first failure stops the loop, leaving cues pasted before
									// it in place and skipping the rest.
									targetPlaylist.PasteCue(null, dragCue);
								}
								catch (PlaylistCueMoveFailedException)
								{
									ApplicationErrorHandler.ShowError(ObjectFactory.AppResources.GetString("Playlist_Errors_MoveCueFailed"));
									e.Effects = DragDropEffects.None;
									break;
								}
							}
						}
					}
					else if (e.Data.GetDataPresent(DataFormats.FileDrop, true))
					{
						String[] fileDropTargets = e.Data.GetData(DataFormats.FileDrop, true) as string[];
						// Files are appended one by one; a missing file or a failed insert shows
						// an error and stops the loop, so files before it stay appended and files
						// after it are skipped.
						foreach (string filenameTarget in fileDropTargets)
						{
							try
							{
								
								targetPlaylist.AppendFileCue(filenameTarget);
							}
							catch (System.IO.FileNotFoundException fnEx)
							{
								ApplicationErrorHandler.ShowError(String.Format(ObjectFactory.AppResources.GetString("Playlist_Errors_FileNotFound"), fnEx.FileName));
								e.Effects = DragDropEffects.None;
								break;
							}
							catch (PlaylistCueInsertAppendFailedException)
							{
								ApplicationErrorHandler.ShowError(ObjectFactory.AppResources.GetString("Playlist_Errors_InsertCueFailed"));
								e.Effects = DragDropEffects.None;
								break;
							}
						}
					}
					else if ((e.Data.GetDataPresent("UniformResourceLocator", true)) || (e.Data.GetDataPresent(DataFormats.Text, true)))
					{
						// The text is always read from the Text format even when only the link
						// format was offered, and is then empty and refused as a bad link; the
						// result is trimmed before validation.
						String textTarget = (e.Data.GetData(DataFormats.Text) as string ?? "").Trim();
						// An empty string or one that RegexTester.IsValidURI rejects shows the
						// bad-link error without touching the playlist. Errors in this branch
						// leave the effect as Copy.
						if ((textTarget.Length > 0) && Valdaro.Utils.RegexTester.IsValidURI(textTarget))
						{
							try
							{
								targetPlaylist.AppendURLCue(textTarget);
							}
							catch (UriFormatException)
							{
								// This should never really happen, since we check the format above - but we
								// check it anyway just in case.
								ApplicationErrorHandler.ShowError(ObjectFactory.AppResources.GetString("Playlist_Errors_BadURI"));
							}
							catch (PlaylistCueInsertAppendFailedException)
							{
								ApplicationErrorHandler.ShowError(ObjectFactory.AppResources.GetString("Playlist_Errors_InsertCueFailed"));
							}
						}
						else
						{
							ApplicationErrorHandler.ShowError(ObjectFactory.AppResources.GetString("Playlist_Errors_BadURI"));
						}
					}
				}
				finally
				{
					if (locked)
						Catalog.UnlockDatabase();
				}
			}
		}

		/// <summary>
		/// Tests whether the mouse lies inside the bounds of the target's visual subtree; the mouse
		/// position is requested relative to target, matching the target-local coordinates of the
		/// bounds.
		/// </summary>
		private bool IsMouseOver(Visual target)
		{
			// A target without a container is never under the mouse.
			if (target == null) return false;
			// Find the target's bounds
			Rect bounds = VisualTreeHelper.GetDescendantBounds(target);
			Point mousePoint = WPF.JoshSmith.Controls.Utilities.MouseUtilities.GetMousePosition(target);
			return (bounds.Contains(mousePoint));
		}

		/// <summary>
		/// Returns null until the generator has created containers; IsMouseOver treats that null as
		/// not under the mouse, so a drag during that time matches no item.
		/// </summary>
		private ListBoxItem GetListBoxItem(object item)
		{
			if (this.ItemContainerGenerator.Status != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated) return null;
			return this.ItemContainerGenerator.ContainerFromItem(item) as System.Windows.Controls.ListBoxItem;
		}
		#endregion

		#region Command handling for new, rename, copy, import, delete, export and upload.
		/// <summary>
		/// New needs a bound collection and a main window that is not a viewer; the checks use
		/// e.Source, the box that raised the command.
		/// </summary>
		private void NewCmdCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = !this.MainWindow.IsViewer && CatalogValid(e.Source as CuelistCatalogListBox);
		}

		/// <summary>
		/// Opens a surrounding Expander first so the new item can be shown, asks the catalog for a
		/// playlist with the default name, then puts its list item straight into edit mode so the
		/// user can rename it. A creation failure shows an error and adds nothing.
		/// </summary>
		private void NewCmdExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			CuelistCatalogListBox box = e.Source as CuelistCatalogListBox;
			CuelistCollection col = box.ItemsSource as CuelistCollection;
			try
			{
				if (typeof(System.Windows.Controls.Expander).IsInstanceOfType(box.Parent))
				{
					(box.Parent as System.Windows.Controls.Expander).IsExpanded = true;
				}
				ICuelist newCuelist = col.Catalog.NewCuelist(ObjectFactory.AppResources.GetString("Valdaro_DefaultPlaylistName"));
				MakeCuelistEditable(box, newCuelist);
			}
			catch (PlaylistCreationFailedException)
			{
				ApplicationErrorHandler.ShowError(ObjectFactory.AppResources.GetString("Catalog_Errors_CreatePlaylist"));
			}
		}

		/// <summary>
		/// Make the item corresponding to the new cuelist editable.
		/// </summary>
		private static void MakeCuelistEditable(CuelistCatalogListBox target, ICuelist newCuelist)
		{
			// ScrollIntoView plus UpdateLayout make the generator create the container for the new
			// item before it is looked up; if no EditableListBoxItem is found, no edit mode
			// starts.
			if (target.ItemContainerGenerator != null)
			{
				target.ScrollIntoView(newCuelist);
				target.UpdateLayout();
				EditableListBoxItem listBoxItem = target.ItemContainerGenerator.ContainerFromItem(newCuelist as Cuelist) as EditableListBoxItem;
				if (listBoxItem != null) listBoxItem.IsEditing = true;
			}
		}

		/// <summary>
		/// Rename, copy, export and upload share this test: not a viewer, a bound collection, and a
		/// parameter that is a Cuelist.
		/// </summary>
		private void RenameParameterCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = !this.MainWindow.IsViewer && CuelistValid(e.Source as CuelistCatalogListBox, e.Parameter as Cuelist);
		}

		private void RenameParameterCmdExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			MakeCuelistEditable(e.Source as CuelistCatalogListBox, e.Parameter as ICuelist);
		}

		private void RenameSelectedCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			CuelistCatalogListBox cuelistBox = e.Source as CuelistCatalogListBox;
			e.CanExecute = !this.MainWindow.IsViewer && CuelistValid(cuelistBox, cuelistBox.SelectedItem as Cuelist);
		}

		private void RenameSelectedCmdExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			CuelistCatalogListBox cuelistBox = e.Source as CuelistCatalogListBox;
			MakeCuelistEditable(cuelistBox, cuelistBox.SelectedItem as ICuelist);
		}

		private void CopyParameterCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = !this.MainWindow.IsViewer && CuelistValid(e.Source as CuelistCatalogListBox, e.Parameter as Cuelist);
		}

		private void CopyParameterCmdExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			CuelistCatalogListBox box = e.Source as CuelistCatalogListBox;
			Cuelist targetCuelist = e.Parameter as Cuelist;
			CopyCuelist(box, targetCuelist);
		}

		private void CopySelectedCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			CuelistCatalogListBox cuelistBox = e.Source as CuelistCatalogListBox;
			e.CanExecute = !this.MainWindow.IsViewer && CuelistValid(cuelistBox, cuelistBox.SelectedItem as Cuelist);
		}

		private void CopySelectedCmdExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			CuelistCatalogListBox cuelistBox = e.Source as CuelistCatalogListBox;
			Cuelist targetCuelist = cuelistBox.SelectedItem as Cuelist;
			CopyCuelist(cuelistBox, targetCuelist);
		}

		//tries to 'fix up' playlist copies with numbers in names
		private static string MakePlaylistCopyName(string originalName)
		{
			// Strips a trailing space-separated unsigned number so the copy is named from the base
			// name: "Mix 2" gives "Mix", while "Mix" and "Mix -2" stay as they are, and " 5" stays
			// because the space must not be the first character.
			int p = originalName.LastIndexOf(" ");
			uint unused;
			if (p > 0 && UInt32.TryParse(originalName.Substring(p + 1), out unused)) return originalName.Substring(0, p);
			else return originalName;

		}
		/// <summary>
		/// Copies the playlist under the database lock, naming the copy from MakePlaylistCopyName,
		/// then opens the new item for editing; a null playlist does nothing, and a
		/// PlaylistCopyFailedException from either step shows one error.
		/// </summary>
		private void CopyCuelist(CuelistCatalogListBox target, Cuelist cl)
		{
			if (cl != null)
			{
				try
				{
					ICuelist newCuelist;
					bool locked = false;
					try
					{
						// A refused lock returns from inside the inner try, and UnlockDatabase
						// runs only for a lock that was taken.
						if (!target.Catalog.LockDatabase())
						{
							ApplicationErrorHandler.ShowError(ObjectFactory.AppResources.GetString("Application_Busy"));
							return;
						}
						locked = true;
						newCuelist = cl.SaveCopy(MakePlaylistCopyName(cl.Name));
					}
					finally
					{
						if (locked)
							target.Catalog.UnlockDatabase();
					}
					// Runs after the finally has released the lock; a refused lock returns before
					// reaching here, so newCuelist is always assigned at this point.
					MakeCuelistEditable(target, newCuelist);
				}
				catch (PlaylistCopyFailedException)
				{
					ApplicationErrorHandler.ShowError(ObjectFactory.AppResources.GetString("Catalog_Errors_CopyFailed"));
				}
			}
		}

		/// <summary>
		/// Lets the user pick a .play, .zip or any file and hands it to ImportPlaylist; a cancelled
		/// dialog imports nothing, and the chosen file is kept after import.
		/// </summary>
		private void ImportCmdExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			CuelistCatalogListBox box = e.Source as CuelistCatalogListBox;
			if (box != null && box.ItemsSource != null)
			{
			    CuelistCollection col = box.ItemsSource as CuelistCollection;
				Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
				dialog.Title = ObjectFactory.AppResources.GetString("Import_Playlist_Title");
				dialog.FileName = "";
				dialog.DefaultExt = ".play";
				dialog.Filter = "Playlists (*.play)|*.play|Zip Files (*.zip)|*.zip|All Files (*.*)|*";
				Nullable<bool> result = dialog.ShowDialog();
				if (result == true)
				{
					ImportPlaylist(col, dialog.FileName, false);
				}
			}
		}
		/// <summary>
		/// Schedules the import in the background and returns at once; with deleteAfterImport set,
		/// the source file is removed once the imported playlist has been inserted.
		/// </summary>
		public void ImportPlaylist(CuelistCollection coll, string fileName, bool deleteAfterImport)
		{
			BackgroundTaskManager.ScheduleTask(new ImportTask(coll.Catalog, fileName, deleteAfterImport));
		}

		/// <summary>
		/// If the parameter playlist is part of the selection, the whole selection is deleted;
		/// otherwise only the parameter playlist is. E.g. with A and B selected, deleting B removes
		/// both, deleting C removes only C.
		/// </summary>
		private void DeleteParameterCmdExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			CuelistCatalogListBox cuelistBox = e.Source as CuelistCatalogListBox;
			Cuelist targetCuelist = e.Parameter as Cuelist;
			if (cuelistBox.SelectedItems.Contains(targetCuelist))
				DeleteSelectedCuelists(cuelistBox);
			else
			{
				List<Cuelist> cuelists = new List<Cuelist>();
				cuelists.Add(targetCuelist);
				DeleteCuelists(cuelistBox, cuelists);
			}
		}

		private void DeleteSelectedCmdExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			CuelistCatalogListBox cuelistBox = e.Source as CuelistCatalogListBox;
			DeleteSelectedCuelists(cuelistBox);
		}

		private void DeleteSelectedCuelists(CuelistCatalogListBox target)
		{
			List<Cuelist> selectedCuelists = new List<Cuelist>();
			// The selection is copied into a separate list first, so the list handed to the cover
			// does not change as playlists are removed from the live SelectedItems.
			foreach (Cuelist cuelist in target.SelectedItems)
				selectedCuelists.Add(cuelist);
			DeleteCuelists(target, selectedCuelists);
		}

		/// <summary>
		/// Only shows the confirmation; deletion happens in cover_ResponseClick, which receives
		/// this playlist list back as the response parameter. One playlist is named in the message,
		/// several are given as a count.
		/// </summary>
		private void DeleteCuelists(CuelistCatalogListBox target, List<Cuelist> cuelists)
		{
			// Show a sound warning cover on delete.
			ResponseCover cover = this.MainWindow.ResponseCover;

			string coverText;
			if (cuelists.Count > 1) coverText = String.Format(ObjectFactory.AppResources.GetString("Catalog_DeleteMultipleWarning_Text"), cuelists.Count);
			else coverText = String.Format(ObjectFactory.AppResources.GetString("Catalog_DeleteWarning_Text"), cuelists[0].Name);
			cover.ShowDialog(coverText, DeleteButtons, cuelists);
			// The handler is attached per dialog, and cover_ResponseClick detaches itself on the
			// first response, so repeated deletes do not stack handlers on the shared cover.
			cover.ResponseClick += new ResponseCover.ResponseClickEventHandler(cover_ResponseClick);
		}

		/// <summary>
		/// Runs for any button and removes itself first, so it fires once per dialog. Only the
		/// Delete button with a playlist list deletes anything.
		/// </summary>
		private void cover_ResponseClick(object sender, ResponseClickEventArgs e)
		{
			ResponseCover cover = sender as ResponseCover;
			if (cover != null) cover.ResponseClick -= new ResponseCover.ResponseClickEventHandler(cover_ResponseClick);

			List<Cuelist> cuelists = e.Parameter as List<Cuelist>;
			if (e.ButtonName == "Delete" && cuelists != null)
			{
				// Snapshot of the selection before deleting, compared afterwards to build one
				// combined SelectionChanged event.
				object[] oldSelection = new object[this.SelectedItems.Count];
				this.SelectedItems.CopyTo(oldSelection, 0);
				bool locked = false;
				try
				{
					SuppressSelectionChanged = true;
					// If the lock is refused the return happens inside the try; the finally below
					// clears suppression, unlocks only a lock that was taken, and no selection
					// event is raised.
					if (!Catalog.LockDatabase())
					{
						ApplicationErrorHandler.ShowError(ObjectFactory.AppResources.GetString("Application_Busy"));
						return;
					}
					locked = true;
					// Playlists are deleted in order; a PlaylistDeleteFailedException stops the
					// loop, so earlier deletions stand and the event below still reports the
					// selection change they caused.
					foreach (Cuelist cuelist in cuelists)
						cuelist.Delete();
				}
				catch (PlaylistDeleteFailedException)
				{
					ApplicationErrorHandler.ShowError(ObjectFactory.AppResources.GetString("Catalog_Errors_DeleteFailed"));
				}
				finally
				{
					SuppressSelectionChanged = false;
					if (locked)
						Catalog.UnlockDatabase();
				}
				// Work out what changed.
				object[] newSelection = new Object[this.SelectedItems.Count];
				this.SelectedItems.CopyTo(newSelection, 0);
				SelectionChangedEventArgs diffs = EvaluateArgDiffs(oldSelection, newSelection);
				if (diffs != null) OnSelectionChanged(diffs);
			}
        }

		/// <summary>
		/// Returns null when both selections hold the same items, otherwise an event with removed
		/// as old minus new and added as new minus old; e.g. old {A, B} and new {B} give removed
		/// [A] and added [].
		/// </summary>
		private SelectionChangedEventArgs EvaluateArgDiffs(object[] oldSelection, object[] newSelection)
		{
			if (ListsEquals(oldSelection, newSelection)) return null;
			System.Collections.ArrayList added = ListSubtract(newSelection, oldSelection);
			System.Collections.ArrayList removed = ListSubtract(oldSelection, newSelection);
			return new SelectionChangedEventArgs(Selector.SelectionChangedEvent, removed, added);
		}

		/// <summary>
		/// Treats the arrays as sets: equal length and each old item found in the new array by
		/// Array.IndexOf, which compares with Equals.
		/// </summary>
		private bool ListsEquals(object[] oldSelection, object[] newSelection)
		{
			if (oldSelection.Length != newSelection.Length) return false;
			foreach (Object value in oldSelection)
			{
				if (Array.IndexOf(newSelection, value) < 0) return false;
			}
			return true;
		}
		/// <summary>
		/// Items of finalSelection not found in subtractSelection, kept in finalSelection's order.
		/// </summary>
		private System.Collections.ArrayList ListSubtract(object[] finalSelection, object[] subtractSelection)
		{
			System.Collections.ArrayList result = new System.Collections.ArrayList();
			foreach (Object value in finalSelection)
			{
				if (Array.IndexOf(subtractSelection, value) < 0) result.Add(value);
			}
			return result;
		}

		private void ExportParameterCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = !this.MainWindow.IsViewer && CuelistValid(e.Source as CuelistCatalogListBox, e.Parameter as Cuelist);
		}

		/// <summary>
		/// Reads the catalog from the box's collection and passes it with the playlist to
		/// ExportCuelist.
		/// </summary>
		private void ExportParameterCmdExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			CuelistCatalogListBox cuelistBox = e.Source as CuelistCatalogListBox;
			CuelistCollection cuelistCollection = cuelistBox.ItemsSource as CuelistCollection;
			Cuelist targetCuelist = e.Parameter as Cuelist;
			ExportCuelist(cuelistBox, cuelistCollection.Catalog, targetCuelist);
		}

		private void ExportSelectedCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			CuelistCatalogListBox cuelistBox = e.Source as CuelistCatalogListBox;
			e.CanExecute = !this.MainWindow.IsViewer && CuelistValid(cuelistBox, cuelistBox.SelectedItem as Cuelist);
		}

		private void ExportSelectedCmdExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			CuelistCatalogListBox cuelistBox = e.Source as CuelistCatalogListBox;
			CuelistCollection cuelistCollection = cuelistBox.ItemsSource as CuelistCollection;
			Cuelist targetCuelist = cuelistBox.SelectedItem as Cuelist;
			ExportCuelist(cuelistBox, cuelistCollection.Catalog, targetCuelist);
		}

		/// <summary>
		/// Suggests a file name cut at the first dot of the playlist name ("Party.v2" gives
		/// "Party"; ".x" keeps the whole name, because a dot at position 0 is not cut) and
		/// schedules the export only if the user confirms the dialog.
		/// </summary>
		private static void ExportCuelist(CuelistCatalogListBox target, ICuelistCatalog catalog, Cuelist cl)
		{
			if (target != null && cl != null)
			{
			    Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog();
				int dotPos = cl.Name.IndexOf(".");
				if (dotPos > 0)
					dialog.FileName = cl.Name.Substring(0, dotPos);
				else
					dialog.FileName = cl.Name;
				dialog.DefaultExt = ".play";
				dialog.Filter = "Playlists (*.play)|*.play|Zip Files (*.zip)|*.zip";

				// Show save file dialog box
				Nullable<bool> result = dialog.ShowDialog();

				// Process save file dialog box results
				if (result == true)
				{
					BackgroundTaskManager.ScheduleTask(new ExportTask(catalog, cl, dialog.FileName));
				}
			}
		}

		/// <summary>
		/// Overload used directly as the CanExecute handler for Import; the bool overload below is
		/// shared by the other checks.
		/// </summary>
		private void CatalogValid(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = CatalogValid(e.Source as CuelistCatalogListBox);
		}

		private bool CatalogValid(CuelistCatalogListBox box)
		{
			return ((box != null) && (box.ItemsSource != null));
		}

		private void ParameterCuelistValid(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = CuelistValid(e.Source as CuelistCatalogListBox, e.Parameter as Cuelist);
		}

		private void SelectedCuelistValid(object sender, CanExecuteRoutedEventArgs e)
		{
			CuelistCatalogListBox cuelistBox = e.Source as CuelistCatalogListBox;
			e.CanExecute = CuelistValid(cuelistBox, cuelistBox.SelectedItem as Cuelist);
		}

		/// <summary>
		/// True only for a box with a bound items source and a non-null Cuelist; a parameter of
		/// another type arrives here as null through the as casts of the callers.
		/// </summary>
		private bool CuelistValid(CuelistCatalogListBox box, Cuelist cl)
		{
			return CatalogValid(box) && (cl != null);
		}

		private void UploadParameterCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = !this.MainWindow.IsViewer && CuelistValid(e.Source as CuelistCatalogListBox, e.Parameter as Cuelist);
		}

		/// <summary>
		/// Upload first requires the main window's MFP_CheckRegistered check to pass; if it fails,
		/// nothing further happens.
		/// </summary>
		private void UploadParameterCmdExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			if (!this.MainWindow.MFP_CheckRegistered())
				return;

			CuelistCatalogListBox cuelistBox = e.Source as CuelistCatalogListBox;
			CuelistCollection cuelistCollection = cuelistBox.ItemsSource as CuelistCollection;
			Cuelist targetCuelist = e.Parameter as Cuelist;
			UploadCuelist(cuelistBox, cuelistCollection.Catalog, targetCuelist);
		}

		private void UploadSelectedCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			CuelistCatalogListBox cuelistBox = e.Source as CuelistCatalogListBox;
			e.CanExecute = !this.MainWindow.IsViewer && CuelistValid(cuelistBox, cuelistBox.SelectedItem as Cuelist);
		}

		private void UploadSelectedCmdExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			if (!this.MainWindow.MFP_CheckRegistered())
				return;

			CuelistCatalogListBox cuelistBox = e.Source as CuelistCatalogListBox;
			CuelistCollection cuelistCollection = cuelistBox.ItemsSource as CuelistCollection;
			Cuelist targetCuelist = cuelistBox.SelectedItem as Cuelist;
			UploadCuelist(cuelistBox, cuelistCollection.Catalog, targetCuelist);
		}

		/// <summary>
		/// Builds the upload form on the shared input cover and shows it; the work continues in
		/// cover_InputCoverEvent and cover_InputCoverValidationEvent, which read the fields back by
		/// the keys given here ("Username", "Pwd", "Title", "Description", "Keywords",
		/// "Permission", "Agreement").
		/// </summary>
		private void UploadCuelist(CuelistCatalogListBox target, ICuelistCatalog catalog, Cuelist cl)
		{
			InputCover cover = this.MainWindow.InputCover;
			cover.InputCoverEvent += new InputCover.InputCoverEventHandler(cover_InputCoverEvent);
			cover.InputCoverValidationEvent += new InputCover.InputCoverValidationEventHandler(cover_InputCoverValidationEvent);
			cover.Reset();

			cover.Parameter = cl;  //lazy, but it avoids us having to store it as an instance variable

			// With stored valid credentials, the username is shown as fixed text and no password
			// is asked; otherwise both are inputs, and the validation handler checks them against
			// the service.
			if (ObjectFactory.CredentialStore().IsValid)
			{
				cover.Add("Username", new FixedStringDescriptor(ObjectFactory.AppResources.GetString("MyValdaro_Upload_Username"), ObjectFactory.CredentialStore().Username));
			}
			else
			{
				cover.Add("Username", new StringInputDescriptor(ObjectFactory.AppResources.GetString("MyValdaro_Login_Username")));
				cover.Add("Pwd", new PasswordInputDescriptor(ObjectFactory.AppResources.GetString("MyValdaro_Login_Password")));
			}

			cover.Add("Title", new StringInputDescriptor(ObjectFactory.AppResources.GetString("MyValdaro_Upload_PlaylistTitle"), "", 128));

			cover.Add("Description", new MultilineStringInputDescriptor(ObjectFactory.AppResources.GetString("MyValdaro_Upload_PlaylistDescription")));
			cover.Add("Keywords", new MultilineStringInputDescriptor(ObjectFactory.AppResources.GetString("MyValdaro_Upload_PlaylistKeywords")));

			// Maps display text to the value sent with the upload; the server's permission list is
			// used when available, else two built-in choices. Duplicate display strings would make
			// Dictionary.Add throw.
			Dictionary<string, string> permissions = new Dictionary<string, string>();
			if (this.MainWindow.MyValdaro.Permissions != null)
			{
				foreach (IMyValdaroPermission perm in this.MainWindow.MyValdaro.Permissions.Permissions)
				{
					permissions.Add(perm.DisplayString, perm.Value);
				}
			}
			else
			{
				permissions.Add("Public", "PUBLIC");
				permissions.Add("myValdaro Members", "LOGGED_IN");
			}

			cover.Add("Permission", new ComboInputDescriptor<string>(ObjectFactory.AppResources.GetString("MyValdaro_Upload_PlaylistPermissions"), permissions));

			cover.Add("Agreement", new CheckboxInputDescriptor(null, ObjectFactory.AppResources.GetString("MyValdaro_Upload_PlaylistAgreement")));

			cover.Show(ObjectFactory.AppResources.GetString("MyValdaro_Upload_Title"));
		}

		/// <summary>
		/// Detaches both cover handlers on the first result, whether OK or cancel. On OK without
		/// stored credentials, it logs in with the entered name and password, then schedules the
		/// upload with the entered title as the name used for the file and the upload.
		/// </summary>
		private void cover_InputCoverEvent(object sender, InputCoverEventArgs e)
		{
			InputCover cover = sender as InputCover;
			if (cover != null)
			{
				cover.InputCoverEvent -= new InputCover.InputCoverEventHandler(cover_InputCoverEvent);
				cover.InputCoverValidationEvent -= new InputCover.InputCoverValidationEventHandler(cover_InputCoverValidationEvent);
			}

			if (e.OKClicked)
			{
				if (!ObjectFactory.CredentialStore().IsValid)
				{
					// Need to login - assume it worked:
					StringInputDescriptor usernameInput = cover.Get("Username") as StringInputDescriptor;
					PasswordInputDescriptor pwdInput = cover.Get("Pwd") as PasswordInputDescriptor;
					this.MainWindow.MyValdaroLoginUser(usernameInput.Value, pwdInput.Value);
				}
				Cuelist cl = cover.Parameter as Cuelist;

				ObjectFactory.Trace().TraceInfo("Starting upload - permission=" + (cover.Get("Permission") as ComboInputDescriptor<string>).Value);
				BackgroundTaskManager.ScheduleTask(new UploadGofileTask(
					this.MainWindow.MyValdaro,
					cl.Catalog,
					cl, (cover.Get("Title") as StringInputDescriptor).Value,
					(cover.Get("Description") as MultilineStringInputDescriptor).Value,
					(cover.Get("Keywords") as MultilineStringInputDescriptor).Value,
					(cover.Get("Permission") as ComboInputDescriptor<string>).Value));
			}
		}
		/// <summary>
		/// Without stored credentials, missing inputs or blank values fail without a network call;
		/// otherwise the service decides. The field checks after it only ever set IsValid to false,
		/// so any earlier failure persists.
		/// </summary>
		private void cover_InputCoverValidationEvent(object sender, InputCoverValidationEventArgs e)
		{
			InputCover cover = sender as InputCover;
			if (cover != null && !ObjectFactory.CredentialStore().IsValid)
			{
				StringInputDescriptor usernameInput = cover.Get("Username") as StringInputDescriptor;
				PasswordInputDescriptor pwdInput = cover.Get("Pwd") as PasswordInputDescriptor;
				if (usernameInput == null || pwdInput == null)
				{
					e.IsValid = false;
					e.ValidationErrorText = "??";
				}
				else if (usernameInput.Value.Trim().Length == 0 || pwdInput.Value.Trim().Length == 0)
				{
					e.ValidationErrorText = ObjectFactory.AppResources.GetString("MyValdaro_Error_UnknownUserPass");
					e.IsValid = false;
				}
				else
				{
					try
					{
						e.IsValid = this.MainWindow.MyValdaro.CheckCredentials(usernameInput.Value, pwdInput.Value);
					}
					catch (InvalidMyValdaroCredentialsException)
					{
						e.ValidationErrorText = ObjectFactory.AppResources.GetString("MyValdaro_Error_UnknownUserPass");
						e.IsValid = false;
					}
					catch (MyValdaroConnectionException)
					{
						e.ValidationErrorText = ObjectFactory.AppResources.GetString("MyValdaro_Error_UnableToConnect");
						e.IsValid = false;
					}
					catch (MyValdaroException)
					{
						e.IsValid = true;
					}
				}
			}

			if (cover != null)
			{
				StringInputDescriptor strInput;

				// The title must be non-empty and use only letters, digits, spaces, underscores
				// and hyphens; e.g. "Road Trip-2" passes and "Road.Trip" fails. An empty title
				// still matches the pattern because of the *, so the required message is the one
				// that stays.
				if ((strInput = cover.Get("Title") as StringInputDescriptor) != null)
				{
					if (String.IsNullOrEmpty(strInput.Value))
					{
						strInput.ErrorText = ObjectFactory.AppResources.GetString("MyValdaro_Upload_PlaylistTitle_Required");
						e.IsValid = false;
					}
					if (!System.Text.RegularExpressions.Regex.IsMatch(strInput.Value, @"^[0-9A-Za-z _\-]*$"))
					{
						strInput.ErrorText = ObjectFactory.AppResources.GetString("MyValdaro_Upload_PlaylistTitle_BadCharacters");
						e.IsValid = false;
					}
				}
				else
				{
					e.IsValid = false;
					e.ValidationErrorText = "???";
				}

				// Description and keywords allow letters, digits, spaces, dots, commas and hyphens
				// but not underscores, and may be empty.
				if ((strInput = cover.Get("Description") as StringInputDescriptor) != null)
				{
					if (!System.Text.RegularExpressions.Regex.IsMatch(strInput.Value, @"^[0-9A-Za-z \.,\-]*$"))
					{
						strInput.ErrorText = ObjectFactory.AppResources.GetString("MyValdaro_Upload_PlaylistDescription_BadCharacters");
						e.IsValid = false;
					}
				}
				else
				{
					e.IsValid = false;
					e.ValidationErrorText = "???";
				}

				if ((strInput = cover.Get("Keywords") as StringInputDescriptor) != null)
				{
					if (!System.Text.RegularExpressions.Regex.IsMatch(strInput.Value, @"^[0-9A-Za-z \.,\-]*$"))
					{
						strInput.ErrorText = ObjectFactory.AppResources.GetString("MyValdaro_Upload_PlaylistKeywords_BadCharacters");
						e.IsValid = false;
					}
				}
				else
				{
					e.IsValid = false;
					e.ValidationErrorText = "???";
				}

				ComboInputDescriptor<string> cmbInput;
				if ((cmbInput = cover.Get("Permission") as ComboInputDescriptor<string>) != null)
				{
					// A permission must be chosen; an empty value fails.
					if (String.IsNullOrEmpty(cmbInput.Value))
					{
						cmbInput.ErrorText = ObjectFactory.AppResources.GetString("MyValdaro_Upload_PlaylistPermissions_Required");
						e.IsValid = false;
					}
				}

				CheckboxInputDescriptor cbInput;
				if ((cbInput = cover.Get("Agreement") as CheckboxInputDescriptor) != null)
				{
					// The agreement box must be ticked for validation to pass.
					if (!cbInput.Value)
					{
						cbInput.ErrorText = "You need to accept the agreement";
						e.IsValid = false;
					}
				}
				else
				{
					e.IsValid = false;
					e.ValidationErrorText = "???";
				}
			}
		}

		/// <summary>
		/// Select the playlist before the current one, if there is one.
		/// </summary>
		public void SelectPrevious()
		{
			// Does nothing when no collection is bound or when the first playlist, or nothing
			// (index -1), is selected.
			CuelistCollection coll = this.ItemsSource as CuelistCollection;
			if (coll != null && this.SelectedIndex > 0)
				this.SelectedIndex -= 1;
		}

		/// <summary>
		/// Select the playlist after the current one, or the first one if nothing is selected.
		/// </summary>
		public void SelectNext()
		{
			// With nothing selected, the first playlist is chosen; at the last playlist the
			// selection stays, e.g. count 3 and index 2 stays at 2.
			CuelistCollection coll = this.ItemsSource as CuelistCollection;
			if (coll != null && coll.Count > 0)
			{
				if (this.SelectedIndex < 0)
					this.SelectedIndex = 0;
				else if (this.SelectedIndex < coll.Count - 1)
					this.SelectedIndex += 1;
			}
		}

		/// <summary>
		/// Background import: DoTask reads the file into an IImportedCuelist without inserting it;
		/// TaskComplete inserts it into the catalog, and only when DoTask produced a result.
		/// </summary>
		private class ImportTask : IBackgroundTask
		{
			private ICuelistCatalog _catalog;
			private String _fileName;
			private String _localFileName;
			private String _importPlaylistName;
			private bool _deleteAfterImport;
			internal ImportTask(ICuelistCatalog catalog, string fileName, bool deleteAfterImport)
			{
				_catalog = catalog;
				_fileName = fileName;
				System.IO.FileInfo fileInfo = new System.IO.FileInfo(fileName);
				_localFileName = fileInfo.Name;
				// The playlist name is the file name without its extension, passed through
				// RegexTester.MakeValidPlaylistName; e.g. "Songs.play" gives "Songs" before that
				// step, and a name without an extension is kept whole.
				_importPlaylistName = RegexTester.MakeValidPlaylistName(fileInfo.Name.Substring(0, fileInfo.Name.Length - fileInfo.Extension.Length));
				_deleteAfterImport = deleteAfterImport;
			}
			private IImportedCuelist importList = null;
			public void DoTask(IBackgroundTaskProgress progress)
			{
				progress.Status = String.Format(ObjectFactory.AppResources.GetString("Catalog_Import_Progress"), _localFileName);
				importList = _catalog.ImportCuelist(_fileName, _importPlaylistName, progress);
			}

			public void TaskCancelled(IStatusReporter reporter)
			{
				reporter.Status = String.Format(ObjectFactory.AppResources.GetString("Catalog_Import_Cancelled"), _localFileName);
			}

			public void TaskFailed(Exception ex, IStatusReporter reporter)
			{
				ObjectFactory.Trace().TraceError(ExceptionInfo(ex));
				reporter.Status = String.Format(ObjectFactory.AppResources.GetString("Catalog_Import_Failed"), _localFileName, ex.Message);
			}
			/// <summary>
			/// Log text with the exception, its stack trace and, when present, one level of inner
			/// exception.
			/// </summary>
			private string ExceptionInfo(Exception ex)
			{
				System.Text.StringBuilder sb = new System.Text.StringBuilder();
				sb.AppendLine("Exception import playlist file");
				sb.AppendLine(ex.ToString());
				sb.AppendLine(ex.StackTrace);
				if (ex.InnerException != null)
				{
					sb.AppendLine("Inner exception:");
					sb.AppendLine(ex.InnerException.ToString());
					sb.AppendLine(ex.InnerException.StackTrace);
				}
				return sb.ToString();
			}

			public void TaskComplete(IStatusReporter reporter)
			{
				// Cancelling is switched off first, because the task's work is already done when
				// this runs.
				reporter.CanCancel = false;
				if (importList != null)
				{
					_catalog.InsertImportedCuelist(importList);
					reporter.Status = String.Format(ObjectFactory.AppResources.GetString("Catalog_Import_Complete"), _localFileName);

					// The source file is deleted only after a successful insert, and any error
					// while deleting is ignored, so the import is still reported as complete.
					if (_deleteAfterImport)
					{
						try
						{
							System.IO.File.Delete(_fileName);
						}
						catch (Exception)
						{
						}
					}
				}
				else
				{
					reporter.Status = String.Format(ObjectFactory.AppResources.GetString("Catalog_Import_Incomplete"), _localFileName);
				}
			}
		}

		/// <summary>
		/// Background export; the playlist name is copied when the task is created, so the status
		/// messages use that name even if the playlist is renamed meanwhile.
		/// </summary>
		private class ExportTask : IBackgroundTask
		{
			private ICuelistCatalog _catalog;
			private ICuelist _cuelist;
			private String _cuelistName;
			private String _fileName;
			internal ExportTask(ICuelistCatalog catalog, ICuelist cuelist, String fileName)
			{
				_catalog = catalog;
				_cuelist = cuelist;
				_cuelistName = cuelist.Name;
				_fileName = fileName;
			}

			public void DoTask(IBackgroundTaskProgress progress)
			{
				progress.Status = String.Format(ObjectFactory.AppResources.GetString("Catalog_Export_Progress"), _cuelistName);
				_cuelist.Export(_fileName, _cuelistName, progress);
			}

			public void TaskCancelled(IStatusReporter reporter)
			{
				reporter.Status = String.Format(ObjectFactory.AppResources.GetString("Catalog_Export_Cancelled"), _cuelistName);
			}

			public void TaskFailed(Exception ex, IStatusReporter reporter)
			{
				// Empty and partial exports get fixed messages without the exception text; any
				// other failure reports the playlist name and the exception message.
				if (typeof(GRFileExportEmptyException).IsInstanceOfType(ex))
				{
					reporter.Status = ObjectFactory.AppResources.GetString("Catalog_Export_Empty");
				}
				else if (typeof(GRFileExportPartialException).IsInstanceOfType(ex))
				{
					reporter.Status = ObjectFactory.AppResources.GetString("Catalog_Export_Partial");
				}
				else
				{
					reporter.Status = String.Format(ObjectFactory.AppResources.GetString("Catalog_Export_Failed"), _cuelistName, ex.Message);
				}
			}

			public void TaskComplete(IStatusReporter reporter)
			{
				reporter.Status = String.Format(ObjectFactory.AppResources.GetString("Catalog_Export_Complete"), _cuelistName);
			}
		}

		/// <summary>
		/// Upload playlist to MyValdaro.
		/// </summary>
		private class UploadGofileTask : IBackgroundTask
		{
			private MyValdaRo _myValdaro;
			private ICuelistCatalog _catalog;
			private ICuelist _cuelist;
			private String _cuelistName;
			private String downloadedFile = null;
			private IImportedCuelist importList = null;
			private String _fileName = null;
			private String _description;
			private String _keywords;
			private String _permission;

			/// <summary>
			/// cuelistName here is the title entered in the upload form, not necessarily the
			/// playlist's own Name; it names the temporary file and the upload, while the cancel,
			/// failure and completion messages use _cuelist.Name.
			/// </summary>
			internal UploadGofileTask(MyValdaRo myValdaro, ICuelistCatalog catalog, ICuelist cuelist, String cuelistName, String description, String keywords, String permission)
			{
				_myValdaro = myValdaro;
				_catalog = catalog;
				_cuelist = cuelist;
				_cuelistName = cuelistName;
				_description = description;
				_keywords = keywords;
				_permission = permission;
			}

			private System.IO.DirectoryInfo GetUploadTempDir()
			{
				return new System.IO.DirectoryInfo(System.IO.Path.Combine(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "valdaro"), "upload"));
			}

			/// <summary>
			/// Exports the playlist to valdaro/upload under the system temp path, then uploads that
			/// file unless the export was cancelled; progress is reset to 0 between the two phases.
			/// E.g. the title "Road Trip" gives "Road Trip.play" in that folder.
			/// </summary>
			public void DoTask(IBackgroundTaskProgress progress)
			{
				// DirectoryInfo.Create does nothing when the folder already exists, so repeated
				// uploads reuse it.
				GetUploadTempDir().Create();

				//first, export the playlist to a temp file:
				int p = _cuelistName.IndexOf(".");
				if (p > 0)
					_fileName = System.IO.Path.Combine(GetUploadTempDir().FullName, _cuelistName.Substring(0, p) + ".play");
				else
					_fileName = System.IO.Path.Combine(GetUploadTempDir().FullName, _cuelistName + ".play");
				_fileName = System.IO.Path.Combine(System.IO.Path.Combine(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "valdaro"), "upload"), _fileName);
				progress.Status = "Exporting " + _cuelistName + " ...";
				_cuelist.Export(_fileName, _cuelistName, progress);
				//then upload it to myValdaro:
				if (!progress.Cancelled)
				{
					progress.Status = "Uploading " + _cuelistName + " ...";
					progress.Progress = 0;
					_myValdaro.Upload(_fileName, _cuelistName, _description, _keywords, _permission, progress);
				}
			}

			/// <summary>
			/// Deletes the exported file, ignoring a file or folder that is already gone; _fileName
			/// is cleared in every case, so later calls do nothing. Each of the three outcome
			/// handlers calls it.
			/// </summary>
			private void CleanTemporaryFile()
			{
				if (_fileName != null)
				{
					try
					{
						System.IO.File.Delete(_fileName);
					}
					catch (System.IO.FileNotFoundException)
					{
					}
					catch (System.IO.DirectoryNotFoundException)
					{
					}
					finally
					{
						_fileName = null;
					}
				}
			}

			public void TaskCancelled(IStatusReporter reporter)
			{
				reporter.Status = "Upload of " + _cuelist.Name + " cancelled";
				CleanTemporaryFile();
			}

			public void TaskFailed(Exception ex, IStatusReporter reporter)
			{
				String txt = ex.Message;
				// A GRFileImportTimeoutException is shown as the application-busy message instead
				// of its own text.
				if (typeof(GRFileImportTimeoutException).IsInstanceOfType(ex))
					txt = ObjectFactory.AppResources.GetString("Application_Busy");
				reporter.Status = "Upload of " + _cuelist.Name + " failed: " + txt;
				CleanTemporaryFile();
			}

			public void TaskComplete(IStatusReporter reporter)
			{
				// Cancelling is switched off before cleanup, as the upload has already finished.
				reporter.CanCancel = false;
				reporter.Status = "Upload of " + _cuelist.Name + " complete";
				CleanTemporaryFile();
			}
		}
		#endregion
	}
}
