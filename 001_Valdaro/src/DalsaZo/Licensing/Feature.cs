/*
 * Describes one licensed feature: its name, an optional expiration date and whether the owner or a
 * member holds it, with change notifications for data binding. Each setter compares with the
 * stored value and raises PropertyChanged with its own name only when it changes.
 */
using System;
using System.ComponentModel;

namespace DalsaZo.Licensing
{
    public class Feature : INotifyPropertyChanged
    {
        public enum FeatureTypeEnum
        {
            Owner = 1, //licensed features that are owned by owner
            Member = 2, //licensed features that are owned by member
        }

        /// <summary>
        /// The constructor writes the backing fields directly, so building a Feature raises no
        /// events.
        /// </summary>
        public Feature(string name, DateTime? expirationDate, FeatureTypeEnum featureType)
        {
            _Name = name;
            _ExpirationDate = expirationDate;
            _FeatureType = featureType;
        }

        private string _Name;
        public string Name
        {
            get
            {
                return _Name;
            }

            set
            {
                if (_Name != value)
                {
                    _Name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        private DateTime? _ExpirationDate;
        public DateTime? ExpirationDate
        {
            get
            {
                return _ExpirationDate;
            }

            set
            {
                // Nullable comparison treats two nulls as equal and null as different from any
                // date, so clearing a set date raises ExpirationDate.
                if (_ExpirationDate != value)
                {
                    _ExpirationDate = value;
                    OnPropertyChanged("ExpirationDate");
                }
            }
        }

        private FeatureTypeEnum _FeatureType;
        public FeatureTypeEnum FeatureType
        {
            get
            {
                return _FeatureType;
            }
            set
            {
                if (_FeatureType != value)
                {
                    _FeatureType = value;
                    OnPropertyChanged("FeatureType");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises nothing when no handler is attached.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
