/*
 * Holds one cue's settings: identity and media references fixed by the constructor, playback
 * fields that Update can overwrite later, and two note properties that any caller may set freely.
 */
using System.Collections.Generic;

namespace Valdaro.DTO
{
    public class CueDTO
    {
        private uint id;
        private uint foregroundMediaID;
        private uint backgroundMediaID;
        private int position;
        private int thumbLoc;
        private int markIn;
        private int markOut;
        private string thumbPath;
        private int volume;
        private bool loop;

        /// <summary>
        /// Fills every field; ID, the two media IDs and ThumbPath have no setter and no other
        /// writer, so they keep these values for the object's lifetime.
        /// </summary>
        public CueDTO(uint id, uint foregroundMediaID, uint backgroundMediaID, int position, int thumbLoc, int markIn, int markOut, string thumbPath, int volume, bool loop)
        {
            this.id = id;
            this.foregroundMediaID = foregroundMediaID;
            this.backgroundMediaID = backgroundMediaID;
            this.position = position;
            this.thumbLoc = thumbLoc;
            this.markIn = markIn;
            this.markOut = markOut;
            this.thumbPath = thumbPath;
            this.volume = volume;
            this.loop = loop;
        }

        /// <summary>
        /// Overwrites all six playback fields at once and stores them as given, so markIn greater
        /// than markOut is kept unchanged; ID, media IDs and ThumbPath are untouched.
        /// </summary>
        public void Update(int position, int thumbLoc, int markIn, int markOut, int volume, bool loop)
        {
            this.position = position;
            this.thumbLoc = thumbLoc;
            this.markIn = markIn;
            this.markOut = markOut;
            this.volume = volume;
            this.loop = loop;
        }

        public uint ID { get { return id; } }
        public uint ForegroundMediaID { get { return foregroundMediaID; } }
        public uint BackgroundMediaID { get { return backgroundMediaID; } }
        public int Position { get { return position; } }
        public int ThumbLoc { get { return thumbLoc; } }
        public int MarkIn { get { return markIn; } }
        public int MarkOut { get { return markOut; } }
        public string ThumbPath { get { return thumbPath; } }
        public int Volume { get { return volume; } }
        public bool Loop { get { return loop; } }

        /// <summary>
        /// Neither note property is set by the constructor, so both read null until a caller
        /// assigns them.
        /// </summary>
        public string SpeakerNotes { get; set; }
        public Dictionary<int, string> SubCueSpeakerNotes { get; set; }
    }
}
