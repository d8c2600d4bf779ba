/*Valdaro.Interfaces/structs.cs*/


namespace Valdaro.Interfaces
{
    /// <summary>
    /// Delegate signature for handlers that take a cueID and playlistID and return nothing.
    /// </summary>
    public delegate void DisplayTransitionStartingEventHandler(uint cueID, uint playlistID);
}
