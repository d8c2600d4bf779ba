using System;
using System.ComponentModel;
using System.Windows;
using Valdaro.CuesNew;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Valdaro.Controls;
using System.Windows.Input;

namespace Valdaro
{
    /// <summary>
    /// Used to build cue info panes in a separate window
    /// </summary>
    public partial class SubCueWindow : Window
    {

        /// <summary>
        /// Reuses the window already owned by mainWindow that shows this same cue instance, so each
        /// cue gets at most one separate window. The match is by reference on DataContext, so an
        /// equal but distinct cue object still gets a new window.
        /// </summary>
        public static void OpenWindow(Window mainWindow, ICue newCue)
        {
            // look for an existing window for this cue-- if found, re-activate it, else create a new one
            Window foundWindow = null;
            foreach (Window w in mainWindow.OwnedWindows)
            {
                if (w is SubCueWindow && w.DataContext == newCue)
                {
                    foundWindow = w;
                    break;
                }
            }

            if (foundWindow == null)
            {
                SubCueWindow sw = new SubCueWindow();
                // Owner must be set before Show; the MainWindow property and the key forwarding
                // both depend on the owner being a Window1.
                sw.Owner = mainWindow; // owner relationship ensures cascade-closing
                sw.DataContext = newCue;
                sw.Show();
            }
            else
                foundWindow.Focus();
        }

        public SubCueWindow()
        {
            InitializeComponent();
            // Hooked before DataContext is assigned in OpenWindow, so the first assignment already
            // restores the saved position and subscribes to the cue.
            DataContextChanged += new DependencyPropertyChangedEventHandler(SubCueWindow_DataContextChanged);
            // Location and size changes share one handler; SaveSizeChanges and IsLoaded decide
            // whether anything is written back.
            LocationChanged += new EventHandler(SaveSizeLocationChange);
            SizeChanged += new SizeChangedEventHandler(SaveSizeLocationChange);
            PreviewKeyDown += new KeyEventHandler(SubCueWindow_PreviewKeyDown);
        }

        private Window1 MainWindow { get { return Owner as Window1; } }

        protected override void OnClosed(EventArgs e)
        {
            if(DataContext != null)
            {
                // if program (not user) closed us, re-attach the cue to it's current position in the cuelist

                ICue thisCue = DataContext as ICue;

                // Clearing DataContext also runs the DataContextChanged handler, which
                // unsubscribes from the cue's events, so a closed window no longer reacts to the
                // cue.
                DataContext = null; // necessary to prevent ShowCue from showing again in this window

                // The cue is re-shown in the cuelist only when it is still showing and no longer
                // flagged for a separate window, that is when the flag was cleared and the
                // property-change handler closed this window. When the user closed it, nothing is
                // re-shown here.
                if (thisCue.NowShowing && !thisCue.ShowInSeparateWindow)
                    thisCue.Cuelist.ShowCue(thisCue, true, CueMoveDirection.Advance);
            }

            base.OnClosed(e);
        }

        void SubCueWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // forward to the main window handler, because it handles move-cursor-up/down, as well as editing-text behavior
            MainWindow.Window_PreviewKeyDown(sender, e);
        }

        /// <summary>
        /// Primarily to handle the synchronization of closing, if the cue is removed via the main
        /// window's cuelist or the delete key
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void SubCueWindow_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Unsubscribing the old cue first keeps a reassigned window from being closed by, or
            // listening to, a cue it no longer shows.
            if (e.OldValue is ICue)
            {
                ICue oldCue = e.OldValue as ICue;
                oldCue.CueDeletingEvent -= new EventHandler(cue_CueDeletingEvent);
                oldCue.PropertyChanged -= new PropertyChangedEventHandler(cue_PropertyChanged);
            }

