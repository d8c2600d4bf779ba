/*
 * Describes one media item and classifies it: the constructor turns a raw uint into the
 * MediaTypeEnum flag set, and CueType maps exact flag combinations onto the coarser DTOCueType
 * used for cues. Every other value is copied in once and exposed read-only.
 */
using System;

namespace Valdaro.DTO
{
    /// <summary>
    /// Cue categories with fixed numeric values; Unknown sits apart at 99, and CueType below never
    /// returns AudioLive.
    /// </summary>
    public enum DTOCueType
    {
        Image = 1,
        Movie = 2,
        URL = 3,
        Interactive = 4,
        PPT = 5,
        PDF = 6,
        Spreadsheet = 7,
        Text = 8,
        Audio = 9,
        AudioLive = 10,
        Unknown = 99
    }

    public class MediaDTO
    {
        /// <summary>
        /// left, right, top and bottom are only stored here and exposed through matching
        /// properties; nothing in this class reads them.
        /// </summary>
        public MediaDTO(uint id, string path, DateTime lastModified, uint mediaType, int duration, int thumbLoc, 
            int thumbCount, int thumbSize, int left, int right, int top, int bottom)
        {
            this.id = id;
            this.path = path;
            this.lastModified = lastModified;
            // Enum.ToObject keeps any bit pattern, including bits with no named member, so an
            // unexpected raw value survives here and later falls to Unknown in CueType.
            this.mediaType = (MediaTypeEnum)Enum.ToObject(typeof(MediaTypeEnum), mediaType);
            this.duration = duration;
            this.thumbLoc = thumbLoc;
            this.thumbCount = thumbCount;
            this.thumbSize = thumbSize;
            this.left = left;
            this.right = right;
            this.top = top;
            this.bottom = bottom;
        }

        /// <summary>
        /// Bit flags that combine, so a media type is a set of traits; 0 means no trait has been
        /// set.
        /// </summary>
        [Flags]
        public enum MediaTypeEnum
        {
            Uninitialized = 0,
            Container     = 0x01,
            SelfContained = 0x02,
            Picture       = 0x04,
            Time          = 0x08,
            Interactive   = 0x10,
            Sound         = 0x20,
            Overlay       = 0x40,
            Url           = 0x80,
            Text          = 0x100,
            Excel         = 0x10000,
            Word          = 0x20000,
            Pdf           = 0x40000,
            Swf           = 0x80000,
            Unknown       = 0x40000000
        }

        private uint id;
        private string path;
        private DateTime lastModified;
        private int duration;
        private int thumbLoc;
        private int thumbCount;
        private int thumbSize;
        private int left;
        private int right;
        private int top;
        private int bottom;
        private MediaTypeEnum mediaType;

        public uint ID { get { return this.id; } }
        public string Path { get { return this.path; } }
        public DateTime LastModified { get { return this.lastModified; } }
        public MediaTypeEnum MediaType { get { return this.mediaType; } }
        public int Duration { get { return this.duration; } }
        public int ThumbLoc { get { return this.thumbLoc; } }
        public int ThumbCount { get { return this.thumbCount; } }
        public int ThumbSize { get { return this.thumbSize; } }
        public int Left { get { return this.left; } }
        public int Right { get { return this.right; } }
        public int Top { get { return this.top; } }
        public int Bottom { get { return this.bottom; } }

        /// <summary>
        /// Each case matches the whole flag value exactly, not single bits: Picture|Time|Sound is
        /// 0x04+0x08+0x20 = 0x2C and gives Movie, but 0x2D, the same plus Container, matches no
        /// case and gives Unknown.
        /// </summary>
        public DTOCueType CueType {
            get {
                switch (this.mediaType)
                {
                    case (MediaTypeEnum.Picture | MediaTypeEnum.Time | MediaTypeEnum.Sound):
                        return DTOCueType.Movie;
                    case (MediaTypeEnum.Picture | MediaTypeEnum.Interactive | MediaTypeEnum.Sound):
                        return DTOCueType.Interactive;
                    case (MediaTypeEnum.Picture | MediaTypeEnum.Time | MediaTypeEnum.Interactive | MediaTypeEnum.Sound | MediaTypeEnum.Overlay):
                        return DTOCueType.PPT;
                    case MediaTypeEnum.Picture:
                        return DTOCueType.Image;
                    // Two different inputs lead to Text: Overlay|Text (0x140) here and Word alone
                    // below.
                    case (MediaTypeEnum.Overlay | MediaTypeEnum.Text):
                        return DTOCueType.Text;
                    case (MediaTypeEnum.Url):
                        return DTOCueType.URL;
                    case (MediaTypeEnum.Sound):
                        return DTOCueType.Audio;
                    case (MediaTypeEnum.Word):
                        return DTOCueType.Text;
                    case MediaTypeEnum.Excel:
                        return DTOCueType.Spreadsheet;
                    case MediaTypeEnum.Pdf:
                        return DTOCueType.PDF;
                    // Swf on its own yields Interactive, the same result as the
                    // Picture|Interactive|Sound combination above.
                    case MediaTypeEnum.Swf:
                        return DTOCueType.Interactive;
                    default:
                        return DTOCueType.Unknown;
                } // end switch
            } // end property
        }
    }
}
