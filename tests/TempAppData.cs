/*
 * Implements IFileLocator over a unique folder under the system temp path, which the constructor
 * creates and Dispose deletes recursively with everything in it.
 */
using System;
using System.IO;
using Valdaro.Interfaces;

namespace Valdaro.Tests
{
	/// <summary>
	/// A fresh application data folder for one test, in place of %LOCALAPPDATA%\Valdaro; deleted
	/// on Dispose.
	/// </summary>
	public sealed class TempAppData : IFileLocator, IDisposable
	{
		public TempAppData()
		{
			AppDataRoot = Path.Combine(Path.GetTempPath(), "ValdaroTest-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(AppDataRoot);
		}

		public string AppDataRoot { get; private set; }
		/// <summary>
		/// Data, Media and Updates are only paths under the root, and only the root itself is
		/// created, so callers must create these subfolders before writing.
		/// </summary>
		public string AppDataPath { get { return Path.Combine(AppDataRoot, "Data"); } }
		public string ShadowPath { get { return Path.Combine(AppDataRoot, "Media"); } }
		public string UpdatePath { get { return Path.Combine(AppDataRoot, "Updates"); } }
		public bool IsMachineInstallation { get { return false; } }

		public string File(string name)
		{
			return Path.Combine(AppDataRoot, name);
		}

		public void Dispose()
		{
			Directory.Delete(AppDataRoot, true);
		}
	}
}
