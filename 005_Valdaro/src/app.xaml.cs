/*
 * Starts the application and picks its path from the command line: a lone /init exits at once,
 * /registermachine with a key registers the machine and exits with 0 or 1, and any other arguments
 * start a session. A normal start shows the login window when the credential store is not
 * registered. It then shows a license wait window when neither planning nor online support is
 * enabled or the credentials are not authenticated, and finally the main window. ShutdownMode is
 * switched around each window change, so that closing a window either ends the application or
 * hands over to the next one. BrowserLauncher looks up a private store URL in the background and
 * opens it.
 */
using System;
using System.Windows;
using System.ComponentModel;
using Valdaro.Interfaces;
using System.Windows.Threading;



using Valdaro;
using Valdaro.Utils;
using Valdaro.ApplicationFramework;


namespace Valdaro 
{
    public class BrowserLauncher 
    {
        /// <summary>
        /// Carries the credentials and path to the worker thread; they are read from the store on
        /// the calling thread before the worker starts.
        /// </summary>
        private class BrowserLauncherRequest 
        {
            public string subURL { get; set; }
            public string email { get; set; }
            public string password { get; set; }
        }

        string _subURL;
        Action<object> _callback;

        private BrowserLauncher(string subURL, Action<object> callback) 
        {
            _subURL = subURL;
            _callback = callback;
        }


        private void Go() 
        {
            ICredentialStore store = ObjectFactory.CredentialStore();

            BrowserLauncherRequest request = new BrowserLauncherRequest()
            {
                email = store.Username_Permanent,
                password = store.Password_Permanent,
                subURL = _subURL
            };

            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += new DoWorkEventHandler(_worker_DoWork);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(_worker_RunWorkerCompleted);
            worker.RunWorkerAsync(request);
        }

        void _worker_DoWork(object sender, DoWorkEventArgs e)
        {
            BrowserLauncherRequest arg = e.Argument as BrowserLauncherRequest;
            string url = ObjectFactory.ValdaroStoreConnector().GetPrivateURL(
                arg.email, arg.password, arg.subURL);
            e.Result = url;
        }

