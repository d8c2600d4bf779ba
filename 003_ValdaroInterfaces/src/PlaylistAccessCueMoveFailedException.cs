/*
 * Cue move failure exception, either parameterless or with a message forwarded to the
 * PlaylistAccessException base.
 */
namespace Valdaro.Interfaces
{
	public class PlaylistAccessCueMoveFailedException : PlaylistAccessException
	{
		public PlaylistAccessCueMoveFailedException()
		{
		}

		public PlaylistAccessCueMoveFailedException(string message)
			: base(message)
		{
		}
	}
}
