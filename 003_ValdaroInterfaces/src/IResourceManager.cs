/*
 * Loads named resource sets, looks up entries as objects, strings or WPF images, and checks files
 * by type.
 */
using System.Collections.Generic;
using System.Windows.Media;
using System.IO;

namespace Valdaro.Interfaces
{
	public interface IResourceManager
	{
		void LoadResources(string resourceSetName);
		void LoadResources(IList<string> resourceSetNames);

		object Item(string key);

		string GetString(string key);
		ImageSource GetImage(string key);

		string FileTypeDialogFilter { get; }

		bool IsSupportedFileType(FileInfo fi);
	}
}
