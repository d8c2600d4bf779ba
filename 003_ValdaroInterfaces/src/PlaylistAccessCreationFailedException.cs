/*
 * Playlist creation failure exception with only a parameterless constructor, so it carries no
 * message.
 */
namespace Valdaro.Interfaces
{
	public class PlaylistAccessCreationFailedException : PlaylistAccessException
	{
		public PlaylistAccessCreationFailedException()
		{
		}
	}
}
