using System;
using Microsoft.Win32;
using System.IO;
using System.Windows;

namespace Valdaro.Utils
{
    /// <summary>
    /// Static holder for the app's registry settings, split across three keys: per-user under
    /// HKCU\Software\Valdaro, a UI subkey below it, and a machine-wide key under
    /// HKLM\Software\Valdaro. Each key is opened once, when the class is first touched, and kept
    /// open for the life of the process.
    /// </summary>
    public class ValdaroRegistry
    {
        private static RegistryKey fpRegistry; //Valdaro registry (current user)
        private static RegistryKey fpUIRegistry; //Valdaro UI subregistry (current user)
        private static RegistryKey fpMachineRegistry; //Valdaro machine registry (all users)

        /// <summary>
        /// Any key that could not be opened stays null. Every getter then returns its default and
        /// every setter does nothing, so callers never have to check for a missing key.
        /// </summary>
        static ValdaroRegistry()
        {
            // The Valdaro key itself is stored in the Registry as a subkey of the
            // current user's Software key. This is necessary so that the current
            // user has the ability to write to these values.
            try
            {
                // CreateSubKey opens the Valdaro key if it already exists and creates it
                // otherwise, so the first run and later runs take the same path.
                using (RegistryKey software = Registry.CurrentUser.OpenSubKey("Software", writable: true))
                    fpRegistry = software.CreateSubKey("Valdaro");
                // The UI key hangs off the Valdaro key created just above. If that line throws,
                // this one is skipped too, and both fields end up null together.
                fpUIRegistry = fpRegistry.CreateSubKey("UI");
            }
            catch (Exception)
            {
                // IOException or SystemException thrown; nothing to do
                fpRegistry = null;
                fpUIRegistry = null;
            }

            // The Valdaro key is stored in the Registry as a subkey of the
            // local machine's Software key. This serves as the global registry
            // location for the machine.
            try
            {
                // The writable open needs rights that ordinary users often lack on HKLM. Opening a
                // missing key returns null without throwing, so on a machine with no Valdaro key
                // the field stays null and no fallback is tried.
                using (RegistryKey software = Registry.LocalMachine.OpenSubKey("Software"))
                    fpMachineRegistry = software.OpenSubKey("Valdaro", writable: true);
            }
            catch (Exception)
            {
                // IOException or SystemException thrown; don't have access
                // to this, so try the other way
                try
                {
                    // Read-only fallback. Machine values can still be read here, but SetValue on
                    // this key will throw, so the Machine setters fail when this path was taken.
                    using (RegistryKey software = Registry.LocalMachine.OpenSubKey("Software"))
                        fpMachineRegistry = software.OpenSubKey("Valdaro");
                }
                catch (Exception)
                {
                    // IOException or SystemException thrown; nothing to do
                    fpMachineRegistry = null;
                }
            }
        }

        /// <summary>
        /// Utility instance constructor.
        /// </summary>

        private ValdaroRegistry() { }

        /// <summary>
        /// Utility method that returns a string matching the given name key's value.
        /// </summary>
        /// <param name="name">Name of the registry key whose value will be retrieved.</param>
        /// <returns>Registry value for the given key, or the default value if not available.</returns>

        private static string GetRegistryValue(string name, string defaultValue)
        {
            return GetRegistryValue(fpRegistry, name, defaultValue);
        }

        /// <summary>
        /// Utility method that returns a boolean matching the given name key's value.
        /// </summary>
        /// <param name="name">Name of the registry key whose value will be retrieved.</param>
        /// <returns>Registry value for the given key, or the default value if not available.</returns>

        private static bool GetRegistryValue(string name, bool defaultValue)
        {
            return GetRegistryValue(fpRegistry, name, defaultValue);
        }

        /// <summary>
        /// Utility method that returns an integer matching the given name key's value.
        /// </summary>
        /// <param name="name">Name of the registry key whose value will be retrieved.</param>
        /// <returns>Registry value for the given key, or the default value if not available.</returns>

