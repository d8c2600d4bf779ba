/*
 * Backs an About dialog that binds to its own properties, which read from a credential store and a
 * system configurator fetched in the constructor. These properties are recomputed on every get and
 * are not cached. They produce the version, registration text, trial status and a renewal warning,
 * and the renew button hands off to the main window's buy command.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Valdaro.ApplicationFramework;
using Valdaro.Interfaces;

namespace Valdaro
{
    public partial class About : Window
    {
        public About()
        {
            InitializeComponent();
            // Binding to the window itself makes the properties below the binding sources.
            DataContext = this;
            credentialStore = ObjectFactory.CredentialStore();
            Configurator = ObjectFactory.SystemConfigurator();
        }

        public Window1 MainWindow { get { return Application.Current.MainWindow as Window1; } }

        ICredentialStore credentialStore { get; set; }

        ISystemConfigurator Configurator { get; set; }

        /// <summary>
        /// Falls back to "Unknown" when the configurator reports no version.
        /// </summary>
        public string Version { get { return Configurator.GetVersion() ?? "Unknown"; } }

        public bool IsRegistered { get { return credentialStore.IsRegistered; } }

        public string RegisteredLabelText
        {
            get
            {
                if (credentialStore.IsAuthenticated)
                    return ObjectFactory.AppResources.GetString("About_RegisteredTo");
                else
                    return ObjectFactory.AppResources.GetString("About_RegisteredUnauthenticated");
            }
        }
        public bool IsUnregistered { get { return !IsRegistered; } }
        public string RegisteredUser
        {
            get
            {
                if (credentialStore.IsRegistered)
                {
                    // A registered but anonymous user shows a placeholder instead of a name.
                    if (credentialStore.IsAnonymous)
                        return "<Anonymous User>";
                    else
                        return credentialStore.Username_Permanent;
                }
                else
                    return "";
            }
        }

        public IList<IProductInformation> Products {  get { return Configurator.GetProducts(); } }

        /// <summary>
        /// Counts as trial whenever the user is unauthenticated, even if the configurator says
        /// otherwise.
        /// </summary>
        public bool IsTrial { get { return !credentialStore.IsAuthenticated || Configurator.IsTrial; } }

        public bool IsRenewalImminent
        {
            get
            {
                foreach(IProductInformation p in Products)
                {
                    // Only non-trial products that will expire count. One expiring in 10 days
                    // gives true, and an already-expired one also does, because its difference is
                    // negative.
                    if (!p.IsTrial && p.WillExpire && p.Expiration.Value - DateTime.Now < new TimeSpan(14,0,0,0))
                        return true;
                }
                return false;
            }
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void RenewNowButton_Click(object sender, RoutedEventArgs e)
        {
            // The command target is null when the main window is not a Window1.
            Utils.ValdaroCommands.BuyNowCmd.Execute(null, MainWindow);
        }
    }
}
