/*
 * Callback for OnMediaRecordUpdate, receiving the media id that SendMediaRecordUpdate takes.
 */
namespace Valdaro.Interfaces
{
	public delegate void MediaRecordUpdateEventHandler(uint mediaID);
}
