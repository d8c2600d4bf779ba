using System;
using Valdaro.DTO;

namespace Valdaro.CuesNew
{
    /// <summary>
    /// An output of the engine that plays cues: what it plays and where it is.
    /// </summary>
    public interface IOutput
    {
        uint PlaylistID { get; }
        uint CueID { get; }
        int Position { get; }
        bool Playing { get; set; }
        void Jump(int increment);

        /// <summary>Raised when the output moves to another cue or playlist.</summary>
        event EventHandler StatusChanged;
        event EventHandler PlayStatusChanged;
    }

    /// <summary>
    /// The audience output, which also browses the web cues.
    /// </summary>
    public interface IMainOutput : IOutput
    {
        event EventHandler PositionChanged;

        bool CanNavigateBack { get; }
        bool CanNavigateForward { get; }
        bool CanRefresh { get; }
        string CurrentURL { get; set; }
        string LastNavigatedURL { get; }

        void NavigateBackward();
        void NavigateForward();
        void Navigate(string url);
        void Refresh();
    }

    public interface IAudioOutput : IOutput
    {
    }

    public delegate void ThumbpathChangedHandler(int thumbLoc);
    public delegate void BoundsChangedHandler(int markIn, int markOut);

    /// <summary>
    /// The output that prepares a video cue: its marks, thumbnail, volume and loop.
    /// </summary>
    public interface IVideoPrepOutput : IOutput
    {
        event ThumbpathChangedHandler ThumbpathChanged;
        event BoundsChangedHandler BoundsChanged;

        int SetMarkIn(bool clear);
        int SetMarkOut(bool clear);
        int SetThumbnail();
        string GetThumbpath();
        string GetThumbpath(int thumbLoc);
        void SetVolume(int newVolume);
        void SetLoop(bool newLoopValue);
        void CloseCue(bool commit);
    }

    public class OutputChangedEventArgs : EventArgs
    {
        private IOutput _oldValue;
        private IOutput _newValue;

        public OutputChangedEventArgs(IOutput oldValue, IOutput newValue)
        {
            _oldValue = oldValue;
            _newValue = newValue;
        }

        public IOutput OldValue
        {
            get { return _oldValue; }
        }

        public IOutput NewValue
        {
            get { return _newValue; }
        }
    }

    /// <summary>
    /// The status flags of an output, by the names the outputs read them under.
    /// </summary>
    public static class OutputDeviceStatus
    {
        public const OutputDTO.OutputStatusDTO CanNavigateBack = OutputDTO.OutputStatusDTO.backwardHistory;
        public const OutputDTO.OutputStatusDTO CanNavigateForward = OutputDTO.OutputStatusDTO.forwardHistory;
        public const OutputDTO.OutputStatusDTO NavigationBegin = OutputDTO.OutputStatusDTO.navBusy;
        public const OutputDTO.OutputStatusDTO NavigationDone = OutputDTO.OutputStatusDTO.navDone;
    }
}
