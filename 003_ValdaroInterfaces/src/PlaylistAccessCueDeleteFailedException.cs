/*
 * Cue delete failure exception, either parameterless or with a message forwarded to the
 * PlaylistAccessException base.
 */
namespace Valdaro.Interfaces
{
	public class PlaylistAccessCueDeleteFailedException : PlaylistAccessException
	{
		public PlaylistAccessCueDeleteFailedException()
		{
		}

		public PlaylistAccessCueDeleteFailedException(string message)
			: base(message)
		{
		}
	}
}