        private static int GetRegistryValue(string name, int defaultValue)
        {
            return GetRegistryValue(fpRegistry, name, defaultValue);
        }

        /// <summary>
        /// Utility method that returns a string matching the given name key's value in UI registry.
        /// </summary>
        /// <param name="name">Name of the registry key whose value will be retrieved.</param>
        /// <returns>Registry value for the given key, or the default value if not available.</returns>

        private static string GetUIRegistryValue(string name, string defaultValue)
        {
            return GetRegistryValue(fpUIRegistry, name, defaultValue);
        }

        /// <summary>
        /// Utility method that returns a boolean matching the given name key's value in UI registry.
        /// </summary>
        /// <param name="name">Name of the registry key whose value will be retrieved.</param>
        /// <returns>Registry value for the given key, or the default value if not available.</returns>

        private static bool GetUIRegistryValue(string name, bool defaultValue)
        {
            return GetRegistryValue(fpUIRegistry, name, defaultValue);
        }

        /// <summary>
        /// Utility method that returns an integer matching the given name key's value in UI registry.
        /// </summary>
        /// <param name="name">Name of the registry key whose value will be retrieved.</param>
        /// <returns>Registry value for the given key, or the default value if not available.</returns>

        private static int GetUIRegistryValue(string name, int defaultValue)
        {
            return GetRegistryValue(fpUIRegistry, name, defaultValue);
        }

        /// <summary>
        /// Utility method that returns a string matching the given name key's value.
        /// </summary>
        /// <param name="name">Name of the registry key whose value will be retrieved.</param>
        /// <returns>Registry value for the given key, or the default value if not available.</returns>

        private static string GetMachineRegistryValue(string name, string defaultValue)
        {
            return GetRegistryValue(fpMachineRegistry, name, defaultValue);
        }

        /// <summary>
        /// Utility method that returns a boolean matching the given name key's value.
        /// </summary>
        /// <param name="name">Name of the registry key whose value will be retrieved.</param>
        /// <returns>Registry value for the given key, or the default value if not available.</returns>

        private static bool GetMachineRegistryValue(string name, bool defaultValue)
        {
            return GetRegistryValue(fpMachineRegistry, name, defaultValue);
        }

        /// <summary>
        /// Utility method that returns an integer matching the given name key's value.
        /// </summary>
        /// <param name="name">Name of the registry key whose value will be retrieved.</param>
        /// <returns>Registry value for the given key, or the default value if not available.</returns>

        private static int GetMachineRegistryValue(string name, int defaultValue)
        {
            return GetRegistryValue(fpMachineRegistry, name, defaultValue);
        }

        /// <summary>
        /// Gets the specified registry value for the specified key, or the default value if not found.
        /// </summary>
        /// <param name="thisRegistry">Registry key to read the value from.</param>
        /// <param name="name">Name of the registry key whose value will be retrieved.</param>
        /// <returns>Registry value for the given key, or the default value if not available.</returns>

        private static string GetRegistryValue(RegistryKey thisRegistry, string name, string defaultValue)
        {
            return (string)GetRegistryValue(thisRegistry, name, defaultValue, RegistryValueKind.String);
        }

        /// <summary>
        /// Gets the specified registry value for the specified key, or the default value if not found.
        /// </summary>
        /// <param name="thisRegistry">Registry key to read the value from.</param>
        /// <param name="name">Name of the registry key whose value will be retrieved.</param>
        /// <returns>Registry value for the given key, or the default value if not available.</returns>

        private static bool GetRegistryValue(RegistryKey thisRegistry, string name, bool defaultValue)
        {
            // Booleans are stored as a DWord 0 or 1. When read back, any value above zero counts
            // as true, so a negative DWord reads as false.
            return ((int)GetRegistryValue(thisRegistry, name, defaultValue ? 1 : 0, RegistryValueKind.DWord) > 0);
        }

