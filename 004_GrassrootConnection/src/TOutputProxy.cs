namespace GrassrootConnection {
    using System;
    using System.Text;
    using Valdaro.DTO;
    using Valdaro.Interfaces;
    
    
    /// <summary>
    /// Drives one of the engine's outputs. All proxies of one type share that device, and the
    /// engine announces each change made here through OnOutputInfoChanged for the device. The
    /// type numbers are those of OutputDeviceType.
    /// </summary>
    public class TOutputProxy : IOutputProxy {
        
        public const int MainOutputType = 0;
        
        public const int AudioPlayerType = 1;
        
        public const int VideoPrepType = 2;
        
        private const int PathSize = 260;
        
        private unsafe TOutput* m_OUT;
        
        public unsafe TOutputProxy(int type) {
            this.m_OUT = NativeMethods.CreateOutput(type);
        }
        
        public unsafe void Dispose() {
            if ((this.m_OUT != null)) {
                NativeMethods.DestroyOutput(this.m_OUT, 1);
                this.m_OUT = null;
            }
        }
        
        /// <summary>
        /// The display settings are the engine's, shared by all outputs.
        /// </summary>
        public static unsafe OutputSettingsDTO GetSettings() {
            return NativeCall.Run("TOutput::GetSettings", () => {
                TOutputSettings s;
                NativeMethods.GetOutputSettings(&s);
                return new OutputSettingsDTO(s.DisplayMode, s.ValidDisplayModes, s.AudioLoopMode, (s.Dissolve != 0), (s.SuppressPreview != 0));
            });
        }
        
        public static unsafe void PutSettings(OutputSettingsDTO settings) {
            NativeCall.Run("TOutput::PutSettings", () => {
                TOutputSettings s = new TOutputSettings();
                s.DisplayMode = ((uint)(settings.DisplayMode));
                s.ValidDisplayModes = ((uint)(settings.ValidDisplayModes));
                s.AudioLoopMode = ((uint)(settings.AudioLoopMode));
                s.Dissolve = ((byte)((settings.Dissolve ? 1 : 0)));
                s.SuppressPreview = ((byte)((settings.SuppressPreview ? 1 : 0)));
                NativeMethods.PutOutputSettings(&s);
            });
        }
        
        public unsafe OutputDTO GetInfo() {
            return NativeCall.Run("TOutput::GetInfo", () => {
                TOutputInfo info;
                NativeMethods.OutputGetInfo(this.m_OUT, &info);
                string url = System.Runtime.InteropServices.Marshal.PtrToStringAnsi(((System.IntPtr)(info.CurrentURL)));
                return new OutputDTO(info.Status, info.Position, info.Volume, info.CueID, info.PlaylistID, info.MediaID, info.MarkIn, info.MarkOut, info.ThumbLoc, (info.LoopEnabled != 0), url);
            });
        }
        
        /// <summary>
        /// The window the output is shown in.
        /// </summary>
        public unsafe void Show(IntPtr hWnd) {
            NativeCall.Run("TOutput::Show", () => NativeMethods.OutputShow(this.m_OUT, hWnd));
        }
        
        public unsafe void SetVolume(int newVolume) {
            NativeCall.Run("TOutput::SetVolume", () => NativeMethods.OutputSetVolume(this.m_OUT, newVolume));
        }
        
        public void SetPosition(int newPosition) {
            this.SetPosition(newPosition, false);
        }
        
        /// <summary>
        /// In media scope the position may go anywhere in the media; otherwise it keeps within the
        /// cue's marks.
        /// </summary>
        public unsafe void SetPosition(int newPosition, bool forceMediaScope) {
            NativeCall.Run("TOutput::SetPosition", () => NativeMethods.OutputSetPosition(this.m_OUT, newPosition, forceMediaScope));
        }
        
        public void Jump(int increment) {
            this.Jump(increment, false);
        }
        
        public unsafe void Jump(int increment, bool forceMediaScope) {
            NativeCall.Run("TOutput::Jump", () => NativeMethods.OutputJump(this.m_OUT, increment, forceMediaScope));
        }
        
        public unsafe void SetLoop(bool newLoopValue) {
            NativeCall.Run("TOutput::SetLoop", () => NativeMethods.OutputSetLoop(this.m_OUT, newLoopValue));
        }
        
        /// <summary>
        /// Sets the mark at the current position, or clears it; returns the mark now in force.
        /// </summary>
        public unsafe int SetMarkIn(bool clear) {
            return NativeCall.Run("TOutput::SetMarkIn", () => NativeMethods.OutputSetMarkIn(this.m_OUT, clear));
        }
        
        /// <summary>
        /// A cleared mark out is -1, the end of the media.
        /// </summary>
        public unsafe int SetMarkOut(bool clear) {
            return NativeCall.Run("TOutput::SetMarkOut", () => NativeMethods.OutputSetMarkOut(this.m_OUT, clear));
        }
        
        public unsafe string GetThumbpath(int thumbLoc) {
            return NativeCall.Run("TOutput::GetThumbpath", () => {
                StringBuilder buf = new StringBuilder(PathSize);
                NativeMethods.OutputGetThumbpath(this.m_OUT, thumbLoc, buf, PathSize);
                return buf.ToString();
            });
        }
        
        /// <summary>
        /// The thumbnail at the output's current thumbnail location.
        /// </summary>
        public string GetThumbpath() {
            return this.GetThumbpath(this.GetInfo().ThumbLoc);
        }
        
        /// <summary>
        /// The current position becomes the thumbnail location, which is returned.
        /// </summary>
        public unsafe int SetThumbnail() {
            return NativeCall.Run("TOutput::SetThumbnail", () => NativeMethods.OutputSetThumbnail(this.m_OUT));
        }
        
        /// <summary>
        /// A cue the engine does not know leaves the output as it was.
        /// </summary>
        public unsafe void OpenCue(uint CueID, uint PlaylistID) {
            NativeCall.Run("TOutput::OpenCue", () => NativeMethods.OutputOpenCue(this.m_OUT, CueID, PlaylistID));
        }
        
        /// <summary>
        /// With commit the output's marks, thumbnail location, volume and loop are saved into the
        /// cue; either way the output is left empty.
        /// </summary>
        public unsafe void CloseCue(bool commit) {
            NativeCall.Run("TOutput::CloseCue", () => NativeMethods.OutputCloseCue(this.m_OUT, commit));
        }
        
        public void Play() {
            this.Play(false);
        }
        
        public unsafe void Play(bool forceMediaScope) {
            NativeCall.Run("TOutput::Play", () => NativeMethods.OutputPlay(this.m_OUT, forceMediaScope));
        }
        
        public unsafe void Pause() {
            NativeCall.Run("TOutput::Pause", () => NativeMethods.OutputPause(this.m_OUT));
        }
        
        public unsafe void Navigate(string url) {
            NativeCall.Run("TOutput::Navigate", () => NativeMethods.OutputNavigate(this.m_OUT, url));
        }
        
        public unsafe void NavigateBackward() {
            NativeCall.Run("TOutput::NavigateBackward", () => NativeMethods.OutputNavigateBackward(this.m_OUT));
        }
        
        public unsafe void NavigateForward() {
            NativeCall.Run("TOutput::NavigateForward", () => NativeMethods.OutputNavigateForward(this.m_OUT));
        }
        
        public unsafe void Refresh() {
            NativeCall.Run("TOutput::Refresh", () => NativeMethods.OutputRefresh(this.m_OUT));
        }
    }
}
