/*
 * Keeps the application's settings as named text values in config.xml under the file locator's
 * AppDataRoot. Every property getter goes through GetData, which loads the file once into a cached
 * LocalConfigurationInfo, or creates and saves an empty one. GetData also starts a
 * FileSystemWatcher that clears the cache whenever the file changes, is deleted or is renamed, so
 * the next read reloads it. Every setter updates the cached dictionary and writes all of it back
 * at once, with watcher events off during the write. Booleans, integers and rects are stored as
 * text and parsed on read, and a missing or unparsable value gives the property's default.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Windows;
using System.Xml.Serialization;
using Valdaro.Interfaces;

namespace Valdaro.Utils
{
    public class LocalConfigurationStore : ILocalConfigurationStore
    {
        [Serializable()]
        class ConfigurationDict : Dictionary<string, Object>
        {
            public ConfigurationDict() : base() { }
            public ConfigurationDict(SerializationInfo info, StreamingContext context) : base(info, context) { }
        }

        /// <summary>
        /// Source of AppDataRoot, the folder that holds config.xml.
        /// </summary>
        IFileLocator _fileLocator;
        /// <summary>
        /// Cached settings; null means not yet loaded or cleared by the watcher, and the next
        /// GetData reloads from disk. The watcher handlers write null here without taking
        /// lockObject.
        /// </summary>
        private LocalConfigurationInfo _dict = null;
        /// <summary>
        /// Created by the first load and kept for the store's lifetime.
        /// </summary>
        private System.IO.FileSystemWatcher _watcher = null;
        /// <summary>
        /// Guards loading and watcher creation; the lock is reentrant, so GetData can call
        /// WatchFile while already holding it.
        /// </summary>
        private object lockObject = new object();

        public LocalConfigurationStore(IFileLocator fileLocator)
        {
            this._fileLocator = fileLocator;
        }

        /// <summary>
        /// Uses a default FileLocator to find the settings folder.
        /// </summary>
        public LocalConfigurationStore() : this(new FileLocator()) { }

        private string ConfigurationFileName
        {
            get
            {
                return Path.Combine(_fileLocator.AppDataRoot, @"config.xml");
            }
        }

        private string OldConfigurationFileName
        {
            get
            {
                return Path.Combine(_fileLocator.AppDataRoot, @"config.dat");
            }
        }

        /// <summary>
        /// Returns the cached dictionary, loading config.xml on the first call and again after any
        /// watcher event. A missing file is replaced at once by an empty one saved to disk; on the
        /// first load _watcher is still null at that save, so SuspendWatcher and ResumeWatcher do
        /// nothing.
        /// </summary>
        private LocalConfigurationInfo GetData()
        {
            lock (lockObject)
            {
                if (_dict == null)
                {
                    if (System.IO.File.Exists(ConfigurationFileName))
                    {
                        _dict = ReadXML(ConfigurationFileName);
                    }
                    else
                    {
                        _dict = new LocalConfigurationInfo();
                        SaveData(_dict);
                    }

                    // Runs after every reload but builds the watcher only once, because of its
                    // null check.
                    WatchFile();
                }

                // Keeps the method from returning null if a watcher event cleared the cache after
                // the load above.
                if (_dict == null)
                {
                    _dict = new LocalConfigurationInfo();
                }

                // Read under the lock, as the watcher may clear the cache as soon as it is free.
                return _dict;
            }
        }

        /// <summary>
        /// A missing, unreadable or malformed file gives an empty dictionary instead of an
        /// exception. Every setting then falls back to its default. A file that another writer
        /// holds or has only partly written is read again for up to a second first, since the
        /// next setter saves the empty dictionary over it.
        /// </summary>
        private LocalConfigurationInfo ReadXML(string configurationFileName)
        {
            LocalConfigurationInfo dict = new LocalConfigurationInfo();

            // Ten attempts, with a 100 ms pause after each failure.
            for (int attempt = 0; attempt < 10; attempt++)
            {
                try
                {
                    dict.ReadXml(configurationFileName);
                    break;
                }
                catch (Exception)
                {
                    // Each attempt starts from a fresh dictionary, so nothing read by a failed
                    // attempt reaches the next one or the result; after the tenth failure this
                    // empty dictionary is returned.
                    dict = new LocalConfigurationInfo();
                    System.Threading.Thread.Sleep(100);
                }
            }

            return dict;
        }

        /// <summary>
        /// Writes the whole dictionary every time. The finally block turns events back on even if
        /// WriteXml throws, and that exception still reaches the setter's caller.
        /// </summary>
        private void SaveData(LocalConfigurationInfo config)
        {
            try
            {
                SuspendWatcher();
                config.WriteXml(ConfigurationFileName);
            }
            finally
            {
                ResumeWatcher();
            }
        }

        private void WatchFile()
        {
            lock (lockObject)
            {
                if (_watcher == null)
                {
                    _watcher = new System.IO.FileSystemWatcher();

                    // Watches only config.xml in its directory, for writes and for name changes
                    // such as create, delete and rename.
                    _watcher.Path = new FileInfo(ConfigurationFileName).DirectoryName;
                    _watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite;
                    _watcher.Filter = new FileInfo(ConfigurationFileName).Name;

                    // The handlers only drop the cache; the file is read again lazily by the next
                    // GetData, so external edits show up on the next property read.
                    _watcher.Changed += new System.IO.FileSystemEventHandler((sender, e) => { _dict = null; });
                    _watcher.Deleted += new System.IO.FileSystemEventHandler((sender, e) => { _dict = null; });
                    _watcher.Renamed += new System.IO.RenamedEventHandler((sender, e) => { _dict = null; });

                    _watcher.EnableRaisingEvents = true;
                }
            }
        }

        /// <summary>
        /// Pausing events keeps the store's own write from clearing the cache it has just updated.
        /// </summary>
        private void SuspendWatcher()
        {
            if (_watcher != null)
            {
                _watcher.EnableRaisingEvents = false;
            }
        }

        private void ResumeWatcher()
        {
            if (_watcher != null)
            {
                _watcher.EnableRaisingEvents = true;
            }
        }

        private string GetStringValue(string name, string defaultValue)
        {
            var dict = GetData();

            if (dict.HasValue(name))
            {
                return dict.GetValue(name);
            }

            return defaultValue;
        }

        private void SaveStringValue(string name, string value)
        {
            var dict = GetData();
            dict.SetValue(name, value);
            SaveData(dict);
        }

        private bool GetBooleanValue(string name, bool defaultValue)
        {
            var dict = GetData();
            bool result;

            // bool.TryParse accepts True or False in any letter case, which covers what
            // bool.ToString writes; text such as "yes" gives the default.
            if (dict.HasValue(name) && bool.TryParse(dict.GetValue(name), out result))
            {
                return result;
            }

            return defaultValue;
        }

        private void SaveBooleanValue(string name, bool value)
        {
            var dict = GetData();
            dict.SetValue(name, value.ToString());
            SaveData(dict);
        }

        private int GetInt32Value(string name, int defaultValue)
        {
            var dict = GetData();
            int result;

            // Int32.TryParse here and ToString in SaveInt32Value both use the current culture;
            // stored text like "abc" makes AutoPlayInterval return its default of 5.
            if (dict.HasValue(name) && Int32.TryParse(dict.GetValue(name), out result))
            {
                return result;
            }

            return defaultValue;
        }

        private void SaveInt32Value(string name, int value)
        {
            var dict = GetData();
            dict.SetValue(name, value.ToString());
            SaveData(dict);
        }

        private System.Windows.Rect GetRectValue(string name, System.Windows.Rect defaultValue)
        {
            var dict = GetData();
            Rect result;

            if (dict.HasValue(name) && RectTryParse(dict.GetValue(name), out result))
            {
                return result;
            }

            return defaultValue;
        }

        /// <summary>
        /// Turns any exception from Rect.Parse into false with Rect.Empty, so a bad stored value
        /// yields the caller's default.
        /// </summary>
        private static bool RectTryParse(string source, out Rect theValue)
        {
            try
            {
                theValue = System.Windows.Rect.Parse(source);
                return true;
            }
            catch (Exception)
            {
                theValue = Rect.Empty;
                return false;
            }
        }

        /// <summary>
        /// This stores Rect.ToString in the invariant culture, which is the text Rect.Parse reads
        /// back. An empty rect is stored as "Empty".
        /// </summary>
        private void SaveRectValue(string name, System.Windows.Rect value)
        {
            var dict = GetData();
            dict.SetValue(name, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
            SaveData(dict);
        }

        public string LastOpenPlaylist
        {
            get { return GetStringValue("LastOpenPlaylist", ""); }
            set { SaveStringValue("LastOpenPlaylist", value); }
        }

        public string Credentials
        {
            get { return GetStringValue("Credentials", ""); }
            set { SaveStringValue("Credentials", value); }
        }

        public string MachineID
        {
            get { return GetStringValue("MachineID", ""); }
            set { SaveStringValue("MachineID", value); }
        }

        public string OfflineID
        {
            get { return GetStringValue("OfflineID", ""); }
            set { SaveStringValue("OfflineID", value); }
        }

        public Rect WindowSize
        {
            // Rect.Empty is also what a stored "Empty" parses back to, so a saved empty rect reads
            // the same as no saved value.
            get { return GetRectValue("WindowSize", Rect.Empty); }
            set { SaveRectValue("WindowSize", value); }
        }

        public bool Maximized
        {
            get { return GetBooleanValue("Maximized", false); }
            set { SaveBooleanValue("Maximized", value); }
        }

        public bool FirstTime
        {
            // Defaults to true, so with a fresh or unreadable file this reads true until a value
            // is saved.
            get { return GetBooleanValue("FirstTime", true); }
            set { SaveBooleanValue("FirstTime", value); }
        }

        public bool Dissolve
        {
            get { return GetBooleanValue("Dissolve", false); }
            set { SaveBooleanValue("Dissolve", value); }
        }

        public bool AutoPlay
        {
            get { return GetBooleanValue("AutoPlay", false); }
            set { SaveBooleanValue("AutoPlay", value); }
        }

        public int AutoPlayInterval
        {
            get { return GetInt32Value("AutoPlayInterval", 5); }
            set { SaveInt32Value("AutoPlayInterval", value); }
        }

        public bool ScreenLockDefault
        {
            get { return GetBooleanValue("ScreenLockDefault", true); }
            set { SaveBooleanValue("ScreenLockDefault", value); }
        }

        public bool ShowBroadcastChannel
        {
            get { return GetBooleanValue("ShowBroadcastChannel", true); }
            set { SaveBooleanValue("ShowBroadcastChannel", value); }
        }

        public bool ShowTwitter
        {
            get { return GetBooleanValue("ShowTwitter", false); }
            set { SaveBooleanValue("ShowTwitter", value); }
        }

        public string TwitterSearch
        {
            get { return GetStringValue("TwitterSearch", ""); }
            set { SaveStringValue("TwitterSearch", value); }
        }

        public bool ShowSpeakerNotes
        {
            get { return GetBooleanValue("ShowSpeakerNotes", false); }
            set { SaveBooleanValue("ShowSpeakerNotes", value); }
        }

        public bool SuppressPreview
        {
            get { return GetBooleanValue("SuppressPreview", false); }
            set { SaveBooleanValue("SuppressPreview", value); }
        }

        public bool ClickToUnlock
        {
            get { return GetBooleanValue("ClickToUnlock", false); }
            set { SaveBooleanValue("ClickToUnlock", value); }
        }

        public string LookAndFeel
        {
            // Unlike the other string settings, the default here is null rather than an empty
            // string, so an unset value differs from a saved empty one.
            get { return GetStringValue("LookAndFeel", null); }
            set { SaveStringValue("LookAndFeel", value); }
        }

        public bool ShowInitialHelp
        {
            get { return GetBooleanValue("ShowInitialHelp", true); }
            set { SaveBooleanValue("ShowInitialHelp", value); }
        }

        public bool NotifyLicenseAvailability
        {
            get { return GetBooleanValue("NotifyLicenseAvailability", true); }
            set { SaveBooleanValue("NotifyLicenseAvailability", value); }
        }
    }
}
