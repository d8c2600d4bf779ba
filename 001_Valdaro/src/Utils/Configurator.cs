/*
 * Keeps the application's list of licensed products and enabled features in step with the license
 * manager and the credential store. The constructor subscribes to the license manager and then,
 * through SetCredentialStore, refreshes at once if the stored credentials are valid. Later
 * refreshes run when the license manager reports changed license information, or when credentials
 * change permanently and are valid. RefreshFeatures rebuilds both lists from the license
 * information, sets the validity flags, raises FeaturesChanged and asks WPF to requery its
 * commands. HasFeature, GetProducts and IsTrial read whatever the latest refresh built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valdaro.Interfaces;
using Valdaro.DTO;
using System.Windows.Input;
using System.ComponentModel;
using DalsaZo.Licensing;

namespace Valdaro.Utils
{
    public class Configurator: ISystemConfigurator
    {
        private IFeatureStoreConnector _connector = null;
        private IValdaroStoreConnector _storeConnector = null;
        private ICredentialStore _credentialStore = null;

        /// <summary>
        /// Setting it moves the LicenseInformationChanged subscription from the old manager to the
        /// new one, so only the current manager triggers refreshes.
        /// </summary>
        private ILicenseManager _LicenseManager; ILicenseManager LicenseManager
        {
            get
            {
                return _LicenseManager;
            }
            
            set
            {
                if (_LicenseManager != null)
                {
                    _LicenseManager.LicenseInformationChanged -= this.LicenseManager_LicenseInformationChanged;
                }

                _LicenseManager = value;

                if (_LicenseManager != null)
                {
                    _LicenseManager.LicenseInformationChanged += this.LicenseManager_LicenseInformationChanged;
                }
            }
        }

        private LicenseInformationBase LicenseManagerLicenseInformation
        {
            get { return LicenseManager.LicenseInformation as LicenseInformationBase; }
        }

        private void LicenseManager_LicenseInformationChanged(object sender, EventArgs e)
        {
            RefreshFeatures();
        }
        
        public Configurator(ILicenseManager licenseManager, IFeatureStoreConnector connector, ISystemMessages messages, IValdaroStoreConnector storeConnector, ICredentialStore credentialStore)
        {
            // Must be assigned before SetCredentialStore, because that call may refresh at once
            // and RefreshFeatures reads LicenseManager.
            this.LicenseManager = licenseManager;
            _connector = connector;
            _storeConnector = storeConnector;
            SetCredentialStore(credentialStore); 
        }

        public string GetVersion()
        {
            return _connector.GetVersion();
        }

        public int GetVersionNumber()
        {
            string[] versionNumber = (GetVersion() ?? "").Split(".".ToCharArray());
            if (versionNumber.Length != 4)
            {
                return 1;
            }
            return (Int32.Parse(versionNumber[0]) * (int)Math.Pow(10, 8)) + 
                (Int32.Parse(versionNumber[1]) * (int)Math.Pow(10, 6)) + 
                (Int32.Parse(versionNumber[2]) * (int)Math.Pow(10, 4)) +
                Int32.Parse(versionNumber[3]);
        }


        public bool IsFeaturesValid {get;private set;}
        public bool IsFeaturesUnavailable { get; private set; }

        private void SetCredentialStore(ICredentialStore credentialStore)
        {
            _credentialStore = credentialStore;

            // Refresh if we're initialized with valid credentials
            ChangedCredentials();

            // Refresh if credentials for this app are set or invalidated
            credentialStore.CredentialsChanged += new CredentialsChangedEventHandler(credentialStore_CredentialsChanged);
        }

        void credentialStore_CredentialsChanged(object sender, CredentialsChangedEventArgs e)
        {
            // Temporary credential changes are ignored; a permanent change triggers a refresh only
            // if the store then reports the credentials valid.
            if (e.State == CredentialsChangedState.Permanent)
            {
                ChangedCredentials();
            }
        }

        private void ChangedCredentials()
        {
            if (_credentialStore.IsValid)
            {
                RefreshFeatures();
            }
        }

        /// <summary>
        /// True as soon as any configured product is a trial; false when there are no products.
        /// </summary>
        public bool IsTrial
        {
            get
            {
                foreach(IProductInformation prod in ConfiguredProducts)
                {
                    if (prod.IsTrial)
                    {
                        return true;
                    }
                }
                return false;
            }
         }

        public event EventHandler FeaturesChanged;
        private void OnFeaturesChanged()
        {
            if (FeaturesChanged != null)
            {
                FeaturesChanged(this,new EventArgs());
            }
        }

        List<IProductInformation> ConfiguredProducts = new List<IProductInformation>();
        List<ConfigurationFeatures> ConfiguredFeatures = new List<ConfigurationFeatures>();

        /// <summary>
        /// Product details exposed through IProductInformation, built either from a subscription
        /// DTO or from a license Product.
        /// </summary>
        private class ProductInformation : IProductInformation
        {
            internal ProductInformation(SubscriptionDTO dtoItem)
            {
                this.Name = dtoItem.Title;
                this.Description = dtoItem.Description;

                if (dtoItem.DaysLeft != null)
                {
                    // The expiry is fixed when this object is built, as local now plus DaysLeft:
                    // for example, 5 days left gives now plus 5 days. A null DaysLeft means no
                    // expiry, so WillExpire is false.
                    DateTime now = DateTime.Now;
                    Expiration = now.AddDays((double)dtoItem.DaysLeft);
                }
                else
                {
                    Expiration = null;
                }
                // For a DTO, trial status comes only from the title containing "trial" in any
                // letter case.
                IsTrial = Name.ToLowerInvariant().Contains("trial");
            }

            internal ProductInformation(Product item)
            {
                this.Name = item.Name;
                this.Description = item.Description;
                this.Expiration = item.ExpirationDate;
                this.IsTrial = item.IsTrial;
            }

            public string Name { get; private set; }
            public string Description { get; private set; }
            public DateTime? Expiration { get; private set; }
            public bool WillExpire { get {
                return Expiration != null;
            } }
            public bool IsTrial { get; private set; }
        }

        /// <summary>
        /// Returns the live list; a later refresh assigns a new list rather than changing this one,
        /// so a list obtained earlier keeps its old entries.
        /// </summary>
        public IList<IProductInformation> GetProducts()
        {
            return ConfiguredProducts;
        }

        public bool HasFeature(ConfigurationFeatures feature)
        {
            return ConfiguredFeatures.Contains(feature);
        }

        /// <summary>
        /// Three outcomes. With license information, both lists are rebuilt and features are marked
        /// valid. With no information but a license error, the lists are emptied and features are
        /// marked unavailable. With neither, features are marked invalid but not unavailable, and
        /// the previous lists are kept.
        /// </summary>
        public void RefreshFeatures()
        {
            if (LicenseManager.LicenseInformation != null)
            {
                ConfiguredProducts = new List<IProductInformation>();
                foreach(Product subscription in LicenseManagerLicenseInformation.Products)
                {
                    ConfiguredProducts.Add(new ProductInformation(subscription));
                }

                ConfiguredFeatures = new List<ConfigurationFeatures>();
                foreach (Feature feat in LicenseManagerLicenseInformation.Features)
                {
                    try
                    {
                        // Parsing ignores case, so a feature name that differs from an enum member
                        // only in case still matches; a name with no matching member throws
                        // ArgumentException and is skipped.
                        ConfigurationFeatures val = (ConfigurationFeatures)Enum.Parse(typeof(ConfigurationFeatures), feat.Name, true);
                        ConfiguredFeatures.Add(val);
                    }
                    catch (ArgumentException)
                    {
                        continue;
                    }
                }
                IsFeaturesValid = true;
            }
            else if (LicenseManager.LicenseError)
            {
                ConfiguredProducts = new List<IProductInformation>();
                ConfiguredFeatures = new List<ConfigurationFeatures>();
                IsFeaturesValid = false;
                IsFeaturesUnavailable = true;
            }
            else
            {
                IsFeaturesValid = false;
                IsFeaturesUnavailable = false;
            }
           
            // Listeners are told about every refresh, even one that changes nothing;
            // InvalidateRequerySuggested makes WPF re-run CanExecute on commands that may depend
            // on HasFeature.
            OnFeaturesChanged();
            CommandManager.InvalidateRequerySuggested();
        }

    }
}
