/*
 * Runs the buy and register flows through one static instance whose InProcess flag stops a second
 * purchase or registration from starting while one is open. Buy opens the store purchase page and
 * then asks the session manager for license updates. Register works only for an unauthenticated
 * user. It shows a form on the main window's InputCover and checks the fields on each validation
 * event. On OK it sends the details to the store connector on a BackgroundWorker, saves the
 * returned credentials and reports through the stored callback. A mandatory registration that is
 * cancelled shuts the application down, while a failed one reopens the form with the error.
 */
using Valdaro.ApplicationFramework;
using Valdaro.Interfaces;
using Valdaro.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace Valdaro
{
    public class BuyRegister
    {
        /// <summary>
        /// The only instance, created by the static constructor; the static entry points all go
        /// through it, so InProcess and _callback are shared by every call.
        /// </summary>
        static private BuyRegister Instance = null;

        /// <summary>
        /// Stored by DoRegister and invoked later, either by RegisterClient_InputEvent on cancel or
        /// by ProcessRegisterResult after the store call; each DoRegister overwrites it.
        /// </summary>
        private Action<RegisterResult> _callback;
        private bool _InProcess { get; set; }

        static BuyRegister()
        {
            Instance = new BuyRegister();
        }

        private BuyRegister()
        {
            InProcess = false;
        }

        #region Internal
        /// <summary>
        /// Buy and Register do nothing while this is true; it is cleared by the browser callback,
        /// by the anonymous Buy branch, or by the registration callback.
        /// </summary>
        public bool InProcess
        {
            get { return _InProcess; }
            private set { _InProcess = value; }
        }

        #endregion

        #region Inteface

        public static void Buy()
        {
            if (!Instance.InProcess)
            {
                Instance.InProcess = true;
                // A signed-in user goes through BrowserLauncher and the flag is cleared in its
                // callback; otherwise the default browser opens the page with anonymous=true, and
                // the flag is cleared right after Process.Start returns.
                if (CredentialStore.IsAuthenticated)
                    BrowserLauncher.Launch("/Store/Purchase", (y) =>
                                                                  {
                                                                      Instance.InProcess = false;
                                                                  });
                else
                {
                    Process.Start(
                        string.Format("{0}/Store/Purchase?anonymous=true",
                                      FPConfiguration.ValdaroStoreURL()));
                    Instance.InProcess = false;
                }

                // Set in both branches once the launch call has returned, so a license refresh is
                // requested for every started purchase.
                ObjectFactory.SessionManager().RequestLicenseUpdates = true;
            }
        }

        /// <summary>
        /// Optional form: cancelling it only clears InProcess.
        /// </summary>
        public static void Register()
        {
            Register(false);
        }

        /// <summary>
        /// With required true, cancelling the form closes the application.
        /// </summary>
        public static void Register(bool required)
        {
            Register(required, string.Empty);
        }
        #endregion

        #region Implementation

        /// <summary>
        /// Trace for required=true: Cancel gives Completed=false with no Error, so Shutdown runs; a
        /// store failure gives an Error, so the form reopens with that message; success sets
        /// Completed and nothing more happens.
        /// </summary>
        private static void Register(bool required, string errorMessage)
        {
            if (CredentialStore.IsAuthenticated)
                return;
            if (!Instance.InProcess)
            {
                Instance.InProcess = true; 
                Instance.DoRegister(
                    required
                        ? ObjectFactory.AppResources.GetString("BuyRegister_RegisterTitle_Mandatory")
                        : ObjectFactory.AppResources.GetString("BuyRegister_RegisterTitle_Optional"),
                            required,
                            errorMessage,
                            (y) =>
                                {
                                    // Cleared before the retry so that the nested Register(true,
                                    // message) passes the InProcess check.
                                    Instance.InProcess = false;
                                    if (required && !y.Completed)
                                    {
                                        if (y.Error == null)
                                            Application.Current.Shutdown();
                                        else
                                            Register(true, y.Error.Message);
                                    }
                                });
            }
        }

        /// <summary>
        /// Completed is true only after credentials were saved; Error carries the exception from
        /// the background store call.
        /// </summary>
        public class RegisterResult
        {
            public bool Completed { get; internal set; }
            public Exception Error { get; internal set; }
        }


        /// <summary>
        /// Form values handed to the background worker as its argument.
        /// </summary>
        private class RegisterRequestInternal
        {
            public string email;
            public string password;
            public string name;
            public string telephone;
            public string company;
        }

        /// <summary>
        /// On success email, password, features and machineID are filled; on failure only ex is
        /// set.
        /// </summary>
        private class RegisterResultInternal
        {
            public string email;
            public string password;
            public IList<ConfigurationFeatures> features;
            public string machineID;
            public Exception ex = null;
        }

        /// <summary>
        /// Always shows the raw message first. Known store exceptions then get a second, more
        /// specific box. The specific types are tested before the general ValdaroStoreException,
        /// so the order of checks matters.
        /// </summary>
        private static void ReportRegisterError(Exception error)
        {
            MessageBox.Show(error.Message, "Error");

            if (typeof(ValdaroStoreNoLicenseException).IsInstanceOfType(error))
                MessageBox.Show("Your license has expired", "Registration", MessageBoxButton.OK,
                                MessageBoxImage.Hand);
            else if (typeof(ValdaroStoreTooManyClientsException).IsInstanceOfType(error))
                MessageBox.Show("You have exceeded the permitted number of clients", "Registration",
                                MessageBoxButton.OK,
                                MessageBoxImage.Hand);
            else if (typeof(ValdaroStoreException).IsInstanceOfType(error))
                MessageBox.Show(error.Message, "Registration", MessageBoxButton.OK, MessageBoxImage.Hand);
        }

        /// <summary>
        /// Resolved from ObjectFactory on every access, not cached.
        /// </summary>
        private static ICredentialStore CredentialStore
        {
            get { return ObjectFactory.CredentialStore(); }
        }

        /// <summary>
        /// Read from the main window each time; throws when the main window is not a Window1, so
        /// registration needs that window to exist.
        /// </summary>
        private InputCover InputCover
        {
            get
            {
                var Win = Application.Current.MainWindow as Window1;
                if (Win != null)
                    return Win.InputCover;

                throw new Exception("Internal error - no input dialog");
            }
        }

        /// <summary>
        /// Returns at once if the cover is already active; otherwise it attaches both handlers,
        /// builds six fields with Email prefilled from Username_Permanent and shows the form, whose
        /// second button reads Close when required and Register later otherwise.
        /// </summary>
        private void DoRegister(string title, bool required, string errorMessage, Action<RegisterResult> callback)
        {
            if (InputCover.IsActive())
                return;

            _callback = callback;
            // RegisterClient_InputEvent detaches these handlers once the form is answered, so
            // reopening the form does not stack handlers.
            InputCover.InputCoverEvent += RegisterClient_InputEvent;
            InputCover.InputCoverValidationEvent += RegisterClient_ValidationEventHandler;
            InputCover.Reset();
            InputCover.Add("Email",
                           new StringInputDescriptor("Email address",
                                                     CredentialStore.Username_Permanent));
            InputCover.Add("Password", new PasswordInputDescriptor("Choose a password"));
            InputCover.Add("PasswordAgain", new PasswordInputDescriptor("Repeat password"));
            InputCover.Add("Name", new StringInputDescriptor("Your name"));
            InputCover.Add("Telephone", new StringInputDescriptor("Your telephone number"));
            InputCover.Add("Company", new StringInputDescriptor("Your company or organization"));
            // Carries the message from a failed earlier attempt into the reopened form.
            if (!string.IsNullOrEmpty(errorMessage))
                InputCover.InternalErrorValue = errorMessage;
            InputCover.Show(title, 
                ObjectFactory.AppResources.GetString("BuyRegister_RegisterNow"),
                required ? ObjectFactory.AppResources.GetString("Close") : ObjectFactory.AppResources.GetString("BuyRegister_RegisterLater"));
        }

        /// <summary>
        /// Only ever sets e.IsValid to false, never back to true, so each failing field narrows the
        /// result and a missing descriptor marks the whole form invalid; Company is not checked.
        /// </summary>
        private void RegisterClient_ValidationEventHandler(object sender, InputCoverValidationEventArgs e)
        {
            var Input = sender as InputCover;
            if (Input != null)
            {
                var Email = Input.Get("Email") as StringInputDescriptor;
                if (Email != null)
                {
                    if (string.IsNullOrEmpty(Email.Value))
                    {
                        Email.ErrorText = "Email address required";
                        e.IsValid = false;
                    }
                    else if (!RegexTester.IsValidEMail(Email.Value))
                    {
                        Email.ErrorText = "Email address is not valid";
                        e.IsValid = false;
                    }
                }
                else
                {
                    e.IsValid = false;
                    e.ValidationErrorText = "???";
                }

                var Name = Input.Get("Name") as StringInputDescriptor;
                if (Name != null)
                {
                    if (string.IsNullOrEmpty(Name.Value))
                    {
                        Name.ErrorText = "Please enter your name";
                        e.IsValid = false;
                    }
                    else if (!RegexTester.IsValidRealName(Name.Value))
                    {
                        Name.ErrorText = "Name is not valid";
                        e.IsValid = false;
                    }
                }
                else
                {
                    e.IsValid = false;
                    e.ValidationErrorText = "???";
                }

                var Telephone = Input.Get("Telephone") as StringInputDescriptor;
                if (Telephone != null)
                {
                    // There is no separate empty check here, so whether an empty number passes
                    // rests on IsValidTelephoneNumber alone.
                    if (!RegexTester.IsValidTelephoneNumber(Telephone.Value))
                    {
                        Telephone.ErrorText = "Telephone number is not valid";
                        e.IsValid = false;
                    }
                }
                else
                {
                    e.IsValid = false;
                    e.ValidationErrorText = "???";
                }

                var Pwd = Input.Get("Password") as PasswordInputDescriptor;
                // Same reference as Pwd.
                var PwdInfo = Pwd;
                var Again = Input.Get("PasswordAgain") as PasswordInputDescriptor;
                // Checks run in order empty, mismatch, strength and stop at the first failure;
                // "abc" against "abd" marks the repeat field, while "abc" against "abc" goes on to
                // IsValidPassword.
                if (Pwd != null && Again != null)
                {
                    if (string.IsNullOrEmpty(PwdInfo.Value))
                    {
                        PwdInfo.ErrorText = "Please enter a password";
                        e.IsValid = false;
                    }
                    else if (PwdInfo.Value != Again.Value)
                    {
                        Again.ErrorText = "Passwords do not match";
                        e.IsValid = false;
                    }
                    else if (!RegexTester.IsValidPassword(PwdInfo.Value))
                    {
                        PwdInfo.ErrorText = "Password is too short";
                        e.IsValid = false;
                    }
                }
                else
                {
                    e.IsValid = false;
                    e.ValidationErrorText = "???";
                }
            }
        }

        /// <summary>
        /// Detaches both handlers first; OK copies five fields (PasswordAgain is not sent) and
        /// starts the store call, while any other close reports Completed=false with no error
        /// immediately.
        /// </summary>
        private void RegisterClient_InputEvent(object sender, InputCoverEventArgs e)
        {
            var Input = sender as InputCover;
            if (Input != null)
            {
                Input.InputCoverEvent -= RegisterClient_InputEvent;
                Input.InputCoverValidationEvent -= RegisterClient_ValidationEventHandler;
            }

            if (e.OKClicked)
            {
                var RegisterRequest = new RegisterRequestInternal();
                RegisterRequest.email = (Input.Get("Email") as StringInputDescriptor).Value;
                RegisterRequest.password = (Input.Get("Password") as StringInputDescriptor).Value;
                RegisterRequest.name = (Input.Get("Name") as StringInputDescriptor).Value;
                RegisterRequest.telephone = (Input.Get("Telephone") as StringInputDescriptor).Value;
                RegisterRequest.company = (Input.Get("Company") as StringInputDescriptor).Value;
                // ProcessRegisterResult runs later, when the worker completes.
                AsyncRegisterClient(RegisterRequest, ProcessRegisterResult);
            }
            else
                _callback(new RegisterResult { Completed = false });

        }

        /// <summary>
        /// On success stores the credentials with the machine ID returned by the store before
        /// reporting Completed=true; on failure passes the exception through untouched.
        /// </summary>
        private void ProcessRegisterResult(RegisterResultInternal result)
        {
            if (result.ex == null)
            {
                CredentialStore.SetCredentials(result.email, result.password, result.machineID);
                _callback(new RegisterResult { Completed = true });
            }
            else
            {
                _callback(new RegisterResult { Completed = false, Error = result.ex });
            }
        }

        /// <summary>
        /// RegisterClient runs off the UI thread in DoWork; an exception thrown there arrives as
        /// e.Error in RunWorkerCompleted, which is raised on the starting thread's synchronization
        /// context and turns the exception into a result with only ex set.
        /// </summary>
        private void AsyncRegisterClient(RegisterRequestInternal request, Action<RegisterResultInternal> callback)
        {
            var worker = new BackgroundWorker();

            worker.DoWork +=
                (sender, e) =>
                    {
                        {
                            var clientDetails = e.Argument as RegisterRequestInternal;
                            string machineID;
                            // Sends the local UniqueMachineID and receives through the out
                            // parameter the machine ID that is later saved with the credentials.
                            IList<Valdaro.Interfaces.ConfigurationFeatures> features = ObjectFactory.ValdaroStoreConnector().RegisterClient(clientDetails.email,
                                                           clientDetails.password,
                                                           clientDetails.name,
                                                           clientDetails.telephone,
                                                           clientDetails.company,
                                                           CredentialStore.UniqueMachineID,
                                                           out machineID);
                            e.Result = new RegisterResultInternal
                                           {
                                               email = clientDetails.email,
                                               password = clientDetails.password,
                                               features = features, machineID = machineID
                                           };
                        }


                    };
            worker.RunWorkerCompleted += (sender, e) =>
                                             {
                                                 var error = e.Error;

                                                 if ( error == null)
                                                 {
                                                     callback(e.Result as RegisterResultInternal);                                             
                                                 }
                                                 else
                                                 callback(new RegisterResultInternal{ex = error});
                                             };
            // The request object becomes e.Argument inside DoWork.
            worker.RunWorkerAsync(request);
        }

        #endregion

    }

    /// <summary>
    /// Picks the group or file template by IsGroupContainer. Items that do not implement
    /// IMyValdaroGroup get null, which leaves the default template to WPF.
    /// </summary>
    class MyValdaroDataTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Both templates are looked up in the main window's resources; a resource that is not a
        /// DataTemplate comes back as null from the as-cast.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var win = Application.Current.MainWindow;
            if (typeof(MyValdaro.IMyValdaroGroup).IsInstanceOfType(item))
            {
                var theItem = item as MyValdaro.IMyValdaroGroup;
                return theItem.IsGroupContainer
                           ? win.Resources["MyValdaroGroupTemplate"] as DataTemplate
                           : win.Resources["MyValdaroGofileTemplate"] as DataTemplate;
            }

            return null;
        }
    }

}
