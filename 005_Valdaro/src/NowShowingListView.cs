/*
 * Displays a cue collection as a WPF list and maps routed commands onto it: cut, copy and paste
 * through a private copy buffer, delete after a confirmation prompt, appending file and URL cues,
 * navigation, and per-cue edits. ItemsSource is expected to be a CueCollection whose Cuelist is a
 * Cuelist with a CuelistCatalog. The view listens to that catalog's NowShowingChanged event to
 * scroll the current cue into view and to arm a DispatcherTimer that auto-advances when LoopMode
 * is on. Paste, delete and file append take the cuelist's database lock around their model changes
 * and release it in a finally block. Most editing commands are disabled while the main window is
 * in viewer mode.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.IO;
using System.Windows;
using Microsoft.Win32;
using System.ComponentModel;

using Valdaro.CuesNew;
using Valdaro.Interfaces;
using Valdaro.Utils;
using Valdaro.ApplicationFramework;

namespace Valdaro
{
        /// <summary>
        /// A ListView whose items are cues and whose containers are NowShowingListViewItem
        /// instances; it owns the copy buffer and the auto-advance timer for the list it shows.
        /// </summary>
        public class NowShowingListView : ListView
        {
                #region Constructor

                /// <summary>
                /// Wires every command this view answers to, builds the delete confirmation buttons
                /// and creates the loop timer; each binding on this view only fires when the
                /// command is routed through it.
                /// </summary>
                public NowShowingListView()
                {
                        // Standard application commands drive the in-view copy buffer, not the
                        // system clipboard: cut and copy only mark cues, and paste moves or
                        // duplicates them inside the cuelist model.
                        CommandBindings.Add(new CommandBinding(ApplicationCommands.Cut, CutCmdExecuted, CutCmdCanExecute));
                        CommandBindings.Add(new CommandBinding(ApplicationCommands.Copy, CopyCmdExecuted, CopyCmdCanExecute));
                        CommandBindings.Add(new CommandBinding(ApplicationCommands.Paste, PasteCmdExecuted, PasteCmdCanExecute));
                        CommandBindings.Add(new CommandBinding(ApplicationCommands.SelectAll, SelectAllCmdExecuted, SelectAllCmdCanExecute));
                        CommandBindings.Add(new CommandBinding(ApplicationCommands.Delete, DeleteCmdExecuted, DeleteCmdCanExecute));
                        // WPF's Stop command, whose default gesture is Escape, is reused here to
                        // empty the copy buffer and clear the cut marks.
                        CommandBindings.Add(new CommandBinding(ApplicationCommands.Stop, ClearCopyBufferCmdExecuted, ClearCopyBufferCmdCanExecute));
                        CommandBindings.Add(new CommandBinding(ValdaroCommands.SaveCueAsCmd, SaveCueAsCmdExecuted, SaveCueAsCmdCanExecute));

                        // Both append commands share IsCuelistOpen, so they are enabled only
                        // outside viewer mode and only when a list is bound.
                        CommandBindings.Add(new CommandBinding(ValdaroCommands.AppendFileCueCmd, AppendFileCueExecuted, IsCuelistOpen));
                        CommandBindings.Add(new CommandBinding(ValdaroCommands.AppendURLCueCmd, AppendURLCueExecuted, IsCuelistOpen));
                        // Show and play navigation defer their enabled state to the model's
                        // CanShowNext, CanShowPrevious, CanPlayNext and CanPlayPrevious.
                        CommandBindings.Add(new CommandBinding(ValdaroCommands.ShowNextCmd, ShowNextExecuted, ShowNextCanExecute));
                        CommandBindings.Add(new CommandBinding(ValdaroCommands.ShowPreviousCmd, ShowPreviousExecuted, ShowPreviousCanExecute));
                        CommandBindings.Add(new CommandBinding(ValdaroCommands.PlayNextCmd, PlayNextExecuted, PlayNextCanExecute));
                        CommandBindings.Add(new CommandBinding(ValdaroCommands.PlayPreviousCmd, PlayPreviousExecuted, PlayPreviousCanExecute));
                        // These bindings have no CanExecute handler; WPF then treats a binding
                        // that has an Executed handler as enabled whenever the command reaches it.
                        CommandBindings.Add(new CommandBinding(ValdaroCommands.MoveHomeCmd, MoveHomeExecuted));
                        CommandBindings.Add(new CommandBinding(ValdaroCommands.MoveEndCmd, MoveEndExecuted));
                        CommandBindings.Add(new CommandBinding(ValdaroCommands.SelectLeftCmd, SelectLeftExecuted));
                        CommandBindings.Add(new CommandBinding(ValdaroCommands.SelectRightCmd, SelectRightExecuted));
                        CommandBindings.Add(new CommandBinding(ValdaroCommands.EditSpeakerNotesCmd, EditSpeakerNotesExecuted, EditSpeakerNotesCanExecute));
                        CommandBindings.Add(new CommandBinding(ValdaroCommands.PrepVideoCmd, PrepVideoExecuted, PrepVideoCanExecute));
                        CommandBindings.Add(new CommandBinding(ValdaroCommands.EditURLCmd, EditURLExecuted, EditURLCanExecute));
                        CommandBindings.Add(new CommandBinding(ValdaroCommands.FileInfoCmd, FileInfoCmdExecuted));

                        // ScrollChanged bubbles up from the ScrollViewer inside the ListView
                        // template, so a handler added here sees every scroll of the list content.
                        AddHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler(scrollChanged));
                        // Focusing on right-button down puts keyboard focus inside this view
                        // before any context menu opens, so routed commands with no explicit
                        // target start their search from here.
                        PreviewMouseRightButtonDown += new MouseButtonEventHandler(NowShowingListView_PreviewMouseRightButtonDown);

                        // The second argument of each ButtonSpec, "Delete" or "Cancel", is the
                        // button name that cover_ResponseClick compares against to decide whether
                        // to delete.
                        DeleteButtons.Add(new ResponseCover.ButtonSpec(ObjectFactory.AppResources.GetString("Playlist_DeleteWarning_Delete"), "Delete", ObjectFactory.AppResources.GetString("Playlist_DeleteWarningTooltip_Delete"), false));
                        DeleteButtons.Add(new ResponseCover.ButtonSpec(ObjectFactory.AppResources.GetString("Playlist_DeleteWarning_Cancel"), "Cancel", ObjectFactory.AppResources.GetString("Playlist_DeleteWarningTooltip_Cancel"), true));

                        _configurator = ObjectFactory.SystemConfigurator();

                        // The timer has to exist before XAML or bindings assign LoopMode or
                        // LoopTime, because both property-changed callbacks dereference loopTimer.
                        SetupLoopTimer();
                }

                #endregion

                /// <summary>
                /// Casts the application's main window to Window1; the result is null for any other
                /// window type, and several CanExecute handlers dereference it without checking.
                /// </summary>
                private Window1 MainWindow
                {
                        get
                        {
                                return Application.Current.MainWindow as Window1;
                        }
                }


                /// <summary>
                /// Setting SelectedItem to null clears every selected item, so after a left click
                /// the commands that test SelectedItems.Count (cut, copy, delete) are disabled
                /// until a new selection is made.
                /// </summary>
                protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
                {
                        base.OnMouseLeftButtonUp(e);
                        this.SelectedItem = null;               // work around issue with cue selection getting stuck
                }

                /// <summary>
                /// Only a sender that is a ListView gets focus; any other sender is ignored.
                /// </summary>
                void NowShowingListView_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
                {
                        ListView lv = sender as ListView;
                        if (lv != null)
                                lv.Focus();
                }

                /// <summary>
                /// Each generated row container is a NowShowingListViewItem rather than the default
                /// ListViewItem.
                /// </summary>
                protected override DependencyObject GetContainerForItemOverride()
                {
                        return new NowShowingListViewItem();
                }

                /// <summary>
                /// Keeps a tiled background aligned with the scrolled content by moving the brush
                /// Viewbox by the vertical offset, wrapped to one tile height. Example: offset 250
                /// and Viewbox height 100 give Y = 50. Brushes other than TileBrush are left
                /// untouched.
                /// </summary>
                private void scrollChanged(object Sender, ScrollChangedEventArgs e)
                {
                        System.Windows.Media.TileBrush tb = this.Background as System.Windows.Media.TileBrush;
                        if (tb != null)
                        {
                                // Rect is a struct, so the changed copy must be assigned back to
                                // Viewbox at the end; changing r alone would have no effect on the
                                // brush.
                                Rect r = tb.Viewbox;
                                r.Y = e.VerticalOffset % r.Height;
                                tb.Viewbox = r;
                        }
                }

                /// <summary>
                /// Moves the NowShowingChanged subscription from the old list's catalog to the new
                /// one and stops any running auto-advance, so a timer armed for the previous list
                /// cannot advance the new one.
                /// </summary>
                protected override void OnItemsSourceChanged(System.Collections.IEnumerable oldValue, System.Collections.IEnumerable newValue)
                {
                        base.OnItemsSourceChanged(oldValue, newValue);
                        
                        StopLoopTimer();

                        // On the first assignment oldValue is null, and any other
                        // non-CueCollection value also breaks the cast chain; the empty catch
                        // absorbs those exceptions so the new subscription below still happens.
                        try
                        {
                                (((oldValue as CueCollection).Cuelist as Cuelist).Catalog as CuelistCatalog).NowShowingChanged -= NowShowingListView_NowShowingChanged;
                        }
                        catch (System.Exception)
                        {
                        }

                        // The chained casts assume the collection's Cuelist is a Cuelist and its
                        // Catalog is a CuelistCatalog; any other type yields null and the
                        // dereference throws.
                        if (newValue as CueCollection != null)
                        {
                                (((newValue as CueCollection).Cuelist as Cuelist).Catalog as CuelistCatalog).NowShowingChanged += NowShowingListView_NowShowingChanged;
                        }
                }

                /// <summary>
                /// Reacts to a change of the now-showing cue: when a container exists for the new
                /// cue it is scrolled into view and the loop timer is re-armed for it; otherwise
                /// the timer is stopped.
                /// </summary>
                void NowShowingListView_NowShowingChanged(object sender, NowOperatingChangedEventArgs e)
                {
                        // ContainerFromItem returns null when no row container has been generated
                        // for the cue, for example when it is not in this list or its row has not
                        // been realised, and in that case looping stops.
                        ListViewItem lvi = ItemContainerGenerator.ContainerFromItem(e.NewCue) as ListViewItem;
                        if (lvi != null)
                        {
                                lvi.BringIntoView();
                                StartLoopTimer(e.NewCue);
                        }
                        else
                                StopLoopTimer();
                }


                #region Looping

                /// <summary>
                /// Auto-advance timer; as a DispatcherTimer it ticks on the UI thread, so its
                /// handler can touch the list and the model directly.
                /// </summary>
                private DispatcherTimer loopTimer;
        
                /// <summary>
                /// Creates the timer with an interval of LoopTime seconds (5 by default) and starts
                /// it in single-shot mode; it does not start ticking until StartLoopTimer runs.
                /// </summary>
                private void SetupLoopTimer()
                {
                        loopTimer = new DispatcherTimer();
                        loopTimer.Interval = new TimeSpan(0, 0, LoopTime);
                        //                                                 hrs    min    sec
                        loopTimer.Tick += new EventHandler(loopTimer_Tick);

                        LoopAutoReset = false;
                }

                #region Loop mode

                /// <summary>
                /// LoopMode defaults to false, so auto-advance is off until it is set.
                /// </summary>
                public static readonly DependencyProperty LoopModeProperty = DependencyProperty.Register("LoopMode", typeof(bool), typeof(NowShowingListView), new PropertyMetadata(false, new PropertyChangedCallback(OnLoopModeChanged)));

                public bool LoopMode
                {
                        get
                        {
                                return (bool)GetValue(LoopModeProperty);
                        }
                        set
                        {
                                SetValue(LoopModeProperty, value);
                        }
                }

                /// <summary>
                /// Turning loop mode off stops the timer at once, but turning it on does not start
                /// it: ticking begins at the next NowShowingChanged. The new value is written to
                /// the local configuration store's AutoPlay setting in both cases.
                /// </summary>
                private static void OnLoopModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
                {
                        if (!((bool)e.NewValue))
                        {
                                ((d as NowShowingListView).loopTimer).Stop();
                        }

                        ObjectFactory.LocalConfigurationStore().AutoPlay = (bool)e.NewValue;
                }

                #endregion


                #region Loop time

                /// <summary>
                /// LoopTime defaults to 5 seconds and is always passed through RestrictLoopTime, so
                /// the stored value stays between 2 and 30.
                /// </summary>
                public static readonly DependencyProperty LoopTimeProperty = DependencyProperty.Register("LoopTime", typeof(int), typeof(NowShowingListView), new PropertyMetadata(5, new PropertyChangedCallback(OnLoopTimeChanged), new CoerceValueCallback(RestrictLoopTime)));

                public int LoopTime
                {
                        get
                        {
                                return (int)GetValue(LoopTimeProperty);
                        }
                        set
                        {
                                SetValue(LoopTimeProperty, value);
                        }
                }

                /// <summary>
                /// Receives the value after coercion, so setting 45 gives a 30-second interval and
                /// writes 30 to the stored AutoPlayInterval.
                /// </summary>
                private static void OnLoopTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
                {
                        ((d as NowShowingListView).loopTimer).Interval = new TimeSpan(0, 0, (int)e.NewValue);
                                //                                                             hrs    min    sec

                        ObjectFactory.LocalConfigurationStore().AutoPlayInterval = (int)e.NewValue;
                }

                /// <summary>
                /// Clamps the requested loop time into 2..30 seconds: 1 becomes 2, 45 becomes 30
                /// and 10 is returned unchanged.
                /// </summary>
                private static object RestrictLoopTime(DependencyObject d, object value)
                {
                        int loopTime = (int)value;
                        if (loopTime < 2)
                                return 2;
                        else if (loopTime > 30)
                                return 30;
                        else
                                return value;
                }
                #endregion

                /// <summary>
                /// In single-shot mode the timer is stopped before advancing, so a cue gets one
                /// tick. The advance does not ignore sub-cues, skips audio cues and wraps at the
                /// end of the playlist; if the move changes the now-showing cue, NowShowingChanged
                /// re-arms the timer for the new cue.
                /// </summary>
                private void loopTimer_Tick(object sender, System.EventArgs e)
                {
                        if (!LoopAutoReset)
                                loopTimer.Stop();

                        ClientMove(CueMoveDirection.Advance, false, true, false, true);
                }

                // Determine whether we need to start the timer ticking, and if so, what mode it should be in. We need to determine whether the
                // cue in question is capable of auto-playing -- if so, set to reset, or if not, set to single-shot mode
                private void StartLoopTimer(ICue startingCue)
                {
                        // Stopping first makes every call restart the full interval for the new
                        // cue instead of continuing a countdown already in progress.
                        loopTimer.Stop();
                        // Movie cues never arm the timer, so loop mode pauses on them until
                        // something else moves the list.
                        if (LoopMode && !startingCue.IsMovieCue)
                        {
                                loopTimer.Start();
                                // Set after Start, yet before any tick can run, because the tick
                                // is dispatched on this same UI thread. Cues with sub-cues keep
                                // the timer ticking so each tick steps through them; other cues
                                // get one tick.
                                LoopAutoReset = startingCue.HasSubCues;
                        }
                }
        
                private void StopLoopTimer()
                {
                        loopTimer.Stop();
                }        

                #endregion

                /// <summary>
                /// Maps a numeric direction to a move: any value above zero advances and zero goes
                /// back. Sub-cues are ignored and audio is blanked; audio skipping and playlist
                /// wrap follow LoopMode. Example: direction 1 with LoopMode false gives Advance,
                /// true, false, true, false.
                /// </summary>
                internal void ClientMove(uint direction)
                {
                        ClientMove(direction > 0 ? CueMoveDirection.Advance : CueMoveDirection.Prev, true, LoopMode, true, LoopMode);
                }

                /// <summary>
                /// Same move as ClientMove(uint), but only while loop mode is on; otherwise the
                /// call does nothing.
                /// </summary>
                internal void ClientMoveIfLooping(uint direction)
                {
                        if (LoopMode)
                                ClientMove(direction);
                }

                /// <summary>
                /// Forwards the move to the model's Show method; with no list bound it does
                /// nothing.
                /// </summary>
                private void ClientMove(CueMoveDirection direction, bool ignoreSubCues, bool skipAudio, bool blankAudio, bool loopPlaylist)
                {
                        if (ItemsSource != null)
                        {
                                CueCollection cuelist = ItemsSource as CueCollection;
                                Cuelist modelList = cuelist.Cuelist as Cuelist;
                                modelList.Show(direction, ignoreSubCues, skipAudio, blankAudio, loopPlaylist);
                        }
                }

                /// <summary>
                /// Unmarks and unsubscribes every buffered cue before emptying the list, so no cue
                /// keeps a cut mark or a CueDeletingEvent handler once it has left the buffer.
                /// </summary>
                private void ClearCopyBuffer()
                {
                        foreach (ICue c in copyBuffer)
                        {
                                c.IsCut = false;

                                (c as Cue).CueDeletingEvent -= CueDeleting;
                        }
                        copyBuffer.Clear();
                }

                /// <summary>
                /// Adds a cue to the buffer, marks it cut or copied, and subscribes to its deletion
                /// so the buffer is dropped if the cue goes away; the cast assumes the concrete
                /// type is Cue.
                /// </summary>
                private void AddToCopyBuffer(ICue cue, bool isCut)
                {
                        copyBuffer.Add(cue);
                        (cue as Cue).CueDeletingEvent += CueDeleting;
                        cue.IsCut = isCut;
                }

                /// <summary>
                /// Deleting any buffered cue empties the whole buffer and clears every cut mark.
                /// Paste relies on this being known: it works from a snapshot and collects the cut
                /// cues before deleting them.
                /// </summary>
                private void CueDeleting(object target, EventArgs e)
                {
                        ClearCopyBuffer();
                }


                #region Command handling
                #region Clipboard

                /// <summary>
                /// Bound to the Stop command; empties the buffer and removes all cut marks.
                /// </summary>
                private void ClearCopyBufferCmdExecuted(object target, ExecutedRoutedEventArgs e)
                {
                        ClearCopyBuffer();
                }

                /// <summary>
                /// Enabled only when at least one cue is buffered.
                /// </summary>
                private void ClearCopyBufferCmdCanExecute(object target, CanExecuteRoutedEventArgs e)
                {
                        e.CanExecute = copyBuffer.Count > 0;
                }

                /// <summary>
                /// Replaces the buffer with the current selection marked as cut; the cues stay in
                /// the list until a paste moves them.
                /// </summary>
                private void CutCmdExecuted(object target, ExecutedRoutedEventArgs e)
                {
                        ClearCopyBuffer();

                        foreach (ICue c in this.SelectedItems)
                                AddToCopyBuffer(c, true);
                }

                /// <summary>
                /// Needs edit mode and at least one selected cue.
                /// </summary>
                private void CutCmdCanExecute(object target, CanExecuteRoutedEventArgs e)
                {
                        e.CanExecute = !MainWindow.IsViewer && (this.SelectedItems.Count > 0);
                }

                /// <summary>
                /// Replaces the buffer with the current selection, unmarked, so a later paste
                /// duplicates the cues and leaves the originals.
                /// </summary>
                private void CopyCmdExecuted(object target, ExecutedRoutedEventArgs e)
                {
                        ClearCopyBuffer();

                        foreach (ICue c in this.SelectedItems)
                                AddToCopyBuffer(c, false);
                }

                /// <summary>
                /// Same condition as cut: edit mode and a non-empty selection.
                /// </summary>
                private void CopyCmdCanExecute(object target, CanExecuteRoutedEventArgs e)
                {
                        e.CanExecute = !MainWindow.IsViewer && (this.SelectedItems.Count > 0);
                }

                /// <summary>
                /// Pastes the buffered cues under the cuelist lock. A non-cut cue passed as the
                /// command parameter is the target and the cues follow it in buffer order;
                /// otherwise each cue is pasted in place. Cut cues are deleted after all pastes
                /// succeed or fail, and every failure is reported without stopping the loop.
                /// </summary>
                private void PasteCmdExecuted(object target, ExecutedRoutedEventArgs e)
                {
                        // With no list bound there is nothing to paste into.
                        if (ItemsSource == null)
                                return;

                        ICuelist cuelist = (ItemsSource as CueCollection).Cuelist;
                        if (cuelist == null)
                                return;

                        // Tracks whether the lock was actually taken, so the finally block only
                        // releases a lock this call holds, including after the busy early return.
                        bool locked = false;
                        try
                        {
                                // If another operation holds the database, the user sees a busy
                                // message and nothing is pasted.
                                if (!cuelist.LockDatabase())
                                {
                                        ApplicationErrorHandler.ShowError(ObjectFactory.AppResources.GetString("Application_Busy"));
                                        return;
                                }
                                locked = true;

                                // If this was a non-reference paste, then we're doing it based on the target parameter in the arguments.
                                ICue target_cue = e.Parameter as ICue;
                                // PasteCmdCanExecute already refuses a cut target, so the in-place
                                // branch below is reached when the parameter is null or is not a
                                // cue.
                                if (target_cue != null && !target_cue.IsCut)
                                {
                                        // Make a copy of the paste buffer so we can come back for sub-cues; we can't depend on the cut flag still being
                                        // set in immediately-pasted sub-cues
                                        ICue[] safe_copy_buffer = new ICue[copyBuffer.Count];
                                        // The snapshot matters because deleting cut cues clears
                                        // copyBuffer through CueDeleting; iterating the live list
                                        // during that would fail.
                                        copyBuffer.CopyTo(safe_copy_buffer);

                                        // By cue
                                        List<ICue> cutBuffer = new List<ICue>();

                                        // Chained paste example: buffer [A, B] and target T place
                                        // A after T, and the returned copy of A becomes the target
                                        // for B, giving T, A, B.
                                        foreach (ICue cue in safe_copy_buffer)
                                        {
                                                ICue current_cue = cue;

                                                try
                                                {
                                                        target_cue = cuelist.PasteCue(target_cue, current_cue, true); // pass true for paste_after, because after the first cue pasted, we're pasting successive cues after their predecessor
                                                        // Checked right after each paste, before any
                                                        // deletion could clear the flags, so every cut cue
                                                        // is collected.
                                                        if (current_cue.IsCut)
                                                                cutBuffer.Add(current_cue);
                                                }
                                                catch (PlaylistCueInsertAppendFailedException ex)
                                                {
                                                        ApplicationErrorHandler.ShowError(ObjectFactory.AppResources.GetString("Playlist_Errors_PasteFailed"));
                                                }
                                        }

                                        // We delete whatever's still in the cut buffer after the paste completes
                                        foreach (ICue current_cue in cutBuffer)
                                        {
                                                try
                                                {
                                                        // Deleting the first cut cue can raise its
                                                        // CueDeletingEvent, which empties copyBuffer and
                                                        // clears the other cut marks; the list collected
                                                        // above still holds them, so each is deleted.
                                                        current_cue.Delete();
                                                }
                                                catch (PlaylistCueDeleteFailedException de)
                                                {
                                                        ApplicationErrorHandler.ShowError(ObjectFactory.AppResources.GetString("Playlist_Errors_PasteFailed"));
                                                }
                                        }
                                }
                                else
                                {
                                        // In-place paste: a null target lets the model decide
                                        // where each cue goes; the rest follows the same snapshot,
                                        // collect and delete steps as the targeted branch.
                                        CueCollection list = ItemsSource as CueCollection;
                                        if (list != null)
                                        {
                                                // Make a copy of the paste buffer since an in-place paste will modify it
                                                ICue[] safe_copy_buffer = new ICue[copyBuffer.Count];
                                                // The snapshot is also needed here because deleting
                                                // cut cues empties copyBuffer through CueDeleting.
                                                copyBuffer.CopyTo(safe_copy_buffer);

                                                // By cue
                                                List<ICue> cutBuffer = new List<ICue>();

                                                foreach (ICue cue in safe_copy_buffer)
                                                {
                                                        ICue current_cue = cue;

                                                        try
                                                        {
                                                                list.Cuelist.PasteCue(null, current_cue);       // pass null here to get an in-place insert
                                                                // As in the targeted branch, the cut mark is read
                                                                // before any deletion can reset it.
                                                                if (current_cue.IsCut)
                                                                        cutBuffer.Add(current_cue);
                                                        }
                                                        catch (PlaylistCueInsertAppendFailedException ex)
                                                        {
                                                                ApplicationErrorHandler.ShowError(ObjectFactory.AppResources.GetString("Playlist_Errors_PasteFailed"));
                                                        }
                                                }

                                                // We delete whatever's still in the cut buffer after the paste completes
                                                foreach (ICue current_cue in cutBuffer)
                                                {
                                                        try
                                                        {
                                                                // A failed delete is reported and the loop moves on,
                                                                // so the remaining cut cues are still removed.
                                                                current_cue.Delete();
                                                        }
                                                        catch (PlaylistCueDeleteFailedException de)
                                                        {
                                                                ApplicationErrorHandler.ShowError(ObjectFactory.AppResources.GetString("Playlist_Errors_PasteFailed"));
                                                        }
                                                }
                                        }
                                }
                        }
                        finally
                        {
                                // Releases the lock on every exit path from the try block,
                                // including exceptions other than the ones caught per cue.
                                if (locked)
                                        cuelist.UnlockDatabase();
                        }
                }

                /// <summary>
                /// Enabled when something is buffered and the destination, if any, is not itself a
                /// cut cue, so cut cues cannot be pasted onto a cue that is about to be deleted.
                /// </summary>
                private void PasteCmdCanExecute(object target, CanExecuteRoutedEventArgs e)
                {
                        ICue dest = e.Parameter as ICue;
                        e.CanExecute = (((dest == null) || (!dest.IsCut))) && (copyBuffer.Count > 0);
                }

                /// <summary>
                /// Selects every row and takes focus so the following keyboard commands route
                /// through this view.
                /// </summary>
                private void SelectAllCmdExecuted(object target, ExecutedRoutedEventArgs e)
                {
                        this.SelectAll();
                        this.Focus();
                }

                private void SelectAllCmdCanExecute(object target, CanExecuteRoutedEventArgs e)
                {
                        // Needs edit mode and at least one item in the list.
                        e.CanExecute = !MainWindow.IsViewer && (this.Items.Count > 0);
                }
                #endregion

                /// <summary>
                /// Copies the selection into a separate list because SelectedItems is live and
                /// changes as cues are deleted, while the deletion only happens later when the user
                /// confirms.
                /// </summary>
                private void DeleteCmdExecuted(object target, ExecutedRoutedEventArgs e)
                {

                        List<ICue> cuesToZap = new List<ICue>();

                        foreach (ICue c in this.SelectedItems)
                                cuesToZap.Add(c);

                        DeleteCues(e.Source as NowShowingListView, cuesToZap);
                }

                /// <summary>
                /// Shows the confirmation with a count for several cues or the cue's display string
                /// for one; cl[0] assumes a non-empty list, which DeleteCmdCanExecute ensures by
                /// requiring a selection. The cue list rides along as the dialog parameter and
                /// comes back in the response.
                /// </summary>
                private void DeleteCues(NowShowingListView target, List<ICue> cl)
                {
                        ResponseCover cover = (System.Windows.Application.Current.MainWindow as Window1).ResponseCover;

                        string prompt;
                        if (cl.Count > 1)
                                prompt = string.Format(ObjectFactory.AppResources.GetString("Playlist_DeleteMultipleWarning_Text"), cl.Count);
                        else
                                prompt = string.Format(ObjectFactory.AppResources.GetString("Playlist_DeleteWarning_Text"), cl[0].DisplayString);

                        cover.ShowDialog(prompt, DeleteButtons, cl);
                        // Subscribes for the single answer; the handler removes itself, so
                        // repeated deletes do not stack handlers on the shared cover.
                        cover.ResponseClick += new ResponseCover.ResponseClickEventHandler(cover_ResponseClick);
                }
                 
                /// <summary>
                /// Handles the confirmation answer. Only the "Delete" button deletes, under the
                /// cuelist lock; "Cancel" or any other button leaves the cues in place.
                /// </summary>
                void cover_ResponseClick(object sender, ResponseClickEventArgs e)
                {
                        ResponseCover cover = sender as ResponseCover;
                        if (cover != null)
                                cover.ResponseClick -= cover_ResponseClick;

                        // The list is the parameter given to ShowDialog in DeleteCues; if the
                        // response carries anything else, nothing is deleted.
                        List<ICue> cl = e.Parameter as List<ICue>;
                        if ((e.ButtonName == "Delete") && (cl != null))
                        {
                                if (ItemsSource == null)
                                        return;

                                // We need to lock the database before we can delete the cue.
                                ICuelist cuelist = (ItemsSource as CueCollection).Cuelist;
                                if (cuelist == null)
                                        return;

                                bool locked = false;
                                try
                                {
                                        // A busy database shows an error and aborts the delete;
                                        // the finally block then skips unlocking because locked is
                                        // still false.
                                        if (!cuelist.LockDatabase())
                                        {
                                                ApplicationErrorHandler.ShowError(ObjectFactory.AppResources.GetString("Application_Busy"));
                                                return;
                                        }
                                        locked = true;

                                        // A PlaylistCueDeleteFailedException ends the loop, so
                                        // cues after the failing one stay in the list; one error
                                        // message is shown.
                                        foreach (ICue c in cl)
                                                c.Delete();
                                }
                                catch (PlaylistCueDeleteFailedException ex)
                                {
                                        ApplicationErrorHandler.ShowError(ObjectFactory.AppResources.GetString("Playlist_Errors_DeleteFailed"));
                                }
                                finally
                                {
                                        if (locked)
                                                cuelist.UnlockDatabase();
                                }
                        }
                }

                /// <summary>
                /// Needs edit mode and at least one selected cue.
                /// </summary>
                private void DeleteCmdCanExecute(object target, CanExecuteRoutedEventArgs e)
                {
                        e.CanExecute = !MainWindow.IsViewer && (this.SelectedItems.Count > 0);
                }
        
                #region Appending cues

                /// <summary>
                /// Shared CanExecute for appending cues: edit mode and a bound list.
                /// </summary>
                private void IsCuelistOpen(object target, CanExecuteRoutedEventArgs e)
                {
                        e.CanExecute = !MainWindow.IsViewer && (ItemsSource != null);
                }

                /// <summary>
                /// Lets the user pick one or more media files and appends one file cue per name, in
                /// the order the dialog returns them, under the cuelist lock. The first exception
                /// stops the remaining files and shows a message naming the failing file where the
                /// exception provides one.
                /// </summary>
                void AppendFileCueExecuted(object sender, ExecutedRoutedEventArgs e)
                {
                        NowShowingListView target = e.Source as NowShowingListView;
                        if ((target != null) && (target.ItemsSource != null))
                        {
                                CueCollection cuelist = target.ItemsSource as CueCollection;

                                // Show the file dialog
                                OpenFileDialog dlg = new OpenFileDialog();
                                dlg.Title = ObjectFactory.AppResources.GetString("Dialogs_LoadMedia");
                                dlg.FileName = "";
                                dlg.DefaultExt = "*";
                                // The filter list comes from the application resources, so the
                                // extensions offered match what IsSupportedFileType accepts only
                                // as far as those resources agree.
                                dlg.Filter =  ObjectFactory.AppResources.FileTypeDialogFilter;
                                dlg.Multiselect = true;

                                // Attach cancel event handler
                                bool? res;
                                try
                                {
                                        // The validation handler is attached only while the dialog
                                        // is open and always detached in finally, so it cannot
                                        // pile up across calls.
                                        dlg.FileOk += dlg_FileOk;

                                        // Show the dialog
                                        res = dlg.ShowDialog();
                                }
                                finally
                                {
                                        dlg.FileOk -= dlg_FileOk;
                                }

                                // Process the dialog
                                if (res.HasValue && res.Value)
                                {
                                        bool locked = false;
                                        try
                                        {
                                                // Locks before touching the model; if the lock is
                                                // refused, no files are appended.
                                                if (!cuelist.Cuelist.LockDatabase())
                                                {
                                                        ApplicationErrorHandler.ShowError(ObjectFactory.AppResources.GetString("Application_Busy"));
                                                        return;
                                                }
                                                locked = true;

                                                foreach (string fileName in dlg.FileNames)
                                                {
                                                        // Empty names are skipped; every other name is
                                                        // appended in turn.
                                                        if (fileName.Length > 0)
                                                                cuelist.Cuelist.AppendFileCue(fileName);
                                                }
                                        }
                                        catch (FileNotFoundException fnfe)
                                        {
                                                ApplicationErrorHandler.ShowError(string.Format(ObjectFactory.AppResources.GetString("Playlist_Errors_FileNotFound"), fnfe.FileName));
                                        }
                                        catch (PlaylistCueInsertAppendInvalidFileTypeException itfe)
                                        {
                                                ApplicationErrorHandler.ShowError(string.Format(ObjectFactory.AppResources.GetString("Playlist_Errors_UnsupportedFileType"), itfe.FileName));
                                        }
                                        catch (PlaylistCueInsertAppendFailedException ce)
                                        {
                                                ApplicationErrorHandler.ShowError(ObjectFactory.AppResources.GetString("Playlist_Errors_InsertCueFailed"));
                                        }
                                        finally
                                        {
                                                if (locked)
                                                        cuelist.Cuelist.UnlockDatabase();
                                        }
                                }
                        }
                }

                /// <summary>
                /// Validates the chosen files before the dialog closes: the first file that is
                /// missing or has an unsupported type triggers a warning and sets Cancel, which
                /// keeps the dialog open for another choice.
                /// </summary>
                void dlg_FileOk(object sender, CancelEventArgs e)
                {
                        OpenFileDialog dlg = sender as OpenFileDialog;
                        if (dlg != null)
                        {
                                foreach (string fileName in dlg.FileNames)
                                {
                                        FileInfo fi = new FileInfo(fileName);
                                        if ((!fi.Exists) || (!ObjectFactory.AppResources.IsSupportedFileType(fi)))
                                        {
                                                MessageBox.Show(string.Format(ObjectFactory.AppResources.GetString("Dialogs_UnsupportedFileTypeBody"), fi.Name),
                                                        ObjectFactory.AppResources.GetString("Dialogs_UnsupportedFileTypeTitle"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                                e.Cancel = true;
                                                break;
                                        }
                                }
                        }
                }

                /// <summary>
                /// Opens the shared input cover with one "URL" text field. Both the completion and
                /// validation handlers are attached here and removed again by cover_Input, so they
                /// live for exactly one prompt.
                /// </summary>
                void AppendURLCueExecuted(object sender, ExecutedRoutedEventArgs e)
                {
                        // Show the input cover
                        InputCover cover = (System.Windows.Application.Current.MainWindow as Window1).InputCover;
                        cover.InputCoverEvent += cover_Input;
                        cover.InputCoverValidationEvent += cover_InputCoverValidationEvent;
                        cover.Reset();
                        cover.Add("URL", new StringInputDescriptor());
                        cover.Show(ObjectFactory.AppResources.GetString("EnterURL_Title"));
                }

                void cover_Input(object sender, InputCoverEventArgs e)
                {
                        InputCover cover = sender as InputCover;
                        if (cover != null)
                        {
                                cover.InputCoverEvent -= cover_Input;
                                cover.InputCoverValidationEvent -= cover_InputCoverValidationEvent;
                        }

                        if (e.OKClicked)
                        {
                                CueCollection cuelist = this.ItemsSource as CueCollection;

                                try
                                {
                                        cuelist.Cuelist.AppendURLCue((cover.Get("URL") as StringInputDescriptor).Value);
                                }
                                catch (UriFormatException ufe)
                                {
                                        ApplicationErrorHandler.ShowError(ObjectFactory.AppResources.GetString("Playlist_Errors_BadURI"));
                                }
                                catch (PlaylistCueInsertAppendFailedException ce)
                                {
                                        ApplicationErrorHandler.ShowError(ObjectFactory.AppResources.GetString("Playlist_Errors_InsertCueFailed"));
                                }                        
                        }
                }

                void cover_InputCoverValidationEvent(object sender, InputCoverValidationEventArgs e)
                {
                        InputCover cover = sender as InputCover;
                        if (cover != null)
                        {
                                StringInputDescriptor sid = cover.Get("URL") as StringInputDescriptor;
                                if (sid == null)
                                {
                                        e.IsValid = false;
                                        e.ValidationErrorText = "??";
                                        return;
                                }

                                // Over-long input sets the field's own error text instead of the
                                // event's validation text.
                                if (sid.Value.Length > 150)
                                {
                                        e.IsValid = false;
                                        sid.ErrorText = ObjectFactory.AppResources.GetString("EnterURL_TooLong"); 
                                        return;
                                }
                                
                                e.IsValid = RegexTester.IsValidURI(sid.Value);
                                if (!e.IsValid)
                                {
                                        string withHttp = "http://" + sid.Value;
                                        e.IsValid = RegexTester.IsValidURI(withHttp);
                                        
                                        if (e.IsValid)
                                        {
                                                // When updates are not permitted the input is still
                                                // reported valid, but the field keeps the text as
                                                // typed.
                                                if (e.UpdatesPermitted)
                                                        sid.Value = withHttp;
                                        }
                                        else
                                        {
                                                sid.ErrorText = ObjectFactory.AppResources.GetString("EnterURL_Error");
                                        }
                                }
                        }
                }
                #endregion

                #region Cue actions
                #region Position
                /// <summary>
                /// Reads the model through e.Source, so the command is disabled when routed from
                /// anything other than a NowShowingListView with a bound list.
                /// </summary>
                private void ShowNextCanExecute(object sender, CanExecuteRoutedEventArgs e)
                {
                        NowShowingListView target = e.Source as NowShowingListView;
                        if ((target != null) && (target.ItemsSource != null))
                        {
                                CueCollection cuelist = target.ItemsSource as CueCollection;
                                Cuelist modelList = cuelist.Cuelist as Cuelist;
                                e.CanExecute = modelList.CanShowNext;
                        }
                        else
                                e.CanExecute = false;
                }

                /// <summary>
                /// Asks the model to show the next cue; the view updates when the catalog raises
                /// NowShowingChanged.
                /// </summary>
                private void ShowNextExecuted(object sender, ExecutedRoutedEventArgs e)
                {
                        NowShowingListView target = e.Source as NowShowingListView;
                        if ((target != null) && (target.ItemsSource != null))
                        {
                                CueCollection cuelist = target.ItemsSource as CueCollection;
                                Cuelist modelList = cuelist.Cuelist as Cuelist;
                                modelList.ShowNext();
                        }
                }

                /// <summary>
                /// Mirrors ShowNextCanExecute using the model's CanShowPrevious.
                /// </summary>
                private void ShowPreviousCanExecute(object sender, CanExecuteRoutedEventArgs e)
                {
                        NowShowingListView target = e.Source as NowShowingListView;
                        if ((target != null) && (target.ItemsSource != null))
                        {
                                CueCollection cuelist = target.ItemsSource as CueCollection;
                                Cuelist modelList = cuelist.Cuelist as Cuelist;
                                e.CanExecute = modelList.CanShowPrevious;
                        }
                        else
                                e.CanExecute = false;
                }

                /// <summary>
                /// Asks the model to show the previous cue.
                /// </summary>
                private void ShowPreviousExecuted(object sender, ExecutedRoutedEventArgs e)
                {
                        NowShowingListView target = e.Source as NowShowingListView;
                        if ((target != null) && (target.ItemsSource != null))
                        {
                                CueCollection cuelist = target.ItemsSource as CueCollection;
                                Cuelist modelList = cuelist.Cuelist as Cuelist;
                                modelList.ShowPrevious();
                        }
                }

                /// <summary>
                /// Enabled from the model's CanPlayNext when routed from a bound
                /// NowShowingListView.
                /// </summary>
                private void PlayNextCanExecute(object sender, CanExecuteRoutedEventArgs e)
                {
                        NowShowingListView target = e.Source as NowShowingListView;
                        if ((target != null) && (target.ItemsSource != null))
                        {
                                CueCollection cuelist = target.ItemsSource as CueCollection;
                                Cuelist modelList = cuelist.Cuelist as Cuelist;
                                e.CanExecute = modelList.CanPlayNext;
                        }
                        else
                                e.CanExecute = false;
                }

                /// <summary>
                /// Asks the model to play the next cue.
                /// </summary>
                private void PlayNextExecuted(object sender, ExecutedRoutedEventArgs e)
                {
                        NowShowingListView target = e.Source as NowShowingListView;
                        if ((target != null) && (target.ItemsSource != null))
                        {
                                CueCollection cuelist = target.ItemsSource as CueCollection;
                                Cuelist modelList = cuelist.Cuelist as Cuelist;
                                modelList.PlayNext();
                        }
                }

                /// <summary>
                /// Enabled from the model's CanPlayPrevious when routed from a bound
                /// NowShowingListView.
                /// </summary>
                private void PlayPreviousCanExecute(object sender, CanExecuteRoutedEventArgs e)
                {
                        NowShowingListView target = e.Source as NowShowingListView;
                        if ((target != null) && (target.ItemsSource != null))
                        {
                                CueCollection cuelist = target.ItemsSource as CueCollection;
                                Cuelist modelList = cuelist.Cuelist as Cuelist;
                                e.CanExecute = modelList.CanPlayPrevious;
                        }
                        else
                                e.CanExecute = false;
                }

                /// <summary>
                /// Asks the model to play the previous cue.
                /// </summary>
                private void PlayPreviousExecuted(object sender, ExecutedRoutedEventArgs e)
                {
                        NowShowingListView target = e.Source as NowShowingListView;
                        if ((target != null) && (target.ItemsSource != null))
                        {
                                CueCollection cuelist = target.ItemsSource as CueCollection;
                                Cuelist modelList = cuelist.Cuelist as Cuelist;
                                modelList.PlayPrevious();
                        }
                }

                /// <summary>
                /// Scrolls the first row into view without changing the selection; if no container
                /// has been generated for that row, nothing happens.
                /// </summary>
                private void MoveHomeExecuted(object sender, ExecutedRoutedEventArgs e)
                {
                        if ((Items != null) && (Items.Count > 0))
                        {
                                object firstItem = Items[0];
                                ListViewItem lvi = ItemContainerGenerator.ContainerFromItem(firstItem) as ListViewItem;
                                if (lvi != null)
                                        lvi.BringIntoView();
                        }
                }

                /// <summary>
                /// Scrolls the last row into view, with the same no-container rule as
                /// MoveHomeExecuted.
                /// </summary>
                private void MoveEndExecuted(object sender, ExecutedRoutedEventArgs e)
                {
                        if ((Items != null) && (Items.Count > 0))
                        {
                                object lastItem = Items[Items.Count - 1];
                                ListViewItem lvi = ItemContainerGenerator.ContainerFromItem(lastItem) as ListViewItem;
                                if (lvi != null)
                                        lvi.BringIntoView();
                        }
                }

                private void SelectLeftExecuted(object sender, ExecutedRoutedEventArgs e)
                {
                }

                private void SelectRightExecuted(object sender, ExecutedRoutedEventArgs e)
                {
                }
                #endregion

                /// <summary>
                /// Saves the right-clicked cue's content to a user-chosen path. The source must be
                /// a row whose content is a non-URL cue. The save filter is built from the display
                /// string's extension, for example "clip.mp4" gives "MP4 Files (*.mp4)|*.mp4|All
                /// Files (*.*)|*.*"; with no extension only All Files is offered.
                /// </summary>
                private void SaveCueAsCmdExecuted(object target, ExecutedRoutedEventArgs e)
                {
                        ListViewItem lvi = e.OriginalSource as ListViewItem;
                        ICue rightClicked;
                        if ((lvi != null) && (((rightClicked = lvi.Content as ICue) != null)) && (rightClicked.CueType != CueType.URL))
                        {
                                // Show the file dialog
                                SaveFileDialog dlg = new SaveFileDialog();
                                dlg.FileName = rightClicked.DisplayString;
                                FileInfo fi = new FileInfo(rightClicked.DisplayString);
                                if (fi.Extension.Length > 0)
                                        dlg.Filter = fi.Extension.ToUpper() + " Files (*" + fi.Extension + ")|*" + fi.Extension + "|All Files (*.*)|*.*";
                                else
                                        dlg.Filter = "All Files (*.*)|*.*";

                                bool? res = dlg.ShowDialog();
                                if (res.GetValueOrDefault() && res.HasValue)
                                {
                                        try
                                        {
                                                // Any exception from SaveAs is caught and its
                                                // message shown, so a failed save never leaves this
                                                // handler.
                                                rightClicked.SaveAs(dlg.FileName);
                                        }
                                        catch (Exception ex)
                                        {
                                                ApplicationErrorHandler.ShowError(ex.Message);
                                        }
                                }
                        }
                }

                /// <summary>
                /// Uses the same row and cue-type test as SaveCueAsCmdExecuted and enables the
                /// command only outside viewer mode.
                /// </summary>
                private void SaveCueAsCmdCanExecute(object sender, CanExecuteRoutedEventArgs e)
                {
                        ListViewItem lvi = e.OriginalSource as ListViewItem;
                        ICue rightClicked;
                        if ((lvi != null) && (((rightClicked = lvi.Content as ICue) != null)) && (rightClicked.CueType != CueType.URL))
                        {
                                // Enable if we're editing the current cuelist.
                                e.CanExecute = !MainWindow.IsViewer;
                        }
                        else
                        {
                                e.CanExecute = false;
                        }
                }

                /// <summary>
                /// Picks the cue a movie command acts on: the command parameter if it is a cue,
                /// else the selected item; returns null unless that cue is a Movie cue.
                /// </summary>
                private ICue GetAffectedMovieCue(object parameter)
                {
                        ICue affectedCue = parameter as ICue;
                        if (affectedCue == null)
                                affectedCue = this.SelectedItem as ICue;

                        if ((affectedCue != null) && (affectedCue.CueType == CueType.Movie))
                                return affectedCue;
                        else
                                return null;
                }

                #region Speaker notes
                /// <summary>
                /// Only checks viewer mode; the executed handler separately requires a cue as
                /// parameter and does nothing without one.
                /// </summary>
                private void EditSpeakerNotesCanExecute(object target, CanExecuteRoutedEventArgs e)
                {
                        e.CanExecute = !MainWindow.IsViewer;
                }

                /// <summary>
                /// Opens the input cover with the cue's current notes and stores the cue as the
                /// cover's parameter, so the completion handler knows which cue to update.
                /// </summary>
                private void EditSpeakerNotesExecuted(object target, ExecutedRoutedEventArgs e)
                {
                        ICue theCue = e.Parameter as ICue;
                        if (!MainWindow.IsViewer && (theCue != null))
                        {
                                InputCover cover = (System.Windows.Application.Current.MainWindow as Window1).InputCover;
                                cover.InputCoverEvent += cover_SpeakerNotesInput;
                                cover.Reset();
                                cover.Add("Notes", new MultilineStringInputDescriptor("Notes", theCue.SpeakerNotes));
                                cover.Parameter = theCue;
                                cover.Show(ObjectFactory.AppResources.GetString("Dialogs_SpeakerNotes_Title"));
                        }
                }
  
                /// <summary>
                /// Takes the cue back from the cover, detaches itself, and on OK writes the edited
                /// notes to the cue; cancel leaves the notes unchanged.
                /// </summary>
                void cover_SpeakerNotesInput(object sender, InputCoverEventArgs e)
                {
                        InputCover cover = sender as InputCover;
                        ICue theCue = null;
                        if (cover != null)
                        {
                                theCue = cover.Parameter as ICue;
                                cover.InputCoverEvent -= cover_SpeakerNotesInput;
                        }

                        if ((theCue != null) && e.OKClicked)
                        {
                                theCue.SpeakerNotes = (cover.Get("Notes") as MultilineStringInputDescriptor).Value;
                        }
                }
                #endregion

                /// <summary>
                /// Launches video preparation for the affected movie cue when it is a GRCue; the
                /// command is marked handled either way, so it does not route further.
                /// </summary>
                private void PrepVideoExecuted(object target, ExecutedRoutedEventArgs e)
                {
                        GRCue affectedCue = GetAffectedMovieCue(e.Parameter) as GRCue;

                        if (affectedCue != null)
                                VideoPrep.Launch(affectedCue);

                        e.Handled = true;
                }

                /// <summary>
                /// Enabled outside viewer mode when GetAffectedMovieCue finds a movie cue in the
                /// parameter or the selection.
                /// </summary>
                private void PrepVideoCanExecute(object sender, CanExecuteRoutedEventArgs e)
                {
                        e.CanExecute = !MainWindow.IsViewer && GetAffectedMovieCue(e.Parameter) != null;
                }

                /// <summary>
                /// Opens the URL prompt prefilled with the cue's current location, reusing the same
                /// validation as appending a URL; the cue is kept as the cover's parameter.
                /// </summary>
                private void EditURLExecuted(object target, ExecutedRoutedEventArgs e)
                {
                        ICue theCue = e.Parameter as ICue;
                        if ((theCue != null) && (theCue.CueType == CueType.URL))
                        {
                                InputCover cover = (System.Windows.Application.Current.MainWindow as Window1).InputCover;
                                cover.InputCoverEvent += cover_EditedURLInput;
                                cover.InputCoverValidationEvent += cover_InputCoverValidationEvent;
                                cover.Reset();
                                cover.Add("URL", new StringInputDescriptor(null, theCue.FileLocation));
                                cover.Parameter = theCue;
                                cover.Show(ObjectFactory.AppResources.GetString("EnterURL_Title"));
                        }
                }

                /// <summary>
                /// Detaches both prompt handlers, then on OK replaces the URL cue: it inserts a new
                /// URL cue relative to the old one first and deletes the old one afterwards, so the
                /// old cue still exists as the insert anchor.
                /// </summary>
                void cover_EditedURLInput(object sender, InputCoverEventArgs e)
                {
                        InputCover cover = sender as InputCover;
                        ICue theCue = null;
                        if (cover != null)
                        {
                                theCue = cover.Parameter as ICue;
                                cover.InputCoverEvent -= cover_EditedURLInput;
                                cover.InputCoverValidationEvent -= cover_InputCoverValidationEvent;
                        }

                        if ((theCue != null) && (e.OKClicked))
                        {
                                CueCollection cuelist = this.ItemsSource as CueCollection;

                                cuelist.Cuelist.InsertURLCue(theCue, (cover.Get("URL") as StringInputDescriptor).Value);
                                theCue.Delete();
                        }
                }

                /// <summary>
                /// Shows a modal information window for the cue passed as parameter, placed at the
                /// mouse or at the centre of the cue's row, with its width limited to the room left
                /// on the virtual screen.
                /// </summary>
                private void FileInfoCmdExecuted(object target, ExecutedRoutedEventArgs e)
                {
                        ICue theCue = e.Parameter as ICue;

                        if (theCue != null)
                        {
                                CueInformation ci = new CueInformation();

                                // Populate the CueInfo popup's location by looking up the control's parent window on the
                                // screen and then adding the mouse offset.

                                if (ItemContainerGenerator.Status != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
                                {
                                        // Until containers are generated there is no row to anchor
                                        // to, so the window goes at the mouse position within the
                                        // main window, offset by the window's own Left and Top.
                                        Point relativeMouseLocation = Mouse.GetPosition(Application.Current.MainWindow);

                                        ci.Left = Application.Current.MainWindow.Left + relativeMouseLocation.X;
                                        ci.Top = Application.Current.MainWindow.Top + relativeMouseLocation.Y;
                                }
                                else
                                {
                                        ListViewItem lvi = ItemContainerGenerator.ContainerFromItem(theCue) as ListViewItem;
                                        if (lvi != null)
                                        {
                                                // With containers generated, the row's centre is
                                                // converted to screen coordinates; if the cue has no
                                                // row, Left and Top keep the window's defaults.
                                                Point relativeMouseLocation = new Point(lvi.ActualWidth / 2, lvi.ActualHeight / 2);
                                                Point screenMouseLocation = lvi.PointToScreen(relativeMouseLocation);

                                                ci.Left = screenMouseLocation.X;
                                                ci.Top = screenMouseLocation.Y;
                                        }
                                }

                                // Leaves a 10-unit margin to the right edge. Example: a virtual
                                // screen 1920 wide with Left at 1500 gives a MaxWidth of 410.
                                ci.MaxWidth = SystemParameters.VirtualScreenWidth - ci.Left - 10;

                                ci.DataContext = theCue;

                                ci.ShowDialog();
                        }
                }


                /// <summary>
                /// Enabled outside viewer mode only when the parameter is a URL cue.
                /// </summary>
                private void EditURLCanExecute(object sender, CanExecuteRoutedEventArgs e)
                {
                        ICue theCue = e.Parameter as ICue;
                        e.CanExecute = !MainWindow.IsViewer && (theCue != null) && (theCue.CueType == CueType.URL);
                }

                #endregion
                #endregion

                /// <summary>
                /// Built once in the constructor and reused for every delete confirmation.
                /// </summary>
                List<ResponseCover.ButtonSpec> DeleteButtons = new List<ResponseCover.ButtonSpec>();       // Button specs for delete confirmation

                /// <summary>
                /// Set by StartLoopTimer from the cue's HasSubCues and read by loopTimer_Tick.
                /// </summary>
                bool LoopAutoReset = false;    // Indicates whether the loopTimer needs to be stopped after firing once, or whether it should continue ticking
                /// <summary>
                /// Cues currently cut or copied, in the order they were selected; each entry
                /// carries a CueDeletingEvent subscription that ClearCopyBuffer removes. The list
                /// is replaced on every cut or copy, and emptied by the Stop command or when any
                /// buffered cue is deleted.
                /// </summary>
                private List<ICue> copyBuffer = new List<ICue>();
        
                private ISystemConfigurator _configurator;
        }
}
