using System;
using System.Windows;
using Valdaro.CuesNew;
using Valdaro.Output;
using System.Collections.Generic;
using Valdaro.Interfaces;
using Valdaro.ApplicationFramework;
using Valdaro.Controls;
using System.ComponentModel;
using System.Windows.Interop;

namespace Valdaro
{
    public partial class VideoPrep : Window
    {
        /// <summary>
        /// A single shared prep window and one output object exist per process; Launch creates them
        /// lazily and closing clears both.
        /// </summary>
        static VideoPrep prepWindow;
        static Valdaro.Output.VideoPrepOutput output;
        static object SyncLock = new object();

        GRPrepCue prepCue = null;

        List<ResponseCover.ButtonSpec> SaveDiscardStayButtons = new List<ResponseCover.ButtonSpec>();

        private VideoPrep()
        {
            InitializeComponent();
            ResponseCover.ResponseClick += new ResponseCover.ResponseClickEventHandler(ResponseCover_ResponseClick);
            SaveDiscardStayButtons.Add(new ResponseCover.ButtonSpec(ObjectFactory.AppResources.GetString("VideoPrep_Warning_Save"), "Save", ObjectFactory.AppResources.GetString("VideoPrep_WarningTooltip_Save"), true));
            SaveDiscardStayButtons.Add(new ResponseCover.ButtonSpec(ObjectFactory.AppResources.GetString("VideoPrep_Warning_Stay"), "Stay", ObjectFactory.AppResources.GetString("VideoPrep_WarningTooltip_Stay"), false));
            SaveDiscardStayButtons.Add(new ResponseCover.ButtonSpec(ObjectFactory.AppResources.GetString("VideoPrep_Warning_Discard"), "Discard", ObjectFactory.AppResources.GetString("VideoPrep_WarningTooltip_Discard"), false));
            Closing += new CancelEventHandler(VideoPrep_Closing);
        }

        /// <summary>
        /// Block window close events until cleanup sets the block off. Check for unsaved edits, and deal
        /// with them if needed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void VideoPrep_Closing(object sender, CancelEventArgs e)
        {
            // IgnoreClose stays true until Cleanup sets it false. Until then, closing with unsaved
            // edits is cancelled and the Save/Stay/Discard prompt is shown instead.
            if (IgnoreClose)
            {
                if(prepCue != null && prepCue.IsModified)
                {
                    e.Cancel = true;
                    // Avoids stacking a second prompt when the user tries to close again while one
                    // is already open.
                    if (!ResponseCover.IsActive())
                        ResponseCover.ShowDialog(ObjectFactory.AppResources.GetString("VideoPrep_Warning_Text"), SaveDiscardStayButtons);
                }
            }
        }

        static bool IgnoreClose = true;

        /// <summary>
        /// Double-checked locking: the outer check skips the lock once the window exists, and the
        /// inner check stops two callers from both creating one.
        /// </summary>
        static void CreatePrepWindow()
        {
            // see if we need to create a new window object
            if(prepWindow == null)
            {
                // create a window object, and a shared-access output object
                lock(SyncLock)
                {
                    if (prepWindow == null)
                    {
                        prepWindow = new VideoPrep();
                        DisplayHost displayHost = new DisplayHost("Prep pane", 180, 240);
                        prepWindow.PreviewPane.Child = displayHost;
                        output = new VideoPrepOutput(ObjectFactory.SystemMessages());

                        prepWindow.Loaded += new RoutedEventHandler(prepWindow_Loaded);
                        prepWindow.Closed += new EventHandler(prepWindow_Closed);
                    }
                }
            }
        }

        /// <summary>
        /// The preview needs a real window handle, which exists only after the window has loaded,
        /// so output is attached here rather than at creation.
        /// </summary>
        static void prepWindow_Loaded(object sender, RoutedEventArgs e)
        {
            DisplayHost preview = (prepWindow.PreviewPane.Child as DisplayHost);
            output.Show(preview.Handle);

            // notify the main window of the new display window
            ISystemMessages sysMsg = ObjectFactory.SystemMessages();
            sysMsg.SendWindowOpen(28, preview.Handle);
        }

        /// <summary>
        /// After this, the next Launch builds a fresh window and output object.
        /// </summary>
        static void prepWindow_Closed(object sender, EventArgs e)
        {
            // only clean up for the prepWindow; others (ie, main) registered separately
            output.Dispose();
            output = null;

            prepWindow = null;
        }

