/*
 * Builds the per-user folders that hold data, media and downloaded updates, all under one
 * application folder in the local application data folder. Each path is recomputed on every read.
 * It also reports whether a machine-wide installation path is recorded.
 */
using System;
using System.IO;
using Valdaro.Interfaces;

namespace Valdaro.Utils
{
    public class FileLocator: IFileLocator
    {
        public string AppDataRoot
        {
            get
            {
                string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                return Path.Combine(appDataPath,"Valdaro");
            }
        }

        public string AppDataPath
        {
            get
            {
                return Path.Combine(AppDataRoot, "Data");
            }
        }
            
        public string ShadowPath
        {
            get
            {
                return Path.Combine(AppDataRoot, "Media");
            }
        }

        public string UpdatePath
        {
            get {return Path.Combine(AppDataRoot,"Updates");}
        }


        /// <summary>
        /// True when the static registry helper holds a non-empty machine installation path.
        /// </summary>
        public bool IsMachineInstallation
        {
            get { return !String.IsNullOrEmpty(ValdaroRegistry.MachineInstallationPath); }
        }
    }
}
