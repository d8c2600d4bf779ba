/*
 * Callback for OnPlaylistRecordUpdate, in the same cue-then-playlist order as
 * SendPlaylistRecordUpdate.
 */
namespace Valdaro.Interfaces
{
	public delegate void PlaylistRecordUpdateEventHandler(uint cueID, uint playlistID);
}
