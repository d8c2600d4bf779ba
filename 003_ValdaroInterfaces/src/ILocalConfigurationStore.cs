/*
 * Declares local settings as read-write properties: the last open playlist, credentials and
 * machine ids, window placement, playback options, panel visibility and look-and-feel choices.
 */
using System;
using System.Windows;

namespace Valdaro.Interfaces
{
	public interface ILocalConfigurationStore
	{
		string LastOpenPlaylist { get; set; }

		string Credentials { get; set; }
		string MachineID { get; set; }
		string OfflineID { get; set; }
		/// <summary>
		/// Rect comes from System.Windows, so implementers depend on WPF types.
		/// </summary>
		Rect WindowSize { get; set; }
		bool Maximized { get; set; }
		bool FirstTime { get; set; }
		bool Dissolve { get; set; }
		bool AutoPlay { get; set; }
		Int32 AutoPlayInterval { get; set; }
		bool ScreenLockDefault { get; set; }

		bool ShowBroadcastChannel { get; set; }
		bool ShowTwitter { get; set; }
		String TwitterSearch { get; set; }
		bool ShowSpeakerNotes { get; set; }

		bool SuppressPreview { get; set; }
		String LookAndFeel { get; set; }
		bool ShowInitialHelp { get; set; }

		bool ClickToUnlock { get; set; }
		bool NotifyLicenseAvailability { get; set; }
	}
}
