/*
 * Outgoing calls and incoming engine posts both pass through NativeMethods: each Send* packs its
 * values into up to three uint arguments with a zero window handle, except the window-open call,
 * which can carry one. The constructor registers Engine_Message, which maps each known message to
 * one event and hands the invocation to Raise. The windows list is the only shared state, and
 * Raise reads it on every message, so hooking a window changes the thread that later events run
 * on.
 */
namespace GrassrootConnection
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Threading;
    using Valdaro.Interfaces;

    /// <summary>
    /// The program's link to the engine's messages. Each Send* goes to the engine, and what the
    /// engine posts back is raised as the matching On* event: through the first hooked window's
    /// Dispatcher once a window is hooked, else at once on the posting thread.
    /// </summary>
    public class Messages : ISystemMessages
    {
        /// <summary>
        /// Raise uses only the first entry's Dispatcher.
        /// </summary>
        private List<DispatcherObject> windows = new List<DispatcherObject>();

        public Messages()
        {
            // From here on, every engine post reaches the switch in Engine_Message.
            NativeMethods.AddMessageHandler(new EngineMessageHandler(this.Engine_Message));
        }

        public event PlaylistRecordUpdateEventHandler OnPlaylistRecordUpdate;
        public event MediaRecordUpdateEventHandler OnMediaRecordUpdate;
        public event OutputInfoChangedEventHandler OnOutputInfoChanged;
        public event NowShowingChangedEventHandler OnNowShowingChanged;
        public event ActivateRunningAppEventHandler OnActivateRunningApp;
        public event ClientMoveEventHandler OnClientMove;
        public event StageMoveReadyEventHandler OnStageMoveReady;
        public event FeaturesChangedEventHandler OnFeaturesChanged;
        public event DisplayTransitionStartingEventHandler OnDisplayTransitionStarting;

        /// <summary>
        /// A window already listed is not added again, so the first window hooked stays the one
        /// whose Dispatcher raises events.
        /// </summary>
        public void HookWindow(Window window)
        {
            if (!this.windows.Contains(window))
            {
                this.windows.Add(window);
            }
        }

        public void SendPlaylistRecordUpdate(uint cueID, uint playlistID) { this.Send(EngineMessage.PlaylistRecordUpdate, cueID, playlistID); }
        public void SendCueAdvanced(uint cueID, uint playlistID) { this.Send(EngineMessage.CueAdvanced, cueID, playlistID); }
        public void SendCueReversed(uint cueID, uint playlistID) { this.Send(EngineMessage.CueReversed, cueID, playlistID); }
        public void SendCueTaken(uint cueID, uint playlistID) { this.Send(EngineMessage.CueTaken, cueID, playlistID); }
        public void SendSubcueTaken(uint cueID, uint playlistID, uint subcueID) { this.Send(EngineMessage.SubcueTaken, cueID, playlistID, subcueID); }
        public void SendSubcueClose(uint cueID, uint playlistID) { this.Send(EngineMessage.SubcueClose, cueID, playlistID); }
        /// <summary>
        /// The direction travels as 1 for forward and 0 for back in the first argument.
        /// </summary>
        public void SendSubCueMove(bool forward) { this.Send(EngineMessage.SubCueMove, (forward ? 1u : 0u)); }
        public void SendMediaRecordUpdate(uint mediaID) { this.Send(EngineMessage.MediaRecordUpdate, mediaID); }
        public void SendWindowOpen(uint appID) { this.SendWindowOpen(appID, IntPtr.Zero); }
        /// <summary>
        /// This is the one send that passes a window handle; its other two numbers are zero.
        /// </summary>
        public void SendWindowOpen(uint appID, IntPtr hwnd) { NativeMethods.SendEngineMessage(EngineMessage.WindowOpen, appID, 0, 0, hwnd); }
        public void SendActivateApp() { this.Send(EngineMessage.ActivateApp); }
        public void SendPrepareForStageMove(DisplayMode mode) { this.Send(EngineMessage.PrepareForStageMove, (uint)mode); }
        public void SendStageMoveComplete(DisplayMode mode) { this.Send(EngineMessage.StageMoveComplete, (uint)mode); }

        /// <summary>
        /// Unused arguments default to 0, so SendActivateApp sends (ActivateApp, 0, 0, 0, zero
        /// handle).
        /// </summary>
        private void Send(EngineMessage msg, uint a = 0, uint b = 0, uint c = 0)
        {
            NativeMethods.SendEngineMessage(msg, a, b, c, IntPtr.Zero);
        }

        /// <summary>
        /// Messages not listed fall through and are dropped. For OutputInfoChanged and
        /// StageMoveReady, a is cast to an enum rather than passed as a number.
        /// </summary>
        private void Engine_Message(EngineMessage msg, uint a, uint b)
        {
            switch (msg)
            {
                // Each lambda captures a and b, so a queued call still sees this message's values.
                // The event is read when the lambda runs, not when it is posted, and an event with
                // no subscriber does nothing.
                case EngineMessage.PlaylistRecordUpdate: this.Raise(() => this.OnPlaylistRecordUpdate?.Invoke(a, b)); break;
                case EngineMessage.MediaRecordUpdate: this.Raise(() => this.OnMediaRecordUpdate?.Invoke(a)); break;
                case EngineMessage.OutputInfoChanged: this.Raise(() => this.OnOutputInfoChanged?.Invoke((OutputDeviceType)a)); break;
                case EngineMessage.NowShowingChanged: this.Raise(() => this.OnNowShowingChanged?.Invoke(a, b)); break;
                case EngineMessage.ActivateApp: this.Raise(() => this.OnActivateRunningApp?.Invoke()); break;
                case EngineMessage.ClientMove: this.Raise(() => this.OnClientMove?.Invoke(a)); break;
                case EngineMessage.StageMoveReady: this.Raise(() => this.OnStageMoveReady?.Invoke((DisplayMode)a)); break;
                case EngineMessage.FeaturesChanged: this.Raise(() => this.OnFeaturesChanged?.Invoke()); break;
                case EngineMessage.DisplayTransitionStarting: this.Raise(() => this.OnDisplayTransitionStarting?.Invoke(a, b)); break;
            }
        }

        private void Raise(Action raise)
        {
            if (this.windows.Count > 0)
            {
                // BeginInvoke returns at once. The handler runs later on the window's thread,
                // after earlier items of the same priority.
                this.windows[0].Dispatcher.BeginInvoke(DispatcherPriority.Normal, raise);
            }
            else
            {
                raise();
            }
        }
    }
}
