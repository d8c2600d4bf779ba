/*
 * Holds output display and audio-loop settings; the constructor converts three raw uints into
 * enums and assigns all values through the public setters, which callers may also use later
 * without any range check.
 */
using System;

namespace Valdaro.DTO
{
    /// <summary>
    /// Flags, so ValidDisplayModes can hold a set such as 0x03 (Prep|DualDisplay); there is no zero
    /// member, so 0 parses to an unnamed value.
    /// </summary>
    [Flags]
    public enum DisplayModeDTO
    {
        Prep = 0x01,
        DualDisplay = 0x02,
        Solo = 0x04
    }

    /// <summary>
    /// Plain enum, not flags: a raw value like 3 still parses but names no mode.
    /// </summary>
    public enum AudioLoopModeDTO
    {
        NoLoop = 0,
        LoopCurrent = 1,
        LoopAll = 2
    }

    public class OutputSettingsDTO
    {
        private DisplayModeDTO _DisplayMode;
        private DisplayModeDTO _ValidDisplayModes;
        private AudioLoopModeDTO _AudioLoopMode;
        private bool _Dissolve;
        private bool _SuppressPreview;

        public OutputSettingsDTO(uint displayMode, uint validDisplayModes, uint audioLoopMode, bool dissolve, bool suppressPreview)
        {
            // Each Enum.Parse takes the uint's decimal text; values above int.MaxValue throw
            // OverflowException.
            DisplayMode = (DisplayModeDTO)Enum.Parse(typeof(DisplayModeDTO), displayMode.ToString());
            ValidDisplayModes = (DisplayModeDTO)Enum.Parse(typeof(DisplayModeDTO), validDisplayModes.ToString());
            AudioLoopMode = (AudioLoopModeDTO)Enum.Parse(typeof(AudioLoopModeDTO), audioLoopMode.ToString());
            Dissolve = dissolve;
            SuppressPreview = suppressPreview;
        }

        public DisplayModeDTO DisplayMode
        {
            get { return _DisplayMode; }
            set { _DisplayMode = value; }
        }

        public DisplayModeDTO ValidDisplayModes
        {
            get { return _ValidDisplayModes; }
            set { _ValidDisplayModes = value; }
        }

        public AudioLoopModeDTO AudioLoopMode
        {
            get { return _AudioLoopMode; }
            set { _AudioLoopMode = value; }
        }

        public Boolean Dissolve
        {
            get { return _Dissolve; }
            set { _Dissolve = value; }
        }

        public Boolean SuppressPreview
        {
            get { return _SuppressPreview; }
            set { _SuppressPreview = value; }
        }
    }
}
