/*
 * Callback type for ISystemMessages.OnNowShowingChanged, passing the cue id before the playlist
 * id.
 */
namespace Valdaro.Interfaces
{
	public delegate void NowShowingChangedEventHandler(uint cueID, uint playlistID);
}
