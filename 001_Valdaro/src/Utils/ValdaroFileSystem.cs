/*
 * Captures the process working directory once, when the class is first used, and resolves relative
 * paths against it. Later changes to Environment.CurrentDirectory therefore do not move those
 * paths.
 */
using System;
using System.IO;

namespace Valdaro.Utils
{
    public class ValdaroFileSystem
    {
        private static string _initialCurrentDirectory;

        static ValdaroFileSystem()
        {
            _initialCurrentDirectory = Environment.CurrentDirectory;
        }

        public static string CurrentDirectory
        {
            get { return _initialCurrentDirectory; }
            
        }

        public static string GetCurrentRelativePath(string relativePath)
        {
            return Path.Combine(CurrentDirectory, relativePath);
        }
    }
}
