/*
 * Export failure exception, either parameterless or with a message forwarded to the
 * PlaylistAccessException base.
 */
namespace Valdaro.Interfaces
{
	public class PlaylistAccessExportFailedException : PlaylistAccessException
	{
		public PlaylistAccessExportFailedException()
		{
		}

		public PlaylistAccessExportFailedException(string message)
			: base(message)
		{
		}
	}
}
