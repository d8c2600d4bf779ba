/*
 * Decides, once the window is first activated, whether the user may continue into the application,
 * must register again, or sees the expired-license state. CheckFeatures reads the configurator's
 * features. Valid features lead to a registration check, which can run a verification on a
 * background worker. Unavailable features lead to a re-register request. The window never closes
 * itself: it reports each outcome by raising ContinueApplicationEvent, ReRegisterEvent or
 * CloseApplicationEvent. Its visible state lives in dependency properties that the XAML binds
 * through DataContext = this. The FeaturesChanged subscription made on first activation is removed
 * when the window closes, and each later change repeats the check.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Valdaro.ApplicationFramework;
using Valdaro.Interfaces;
using System.ComponentModel;
using System.Collections.Generic;
using Valdaro.CuesNew;

namespace Valdaro
{
    /// <summary>
    /// Valdaro.LicenseWaitWindow w waits for us to log into the server, check the expiration
    /// status of the license. Once that is done, either the continue button will come enabled
    /// or if the license has expired the expired controls will show. The user then has an opportunity
    /// to renew the license or convert the product into viewer only.
    /// </summary>
    public partial class LicenseWaitWindow : ValdaroBaseWindow
    {
        #region Classes and Enums
        /// <summary>
        /// Carries the stored permanent username and machine ID to the background worker, which
        /// reads it back from DoWork's argument.
        /// </summary>
        private class VerifyRequest
        {
            public string email;
            public string machineID;
        }

        /// <summary>
        /// Result handed to the verification callback; ex is set only when the worker threw, and
        /// then isVerified stays false and is not read.
        /// </summary>
        private class VerifyResult
        {
            public bool isVerified;
            public Exception ex = null;
        }
        #endregion Classes and Enums

        #region Members and Properties
        /// <summary>
        /// Starts true and is cleared on the first Activated, so the subscription and the first
        /// check run once even though Activated fires on every focus change.
        /// </summary>
        bool firstTime;
        /// <summary>
        /// Set true only by ShowAnonymousState; ContinueButton_Click continues only while it is
        /// true.
        /// </summary>
        public static readonly DependencyProperty IsAnonymousProperty =
            DependencyProperty.Register("IsAnonymous", typeof(bool), typeof(LicenseWaitWindow), new UIPropertyMetadata(false));

        public bool IsAnonymous
        {
            set { SetValue(IsAnonymousProperty, value); }
            get { return (bool)GetValue(IsAnonymousProperty); }
        }

        /// <summary>
        /// Set true by LicenseExpired; nothing in this class sets it back to false.
        /// </summary>
        public static readonly DependencyProperty LicenseHasExpiredProperty =
            DependencyProperty.Register("LicenseHasExpired", typeof(bool), typeof(LicenseWaitWindow), new UIPropertyMetadata(false));

        public bool LicenseHasExpired
        {
            set { SetValue(LicenseHasExpiredProperty, value); }
            get { return (bool)GetValue(LicenseHasExpiredProperty); }
        }

        public static readonly DependencyProperty HasMessageProperty =
            DependencyProperty.Register("HasMessage", typeof(bool), typeof(LicenseWaitWindow), new PropertyMetadata(false));

        public bool HasMessage
        {
            set { SetValue(HasMessageProperty, value); }
            get { return (bool)GetValue(HasMessageProperty); }
        }

        public static readonly DependencyProperty MessageValueProperty =
            DependencyProperty.Register("MessageValue", typeof(string), typeof(LicenseWaitWindow), new PropertyMetadata(""));

        public string MessageValue
        {
            set { SetValue(MessageValueProperty, value); }
            get { return (string)GetValue(MessageValueProperty); }
        }

        /// <summary>
        /// Keeps HasMessage and MessageValue in step: null or empty clears both, otherwise the text
        /// is stored before the flag is raised, so anything bound to HasMessage finds the text
        /// already there.
        /// </summary>
        public void SetMessage(string value)
        {
            if (String.IsNullOrEmpty(value))
            {
                HasMessage = false;
                MessageValue = "";
            }
            else
            {
                MessageValue = value;
                HasMessage = true;
            }
        }

        public static readonly DependencyProperty HasErrorProperty =
            DependencyProperty.Register("HasError", typeof(bool), typeof(LicenseWaitWindow), new PropertyMetadata(false));

        public bool HasError
        {
            set { SetValue(HasErrorProperty, value); }
            get { return (bool)GetValue(HasErrorProperty); }
        }

        public static readonly DependencyProperty ErrorValueProperty =
            DependencyProperty.Register("ErrorValue", typeof(string), typeof(LicenseWaitWindow), new PropertyMetadata(""));

        public string ErrorValue
        {
            set { SetValue(ErrorValueProperty, value); }
            get { return (string)GetValue(ErrorValueProperty); }
        }

        /// <summary>
        /// Same pairing as SetMessage, for the error text; fed by LicenseExpired and by a failed
        /// viewer conversion.
        /// </summary>
        public void SetError(string value)
        {
            if (String.IsNullOrEmpty(value))
            {
                HasError = false;
                ErrorValue = "";
            }
            else
            {
                ErrorValue = value;
                HasError = true;
            }
        }

        public event ContinueApplicationEventHandler ContinueApplicationEvent;
        public event EventHandler ReRegisterEvent;
        public event EventHandler CloseApplicationEvent;

        /// <summary>
        /// True when the window is shown right after registration; the check then continues at
        /// once, and unavailable features do not trigger re-registration.
        /// </summary>
        private bool _postRegistration;
        private bool PostRegistration
        {
            get => _postRegistration;
            set => _postRegistration = value;
        }
        #endregion Members and Properties

        #region Constructor
        public LicenseWaitWindow(bool postRegistration)
        {
            firstTime = true;
            InitializeComponent();

            PostRegistration = postRegistration;
            // Lets the XAML bind to the dependency properties declared on the window itself.
            DataContext = this;

            Activated += (sender, e) =>
            {
                if (firstTime)
                {
                    firstTime = false;
                    // The subscription is made here rather than in the constructor, so feature
                    // changes are only acted on once the window is on screen.
                    Configurator.FeaturesChanged += Configurator_FeaturesChanged;
                    CheckFeatures();
                }
            };

            // Unhooks the handler so a later FeaturesChanged does not run CheckFeatures against a
            // closed window.
            Closed += (sender, e) => Configurator.FeaturesChanged -= Configurator_FeaturesChanged;
        }
        #endregion Constructor

        #region Private Properties
        /// <summary>
        /// Fetched from ObjectFactory on every access, not cached.
        /// </summary>
        private ICredentialStore CredentialStore {
            get
            {
                return ObjectFactory.CredentialStore();
            }
        }

        private IValdaroStoreConnector Connector {
            get
            {
                return ObjectFactory.ValdaroStoreConnector();
            }
        }
        #endregion Private Properties

        #region Private Methods
        private void Configurator_FeaturesChanged(object sender, EventArgs e)
        {
            // FeaturesChanged may fire on the session's thread, so the check is marshalled to the
            // dispatcher, as LicenseExpired and LicenseAvailable do.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action<object>(d => CheckFeatures()), null);
        }

        /// <summary>
        /// Valid features with ActiveUser or ValidPurchaser go on to the registration check, and
        /// valid features without either show the expired state. Unavailable features outside
        /// post-registration ask for re-registration. Any other state does nothing and waits for
        /// the next FeaturesChanged.
        /// </summary>
        private void CheckFeatures()
        {
            if (Configurator.IsFeaturesValid)
            {
                if (Configurator.HasFeature(ConfigurationFeatures.ActiveUser) ||
                    Configurator.HasFeature(ConfigurationFeatures.ValidPurchaser))
                    CheckTrialRegistration();
                else
                    LicenseExpired();
            }
            else if (Configurator.IsFeaturesUnavailable && !PostRegistration)
                OnReRegister();
        }

        /// <summary>
        /// Order of tests matters: post-registration continues even for an anonymous or
        /// unauthenticated store, anonymous users get the trial message and must press Continue,
        /// and only a non-anonymous, unauthenticated user is verified against the store.
        /// </summary>
        private void CheckTrialRegistration()
        {
            if (PostRegistration)
                OnContinueApplication(null);
            else if (CredentialStore.IsAnonymous)
                ShowAnonymousState();
            else if (!CredentialStore.IsAuthenticated)
            {
                VerifyRequest request = new VerifyRequest();
                request.email = CredentialStore.Username_Permanent;
                request.machineID = CredentialStore.UniqueMachineID;

                // The callback runs from RunWorkerCompleted, which for a worker started on the UI
                // thread is raised back on that thread.
                AsyncVerifyUnauthenticatedClient(request, (result) =>
                {
                    if (result.ex == null)
                    {
                        if (result.isVerified)
                            OnContinueApplication(null);
                        else
                            ReRegisterCurrentUser();
                    }
                    else
                    {
                        // A verification that threw still lets the user continue; only a definite
                        // negative answer leads to re-registration.
                        OnContinueApplication(null);
                    }
                });
            }
            else
                OnContinueApplication(null);
        }

        private void LicenseExpired()
        {
            LicenseHasExpired = true;
            SetError(ObjectFactory.AppResources.GetString("LicenseWait_NoLicense"));
        }

        /// <summary>
        /// Takes the remaining days from the first product that will expire and has a date, or 0
        /// when there is none. TimeSpan.Days truncates, so 10 days 20 hours ahead shows 10, and an
        /// expiry 5 hours past shows 0.
        /// </summary>
        private void ShowAnonymousState()
        {
            int days = 0;

            foreach (IProductInformation piProduct in Configurator.GetProducts())
            {
                if (piProduct.WillExpire && piProduct.Expiration.HasValue)
                {
                    days = (piProduct.Expiration.Value - DateTime.Now).Days;
                    break;
                }
            }

            // The resource string is used as a format pattern with the day count as its only
            // argument.
            SetMessage(String.Format(ObjectFactory.AppResources.GetString("LicenseWait_ExpirationMessage"), days));
            IsAnonymous = true;
        }

        private void ReRegisterCurrentUser()
        {
            OnReRegister();
        }
        #endregion Private Methods

        #region Helper Methods
        /// <summary>
        /// Runs VerifyUnauthenticatedClient off the UI thread and passes its outcome to callback;
        /// the method returns before the outcome is known.
        /// </summary>
        private void AsyncVerifyUnauthenticatedClient(VerifyRequest request, Action<VerifyResult> callback)
        {
            BackgroundWorker bgWorker = new BackgroundWorker();

            bgWorker.DoWork += (sender, e) =>
            {
                VerifyRequest vrequest = e.Argument as VerifyRequest;
                // Gets its own connector from ObjectFactory on the worker thread.
                bool isVerified = ObjectFactory.ValdaroStoreConnector().VerifyUnauthenticatedClient(vrequest.email, vrequest.machineID);

                e.Result = new VerifyResult { isVerified = isVerified };
            };

            bgWorker.RunWorkerCompleted += (sender, e) =>
            {
                // An exception thrown in DoWork arrives as e.Error and is wrapped in a
                // VerifyResult, so the callback always gets a non-null result.
                if (e.Error == null)
                    callback(e.Result as VerifyResult);
                else
                    callback((new VerifyResult { ex = e.Error }));
            };

            bgWorker.RunWorkerAsync(request);
        }
        #endregion Helper Methods

        #region UI Events
        /// <summary>
        /// DragMove needs the left button held down, hence the check.
        /// </summary>
        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                DragMove();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            OnCloseApplication();
        }

        private void RegisterNowButton_Click(object sender, RoutedEventArgs e)
        {
            OnReRegister();
        }

        private void RenewNowButton_Click(object sender, RoutedEventArgs e)
        {
            // Only the renew button is disabled while the browser launch is pending; its callback
            // enables both buttons.
            RenewButton.IsEnabled = false;
            BrowserLauncher.Launch("/Store/Purchase", (result) =>
            {
                RenewButton.IsEnabled = true;
                ConvertToViewerButton.IsEnabled = true;
            });
        }

        private void ConvertToViewerButton_Click(object sender, RoutedEventArgs e)
        {
            // Both buttons stay disabled during conversion so neither action can start twice. A
            // failure shows result.Message as the error, and either way both buttons come back
            // enabled.
            RenewButton.IsEnabled = false;
            ConvertToViewerButton.IsEnabled = false;
            LicenseHandler.ConvertToViewer((result)=>
            {
                if (!result.IsConversionSuccessful)
                    SetError(result.Message);

                RenewButton.IsEnabled = true;
                ConvertToViewerButton.IsEnabled = true;
            });
        }

        private void ContinueButton_Click(object sender, RoutedEventArgs e)
        {
            // Continue does nothing unless the anonymous state is showing.
            if (IsAnonymous)
                OnContinueApplication(null);
        }
        #endregion UI Events

        #region Methods to Raise Events
        /// <summary>
        /// Every caller in this class passes null for features.
        /// </summary>
        private void OnContinueApplication(IList<ConfigurationFeatures> features)
        {
            ContinueApplicationEventArgs cea = new ContinueApplicationEventArgs(features);
            ContinueApplicationEvent?.Invoke(this, cea);
        }
        
        private void OnReRegister()
        {
            if (ReRegisterEvent != null)
                ReRegisterEvent(this, new EventArgs());
        }

        private void OnCloseApplication()
        {
            if (CloseApplicationEvent != null)
                CloseApplicationEvent(this, new EventArgs());
        }
        #endregion
    }
}