        void _worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error == null && e.Result != null)
            {
                // The URL is opened only when the lookup neither threw nor returned null.
                System.Diagnostics.Process.Start(e.Result as string);
            }
            // The callback runs after every completion, successful or not, with a new empty
            // object.
            _callback(new object());
        }



        public static void Launch(string subURL, Action<object> callback)
        {
            (new BrowserLauncher(subURL, callback)).Go();
        }

    }

    public partial class app : Application
    {
        /// <summary>
        /// Gives the dispatcher lambdas a concrete delegate type, since Dispatcher.Invoke takes a
        /// Delegate.
        /// </summary>
        public delegate void EventDelegate(object sender);

        StartupEventArgs _args;
        ISessionManager _SessionManager;

        void AppStartup(object sender, StartupEventArgs args)
        {
            ObjectFactory.Trace().TraceStart(DateTime.Now.ToString());


            string[] args_arr = args.Args;

            // The switch is compared after ToLower, so /INIT also matches; any extra argument
            // sends the call to the normal start.
            if (args_arr.Length == 1 && args_arr[0].ToLower().Equals("/init"))
            {
                ObjectFactory.Trace().TraceInfo("init-only: shutting down");
                this.Shutdown();
            }
            else if (args_arr.Length == 2 && args_arr[0].ToLower().Equals("/registermachine"))
            {
                if (RegisterMachine(args_arr[1]))
                    Shutdown();
                else
                    Shutdown(1);
            }
            else
            {
                _SessionManager = ObjectFactory.SessionManager();
                // The exit handler is hooked before the session starts, so any later exit ends the
                // session and stops tracing.
                Current.Exit += (ssender, e) =>
                {
                    _SessionManager.End();
                    ObjectFactory.Trace().TraceStop(DateTime.Now.ToString());
                };

                _SessionManager.Start();

                // Kept for OpenMainWindow, which may run only after the registration or license
                // windows close.
                _args = args;                
                if (RequiresRegistration())
                {
                    LaunchRegistration();
                }
                else
                    CheckLicense(false);
            }
        }

        private void LaunchRegistration()
        {
            LoginWindow initialWindow = new LoginWindow();
            initialWindow.ContinueApplicationEvent += 
                new ContinueApplicationEventHandler(initialWindow_ContinueApplicationEvent);
            initialWindow.CloseApplicationEvent += 
                new EventHandler(initialWindow_CloseApplicationEvent);
            // While the login window is the only window, closing it ends the application.
            this.ShutdownMode = ShutdownMode.OnLastWindowClose;
            initialWindow.Show();
        }

        void initialWindow_CloseApplicationEvent(object sender, EventArgs e)
        {
            Window w = sender as Window;
            if (w is LoginWindow)
            {
                LoginWindow l = w as LoginWindow;
                // Unhooking with new delegate instances works because delegates compare equal by
                // target and method.
                l.ContinueApplicationEvent -= 
                    new ContinueApplicationEventHandler(initialWindow_ContinueApplicationEvent);
                l.CloseApplicationEvent -= 
                    new EventHandler(initialWindow_CloseApplicationEvent);
            }

            w.Close();
        }


        void initialWindow_ContinueApplicationEvent(object sender, 
            ContinueApplicationEventArgs e)
        {
            Window w = sender as Window;
            if (w is LoginWindow)
            {
                LoginWindow l = w as LoginWindow;
                l.ContinueApplicationEvent -= new ContinueApplicationEventHandler(initialWindow_ContinueApplicationEvent);
                l.CloseApplicationEvent -= new EventHandler(initialWindow_CloseApplicationEvent);
            }
            
            // If the user is still unregistered, closing the window under OnLastWindowClose ends
            // the application. If registered, the mode is switched first so that closing the
            // window does not end it, and the license check follows.
            if (RequiresRegistration())
                w.Close();
            else
            {
                this.ShutdownMode = ShutdownMode.OnExplicitShutdown;
                w.Close();
                CheckLicense(true);
            }
        }

        private static ICredentialStore CredentialStore()
        {
            return ObjectFactory.CredentialStore();
        }

        private bool RequiresRegistration()
        {
            return !CredentialStore().IsRegistered;
        }

        private void CheckLicense(bool postRegistration)
        {
            ISystemConfigurator configurator = ObjectFactory.SystemConfigurator();
            // && binds tighter than ||, so the wait window appears when both features are missing
            // or when the credentials are not authenticated; for example, planning enabled but
            // unauthenticated still waits.
            if (!configurator.HasFeature(ConfigurationFeatures.PlanningEnabled) && !configurator.HasFeature(ConfigurationFeatures.OnlineSupport) ||
                !CredentialStore().IsAuthenticated)
            {
                LicenseWaitWindow lw = new LicenseWaitWindow(postRegistration);

                lw.ContinueApplicationEvent += (object sender, ContinueApplicationEventArgs e) =>
                {
                    // Dispatcher.Invoke runs the handling on the application's UI thread, so these
                    // events may be raised from other threads; the window arrives as sender2.
                    Dispatcher.Invoke(DispatcherPriority.Normal,
                        new EventDelegate((object sender2) =>
                    {
                        // Switching to explicit shutdown first keeps the closing wait window from
                        // ending the application before the main window opens.
                        this.ShutdownMode = ShutdownMode.OnExplicitShutdown;
                        (sender2 as Window).Close();
                        OpenMainWindow();
                    }), sender);
                };

                lw.ReRegisterEvent += (object sender, EventArgs e) =>
                {
                    Dispatcher.Invoke(DispatcherPriority.Normal,
                        new EventDelegate((object sender2) =>
                        {
                            this.ShutdownMode = ShutdownMode.OnExplicitShutdown;
                            (sender2 as Window).Close();
                            LaunchRegistration();
                        }
                    ), sender);
                };

                lw.CloseApplicationEvent += (object sender, EventArgs e) =>
                {
                    Dispatcher.Invoke(DispatcherPriority.Normal,
                        new EventDelegate((object sender2) =>
                        {
                            // As above, so that closing the window does not end the application
                            // with exit code 0 before Shutdown(1) is reached.
                            this.ShutdownMode = ShutdownMode.OnExplicitShutdown;
                            (sender2 as Window).Close();
                            Shutdown(1);
                        }
                    ), sender);
                };

                // Until one of its events fires, closing the wait window ends the application.
                this.ShutdownMode = ShutdownMode.OnLastWindowClose;
                lw.Show();
            }
            else
                OpenMainWindow();
        }


        private void OpenMainWindow()
        {
            ISystemConfigurator configurator = ObjectFactory.SystemConfigurator();
            
            Window1 mainWindow = new Window1(_args.Args);
            MainWindow = mainWindow;
            // From here the application ends when the main window closes, not when the welcome
            // screen does.
            ShutdownMode = ShutdownMode.OnMainWindowClose;

            SessionEnding += (sender, e) => 
            {
                // On Windows logoff or shutdown, the main window blanks its current cue.
                mainWindow.BlankCurrentCue();
            };

            mainWindow.Show();


            if (ObjectFactory.LocalConfigurationStore().ShowInitialHelp) {
                var welcome = new WelcomeScreen();
                // As an owned window, the welcome screen stays above the main window and closes
                // with it.
                welcome.Owner = mainWindow;
                welcome.Topmost = true;
                welcome.Show();
            }
        }

        private bool RegisterMachine(string installationKey)
        {
            string id;
            try
            {
                // && short-circuits, so the store is not contacted when the machine credential
                // store is not writable; only a true result with an id is recorded.
                if (ObjectFactory.MachineCredentialStore().IsWritable
                    && ObjectFactory.ValdaroStoreConnector().RegisterMachine(installationKey, out id))
                {
                    ObjectFactory.MachineCredentialStore().DomainMachineID = id;
                    return true;
                }
            }
            catch (ValdaroStoreException)
            {
                // The store connector reports every failure by throwing; the machine is then not
                // registered.
            }
            return false;
        }
    }
}
