/*
 * Shows a status message, an optional detail text and a progress indicator, and returns to
 * DefaultStatus after a delay. Setting Status or Progress starts or stops one lazily created
 * BackgroundWorker. The worker counts down DefaultDelay one-second ticks, and the count is shared
 * with the UI thread under a lock. When the count reaches zero without cancellation, the
 * completion handler restores DefaultStatus. A Cancel event lets owners react to the cancel
 * button.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;

using Valdaro.Utils;


namespace Valdaro
{
    public partial class StatusBar : UserControl, IStatusReporter
    {
        public static readonly DependencyProperty ShowProgressProperty = DependencyProperty.Register("ShowProgress", typeof(bool), typeof(StatusBar));
        public static readonly DependencyProperty StatusProperty = DependencyProperty.Register("Status", typeof(string), typeof(StatusBar));
        public static readonly DependencyProperty ProgressProperty = DependencyProperty.Register("Progress", typeof(int), typeof(StatusBar));
        public static readonly DependencyProperty CanCancelProperty = DependencyProperty.Register("CanCancel", typeof(bool), typeof(StatusBar));
        /// <summary>
        /// Detail and ShowDetail default to an empty string and false; the other properties use
        /// their type defaults.
        /// </summary>
        public static readonly DependencyProperty DetailProperty = DependencyProperty.Register("Detail", typeof(string), typeof(StatusBar), new UIPropertyMetadata(""));
        public static readonly DependencyProperty ShowDetailProperty = DependencyProperty.Register("ShowDetail", typeof(bool), typeof(StatusBar), new UIPropertyMetadata(false));

        public StatusBar()
        {
            this.InitializeComponent();
            // Both setters run their side effects here: an empty Status equals the initial
            // DefaultStatus, so no timer starts, and Progress 0 hides the indicator.
            this.Status = "";
            this.Progress = 0;
        }

        private string _defaultStatus = "";
        public string DefaultStatus { get { return _defaultStatus; } set { _defaultStatus = value; } }
        /// <summary>
        /// Number of one-second ticks before the default status returns; it is read each time the
        /// timer is armed.
        /// </summary>
        private int _defaultDelay = 30;
        public int DefaultDelay { get { return _defaultDelay; } set { _defaultDelay = value; } }
        public void ShowDefault() { Status = DefaultStatus; }

        public bool ShowProgress                                                   
        {
            get { return (bool)this.GetValue(ShowProgressProperty); }
            set { this.SetValue(ShowProgressProperty, value); }
        }

        public string Status 
        {
            get { return (string)this.GetValue(StatusProperty); }
            set 
            {
                this.SetValue(StatusProperty, value);
                // Every status assignment clears Detail, even when the text is unchanged, and
                // clearing Detail also hides it.
                Detail = "";
                // A non-default status arms the revert timer; going back to the default cancels
                // it.
                if (value != DefaultStatus) 
                    StartDefaultTimer();
                else
                    StopDefaultTimer();
            }
        }

        public int Progress
        {
            get { return (int)this.GetValue(ProgressProperty); }
            set
            {
                this.SetValue(ProgressProperty, value);
                ShowProgress = value > 0 && value < 100;
                // While work is in progress the status must not revert, so the timer stops; once
                // progress ends, a non-default status gets a fresh countdown.
                if (ShowProgress)
                    StopDefaultTimer();
                else if (Status != DefaultStatus)
                    StartDefaultTimer();
            }
        }

        public bool CanCancel
        {
            get { return (bool)this.GetValue(CanCancelProperty); }
            set { this.SetValue(CanCancelProperty, value); }
        }

        public string Detail
        {
            get { return (string)this.GetValue(DetailProperty); }
            set 
            {
                this.SetValue(DetailProperty, value);
                ShowDetail = !String.IsNullOrEmpty(value);
            }
        }

        public bool ShowDetail
        {
            get { return (bool)this.GetValue(ShowDetailProperty); }
            set { this.SetValue(ShowDetailProperty, value); }
        }

        /// <summary>
        /// Guards countdown, which the UI thread resets and the worker thread decrements.
        /// </summary>
        private object countdownlock = new object();
        private int countdown = 0;
        private void SetCountdown(int value) 
        {
            lock (countdownlock) 
            {
                countdown = value;
            }
        }

        private bool DecrementCountdown() 
        {
            lock (countdownlock) 
            {
                // Returns true when the count is already 0 or reaches 0 with this call. Example:
                // starting from 2, the first call leaves 1 and returns false, and the second
                // leaves 0 and returns true; with DefaultDelay 30, the 30th call ends the wait
                // after 29 one-second sleeps.
                return (countdown == 0 || --countdown == 0);
            }
        }

        BackgroundWorker _worker = null;

        /// <summary>
        /// Created on first use; one worker serves every countdown, and its handlers are attached
        /// only here.
        /// </summary>
        private BackgroundWorker worker 
        {
            get 
            {
                if (_worker == null) 
                {
                    _worker = new BackgroundWorker();
                    _worker.WorkerSupportsCancellation = true;
                    _worker.WorkerReportsProgress = false;
                    _worker.DoWork += new DoWorkEventHandler(_worker_DoWork);
                    _worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(_worker_RunWorkerCompleted);
                }
                return _worker;
            }
        }

        private void _worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A cancelled run leaves the status alone; a finished countdown restores the default.
            if (!e.Cancelled)
                Status = DefaultStatus;
        }

        private void _worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // A stopped timer ends the loop and marks the run cancelled, so the completion handler
            // leaves the current status in place.
            while (!worker.CancellationPending && !DecrementCountdown())
                Thread.Sleep(1000);
            e.Cancel = worker.CancellationPending;
        }

        private void StartDefaultTimer() 
        {
            // The count is reset before the busy check, so a running countdown starts over instead
            // of a second run being requested, since RunWorkerAsync on a busy worker throws.
            SetCountdown(DefaultDelay);                
            if (!worker.IsBusy)
                worker.RunWorkerAsync();
        }

        private void StopDefaultTimer()
        {
            // Cancellation is only requested; the loop sees it after its current sleep of up to
            // one second.
            if (worker.IsBusy)
                worker.CancelAsync();
        }


        private CancelEventHandler _cancelHandlers = null;
        /// <summary>
        /// Add and remove are synchronized, so handlers can be attached from several threads.
        /// </summary>
        public event CancelEventHandler Cancel
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                _cancelHandlers += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                _cancelHandlers -= value;
            }
        }

        public void OnCancel()
        {
            if (_cancelHandlers != null)
                _cancelHandlers(this, new CancelEventArgs(true));
        }

        private void CancelButton_Click(object sender, EventArgs e)
        {
            // CanCancel is cleared before the handlers run, so they see it as false.
            CanCancel = false; 
            OnCancel();
        }

        private void DetailsButton_Click(object sender, RoutedEventArgs e)
        {
            ApplicationErrorHandler.ShowError(Detail);
        }
        
    }
}
