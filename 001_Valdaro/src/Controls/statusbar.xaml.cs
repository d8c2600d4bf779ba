/*
 * Shows a status line with optional progress and error detail, and returns the status to
 * DefaultStatus once it has stood for a while. Setting Status or Progress starts or stops a
 * BackgroundWorker that counts down a locked, shared counter about once a second. When the count
 * reaches zero without cancellation, the completion handler restores DefaultStatus. A restart
 * while the worker runs only reloads the counter, so the same loop carries on with a fresh delay.
 * Clicks on the cancel button reach subscribers through the Cancel event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Valdaro.Utils;
using System.ComponentModel;

namespace Valdaro.Controls
{
  /// <summary>
  /// Interaction logic for StatusBar.xaml
  /// </summary>
  public partial class StatusBar : UserControl, IStatusReporter
  {
    public static readonly DependencyProperty ShowProgressProperty = DependencyProperty.Register("ShowProgress", typeof(bool), typeof(StatusBar));
    public static readonly DependencyProperty StatusProperty = DependencyProperty.Register("Status", typeof(string), typeof(StatusBar));
    public static readonly DependencyProperty ProgressProperty = DependencyProperty.Register("Progress", typeof(int), typeof(StatusBar));
    public static readonly DependencyProperty CanCancelProperty = DependencyProperty.Register("CanCancel", typeof(bool), typeof(StatusBar));
    public static readonly DependencyProperty DetailProperty = DependencyProperty.Register("Detail", typeof(string), typeof(StatusBar), new UIPropertyMetadata(""));
    public static readonly DependencyProperty ShowDetailProperty = DependencyProperty.Register("ShowDetail", typeof(bool), typeof(StatusBar), new UIPropertyMetadata(false));

    private string defaultStatus = "";
    /// <summary>
    /// Loaded into the countdown every time the timer is started or restarted.
    /// </summary>
    private int defaultDelay = 30;
    private int countResetDown = 0;
    private object sync = new object();
    private BackgroundWorker backgroundWorker = null;

    public StatusBar()
    {
      InitializeComponent();
      this.Status = "";
      this.Progress = 0;
    }

    public string DefaultStatus
    {
      get { return defaultStatus; }
      set { defaultStatus = value; }
    }

    public int DefaultDelay
    {
      get { return defaultDelay; }
      set { defaultDelay = value; }
    }

    public void ShowDefault()
    {
      Status = DefaultStatus;
    }

    public bool ShowProgress
    {
      get { return (bool)GetValue(ShowProgressProperty); }
      set { SetValue(ShowProgressProperty, value); }
    }
    public string Status
    {
      get { return (string)GetValue(StatusProperty); }
      set 
      {
        SetValue(StatusProperty, value);
        // Every status change clears Detail, so callers must set Detail after Status for it to
        // show.
        this.Detail = ""; 
        // A non-default status arms the reset countdown. Returning to the default cancels it, and
        // a cancelled run leaves the status untouched.
        if (value != DefaultStatus)
        {
          StartStatusTimerIfRequired();
        }
        else
        {
          ShutdownStatusTimer();
        }
      }
    }
    public int Progress
    {
      get { return (int)GetValue(ProgressProperty); }
      set 
      {
        SetValue(ProgressProperty, value);
        // Progress shows only strictly between 0 and 100: 50 shows it, while 0 and 100 hide it.
        // While progress shows, the reset timer is stopped so a long operation keeps its status.
        // Once progress ends, a non-default status starts counting down again.
        this.ShowProgress = (value > 0 && value < 100);
        if (this.ShowProgress)
          ShutdownStatusTimer();
        else if (Status != DefaultStatus)
          StartStatusTimerIfRequired();
      }
    }
    public bool CanCancel
    {
      get { return (bool)GetValue(CanCancelProperty); }
      set { SetValue(CanCancelProperty, value); }
    }
    public string Detail
    {
      get { return (string)GetValue(DetailProperty); }
      set 
        { 
          SetValue(DetailProperty, value);
          // ShowDetail follows whether there is any detail text; null and empty both hide it.
          ShowDetail = !string.IsNullOrEmpty(value);
        }
    }
    public bool ShowDetail
    {
      get { return (bool)GetValue(ShowDetailProperty); }
      set { SetValue(ShowDetailProperty, value); }
    }

    private void SetCountResetDown(int value)
    {
      lock (sync)
      {
        countResetDown = value;
      }
    }

    /// <summary>
    /// Counts down and reports arrival at zero. With DefaultDelay 30, the first call takes it from
    /// 30 to 29, the worker sleeps a second after each false result, and the thirtieth call reaches
    /// 0 and breaks, about 29 seconds in. With 0 it returns true at once.
    /// </summary>
    private bool AdjustCountResetDown()
    {
      lock (sync)
      {
        if (countResetDown != 0) 
          countResetDown --;
        return countResetDown == 0;
      }
    }

    /// <summary>
    /// Created once on first use and then reused. The IsBusy checks keep a single loop running
    /// instead of starting a second worker.
    /// </summary>
    private BackgroundWorker worker
    {
      get
      {
        if (this.backgroundWorker == null)
        {
          this.backgroundWorker = new BackgroundWorker();
          backgroundWorker.WorkerSupportsCancellation = true;
          backgroundWorker.WorkerReportsProgress = false;
          backgroundWorker.DoWork += new DoWorkEventHandler(worker_DoWork);
          backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
        }
        return backgroundWorker;
      }
    }

    /// <summary>
    /// BackgroundWorker raises this through the synchronization context captured at RunWorkerAsync,
    /// so a worker started from the UI thread can set Status here directly. Restoring the default
    /// this way also clears Detail.
    /// </summary>
    void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      if (!e.Cancelled)
      {
        Status = DefaultStatus;
      }
    }

    /// <summary>
    /// Runs on a worker thread, so it only touches the locked counter. A stopped timer ends the
    /// loop and marks the run cancelled, so the completion handler leaves the status in place.
    /// </summary>
    void worker_DoWork(object sender, DoWorkEventArgs e)
    {
      while (!worker.CancellationPending)
      {
        if (AdjustCountResetDown())
        {
          break;
        }
        System.Threading.Thread.Sleep(1000);
      }
      e.Cancel = worker.CancellationPending;
    }

    private void StartStatusTimerIfRequired()
    {
      // The counter is reloaded before the busy check, so a loop that is already running starts
      // over from the full delay.
      SetCountResetDown(DefaultDelay);
      if (!worker.IsBusy)
        worker.RunWorkerAsync();
    }

    private void ShutdownStatusTimer()
    {
      if (worker.IsBusy)
        worker.CancelAsync();
    }

    public event CancelEventHandler Cancel;
    public void OnCancel()
    {
      if (Cancel != null)
        Cancel(this, new CancelEventArgs(true));
    }

    private void CancelButton_Click(object sender, EventArgs e)
    {
      // CanCancel is cleared before subscribers run, and a handler can set it back. The args are
      // created with Cancel already true.
      CanCancel = false;
      OnCancel();
    }
    
    // show the detailed error message
    private void DetailsButton_Click(object sender, RoutedEventArgs e)
    {
      ApplicationErrorHandler.ShowError(Detail);
    }
  }
}
