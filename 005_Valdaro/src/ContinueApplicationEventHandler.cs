namespace Valdaro
{
    /// <summary>
    /// Raised by the start-up windows when the application may go on to its next step.
    /// </summary>
    public delegate void ContinueApplicationEventHandler(object sender, ContinueApplicationEventArgs e);
}
