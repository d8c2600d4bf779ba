namespace Valdaro.Utils
{
    /// <summary>
    /// Handed to a running task: it reports its status and progress here, polls CancelPending and
    /// sets Cancelled when it stops early.
    /// </summary>
    public interface IBackgroundTaskProgress
    {
        string Status { get; set; }
        int Progress { get; set; }
        bool CancelPending { get; }
        bool Cancelled { get; set; }
    }
}
