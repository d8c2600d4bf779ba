/*
 * Cue info update failure exception with only a parameterless constructor, so it carries no
 * message.
 */
namespace Valdaro.Interfaces
{
	public class PlaylistAccessCueSetInfoFailedException : PlaylistAccessException
	{
		public PlaylistAccessCueSetInfoFailedException()
		{
		}
	}
}
