/*
 * Playlist delete failure exception with only a parameterless constructor, so it carries no
 * message.
 */
namespace Valdaro.Interfaces
{
	public class PlaylistAccessDeleteFailedException : PlaylistAccessException
	{
		public PlaylistAccessDeleteFailedException()
		{
		}
	}
}
