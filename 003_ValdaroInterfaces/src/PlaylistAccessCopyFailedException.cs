/*
 * Playlist copy failure exception with only a parameterless constructor, so it carries no message.
 */
namespace Valdaro.Interfaces
{
	public class PlaylistAccessCopyFailedException : PlaylistAccessException
	{
		public PlaylistAccessCopyFailedException()
		{
		}
	}
}
