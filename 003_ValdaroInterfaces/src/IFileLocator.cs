/*
 * Reports the app data, shadow and update folders and an IsMachineInstallation flag.
 */
namespace Valdaro.Interfaces
{
	public interface IFileLocator
	{
		string AppDataRoot { get; }
		string AppDataPath { get; }
		string ShadowPath { get; }
		string UpdatePath { get; }
		bool IsMachineInstallation { get; }
	}
}
