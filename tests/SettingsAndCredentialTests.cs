/*
 * Tests LocalConfigurationStore, which keeps settings in config.xml in a given folder, and
 * CredentialStore, which keeps credentials through such a store. Values are read back through a
 * new store over the same folder, so a setting counts as saved only if the setter wrote it to the
 * file. Defaults are checked on an empty folder and after a truncated file. The credential tests
 * count CredentialsChanged and MachineIDChanged events to show which calls raise each one.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows;
using Valdaro.Interfaces;
using Valdaro.Utils;
using Xunit;

namespace Valdaro.Tests
{
	/// <summary>
	/// The settings kept in config.xml and the credentials kept through them, each over a test
	/// folder in place of the application data folder.
	/// </summary>
	public class SettingsAndCredentialTests
	{
		// Under a culture whose decimal separator is a comma.
		[Fact]
		public void SettingsAreWrittenToConfigXmlAndReadBack()
		{
			// Saved so that finally can restore the thread's culture after the test.
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				using (TempAppData folder = new TempAppData())
				{
					LocalConfigurationStore settings = new LocalConfigurationStore(folder);
					// On an empty folder: FirstTime is true, the interval is 5, the rectangle is
					// empty, there is no look-and-feel, and the last playlist is "".
					Assert.True(settings.FirstTime);
					Assert.Equal(5, settings.AutoPlayInterval);
					Assert.Equal(Rect.Empty, settings.WindowSize);
					Assert.Null(settings.LookAndFeel);
					Assert.Equal("", settings.LastOpenPlaylist);

					settings.FirstTime = false;
					settings.AutoPlayInterval = 12;
					// The fractional height is what makes the culture matter, since an integral
					// value would be written without a decimal separator.
					settings.WindowSize = new Rect(10, 20, 800, 600.5);
					settings.LookAndFeel = "ValdaroPro";
					// Contains characters that are special in XML, to show they are escaped on
					// write and restored on read.
					settings.TwitterSearch = "<a & 'b'>";
					settings.NotifyLicenseAvailability = false;

					LocalConfigurationStore reread = new LocalConfigurationStore(folder);
					Assert.False(reread.FirstTime);
					Assert.Equal(12, reread.AutoPlayInterval);
					Assert.Equal(new Rect(10, 20, 800, 600.5), reread.WindowSize);
					Assert.Equal("ValdaroPro", reread.LookAndFeel);
					Assert.Equal("<a & 'b'>", reread.TwitterSearch);
					Assert.False(reread.NotifyLicenseAvailability);
					// Never set, so it keeps its default of true after the other settings have
					// been written.
					Assert.True(reread.ShowInitialHelp);
				}
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = culture;
			}
		}

		[Fact]
		public void UnreadableConfigXmlGivesTheDefaults()
		{
			using (TempAppData folder = new TempAppData())
			{
				// A file that another writer holds for a moment is read once it is free.
				new LocalConfigurationStore(folder).AutoPlay = true;
				// FileShare.None locks the file until the thread closes it after 300 ms. AutoPlay
				// is still expected to be true, so reading must wait for the file instead of
				// falling back to defaults.
				FileStream held = File.Open(folder.File("config.xml"), FileMode.Open, FileAccess.ReadWrite, FileShare.None);
				new Thread(() => { Thread.Sleep(300); held.Close(); }).Start();
				Assert.True(new LocalConfigurationStore(folder).AutoPlay);

				// A truncated file, after which the store gives its defaults: AutoPlay false and
				// ScreenLockDefault true.
				File.WriteAllText(folder.File("config.xml"), "<Configuration><Setting><Name>AutoPlay");
				LocalConfigurationStore settings = new LocalConfigurationStore(folder);
				Assert.False(settings.AutoPlay);
				Assert.True(settings.ScreenLockDefault);
			}
		}

		[Fact]
		public void CredentialsAreKeptAndClearedWithTheirEvents()
		{
			using (TempAppData folder = new TempAppData())
			{
				CredentialStore credentials = new CredentialStore(new LocalConfigurationStore(folder));
				List<CredentialsChangedState> changes = new List<CredentialsChangedState>();
				int machineChanges = 0;
				// Subscribed before any change, so every event is counted.
				credentials.CredentialsChanged += (sender, e) => changes.Add(e.State);
				credentials.MachineIDChanged += (sender, e) => machineChanges++;
				Assert.False(credentials.IsRegistered);

				credentials.SetCredentials("user@example.com", "pass:word", "M1");
				// Same user and machine without a password. This still raises a Permanent change,
				// but no new machine event, so machineChanges stays at 1.
				credentials.SetCredentials("user@example.com", null, "M1");
				Assert.Equal("Permanent Permanent", string.Join(" ", changes));
				Assert.Equal(1, machineChanges);
				Assert.True(credentials.IsValid);
				// A user and machine make the credentials valid, but without a password they are
				// not authenticated.
				Assert.False(credentials.IsAuthenticated);

				credentials.SetCredentials("user@example.com", "pass:word", "M1");
				// A new store over the same folder. "pass:word" comes back unchanged, colon
				// included.
				CredentialStore reread = new CredentialStore(new LocalConfigurationStore(folder));
				Assert.Equal("user@example.com", reread.Username_Permanent);
				Assert.Equal("pass:word", reread.Password);
				Assert.Equal("M1", reread.UniqueMachineID);
				Assert.True(reread.IsRegistered && reread.IsAuthenticated && !reread.IsAnonymous);

				credentials.SetAnonymousCredentials("M2");
				Assert.True(credentials.IsAnonymous);
				Assert.False(credentials.IsValid);
				credentials.ClearCredentials();
				Assert.False(credentials.IsRegistered);
				// Three machine events: "M1" first, "M2" from the anonymous credentials, and then
				// clearing. Setting "M1" again raised none.
				Assert.Equal(3, machineChanges);
			}
		}

		[Fact]
		public void TemporaryCredentialsTakeThePlaceOfThePermanentOnes()
		{
			using (TempAppData folder = new TempAppData())
			{
				CredentialStore credentials = new CredentialStore(new LocalConfigurationStore(folder));
				credentials.SetCredentials("user@example.com", null, "M1");
				List<CredentialsChangedState> changes = new List<CredentialsChangedState>();
				credentials.CredentialsChanged += (sender, e) => changes.Add(e.State);
				// Any machine ID event fails the test, because temporary credentials must leave
				// the machine ID alone.
				credentials.MachineIDChanged += (sender, e) => Assert.Fail("machine ID changed");

				// The temporary pair replaces Username and Password and makes the store
				// authenticated. The _Permanent properties still show the stored user and its null
				// password.
				credentials.SetTemporaryCredentials("other@example.com", "secret");
				Assert.True(credentials.UsingTemporaryCredentials);
				Assert.Equal("other@example.com", credentials.Username);
				Assert.Equal("secret", credentials.Password);
				Assert.True(credentials.IsAuthenticated);
				Assert.Equal("user@example.com", credentials.Username_Permanent);
				Assert.Null(credentials.Password_Permanent);

				credentials.ClearTemporaryCredentials();
				Assert.Equal("user@example.com", credentials.Username);
				Assert.False(credentials.IsAuthenticated);
				// One Temporary change for setting and one for clearing, and no Permanent change.
				Assert.Equal("Temporary Temporary", string.Join(" ", changes));
			}
		}
	}
}