        /// <summary>
        /// Gets the specified registry value for the specified key, or the default value if not found.
        /// </summary>
        /// <param name="thisRegistry">Registry key to read the value from.</param>
        /// <param name="name">Name of the registry key whose value will be retrieved.</param>
        /// <returns>Registry value for the given key, or the default value if not available.</returns>

        private static int GetRegistryValue(RegistryKey thisRegistry, string name, int defaultValue)
        {
            return (int)GetRegistryValue(thisRegistry, name, defaultValue, RegistryValueKind.DWord) ;
        }

        /// <summary>
        /// Gets the specified registry value for the specified key, or the default value if not found.
        /// </summary>
        /// <param name="thisRegistry">Registry key to read the value from.</param>
        /// <param name="name">Name of the registry key whose value will be retrieved.</param>
        /// <returns>Registry value for the given key, or the default value if not available.</returns>

        private static object GetRegistryValue(RegistryKey thisRegistry, string name, object defaultValue, RegistryValueKind kind)
        {
            // The default is also returned when the stored value has a different kind, for example
            // a string "1" where a DWord is expected. A value written by hand with the wrong type
            // therefore acts as if it were absent.
            if (thisRegistry != null)
            {
                try
                {
                    // GetValueKind throws IOException when the named value does not exist. That
                    // exception is the normal "not found" path here, not an error.
                    if (thisRegistry.GetValueKind(name) == kind)
                    {
                        return thisRegistry.GetValue(name, defaultValue);
                    }
                    return defaultValue;
                }
                catch (System.IO.IOException)
                {
                    return defaultValue;
                }
            }
            else
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Utility method to set the value for the string registry key of the specified name.
        /// </summary>
        /// <param name="name">String name of the registry key whose value will be assigned.</param>
        /// <param name="value">Value to assign to the given key's value in the Registry.</param>

        private static void SetRegistryValue(string name, string value)
        {
            SetRegistryValue(fpRegistry, name, value);
        }

        /// <summary>
        /// Utility method to set the value for the boolean registry key of the specified name.
        /// </summary>
        /// <param name="name">String name of the registry key whose value will be assigned.</param>
        /// <param name="value">Value to assign to the given key's value in the Registry.</param>

        private static void SetRegistryValue(string name, bool value)
        {
            SetRegistryValue(fpRegistry, name, value);
        }

        /// <summary>
        /// Utility method to set the value for the integer registry key of the specified name.
        /// </summary>
        /// <param name="name">String name of the registry key whose value will be assigned.</param>
        /// <param name="value">Value to assign to the given key's value in the Registry.</param>

        private static void SetRegistryValue(string name, int value)
        {
            SetRegistryValue(fpRegistry, name, value);
        }

        /// <summary>
        /// Utility method to set the value for the boolean registry key of the specified name.
        /// </summary>
        /// <param name="name">String name of the registry key whose value will be assigned.</param>
        /// <param name="value">Value to assign to the given key's value in the Registry.</param>

        private static void SetUIRegistryValue(string name, bool value)
        {
            SetRegistryValue(fpUIRegistry, name, value);
        }

        /// <summary>
        /// Utility method to set the value for the integer registry key of the specified name.
        /// </summary>
        /// <param name="name">String name of the registry key whose value will be assigned.</param>
        /// <param name="value">Value to assign to the given key's value in the Registry.</param>

        private static void SetUIRegistryValue(string name, int value)
        {
            SetRegistryValue(fpUIRegistry, name, value);
        }

        /// <summary>
        /// Utility method to set the value for the string registry key of the specified name.
        /// </summary>
        /// <param name="name">String name of the registry key whose value will be assigned.</param>
        /// <param name="value">Value to assign to the given key's value in the Registry.</param>

        private static void SetUIRegistryValue(string name, string value)
        {
            SetRegistryValue(fpUIRegistry, name, value);
        }

        /// <summary>
        /// Utility method to set the value for the boolean registry key of the specified name.
        /// </summary>
        /// <param name="name">String name of the registry key whose value will be assigned.</param>
        /// <param name="value">Value to assign to the given key's value in the Registry.</param>

