/*
 * Snapshot of one output's playback state: current cue, playlist and media IDs, position, volume,
 * mark range, loop flag and URL, plus a status flag set parsed from a raw uint in the constructor;
 * no member changes after construction.
 */
using System;

namespace Valdaro.DTO
{
    public class OutputDTO
    {
        /// <summary>
        /// Bits combine, e.g. 0x41 is playing|navDone; paused is 0, so HasFlag(paused) is true for
        /// every value, and only the playing bit tells playing from paused.
        /// </summary>
        [Flags]
        public enum OutputStatusDTO
        {
            paused          = 0x0,
            playing         = 0x01,
            forwardHistory  = 0x10,
            backwardHistory = 0x20,
            navDone         = 0x40,
            navBusy         = 0x80
        }

        private OutputStatusDTO status;
        private int position;
        private int volume;
        
        private uint cueID;
        private uint playlistID;
        private uint mediaID;

        private int markIn;
        private int markOut;
        private int thumbLoc;
        private bool loopEnabled;

        private string currentURL;

        public OutputDTO(uint status, int position, int volume, uint cueID, uint playlistID, uint mediaID, int markIn, int markOut, int thumbLoc, bool loopEnabled, string currentURL)
        {
            // Enum.Parse reads the number's decimal text and keeps bits with no named member, such
            // as 0x02; a value above int.MaxValue throws OverflowException because the enum is
            // int-based.
            this.status = (OutputStatusDTO)Enum.Parse(typeof(OutputStatusDTO), status.ToString());
            this.position = position;
            this.volume = volume;
            this.cueID = cueID;
            this.playlistID = playlistID;
            this.mediaID = mediaID;
            this.markIn = markIn;
            this.markOut = markOut;
            this.thumbLoc = thumbLoc;
            this.loopEnabled = loopEnabled;
            this.currentURL = currentURL;
        }

        public OutputStatusDTO Status { get { return this.status; } }
        public int Position { get { return this.position; } }
        public int Volume { get { return this.volume; } }
        
        public uint CueID { get { return this.cueID; } }
        public uint PlaylistID { get { return this.playlistID; } }
        public uint MediaID { get { return this.mediaID; } }

        public int MarkIn { get { return this.markIn; } }
        public int MarkOut { get { return this.markOut; } }
        public int ThumbLoc { get { return this.thumbLoc; } }
        public bool LoopEnabled { get { return this.loopEnabled; } }

        public string CurrentURL { get { return this.currentURL; } }
    }
}
