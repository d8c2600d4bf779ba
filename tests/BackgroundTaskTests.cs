/*
 * Schedules three tasks in turn on BackgroundTaskManager with one reporter set: one blocked on an
 * event until the test releases it, one that throws, and one that polls for cancellation. Each
 * Task records its outcome and a snapshot of the reporter when its end callback runs. The test
 * waits on the task's Started and Ended events, each for at most five seconds, because the work
 * runs off the test thread. A last task runs after the reporter is cleared.
 */
using System;
using System.ComponentModel;
using System.Threading;
using Valdaro.Utils;
using Xunit;

namespace Valdaro.Tests
{
	/// <summary>
	/// Tasks run by BackgroundTaskManager, reported on a status bar; its one worker is shared, so
	/// these run one after another.
	/// </summary>
	public class BackgroundTaskTests
	{
		/// <summary>
		/// ClickCancel raises Cancel directly, as the manager's handler sees it, so the cancel case
		/// needs the manager to have subscribed when the reporter was set.
		/// </summary>
		class Reporter : IStatusReporter
		{
			public string Status { get; set; }
			public int Progress { get; set; }
			public bool CanCancel { get; set; }
			public event CancelEventHandler Cancel;

			public void ClickCancel()
			{
				Cancel(this, new CancelEventArgs());
			}
		}

		/// <summary>
		/// DoTask sets Status and Progress before signalling Started, so the test can check the
		/// reporter while Work still runs.
		/// </summary>
		class Task : IBackgroundTask
		{
			public readonly ManualResetEvent Started = new ManualResetEvent(false);
			public readonly ManualResetEvent Ended = new ManualResetEvent(false);
			public Action<IBackgroundTaskProgress> Work;
			public string Outcome;
			public string StatusAtEnd;

			public void DoTask(IBackgroundTaskProgress progress)
			{
				progress.Status = "Working";
				progress.Progress = 50;
				Started.Set();
				Work(progress);
			}

			/// <summary>
			/// The reporter is read before Ended is set, so StatusAtEnd holds the "status progress
			/// canCancel" text once the test's wait on Ended returns.
			/// </summary>
			void End(string outcome, IStatusReporter reporter)
			{
				Outcome = outcome;
				if (reporter != null)
					StatusAtEnd = reporter.Status + " " + reporter.Progress + " " + reporter.CanCancel;
				Ended.Set();
			}

			public void TaskCancelled(IStatusReporter reporter) { End("cancelled", reporter); }
			public void TaskFailed(Exception ex, IStatusReporter reporter) { End("failed: " + ex.Message, reporter); }
			public void TaskComplete(IStatusReporter reporter) { End("complete", reporter); }
		}

		/// <summary>
		/// ScheduleTask returns false while another task is held, as the refused task below shows,
		/// so scheduling is retried until it is accepted or five seconds pass.
		/// </summary>
		static Task Run(Reporter reporter, Action<IBackgroundTaskProgress> work)
		{
			Task task = new Task { Work = work };
			// The previous task is let go just after its end is reported.
			Assert.True(SpinWait.SpinUntil(() => BackgroundTaskManager.ScheduleTask(task), 5000));
			return task;
		}

		[Fact]
		public void TasksCompleteFailAndAreCancelledThroughTheStatusReporter()
		{
			Reporter reporter = new Reporter();
			BackgroundTaskManager.SetStatusReporter(reporter);
			ManualResetEvent release = new ManualResetEvent(false);

			Task task = Run(reporter, progress => release.WaitOne());
			Assert.True(task.Started.WaitOne(5000));
			Assert.True(reporter.CanCancel);
			// Refused because the first task is still blocked on release.
			Assert.False(BackgroundTaskManager.ScheduleTask(new Task()));
			release.Set();
			Assert.True(task.Ended.WaitOne(5000));
			Assert.Equal("complete", task.Outcome);
			// The Working and 50 written in DoTask are replaced by Done, 100 and no cancel once
			// the task completes.
			Assert.Equal("Done 100 False", task.StatusAtEnd);

			task = Run(reporter, progress => { throw new InvalidOperationException("broken"); });
			Assert.True(task.Ended.WaitOne(5000));
			Assert.Equal("failed: broken", task.Outcome);

			// The task exits only after CancelPending turns true and then marks itself Cancelled;
			// the cancelled outcome shows that ClickCancel reached it through the reporter.
			task = Run(reporter, progress =>
			{
				while (!progress.CancelPending)
					Thread.Sleep(10);
				progress.Cancelled = true;
			});
			Assert.True(task.Started.WaitOne(5000));
			reporter.ClickCancel();
			Assert.True(task.Ended.WaitOne(5000));
			Assert.Equal("cancelled", task.Outcome);
			Assert.Equal("Cancelled 100 False", task.StatusAtEnd);

			// A task scheduled while no status reporter is set still runs.
			BackgroundTaskManager.SetStatusReporter(null);
			task = Run(null, progress => { });
			Assert.True(task.Ended.WaitOne(5000));
			Assert.Equal("complete", task.Outcome);
		}
	}
}