        private static void SetMachineRegistryValue(string name, bool value)
        {
            SetRegistryValue(fpMachineRegistry, name, value);
        }

        /// <summary>
        /// Utility method to set the value for the integer registry key of the specified name.
        /// </summary>
        /// <param name="name">String name of the registry key whose value will be assigned.</param>
        /// <param name="value">Value to assign to the given key's value in the Registry.</param>

        private static void SetMachineRegistryValue(string name, int value)
        {
            SetRegistryValue(fpMachineRegistry, name, value);
        }

        /// <summary>
        /// Utility method to set the value for the string registry key of the specified name.
        /// </summary>
        /// <param name="name">String name of the registry key whose value will be assigned.</param>
        /// <param name="value">Value to assign to the given key's value in the Registry.</param>

        private static void SetMachineRegistryValue(string name, string value)
        {
            SetRegistryValue(fpMachineRegistry, name, value);
        }

        /// <summary>
        /// Utility method to set the value for the string registry key of the specified name.
        /// </summary>
        /// <param name="thisRegistry">Registry key to use for assigning value.</param>
        /// <param name="name">String name of the registry key whose value will be assigned.</param>
        /// <param name="value">Value to assign to the given key's value in the Registry.</param>

        private static void SetRegistryValue(RegistryKey thisRegistry, string name, string value)
        {
            SetRegistryValue(thisRegistry, name, value, RegistryValueKind.String);
        }

        /// <summary>
        /// Utility method to set the value for the boolean registry key of the specified name.
        /// </summary>
        /// <param name="thisRegistry">Registry key to use for assigning value.</param>
        /// <param name="name">String name of the registry key whose value will be assigned.</param>
        /// <param name="value">Value to assign to the given key's value in the Registry.</param>
        private static void SetRegistryValue(RegistryKey thisRegistry, string name, bool value)
        {
            SetRegistryValue(thisRegistry, name, value ? 1 : 0, RegistryValueKind.DWord);
        }

        /// <summary>
        /// Utility method to set the value for the integer registry key of the specified name.
        /// </summary>
        /// <param name="thisRegistry">Registry key to use for assigning value.</param>
        /// <param name="name">String name of the registry key whose value will be assigned.</param>
        /// <param name="value">Value to assign to the given key's value in the Registry.</param>
        private static void SetRegistryValue(RegistryKey thisRegistry, string name, int value)
        {
            SetRegistryValue(thisRegistry, name, value, RegistryValueKind.DWord);
        }

        /// <summary>
        /// Utility method to set the value of the given kind for the registry key of the specified name,
        /// or to delete it if the value is null.
        /// </summary>
        /// <param name="thisRegistry">Registry key to use for assigning value.</param>
        /// <param name="name">String name of the registry key whose value will be assigned.</param>
        /// <param name="value">Value to assign to the given key's value in the Registry.</param>
        private static void SetRegistryValue(RegistryKey thisRegistry, string name, object value, RegistryValueKind kind)
        {
            // Writes to a key that failed to open are silently dropped. The caller gets no signal
            // that the setting was not saved.
            if (thisRegistry != null)
            {
                // A null string deletes the value rather than storing an empty string. The false
                // argument keeps DeleteValue from throwing when the value is already gone.
                if (value == null)
                {
                    thisRegistry.DeleteValue(name, false);
                    return;
                }

                // The kind is written explicitly so that the type check in the getters matches on
                // the next read.
                thisRegistry.SetValue(name, value, kind);
            }
        }

        public static string LastArgList
        {
            get { return GetRegistryValue("LastArgList", ""); }
        }

        public static bool DebugLogging
        {
            get { return GetRegistryValue("DebugLogging", false); }
            set { SetRegistryValue("DebugLogging", value); }
        }

        public static string MachineInstallationPath
        {
            get { return GetMachineRegistryValue("InstallationPath", string.Empty); }
        }

