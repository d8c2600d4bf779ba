/*
 * Collects an email address and, when needed, a password, validates them, and registers the client
 * with the store on a background worker so the window stays responsive. The window is its own
 * DataContext, so the dependency properties drive the bindings for the progress and error display.
 * On success the returned credentials and machine ID are saved to the credential store, and
 * ContinueApplicationEvent passes the feature list to its listener. On failure the exception
 * becomes an error message or a request for a password. A machine that is already registered
 * starts in password-required mode.
 */
using Valdaro.ApplicationFramework;
using Valdaro.Interfaces;
using Valdaro.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Valdaro
{
    /// <summary>
    /// Interaction logic for LoginWindow.xaml
    /// </summary>
    public partial class LoginWindow : ValdaroBaseWindow
    {
        /// <summary>
        /// Input handed to the background worker; password is null when no password is required.
        /// </summary>
        private class RegisterRequest
        {
            public string email;
            public string password;
            public string machineId;
        }

        /// <summary>
        /// Outcome passed back to the completion callback: either the registration data with
        /// features and machine ID, or only ex set on failure.
        /// </summary>
        private class RegisterResult
        {
            public string email;
            public string password;
            public IList<ConfigurationFeatures> features;
            public Exception ex = null;
            public string machineID;
        }

        public static readonly DependencyProperty EmailAddressProperty = DependencyProperty.Register
            ("EmailAddress", typeof(string), typeof(LoginWindow), new UIPropertyMetadata(""));

        public static readonly DependencyProperty PasswordRequiredProperty = DependencyProperty.Register
            ("PasswordRequired", typeof(bool), typeof(LoginWindow), new PropertyMetadata());

        public static readonly DependencyProperty OperationInProgressProperty = DependencyProperty.Register
            ("OperationInProgress", typeof(bool), typeof(LoginWindow), new UIPropertyMetadata(false));

        public static readonly DependencyProperty HasErrorProperty = DependencyProperty.Register
            ("HasError", typeof(bool), typeof(LoginWindow), new PropertyMetadata());

        public static readonly DependencyProperty ErrorValueProperty = DependencyProperty.Register
            ("ErrorValue", typeof(string), typeof(LoginWindow), new PropertyMetadata(""));

        public event ContinueApplicationEventHandler ContinueApplicationEvent = null;
        public event EventHandler CloseApplicationEvent = null;

        public LoginWindow()
        {
            InitializeComponent();

            // Makes the dependency properties below available to the XAML bindings without a
            // separate view model.
            this.DataContext = this;

            // A machine that is already registered reuses the permanent username and goes straight
            // to asking for the password.
            if (CredentialStore.IsRegistered)
            {
                this.EmailAddress = CredentialStore.Username_Permanent;
                this.PasswordRequired = true;
            }

            // Focus is set in Loaded, once the window is shown, and goes to whichever field the
            // user must fill next.
            this.Loaded += (sender, e) =>
            {
                if (!PasswordRequired)
                    this.Username.Focus();
                else
                    this.Password.Focus();
            };
        }

        public string EmailAddress
        {
            get { return (string)GetValue(EmailAddressProperty); }
            set { SetValue(EmailAddressProperty, value); }
        }

        public bool PasswordRequired
        {
            get { return (bool)GetValue(PasswordRequiredProperty); }
            set { SetValue(PasswordRequiredProperty, value); }
        }

        public bool OperationInProgress
        {
            get { return (bool)GetValue(OperationInProgressProperty); }
            set { SetValue(OperationInProgressProperty, value); }
        }

        public bool HasError
        {
            get { return (bool)GetValue(HasErrorProperty); }
            set { SetValue(HasErrorProperty, value); }
        }

        public string ErrorValue
        {
            get { return (string)GetValue(ErrorValueProperty); }
            set { SetValue(ErrorValueProperty, value); }
        }

        /// <summary>
        /// A null or empty message clears the error. Otherwise ErrorValue is set before HasError,
        /// so the text is already in place when the error flag turns on.
        /// </summary>
        public void SetError(string value)
        {
            if (String.IsNullOrEmpty(value))
            {
                this.HasError = false;
                this.ErrorValue = "";
            }
            else
            {
                this.ErrorValue = value;
                this.HasError = true;
            }
        }

        /// <summary>
        /// Checks run in order and stop at the first failure: empty email, malformed email, then a
        /// missing password only when one is required. For example, a blank email with a blank
        /// password shows only the no-email message.
        /// </summary>
        private void ContinueButton_Click(Object sender, RoutedEventArgs e)
        {
            SetError("");

            if (String.IsNullOrEmpty(EmailAddress))
            {
                SetError(ObjectFactory.AppResources.GetString("MyValdaro_Login_Error_NoEMail"));
            }
            else if (!RegexTester.IsValidEMail(EmailAddress))
            {
                SetError("Invalid email address");
            }
            else if (this.PasswordRequired && String.IsNullOrEmpty(this.Password.Password))
            {
                SetError(ObjectFactory.AppResources.GetString("MyValdaro_Login_Error_NoPassword"));
            }
            else
            {
                // Set before the worker starts and cleared at the start of ProcessRegisterResult,
                // whatever the outcome.
                this.OperationInProgress = true;

                var request = new RegisterRequest
                {
                    email = EmailAddress, 
                    password = (this.PasswordRequired) ? this.Password.Password : null,
                    machineId = CredentialStore.UniqueMachineID
                };

                // Returns immediately; ProcessRegisterResult runs later, when the worker
                // completes.
                AsyncRegisterClient(request, ProcessRegisterResult);
            }
        }

        /// <summary>
        /// Runs from the worker's completion handler. Credentials are stored only when no exception
        /// occurred.
        /// </summary>
        private void ProcessRegisterResult(RegisterResult result)
        {
            OperationInProgress = false;

            if (result.ex == null)
            {
                // The password here is null when the request was sent without one.
                CredentialStore.SetCredentials(result.email, result.password, result.machineID);
                OnContinueApplication(result.features);
            }
            else
            {
                try
                {
                    // Rethrowing lets the catch clauses below pick the handler by exception type.
                    // An exception that is not a ValdaroStoreException escapes this callback on
                    // the UI thread.
                    throw result.ex;
                }
                catch (ValdaroStoreAuthenticationRequiredException)
                {
                    // The store asked for a password, so the form switches to password mode and
                    // the next Continue click sends it.
                    this.PasswordRequired = true;
                    this.Password.Focus();
                }
                catch (ValdaroStoreNoLicenseException)
                {
                    SetError(ObjectFactory.AppResources.GetString("MyValdaro_Login_Error_NoLicense"));
                }
                catch (ValdaroStoreTooManyClientsException)
                {
                    SetError(ObjectFactory.AppResources.GetString("MyValdaro_Login_Error_MaxLicenses"));
                }
                catch (ValdaroStoreException ex)
                {
                    SetError(ex.Message);
                }
            }
        }

        /// <summary>
        /// Resolved from ObjectFactory on every access, not cached.
        /// </summary>
        private static ICredentialStore CredentialStore
        {
            get { return ObjectFactory.CredentialStore(); }
        }

        private void CloseButton_Click(Object sender, RoutedEventArgs e)
        {
            SetError("");
            this.OnCloseApplication();
        }

        /// <summary>
        /// RegisterClient runs inside DoWork, off the UI thread. In WPF, RunWorkerCompleted is
        /// raised back on the thread that started the worker, so the callback can touch controls.
        /// An exception thrown by RegisterClient arrives as e.Error.
        /// </summary>
        private void AsyncRegisterClient(
            RegisterRequest request,
            Action<RegisterResult> callback)
        {
            var worker = new BackgroundWorker();
            worker.DoWork += (sender, e) =>
            {
                var arg = e.Argument as RegisterRequest;
                string machineID;
                var result = ObjectFactory.ValdaroStoreConnector().RegisterClient(arg.email,
                    arg.password, null, arg.machineId, out machineID);
                e.Result = new RegisterResult
                {
                    email = arg.email, password = arg.password, features = result,
                    machineID = machineID
                };
            };
            // Reading e.Result while e.Error is set would throw, so the error branch builds a new
            // result holding only the exception.
            worker.RunWorkerCompleted += (sender, e) =>
            {
                if (e.Error == null)
                    callback((RegisterResult)e.Result);
                else
                    callback(new RegisterResult { ex = e.Error });
            };
            worker.RunWorkerAsync(request);
        }

        /// <summary>
        /// Nothing happens when no listener is subscribed; the credentials have already been saved
        /// by then.
        /// </summary>
        private void OnContinueApplication(IList<ConfigurationFeatures> features)
        {
            if (this.ContinueApplicationEvent != null)
                this.ContinueApplicationEvent(this, new ContinueApplicationEventArgs(features));
        }

        /// <summary>
        /// When no listener is subscribed, a close click only clears the error.
        /// </summary>
        private void OnCloseApplication()
        {
            if (this.CloseApplicationEvent != null)
                this.CloseApplicationEvent(this, new EventArgs());
        }

        /// <summary>
        /// Left-button presses on the grid start a window drag; other buttons are ignored.
        /// </summary>
        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                DragMove();
        }

    }
}
