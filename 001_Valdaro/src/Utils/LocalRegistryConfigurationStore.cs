/*
 * Exposes local settings through ILocalConfigurationStore. Most properties read and write straight
 * through to static properties of the registry helper, with no caching or validation here, so
 * every read returns the currently stored value. The remaining properties are fixed: their getters
 * return a constant and their setters discard what is assigned.
 */
using Valdaro.Interfaces;

namespace Valdaro.Utils
{
    public class LocalRegistryConfigurationStore: ILocalConfigurationStore
    {
        public string LastOpenPlaylist
        {
            get { return ValdaroRegistry.LastOpenPlaylist; }
            set { ValdaroRegistry.LastOpenPlaylist = value; }
        }

        public string Credentials
        {
            get { return ValdaroRegistry.Credentials; }
            set { ValdaroRegistry.Credentials = value; }
        }

        public string MachineID
        {
            get { return ValdaroRegistry.MachineID; }
            set { ValdaroRegistry.MachineID = value; }
        }

        public string OfflineID
        {
            get { return ValdaroRegistry.OfflineID; }
            set { ValdaroRegistry.OfflineID = value; }
        }

        public System.Windows.Rect WindowSize
        {
            get { return ValdaroRegistry.WindowSize; }
            set { ValdaroRegistry.WindowSize = value; }
        }

        public bool Maximized
        {
            get { return ValdaroRegistry.Maximized; }
            set { ValdaroRegistry.Maximized = value; }
        }

        public bool FirstTime
        {
            get { return ValdaroRegistry.FirstTime; }
            set { ValdaroRegistry.FirstTime = value; }
        }

        public bool Dissolve
        {
            get { return ValdaroRegistry.Dissolve; }
            set { ValdaroRegistry.Dissolve = value; }
        }

        public bool AutoPlay
        {
            get { return ValdaroRegistry.AutoPlay; }
            set { ValdaroRegistry.AutoPlay = value; }
        }

        public int AutoPlayInterval
        {
            get { return ValdaroRegistry.AutoPlayInterval; }
            set { ValdaroRegistry.AutoPlayInterval = value; }
        }

        public bool ScreenLockDefault
        {
            get { return ValdaroRegistry.ScreenLockDefault; }
            set { ValdaroRegistry.ScreenLockDefault = value; }
        }

        /// <summary>
        /// Maps to the helper's ShowAdvertisingFrame value rather than to a setting of the same
        /// name.
        /// </summary>
        public bool ShowBroadcastChannel
        {
            get { return ValdaroRegistry.ShowAdvertisingFrame; }
            set { ValdaroRegistry.ShowAdvertisingFrame = value; }
        }


        /// <summary>
        /// From here on nothing is stored: ShowTwitter, ShowSpeakerNotes, SuppressPreview and
        /// ClickToUnlock always read false, and TwitterSearch always reads an empty string.
        /// </summary>
        public bool ShowTwitter
        {
            get { return false; }
            set { }
        }


        public string TwitterSearch
        {
            get { return ""; }
            set { }
        }

        public bool ShowSpeakerNotes
        {
            get { return false; }
            set { }
        }

        public bool SuppressPreview
        {
            get { return false; }
            set { }
        }

        public bool ClickToUnlock
        {
            get { return false; }
            set { }
        }

        /// <summary>
        /// Always null, so callers must cope with having no look-and-feel value.
        /// </summary>
        public string LookAndFeel
        {
            get { return null; }
            set {}
        }

        /// <summary>
        /// Always reads true, whatever is assigned.
        /// </summary>
        public bool ShowInitialHelp
        {
            get { return true; }
            set {}
        }

        /// <summary>
        /// Like ShowInitialHelp, this always reads true.
        /// </summary>
        public bool NotifyLicenseAvailability
        {
            get { return true; }
            set { }
        }

    }
}
