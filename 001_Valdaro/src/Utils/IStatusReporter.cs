using System.ComponentModel;

namespace Valdaro.Utils
{
    /// <summary>
    /// The status bar that BackgroundTaskManager reports a task's status and progress to. Cancel is
    /// raised when the user asks to stop the task.
    /// </summary>
    public interface IStatusReporter
    {
        string Status { get; set; }
        int Progress { get; set; }
        bool CanCancel { get; set; }

        event CancelEventHandler Cancel;
    }
}
