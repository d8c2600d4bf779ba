/*
 * Holds whether a branding band is shown, which edges it covers and its colour, and derives a
 * Thickness and Brush from these for WPF bindings. Each setter raises change notifications for its
 * own property and for the derived properties computed from it, so a border bound to
 * BorderThickness and BorderBrush redraws whenever an input changes.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

namespace Valdaro
{
    public class BrandingSettings :  INotifyPropertyChanged
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public BrandingSettings()
        {
            // Defaults are assigned through the setters, so they raise change events, but no
            // handler can be attached this early.
            IsEnabled = false;
            Location = BrandingLocation.Top;
            Color = System.Windows.Media.Color.FromRgb(200, 100, 230);
        }

        private bool _IsEnabled;
        /// <summary>
        /// Whether or not the branding is enabled or disabled
        /// </summary>
        public bool IsEnabled
        {
            get { return _IsEnabled; }
            set
            {
                _IsEnabled = value;
                OnPropertyChanged("IsEnabled");
                // BorderThickness collapses to zero when disabled, so its binding has to be
                // refreshed whenever this flag changes.
                OnPropertyChanged("BorderThickness");
                OnPropertyChanged("BorderBrush");
            }
        }

        private BrandingLocation _Location;
        /// <summary>
        /// Where the branding is found on the application page
        /// </summary>
        public BrandingLocation Location
        {
            get { return _Location; }
            set
            {
                _Location = value;
                OnPropertyChanged("Location");
                // The location decides which edges get thickness, so the derived value is
                // re-announced here.
                OnPropertyChanged("BorderThickness");
            }
        }

        private System.Windows.Media.Color _Color;
        public System.Windows.Media.Color Color
        {
            get { return _Color; }
            // BorderBrush is computed from the colour, so its binding is refreshed here too.
            set
            {
                _Color = value;
                OnPropertyChanged("Color");
                OnPropertyChanged("BorderBrush");
            }
        }

        public Thickness BorderThickness
        {
            get
            {
                if (IsEnabled)
                {
                    // Each edge in use gets 30 units; for example, LeftAndRight yields left 30,
                    // top 0, right 30, bottom 0.
                    switch (Location)
                    {
                        case BrandingLocation.AllSides:
                            return new Thickness(30);
                        case BrandingLocation.Bottom:
                            return new Thickness(0, 0, 0, 30);
                        case BrandingLocation.Left:
                            return new Thickness(30, 0, 0, 0);
                        case BrandingLocation.LeftAndRight:
                            return new Thickness(30, 0, 30, 0);
                        case BrandingLocation.Right:
                            return new Thickness(0, 0, 30, 0);
                        case BrandingLocation.Top:
                            return new Thickness(0, 30, 0, 0);
                        case BrandingLocation.TopAndBottom:
                            return new Thickness(0, 30, 0, 30);
                    }
                }
                // When disabled, or for a location not matched above, every side is zero and the
                // band takes no space.
                return new Thickness();
            }
        }

        /// <summary>
        /// Returns the color of the branding area
        /// </summary>
        public Brush BorderBrush
        {
            get
            {
                // A new brush is built on each read, so it always reflects the current Color.
                return new SolidColorBrush(Color);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Property names are passed as strings and must match the property names exactly, because
        /// bindings look them up by name.
        /// </summary>
        void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
