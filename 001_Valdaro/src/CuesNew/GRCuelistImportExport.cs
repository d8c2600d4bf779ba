using System;
using System.Collections.Generic;
using System.IO;

namespace Valdaro.CuesNew
{
    /// <summary>
    /// What importer and exporter share: the manifest's name inside a .play archive and their
    /// working folders under the user's temp folder.
    /// </summary>
    abstract class GRCuelistImportExport
    {
        protected const string PlaylistManifestName = "playlist.xml";

        protected static string GetImportTempPath()
        {
            return Path.Combine(Path.Combine(Path.GetTempPath(), "valdaro"), "import");
        }

        /// <summary>
        /// Each import extracts into its own folder, named after the new cue list.
        /// </summary>
        protected DirectoryInfo GetImportTempDir(uint cuelistID)
        {
            return new DirectoryInfo(Path.Combine(GetImportTempPath(), cuelistID.ToString()));
        }

        protected string GetExportTempPath()
        {
            return Path.Combine(Path.Combine(Path.GetTempPath(), "valdaro"), "export");
        }

        protected DirectoryInfo GetExportTempDir()
        {
            return new DirectoryInfo(GetExportTempPath());
        }
    }

    /// <summary>
    /// Hands out file names that differ from every name it has handed out before (ignoring
    /// case): "a.jpg", then "a(1).jpg", "a(2).jpg"...
    /// </summary>
    class UniqueFilenameGenerator
    {
        private HashSet<string> _names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public string GetUniqueFilename(FileInfo file)
        {
            return GetUniqueFilename(file.Name, file.Extension);
        }

        public string GetUniqueFilename(string fileName, string extension)
        {
            string stem = fileName.Substring(0, fileName.Length - extension.Length);
            string name = fileName;
            for (int n = 1; !_names.Add(name); n++)
            {
                name = stem + "(" + n + ")" + extension;
            }
            return name;
        }
    }
}