        /// <summary>
        /// The per-user value wins. The machine-wide value is only the default that is used when
        /// the user key has none of the right kind.
        /// </summary>
        public static string TrialProductType
        {
            // First check user registry; if not found, use machine registry.
            get { return GetRegistryValue("TrialProductType", GetMachineRegistryValue("TrialProductType", "")); }
        }

        public static bool IsViewer
        {
            get { return GetRegistryValue("IsViewer", false); }
            set { SetRegistryValue("IsViewer", value); }
        }

        public static string DomainMachineID
        {
            get { return GetMachineRegistryValue("DomainMachineID", ""); }
            set { SetMachineRegistryValue("DomainMachineID", value); }
        }

        public static string MachineKeyTest
        {
            get { return GetMachineRegistryValue("MachineKeyTest", ""); }
            set { SetMachineRegistryValue("MachineKeyTest", value); }
        }

        internal static string LastOpenPlaylist
        {
            get { return GetUIRegistryValue("LastOpenPlaylist", ""); }
            set { SetUIRegistryValue("LastOpenPlaylist", value); }
        }

        internal static string Credentials
        {
            // The user key is read first. The UI subkey is checked only as a fallback, while the
            // setter always writes to the user key.
            get { return GetRegistryValue("Credentials", GetUIRegistryValue("Credentials", "")); }
            set { SetRegistryValue("Credentials", value); }
        }

        internal static string MachineID
        {
            // Same lookup order as Credentials: the user key first, then the UI subkey. Writes
            // always go to the user key.
            get { return GetRegistryValue("MachineID", GetUIRegistryValue("MachineID", "")); }
            set { SetRegistryValue("MachineID", value); }
        }

        internal static string OfflineID
        {
            get { return GetRegistryValue("OfflineID", ""); }
            set { SetRegistryValue("OfflineID", value); }
        }

        /// <summary>
        /// Stored as the string form of a Rect. A missing or unparsable value gives Rect.Empty, so
        /// callers should treat Empty as "no saved size".
        /// </summary>
        internal static Rect WindowSize
        {
            get
            {
                try
                {
                    return Rect.Parse(GetUIRegistryValue("WindowSize", ""));
                }
                catch (Exception)
                {
                    return Rect.Empty;
                }
            }
            set { SetUIRegistryValue("WindowSize", value.ToString(System.Globalization.CultureInfo.InvariantCulture)); }
        }

        internal static bool Maximized
        {
            get { return GetUIRegistryValue("Maximized", false); }
            set { SetUIRegistryValue("Maximized", value); }
        }

        /// <summary>
        /// Defaults to true, so a user who has never run the app, or whose UI key could not be
        /// opened, is treated as a first-time user.
        /// </summary>
        internal static bool FirstTime
        {
            get { return GetUIRegistryValue("FirstTime", true); }
            set { SetUIRegistryValue("FirstTime", value); }
        }

        internal static bool Dissolve
        {
            get { return GetUIRegistryValue("Dissolve", true); }
            set { SetUIRegistryValue("Dissolve", value); }
        }

        internal static bool AutoPlay
        {
            get { return GetUIRegistryValue("AutoPlay", false); }
            set { SetUIRegistryValue("AutoPlay", value); }
        }

        internal static int AutoPlayInterval
        {
            // Default interval of 5. Any stored DWord is returned as it is, including zero or a
            // negative number.
            get { return GetUIRegistryValue("AutoPlayInterval", 5); }
            set { SetUIRegistryValue("AutoPlayInterval", value); }
        }

        internal static bool ScreenLockDefault
        {
            get { return GetUIRegistryValue("ScreenLock", true); }
            set { SetUIRegistryValue("ScreenLock", value); }
        }

        /// <summary>
        /// Returns whether the advertising frame should be shown, ignoring
        /// the no-ads license.
        /// </summary>
        internal static bool ShowAdvertisingFrame
        {
            get { return GetUIRegistryValue("ShowAdvertisements", true); }
            set { SetUIRegistryValue("ShowAdvertisements", value); }
        }
    }
}
