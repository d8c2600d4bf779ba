/*
 * Holds one licensed product: its name, description, trial flag, optional expiration date and
 * type. Each setter raises PropertyChanged only when the new value differs from the stored one, so
 * bound views refresh without redundant events. The constructor fills the fields directly.
 */
using System;
using System.ComponentModel;

namespace DalsaZo.Licensing
{
    public class Product : INotifyPropertyChanged
    {
        /// <summary>
        /// The underlying values start at 1, so default(ProductTypeEnum), which is 0, matches none
        /// of the named members.
        /// </summary>
        public enum ProductTypeEnum : int
        {
            Individual = 1,
            GroupOwner = 2,
            GroupMember = 3
        }

        private string _Name;
        private string _Description;
        private bool _IsTrial;
        /// <summary>
        /// Null means no expiration date is stored.
        /// </summary>
        private DateTime? _ExpirationDate;
        private ProductTypeEnum _ProductType;

        /// <summary>
        /// Writes the fields directly and bypasses the setters, so no PropertyChanged fires during
        /// construction.
        /// </summary>
        public Product(string name, string description, bool isTrial, DateTime? expirationDate, ProductTypeEnum productType)
        {
            _Name = name;
            _Description = description;
            _IsTrial = isTrial;
            _ExpirationDate = expirationDate;
            _ProductType = productType;
        }

        public string Name
        {
            get
            {
                return (_Name);
            }
            set
            {
                // String != compares by content, so assigning an equal string, or null over null,
                // raises nothing.
                if (_Name != value)
                {
                    _Name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        public string Description
        {
            get
            {
                return (_Description);
            }
            set
            {
                if (_Description != value)
                {
                    _Description = value;
                    OnPropertyChanged("Description");
                }
            }
        }

        public bool IsTrial
        {
            get
            {
                return (_IsTrial);
            }
            set
            {
                if (_IsTrial != value)
                {
                    _IsTrial = value;
                    OnPropertyChanged("IsTrial");
                }
            }
        }

        public DateTime? ExpirationDate
        {
            get
            {
                return (_ExpirationDate);
            }
            set
            {
                // Under nullable comparison, null against a date counts as a change and two nulls
                // are equal. Two dates are compared by ticks only, so assigning the same instant
                // with a different DateTimeKind raises no event.
                if (_ExpirationDate != value)
                {
                    _ExpirationDate = value;
                    OnPropertyChanged("ExpirationDate");
                }
            }
        }

        public ProductTypeEnum ProductType
        {
            get
            {
                return (_ProductType);
            }
            set
            {
                // Any int cast to the enum is stored here, including values outside 1–3.
                if (_ProductType != value)
                {
                    _ProductType = value;
                    OnPropertyChanged("ProductType");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