        public static void Cleanup()
        {
            // free up the output windows and other shared resources
            if(prepWindow != null)
            {
                lock (SyncLock)
                {
                    if (prepWindow != null)
                    {
                        // Turned off so VideoPrep_Closing lets this shutdown close proceed even
                        // with unsaved edits. It is static and never turned back on.
                        IgnoreClose = false;
                        prepWindow.Close();
                        prepWindow = null;
                    }
                }
            }
        }

        /// <summary>
        /// Activate, using the given cue
        /// </summary>
        /// <param name="cue"></param>
        public static void Launch(GRCue cue)
        {
            if (cue == null)
                return;

            CreatePrepWindow();
            prepWindow.AttachCue(cue);
        }

        private void AttachCue(GRCue cue)
        {
            // A new cue replaces the current one only when nothing is unsaved. Otherwise the
            // prompt carries the requested cue as its parameter, and it is attached after Save or
            // Discard.
            if (prepCue == null || ! prepCue.IsModified)
            {
                // attach the requested cue for editing
                prepCue = new GRPrepCue(cue);
                prepCue.VideoPrepOutput = output;
                output.OpenCue(prepCue.CueID, prepCue.CuelistID);
                DataContext = prepCue;

                if (!IsVisible)
                {
                    Visibility = Visibility.Visible;
                }
            }
            else
            {
                // the cue we're currently editing has been modified, so notify the user
                ResponseCover.ShowDialog(ObjectFactory.AppResources.GetString("VideoPrep_Warning_Text"), SaveDiscardStayButtons, cue);
            }

            Activate();
        }

        /// <summary>
        /// if a cue was set as parameter in the ResponseClick for the unsaved-edits warning, attach it
        /// </summary>
        /// <param name="e"></param>
        private void CheckForNextCue(ResponseClickEventArgs e)
        {
            // Only Save and Discard reach here, after DoOK or DoCancel has cleared prepCue, so the
            // deferred cue attaches without prompting again.
            if (e.Parameter != null)
            {
                GRCue nextCue = (e.Parameter as GRCue);
                if (nextCue != null)
                    AttachCue(nextCue);
            }
        }

        void ResponseCover_ResponseClick(object sender, ResponseClickEventArgs e)
        {
            switch (e.ButtonName)
            {
                case "Save":
                    DoOK();
                    CheckForNextCue(e);
                    break;
                case "Discard":
                    DoCancel();
                    CheckForNextCue(e);
                    break;
                case "Stay":
                default:
                    break;
            }
        }

        private void DoCancel()
        {
            if(prepCue != null)
            {
                prepCue.CancelChanges();
                prepCue = null;
            }
            // The window is hidden rather than closed, so the shared output and window survive for
            // the next Launch.
            Visibility = Visibility.Hidden;
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            DoCancel();
        }

        private void DoOK()
        {
            if (prepCue != null)
            {
                prepCue.SaveChanges();
                prepCue = null;
            }
            Visibility = Visibility.Hidden;
        }

        private void OnOK(object sender, RoutedEventArgs e)
        {
            DoOK();
        }

        /// <summary>
        /// Grab current position of pane, and use it as thumbnail image in the cue
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Click_SetThumbnail(object sender, RoutedEventArgs e)
        {
            // These handlers assume prepCue is attached. After OK or Cancel it is null until the
            // next AttachCue, while the window is hidden.
            prepCue.SetThumbnail();
        }

        private void Click_InSet(object sender, RoutedEventArgs e)
        {
            prepCue.SetMarkIn();
        }

        private void Click_InClear(object sender, RoutedEventArgs e)
        {
            prepCue.ClearMarkIn();
        }

        private void Click_InGoTo(object sender, RoutedEventArgs e)
        {
            output.Position = prepCue.MarkIn;
        }

        private void Click_OutSet(object sender, RoutedEventArgs e)
        {
            prepCue.SetMarkOut();
        }

        private void Click_OutClear(object sender, RoutedEventArgs e)
        {
            prepCue.ClearMarkOut();
        }

        private void Click_OutGoTo(object sender, RoutedEventArgs e)
        {
            output.Position = prepCue.MarkOut;
        }

        private void Click_StepBackward(object sender, RoutedEventArgs e)
        {
            // must pause (unlike the jog-slider) or the next block of code won't have an effect!
            output.Playing = false;

            output.Jump(-1);
        }

        private void Click_StepForward(object sender, RoutedEventArgs e)
        {
            // must pause (unlike the jog-slider) or the next block of code won't have an effect!
            output.Playing = false;

            output.Jump(1);
        }

        private void Click_Preview(object sender, RoutedEventArgs e)
        {
            // must pause-- the direct Play call from the jog-slider will interfere with our hacky overlay-stop
            output.Playing = false;
            output.Preview();
        }
    }
}
