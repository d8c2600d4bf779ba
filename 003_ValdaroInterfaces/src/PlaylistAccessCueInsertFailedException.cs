/*
 * Cue insert failure exception, either parameterless or with a message forwarded to the
 * PlaylistAccessException base.
 */
namespace Valdaro.Interfaces
{
	public class PlaylistAccessCueInsertFailedException : PlaylistAccessException
	{
		public PlaylistAccessCueInsertFailedException()
		{
		}

		public PlaylistAccessCueInsertFailedException(string message)
			: base(message)
		{
		}
	}
}