            if (e.NewValue is ICue)
            {
                ICue newCue = e.NewValue as ICue;

                // Setting Left, Top, Width and Height below raises LocationChanged and
                // SizeChanged. With saving off, restoring a position cannot overwrite the stored
                // values with intermediate ones.
                SaveSizeChanges = false;
                // A contracted cue keeps only a point, so the size falls back to MinWidth and
                // MinHeight. An expanded cue restores its full Rect.
                if (newCue.IsContracted)
                {
                    Left = newCue.ContractedLocation.X;
                    Top = newCue.ContractedLocation.Y; ;
                    Width = MinWidth;
                    Height = MinHeight;
                }
                else
                {
                    Left = newCue.WindowLocation.X;
                    Top = newCue.WindowLocation.Y;
                    Width = newCue.WindowLocation.Width;
                    Height = newCue.WindowLocation.Height;
                }
                SaveSizeChanges = true;

                // Subscribed after the geometry is set, so property changes during the restore are
                // not handled.
                newCue.PropertyChanged += new PropertyChangedEventHandler(cue_PropertyChanged);
                newCue.CueDeletingEvent += new EventHandler(cue_CueDeletingEvent);
            }
        }

        ICue Cue { get { return DataContext as ICue; } }

        void cue_CueDeletingEvent(object sender, EventArgs e)
        {
            // A deleted cue has lost its separate-window flag already; clearing DataContext keeps
            // OnClosed from showing it again.
            DataContext = null;
            Close();
        }

        void cue_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Only this property is acted on; every other property change is ignored.
                case "ShowInSeparateWindow":
                    // if this cue was set back to normal mode, close this window
                    ICue thisCue = DataContext as ICue;
                    if (thisCue != null && !thisCue.ShowInSeparateWindow)
                    {
                        Close();
                    }
                    break;

                default:
                    break;
            }
        }

        #region Save Window size and location to the Cue object

        void SaveSizeLocationChange(object sender, EventArgs e)
        {
            // Writes are skipped before Loaded and while SaveSizeChanges is off, which covers the
            // initial layout, the restore and animations. Otherwise the stored geometry would pick
            // up transient values.
            if (IsLoaded &&  SaveSizeChanges)
            {
                GRCue thisCue = DataContext as GRCue;
                // Only GRCue stores window geometry, so any other cue type leaves nothing saved.
                if (thisCue == null) return; // not a GR panel

                // The contracted state saves only its top-left corner. The expanded state saves
                // the whole rectangle, so collapsing never changes the remembered expanded size.
                if (thisCue.IsContracted)
                    thisCue.ContractedLocation = new Point(Left, Top);
                else
                    thisCue.WindowLocation = new Rect(Left, Top, Width, Height);
            }
        }

        // needed to prevent saving the Cue values during the Layout/Loaded sequence
        private bool SaveSizeChanges { get; set; }

        #endregion

        void Viewer_CloseRequested(object sender, EventArgs e)
        {
            // Turned off before closing so the size and location events raised during close are
            // not saved into the cue.
            SaveSizeChanges = false;
            Close();
        }

        void Viewer_MoveRequested(object sender, EventArgs e)
        {
            DragMove();
        }

        void Viewer_WindowRequestedStateChanged(object sender, WindowRequestedStateChangedEventArgs e)
        {
            // Both branches turn saving off, start a 500 ms storyboard and restore saving when it
            // completes. The final values are also set directly, because FillBehavior.Stop drops
            // the animated values once the storyboard ends.
            if (e.State == WindowRequestedState.Expanded)
            {
                /* disable location sync during animation */
                SaveSizeChanges = false;

                Storyboard sb = ExpandStoryboard();
                // Saving resumes only at completion. If the storyboard never completes, saving
                // stays off until the DataContext is set again.
                sb.Completed += ((s2, e2) => { SaveSizeChanges = true; });
                sb.Begin(this);

                // These local values become visible once the animation stops holding the
                // properties, so the window stays at the target size rather than snapping back to
                // its start.
                this.Left = Cue.WindowLocation.Left;
                this.Top = Cue.WindowLocation.Top;
                this.Height = Cue.WindowLocation.Height;
                this.Width = Cue.WindowLocation.Width;
                this.ResizeMode = System.Windows.ResizeMode.CanResizeWithGrip;
            }
            else if (e.State == WindowRequestedState.Contracted)
            {
                // disable location sync during animation
                SaveSizeChanges = false;

                Storyboard sb = ContractStoryboard();
                sb.Completed += ((s2, e2) => { SaveSizeChanges = true; });
                sb.Begin(this);

                this.Left = Cue.ContractedLocation.X;
                this.Top = Cue.ContractedLocation.Y;
                this.Height = MinHeight;
                this.Width = MinWidth;
                // Contracted windows have a fixed MinWidth by MinHeight size, so resizing is
                // turned off to keep the stored point-only state consistent.
                this.ResizeMode = System.Windows.ResizeMode.NoResize; // disable resizing cursors
            }
        }

        #region Animations

        /// <summary>
        /// Create the storyboard for expanding the windows size/position
        /// </summary>
        /// <returns></returns>
        Storyboard ExpandStoryboard()
        {
            Storyboard sb = new Storyboard();
            // Stop releases the four animated properties at the end so the local values set
            // afterwards take effect and the user can move or resize again.
            sb.FillBehavior = FillBehavior.Stop;

            DoubleAnimation HeightAnim = new DoubleAnimation();
            HeightAnim.BeginTime = TimeSpan.FromMilliseconds(0);
            HeightAnim.Duration = new System.Windows.Duration(TimeSpan.FromMilliseconds(500));
            // Mirrors ContractStoryboard: it runs from the contracted size and point to the saved
            // WindowLocation. Example: MinHeight 40 and a saved Height of 300 animate from 40 to
            // 300 over 500 ms.
            HeightAnim.From = 0 + MinHeight;
            HeightAnim.To = Cue.WindowLocation.Height;

            Storyboard.SetTargetProperty(HeightAnim, new PropertyPath(HeightProperty));
            sb.Children.Add(HeightAnim);

            DoubleAnimation WidthAnim = new DoubleAnimation();
            WidthAnim.BeginTime = TimeSpan.FromMilliseconds(0);
            WidthAnim.Duration = new System.Windows.Duration(TimeSpan.FromMilliseconds(500));
            WidthAnim.From = 0 + MinWidth;
            WidthAnim.To = Cue.WindowLocation.Width;

            Storyboard.SetTargetProperty(WidthAnim, new PropertyPath(WidthProperty));
            sb.Children.Add(WidthAnim);

            DoubleAnimation LeftAnim = new DoubleAnimation();
            LeftAnim.BeginTime = TimeSpan.FromMilliseconds(0);
            LeftAnim.Duration = new System.Windows.Duration(TimeSpan.FromMilliseconds(500));
            LeftAnim.From = Cue.ContractedLocation.X;
            LeftAnim.To = Cue.WindowLocation.Left;

            Storyboard.SetTargetProperty(LeftAnim, new PropertyPath(LeftProperty));
            sb.Children.Add(LeftAnim);

            DoubleAnimation TopAnim = new DoubleAnimation();
            TopAnim.BeginTime = TimeSpan.FromMilliseconds(0);
            TopAnim.Duration = new System.Windows.Duration(TimeSpan.FromMilliseconds(500));
            TopAnim.From = Cue.ContractedLocation.Y;
            TopAnim.To = Cue.WindowLocation.Top;

            Storyboard.SetTargetProperty(TopAnim, new PropertyPath(TopProperty));
            sb.Children.Add(TopAnim);

            return sb;
        }

        /// <summary>
        /// Create the storyboard for contracting the windows size/position
        /// </summary>
        /// <returns></returns>
        Storyboard ContractStoryboard()
        {
            Storyboard sb = new Storyboard();
            sb.FillBehavior = FillBehavior.Stop;

            DoubleAnimation HeightAnim = new DoubleAnimation();
            HeightAnim.BeginTime = TimeSpan.FromMilliseconds(0);
            HeightAnim.Duration = new System.Windows.Duration(TimeSpan.FromMilliseconds(500));
            // The reverse of ExpandStoryboard: it runs from the saved WindowLocation down to the
            // MinWidth by MinHeight box at ContractedLocation.
            HeightAnim.To = 0 + (double)MinHeight;
            HeightAnim.From = Cue.WindowLocation.Height;

            Storyboard.SetTargetProperty(HeightAnim, new PropertyPath(HeightProperty));
            Storyboard.SetTargetName(HeightAnim, Name);
            sb.Children.Add(HeightAnim);

            DoubleAnimation WidthAnim = new DoubleAnimation();
            WidthAnim.BeginTime = TimeSpan.FromMilliseconds(0);
            WidthAnim.Duration = new System.Windows.Duration(TimeSpan.FromMilliseconds(500));
            WidthAnim.To = 0 + (double)MinWidth;
            WidthAnim.From = Cue.WindowLocation.Width;

            Storyboard.SetTargetProperty(WidthAnim, new PropertyPath(WidthProperty));
            sb.Children.Add(WidthAnim);

            DoubleAnimation LeftAnim = new DoubleAnimation();
            LeftAnim.BeginTime = TimeSpan.FromMilliseconds(0);
            LeftAnim.Duration = new System.Windows.Duration(TimeSpan.FromMilliseconds(500));
            LeftAnim.To = Cue.ContractedLocation.X;
            LeftAnim.From = Cue.WindowLocation.Left;

            Storyboard.SetTargetProperty(LeftAnim, new PropertyPath(LeftProperty));
            sb.Children.Add(LeftAnim);

            DoubleAnimation TopAnim = new DoubleAnimation();
            TopAnim.BeginTime = TimeSpan.FromMilliseconds(0);
            TopAnim.Duration = new System.Windows.Duration(TimeSpan.FromMilliseconds(500));
            TopAnim.To = Cue.ContractedLocation.Y;
            TopAnim.From = Cue.WindowLocation.Top;

            Storyboard.SetTargetProperty(TopAnim, new PropertyPath(TopProperty));
            sb.Children.Add(TopAnim);

            return sb;
        }

        #endregion
    }
}
