/*
 * Holds a license's products, features, brandings, e-mail and two registration flags as bindable
 * properties, and moves them to and from a stream through a LicenseInformation object. Reading
 * calls ReadXml into a new LicenseInformation, then UnpackSpec copies its contents onto the
 * properties. ReadVerifySign copies only when VerifySign accepts the key. Writing goes the other
 * way: GetSpec builds a fresh object from the current properties, WriteSign calls Sign with the
 * key, and WriteXml writes the object out.
 */
using System.ComponentModel;
using System.Collections.Generic;
using System.IO;
using DalsaZo.Licensing.Objects;

namespace DalsaZo.Licensing
{
    public abstract class LicenseInformationBase : INotifyPropertyChanged
    {
        private IList<Branding> _Brandings;
        private IList<Product> _Products;
        private IList<Feature> _Features;
        private string _EMail;

        /// <summary>
        /// Starts with empty lists so callers can add items without null checks. No handler can be
        /// attached yet, so the change events raised here reach no one.
        /// </summary>
        public LicenseInformationBase()
        {
            Products = new List<Product>();
            Features = new List<Feature>();
            Brandings = new List<Branding>();
        }

        public IList<Branding> Brandings
        {
            get
            {
                return (_Brandings);
            }
            set
            {
                // Raises PropertyChanged on every assignment, even when the same reference is
                // assigned again. Adding or removing items in the list raises nothing.
                _Brandings = value;
                OnPropertyChanged("Brandings");
            }
        }

        public IList<Product> Products
        {
            get
            {
                return (_Products);
            }
            set
            {
                _Products = value;
                OnPropertyChanged("Products");
            }
        }

        public IList<Feature> Features
        {
            get
            {
                return (_Features);
            }
            set
            {
                _Features = value;
                OnPropertyChanged("Features");
            }
        }

        public string EMail
        {
            get
            {
                return (_EMail);
            }
            set
            {
                _EMail = value;
                OnPropertyChanged("EMail");
            }
        }

        /// <summary>
        /// The two flags are auto-properties and raise no PropertyChanged, so bound views are not
        /// told when UnpackSpec changes them.
        /// </summary>
        public bool IsRegisterPromptNeeded
        {
            get;
            set;
        }

        public bool IsRegisterRequired
        {
            get;
            set;
        }

        public void Read(Stream stream)
        {
            LicenseInformation spec = new LicenseInformation();
            spec.ReadXml(stream);
            UnpackSpec(spec);
        }

        /// <summary>
        /// When VerifySign fails, this returns false and leaves every property as it was, but
        /// ReadXml has already consumed the stream.
        /// </summary>
        public bool ReadVerifySign(Stream stream, string key)
        {
            LicenseInformation spec = new LicenseInformation();
            spec.ReadXml(stream);

            if (spec.VerifySign(key))
            {
                UnpackSpec(spec);
                return (true);
            }

            return (false);
        }

        /// <summary>
        /// Assigns whatever the To... methods return instead of refilling the existing lists, so a
        /// reference a caller holds to an old list stops reflecting this object. Each list and
        /// EMail raises its own PropertyChanged, in this order.
        /// </summary>
        private void UnpackSpec(LicenseInformation spec)
        {
            Products = spec.ToProducts();
            Features = spec.ToFeatures();
            Brandings = spec.ToBrandings();
            EMail = spec.GetEMail();
            IsRegisterPromptNeeded = spec.IsRegisterPromptNeeded;
            IsRegisterRequired = spec.IsRegisterRequired;
        }

        public void Write(Stream stream)
        {
            LicenseInformation spec = GetSpec();
            spec.WriteXml(stream);
        }

        /// <summary>
        /// Sign runs before WriteXml so that whatever Sign adds to the object is part of the
        /// written output. Write skips that step.
        /// </summary>
        public void WriteSign(Stream stream, string key)
        {
            LicenseInformation spec = GetSpec();
            spec.Sign(key);
            spec.WriteXml(stream);
        }

        /// <summary>
        /// Builds a new object on each call, so later property changes never touch an object
        /// already returned. The e-mail and both flags go in through a single SetEMail call.
        /// </summary>
        private LicenseInformation GetSpec()
        {
            LicenseInformation spec = new LicenseInformation();
            spec.AddProducts(Products);
            spec.AddFeatures(Features);
            spec.AddBrandings(Brandings);
            spec.SetEMail(EMail, IsRegisterPromptNeeded, IsRegisterRequired);
            return (spec);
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
