/*
 * Missing playlist exception, either parameterless or with a message forwarded to the
 * PlaylistAccessException base.
 */
namespace Valdaro.Interfaces
{
	public class PlaylistAccessMissingPlaylistException : PlaylistAccessException
	{
		public PlaylistAccessMissingPlaylistException()
		{
		}

		public PlaylistAccessMissingPlaylistException(string message)
			: base(message)
		{
		}
	}
}
