/*
 * Runs one background task at a time on a single shared BackgroundWorker and passes its progress,
 * cancellation and outcome to an optional status reporter. ScheduleTask claims the single task
 * slot under a lock and starts the worker. The task runs on a worker thread with a
 * ProgressHandler, whose Status and Progress setters call ReportProgress, and those reports come
 * back through ProgressChanged to the reporter. A Cancel event from the reporter only requests
 * cancellation; the task must notice CancelPending and confirm by setting Cancelled. On completion
 * the reporter gets a final status, and the task gets one of its cancelled, failed or complete
 * callbacks before the slot is freed.
 */
using System;
using System.ComponentModel;

namespace Valdaro.Utils
{
    public class BackgroundTaskManager
    {
        /// <summary>
        /// Guards the check-and-set of currentTask so two concurrent ScheduleTask calls cannot both
        /// claim the slot and start the worker.
        /// </summary>
        private object _taskLock = new object();
        private IStatusReporter theReporter;
        private BackgroundWorker theWorker;
        /// <summary>
        /// Non-null from a successful schedule until the completion handler has run the task's
        /// final callback; while it is set, further schedules are refused.
        /// </summary>
        private IBackgroundTask currentTask;

        /// <summary>
        /// Created eagerly by the static initializer; the private constructor leaves the static
        /// methods as the only way in.
        /// </summary>
        private static BackgroundTaskManager theManager = new BackgroundTaskManager();

        private BackgroundTaskManager() 
        {
            theWorker = new BackgroundWorker();
            theWorker.WorkerReportsProgress = true;
            theWorker.WorkerSupportsCancellation = true;
            theWorker.DoWork += new DoWorkEventHandler(theWorker_DoWork);
            theWorker.ProgressChanged += new ProgressChangedEventHandler(theWorker_ProgressChanged);
            theWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(theWorker_RunWorkerCompleted);
        }

        /// <summary>
        /// Assigning the instance already held does nothing, so the Cancel handler is never
        /// attached twice to one reporter.
        /// </summary>
        IStatusReporter Reporter
        {
            get { return theReporter; }
            set
            {
                if (theReporter != value)
                {
                    // The old reporter no longer cancels tasks.
                    if (theReporter != null)
                    {
                        theReporter.Cancel -= new CancelEventHandler(theReporter_Cancel);
                    }
                    theReporter = value;
                    if (theReporter != null)
                    {
                        theReporter.Cancel += new CancelEventHandler(theReporter_Cancel);
                    }
                }
            }
        }
       

        private class ProgressHandler : IBackgroundTaskProgress
        {
            private BackgroundWorker _worker;
            private DoWorkEventArgs _args;
            private string _Status = "";
            private int _Progress = 0;
            private bool _cancelled = false;

            internal ProgressHandler(BackgroundWorker worker, DoWorkEventArgs args)
            {
                _worker = worker;
                _args = args;
            }

            #region IBackgroundTaskProgress Members

            /// <summary>
            /// Each set of Status or Progress reports both values together, so a status change
            /// resends the last progress value and a progress change resends the last status.
            /// </summary>
            public string Status
            {
                get
                {
                    return _Status; 
                }
                set
                {
                    _Status = value;
                    _worker.ReportProgress(_Progress, _Status);
                }
            }

            public int Progress
            {
                get
                {
                    return _Progress;
                }
                set
                {
                    _Progress = value;
                    _worker.ReportProgress(_Progress, _Status); 
                }
            }

            public bool CancelPending
            {
                get { return _worker.CancellationPending; }
            }

            /// <summary>
            /// Set by the task itself to mark that it stopped early; DoWork turns it into a
            /// cancelled result for the completion handler.
            /// </summary>
            public bool Cancelled
            {
                get { return _cancelled; }
                set { _cancelled = value; }
            }

            #endregion
        }

        void theWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            ProgressHandler handler = new ProgressHandler(sender as BackgroundWorker, e);
            // Runs on the worker thread; an exception thrown here reaches RunWorkerCompleted as
            // e.Error and leads to TaskFailed.
            currentTask.DoTask(handler);
            if (handler.Cancelled)
            {
                e.Cancel = true;
            }
        }

        void theWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            this.OnUpdateStatus(e.UserState as string, e.ProgressPercentage);
        }

        void theWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // CanCancel is cleared first, so the reporter stops offering cancellation before it
            // gets the final status at 100 and before the task callback runs.
            if (theReporter != null)
            {
                theReporter.CanCancel = false;
            }
            if (e.Cancelled)
            {
                this.OnUpdateStatus("Cancelled", 100);
                currentTask.TaskCancelled(theReporter);
            }
            else if (e.Error != null)
            {
                this.OnUpdateStatus("Error", 100);
                currentTask.TaskFailed(e.Error, theReporter);
            }
            else
            {
                this.OnUpdateStatus("Done", 100);
                currentTask.TaskComplete(theReporter);
            }
            // Cleared only after the callback, so a ScheduleTask made from inside that callback is
            // still refused.
            currentTask = null;
        }

        private bool implScheduleTask(IBackgroundTask task)
        {
            lock (_taskLock)
            {
                if (currentTask != null)
                {
                    return false;
                }
                currentTask = task;
            }

            // Set before RunWorkerAsync so the reporter can offer cancellation as soon as the task
            // starts running.
            if (theReporter != null)
            {
                theReporter.CanCancel = true;
            }
            theWorker.RunWorkerAsync();

            return true;
        }

        private void theReporter_Cancel(object sender, CancelEventArgs e)
        {
            // CancelAsync only sets CancellationPending; nothing stops unless the task polls
            // CancelPending.
            if ((theWorker != null) && theWorker.IsBusy)
            {
                theWorker.CancelAsync();
            }
        }

        /// <summary>
        /// Status is set before Progress; with no reporter the update is dropped.
        /// </summary>
        private void OnUpdateStatus(string status, int progress)
        {
            if (theReporter != null)
            {
                theReporter.Status = status;
                theReporter.Progress = progress;
            }
        }

        /// <summary>
        /// Returns false without queuing anything when a task is already running.
        /// </summary>
        public static bool ScheduleTask(IBackgroundTask task)
        {
            return theManager.implScheduleTask(task);
        }

        public static void SetStatusReporter(IStatusReporter reporter)
        {
            theManager.Reporter = reporter;
        }
    }
}
