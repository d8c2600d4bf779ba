using System;

namespace Valdaro.Utils
{
    /// <summary>
    /// A job that BackgroundTaskManager runs on its worker thread. DoTask runs there; exactly one
    /// of the other three is called when it ends.
    /// </summary>
    public interface IBackgroundTask
    {
        void DoTask(IBackgroundTaskProgress progress);
        void TaskCancelled(IStatusReporter reporter);
        void TaskFailed(Exception ex, IStatusReporter reporter);
        void TaskComplete(IStatusReporter reporter);
    }
}
