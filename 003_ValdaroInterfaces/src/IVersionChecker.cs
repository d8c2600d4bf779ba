/*
 * Read-only flags for admin install, download and update availability.
 */
namespace Valdaro.Interfaces
{
	public interface IVersionChecker
	{
		bool AdminInstallRequired { get; }
		bool DownloadAvailable { get; }
		bool UpdateAvailable { get; }
	}
}
