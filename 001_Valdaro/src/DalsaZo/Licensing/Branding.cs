/*
 * Holds the visual branding settings: a frame with four edge values and a colour, and a logo given
 * as raw image bytes with its format, corner, scale and padding. Public setters store a value and
 * raise PropertyChanged with their own name. Frame edges and the scale also announce the derived
 * FrameDimensions or LogoScale, so bound views re-read them. Those derived values are computed on
 * every read, as fresh Dimensions and ImageInfo objects or a fraction. SetFrame and the SetLogo
 * overloads group several assignments, each raising its own notifications in call order.
 */
using System;
using System.ComponentModel;
using System.Drawing;

namespace DalsaZo.Licensing
{
    public class Branding : INotifyPropertyChanged
    {
        /// <summary>
        /// Frame edge values, whole numbers with no range check; all start at 0.
        /// </summary>
        private int _FrameLeft;
        private int _FrameTop;
        private int _FrameRight;
        private int _FrameBottom;
        private Color _FrameColor;

        private BrandingCornerLocation _LogoLocation;
        private int _LogoScaleValue;
        private int _LogoPadding;

        /// <summary>
        /// Defaults are assigned through the property setters, but no handler can be attached yet,
        /// so no events fire; LogoScaleValue moves from 0 to 100 and passes the 1 to 100 check.
        /// </summary>
        public Branding()
        {
            Name = "Default";
            this.FrameLeft = this.FrameTop = this.FrameRight = this.FrameBottom = 0;
            this.FrameColor = Color.Black;

            this.LogoBytes = null;
            this.LogoType = ImageType.Unknown;
            this.LogoLocation = BrandingCornerLocation.TopLeft;
            this.LogoScaleValue = 100;
            this.LogoPadding = 0;
        }

        /// <summary>
        /// Name is a plain auto-property and raises no change notification.
        /// </summary>
        public string Name { get; set; }

        public virtual int FrameLeft
        {
            get
            {
                return _FrameLeft;
            }

            set
            {
                // Assigning an equal value raises nothing; a change raises both FrameLeft and
                // FrameDimensions because the latter is derived from the edges.
                if (_FrameLeft != value)
                {
                    _FrameLeft = value;
                    OnPropertyChanged("FrameLeft");
                    OnPropertyChanged("FrameDimensions");
                }
            }
        }

        public int FrameTop
        {
            get
            {
                return _FrameTop;
            }

            set
            {
                if (_FrameTop != value)
                {
                    _FrameTop = value;
                    OnPropertyChanged("FrameTop");
                    OnPropertyChanged("FrameDimensions");
                }
            }
        }

        public int FrameRight
        {
            get
            {
                return _FrameRight;
            }

            set
            {
                if (_FrameRight != value)
                {
                    _FrameRight = value;
                    OnPropertyChanged("FrameRight");
                    OnPropertyChanged("FrameDimensions");
                }
            }
        }

        public int FrameBottom
        {
            get
            {
                return _FrameBottom;
            }

            set
            {
                if (_FrameBottom != value)
                {
                    _FrameBottom = value;
                    OnPropertyChanged("FrameBottom");
                    OnPropertyChanged("FrameDimensions");
                }
            }
        }

        /// <summary>
        /// Built anew on every read from the four edges, so callers get a snapshot that does not
        /// follow later changes.
        /// </summary>
        public Dimensions FrameDimensions
        {
            get
            {
                return new Dimensions(FrameLeft, FrameTop, FrameRight, FrameBottom);
            }
        }

        public Color FrameColor
        {
            get
            {
                return _FrameColor;
            }

            set
            {
                if (_FrameColor != value)
                {
                    _FrameColor = value;
                    OnPropertyChanged("FrameColor");
                }
            }
        }

