/*
 * Periodically asks the store connector whether a newer version exists and, for per-user
 * installations, downloads the update into the updates folder. A timer started in the constructor
 * fires after 10 seconds and then every 30 minutes. Each time, it starts a BackgroundWorker unless
 * a check is still running. The worker sends the configurator's numeric version and the machine ID
 * to the server, then either flags that an administrator install is needed or fetches the file.
 * The completion handler copies the outcome into three flag properties, which raise
 * PropertyChanged only when a value actually changes.
 */
using System;
using Valdaro.Interfaces;
using System.ComponentModel;
using System.Timers;
using System.Net;
using System.IO;
using System.Security.Permissions;
using System.Runtime.CompilerServices;

namespace Valdaro.Utils
{
    public class VersionChecker : IVersionChecker, INotifyPropertyChanged
    {
        /// <summary>
        /// Milliseconds before the first check.
        /// </summary>
        private const int initialDelay = 10000;
        private const int intervalDelay = 1800000; // 30 minutes

        private IValdaroStoreConnector _storeConnector;
        private ISystemConfigurator _systemConfigurator;
        private ICredentialStore _credentialStore;
        private IFileLocator _fileLocator;

        private bool _UpdateAvailable;
        private bool _DownloadAvailable;
        private bool _AdminInstallRequired;

        private BackgroundWorker worker;
        private Timer timer;

        public VersionChecker(IValdaroStoreConnector storeConnector, ISystemConfigurator systemConfigurator, ICredentialStore credentialStore, IFileLocator fileLocator)
        {
            _storeConnector = storeConnector;
            _systemConfigurator = systemConfigurator;
            _credentialStore = credentialStore;
            _fileLocator = fileLocator;
            // The worker is created before the timer starts because the timer's handler locks on
            // it.
            InitBackgroundWorker();
            InitTimer();
        }

        public bool UpdateAvailable
        {
            get { return _UpdateAvailable; }
            private set
            {
                if (_UpdateAvailable != value)
                {
                    _UpdateAvailable = value;
                    OnPropertyChanged("UpdateAvailable");
                }
            }
        }

        public bool DownloadAvailable
        {
            get { return _DownloadAvailable; }
            private set
            {
                if (_DownloadAvailable != value)
                {
                    _DownloadAvailable = value;
                    OnPropertyChanged("DownloadAvailable");
                }
            }
        }

        public bool AdminInstallRequired
        {
            get { return _AdminInstallRequired; }
            private set
            {
                if (_AdminInstallRequired != value)
                {
                    _AdminInstallRequired = value;
                    OnPropertyChanged("AdminInstallRequired");
                }
            }
        }

        /// <summary>
        /// Carries the worker's findings to the completion handler, where the public flags are set.
        /// </summary>
        private class CheckVersionResult
        {
            public bool UpdateAvailable { get; set; }
            public bool DownloadAvailable { get; set; }
            public bool AdminInstallRequired { get; set; }
        }



        private void InitBackgroundWorker()
        {
            if (worker != null)
            {
                throw new InvalidOperationException("Attempt to initialize background worker twice");
            }

            worker = new BackgroundWorker();
            worker.DoWork += new DoWorkEventHandler(worker_DoWork);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
        }

        /// <summary>
        /// The worker is started from the timer's thread-pool callback, so this handler and the
        /// PropertyChanged events it raises run on a thread-pool thread rather than a UI thread.
        /// </summary>
        void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Reading e.Result after an error would throw, so results are taken only from a run
            // that ended normally; after a failure the previous flags stay as they were.
            if ((e.Cancelled == false) && (e.Error == null))
            {
                CheckVersionResult result = e.Result as CheckVersionResult;
                this.UpdateAvailable = result.UpdateAvailable;
                this.DownloadAvailable = result.DownloadAvailable;
                this.AdminInstallRequired = result.AdminInstallRequired;
            }
               
            if (e.Error != null)
            {
                ValdaroTrace.Instance.TraceError(e.Error.Message);
            }
        }

        void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            string updateURL = null;
            long size = 0;
            CheckVersionResult result = new CheckVersionResult();

            // Blocking server call on the worker thread; it also returns the update URL and the
            // expected size through out parameters.
            result.UpdateAvailable = _storeConnector.CheckVersion(_credentialStore.UniqueMachineID, _systemConfigurator.GetVersionNumber(), out updateURL, out size);
            if (result.UpdateAvailable)
            {
                // A machine-wide installation is not downloaded per user; it is only flagged as
                // needing an administrator install.
                if (_fileLocator.IsMachineInstallation)
                {
                    result.AdminInstallRequired = true;
                }
                else
                {
                    worker_Download(updateURL, size, result);
                }
            }
            
            e.Result = result;
        }

        /// <summary>
        /// DownloadAvailable becomes true whenever a file name can be derived, whether the file was
        /// fetched now or was already present at the expected size; a failed DownloadFile ends the
        /// run with e.Error.
        /// </summary>
        private void worker_Download(string updateURL, long size, CheckVersionResult result)
        {
            string fileName = GetDownloadFileName(updateURL);
            if (!String.IsNullOrEmpty(fileName))
            {
                if (DownloadNeeded(fileName, size))
                {
                    using (WebClient client = new WebClient())
                        client.DownloadFile(updateURL, fileName);
                }

                result.DownloadAvailable = true;
            }
        }

        /// <summary>
        /// Takes the last path segment of the URL as the file name. For example, a path
        /// /files/setup.exe has the segments "/", "files/" and "setup.exe", which gives setup.exe
        /// under UpdatePath.
        /// </summary>
        private string GetDownloadFileName(string URL)
        {
            string[] segments = (new Uri(URL)).Segments;
            if (segments.Length > 0)
            {
                string fileName = segments[segments.Length - 1];
                return Path.Combine(_fileLocator.UpdatePath, fileName);
            }
            return null;
        }

        private bool DownloadNeeded(string fileName, long size)
        {
            FileInfo info = new FileInfo(fileName);
            // Downloads again when the file is missing or its length differs from the size the
            // server reported; an existing file of matching length is kept.
            return (info.Exists == false || info.Length != size);
        }

        private void InitTimer()
        {
            timer = new Timer(initialDelay);
            timer.Elapsed += (sender,e) => 
            {
                Timer t = sender as Timer;
                // After the first tick the interval becomes 30 minutes; later ticks set the same
                // value again.
                t.Interval = intervalDelay;

                // The lock and the IsBusy check keep overlapping ticks from calling RunWorkerAsync
                // on a busy worker, which would throw.
                lock (worker)
                {
                    if (!worker.IsBusy)
                    {
                        worker.RunWorkerAsync();
                    }
                }
            };
            timer.Start();
        }

        #region INotifyPropertyChanged Members

        private PropertyChangedEventHandler cg;
        /// <summary>
        /// Add and remove are synchronized on this instance, so subscribers can attach and detach
        /// from any thread.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                cg += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                cg -= value;
            }
        }

        void OnPropertyChanged(String propertyName)
        {
            if (this.cg != null)
                cg(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