        /// <summary>
        /// Each assignment goes through its setter, so changing all four edges raises
        /// FrameDimensions up to four times, once per changed edge.
        /// </summary>
        public void SetFrame(int left, int top, int right, int bottom, Color color)
        {
            FrameLeft = left;
            FrameTop = top;
            FrameRight = right;
            FrameBottom = bottom;
            FrameColor = color;
        }

        /// <summary>
        /// Bytes and format start as null and Unknown and change only through SetLogo; the array is
        /// stored as given, without a copy.
        /// </summary>
        public byte[] LogoBytes { get; private set; }
        public ImageType LogoType { get; private set; }
        /// <summary>
        /// Wraps the current bytes and format in a new ImageInfo on each read; SetLogo raises
        /// LogoImage after updating both.
        /// </summary>
        public ImageInfo LogoImage
        {
            get
            {
                return new ImageInfo(LogoBytes, LogoType);
            }
        }

        public BrandingCornerLocation LogoLocation
        {
            get
            {
                return _LogoLocation;
            }

            // This setter has no equality check, so assigning the same corner still raises
            // LogoLocation.
            set
            {
                _LogoLocation = value;
                OnPropertyChanged("LogoLocation");
            }
        }

        public int LogoScaleValue
        {
            get
            {
                return _LogoScaleValue;
            }
            set
            {
                if (_LogoScaleValue != value)
                {
                    // Only a changed value is validated: it must be 1 to 100 inclusive, otherwise
                    // a plain Exception is thrown and the old value stays.
                    if (value < 1 || value > 100)
                    {
                        throw new Exception();
                    }
                    _LogoScaleValue = value;
                    OnPropertyChanged("LogoScaleValue");
                    OnPropertyChanged("LogoScale");
                }
            }
        }

        /// <summary>
        /// Fraction of full size, for example LogoScaleValue 50 gives 50 / 100.0 = 0.5; the 100.0
        /// keeps the division in floating point.
        /// </summary>
        public double LogoScale
        {
            get
            {
                return LogoScaleValue / 100.0;
            }
        }

        public int LogoPadding
        {
            get
            {
                return _LogoPadding;
            }
            set
            {
                if (_LogoPadding != value)
                {
                    _LogoPadding = value;
                    OnPropertyChanged("LogoPadding");
                }
            }
        }

        /// <summary>
        /// Replaces bytes and format together and raises only LogoImage, not LogoBytes or LogoType.
        /// </summary>
        public void SetLogo(byte[] bytes, ImageType type)
        {
            LogoBytes = bytes;
            LogoType = type;
            OnPropertyChanged("LogoImage");
        }

        public void SetLogo(byte[] bytes, ImageType type, BrandingCornerLocation location, int logoScaleValue, int logoPadding)
        {
            // Steps run in order, so if logoScaleValue is out of range the new image and location
            // are already applied when the scale setter throws, and padding is left unchanged.
            SetLogo(bytes, type);
            LogoLocation = location;
            LogoScaleValue = logoScaleValue;
            LogoPadding = logoPadding;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Handlers run synchronously, in the order the setters raise names.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Unknown is 0, the enum default, and is what a new Branding starts with.
        /// </summary>
        public enum ImageType
        {
            Unknown = 0,
            Gif = 1,
            Jpeg = 2,
            Png = 3,
            Tiff = 4,
        };

        public class ImageInfo
        {
            public byte[] Bytes { get; private set; }
            public ImageType ImageType { get; private set; }

            public ImageInfo(byte[] bytes, ImageType imageType)
            {
                Bytes = bytes;
                ImageType = imageType;
            }
        }

        /// <summary>
        /// Snapshot of the four frame edges, set once by its constructor and read-only from
        /// outside.
        /// </summary>
        public class Dimensions
        {
            public int Left { get; private set; }
            public int Top { get; private set; }
            public int Right { get; private set; }
            public int Bottom { get; private set; }

            public Dimensions(int left, int top, int right, int bottom)
            {
                Left = left;
                Top = top;
                Right = right;
                Bottom = bottom;
            }
        }
    }
}
