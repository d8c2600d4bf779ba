/*
 * Runs LicenseHandler.ConvertToViewer and ConvertFromViewer against the credential store and
 * session manager that ObjectFactory hands out. Each conversion is checked through the registry
 * viewer flag, the machine's state on the store server, and RequestLicenseUpdates. The conversions
 * report through a completion callback, which Convert turns into a blocking call with a timeout. A
 * new account is registered with the store first. The finally block restores the saved credentials
 * and viewer flag because they belong to the running program, not to this test.
 */
using System;
using System.Threading;
using Valdaro.ApplicationFramework;
using Valdaro.Interfaces;
using Valdaro.Utils;
using Xunit;

namespace Valdaro.Tests
{
	/// <summary>
	/// Converting the program to the viewer and back through LicenseHandler, with the program's
	/// own credential store, against the store stand-in. The credentials and the viewer flag are
	/// put back afterwards.
	/// </summary>
	[Collection("Store")]
	public class LicenseHandlerTests
	{
		/// <summary>
		/// The "Store" collection fixture, injected by xUnit, which lets the test ask the server
		/// what it recorded for the machine.
		/// </summary>
		readonly StoreServerFixture store;

		public LicenseHandlerTests(StoreServerFixture store)
		{
			this.store = store;
		}

		/// <summary>
		/// Hands the conversion a callback that stores the result and signals the event. It then
		/// waits up to 20 seconds and fails if the callback never runs, so this works whether the
		/// callback comes on this thread or another.
		/// </summary>
		static LicenseHandlerResult Convert(Action<Action<LicenseHandlerResult>> conversion)
		{
			LicenseHandlerResult result = null;
			ManualResetEvent done = new ManualResetEvent(false);
			conversion(r => { result = r; done.Set(); });
			Assert.True(done.WaitOne(20000));
			return result;
		}

		[Fact]
		public void ConversionSwitchesTheViewerFlagTellsTheStoreAndAsksForALicence()
		{
			ICredentialStore credentials = ObjectFactory.CredentialStore();
			// Saved before anything changes, so finally can put them back.
			string user = credentials.Username_Permanent, password = credentials.Password_Permanent, machine = credentials.UniqueMachineID;
			bool wasViewer = ValdaroRegistry.IsViewer;
			// A new address on each run, so registration never collides with an account from an
			// earlier run against the same server.
			string email = Guid.NewGuid().ToString("N") + "@example.com", machineId;
			ObjectFactory.ValdaroStoreConnector().RegisterClient(email, "secret", null, null, out machineId);
			try
			{
				credentials.SetCredentials(email, "secret", machineId);
				// Cleared first, so the later check that it is true shows that the conversion
				// switched it on.
				ObjectFactory.SessionManager().RequestLicenseUpdates = false;

				Assert.True(Convert(LicenseHandler.ConvertToViewer).IsConversionSuccessful);
				Assert.True(ValdaroRegistry.IsViewer);
				Assert.True(store.Server.IsViewer(machineId));
				Assert.True(ObjectFactory.SessionManager().RequestLicenseUpdates);
				Assert.Equal(machineId, credentials.UniqueMachineID);

				Assert.True(Convert(LicenseHandler.ConvertFromViewer).IsConversionSuccessful);
				Assert.False(ValdaroRegistry.IsViewer);
				Assert.False(store.Server.IsViewer(machineId));

				// A refused registration leaves the copy as it was and says why.
				credentials.SetCredentials(email, "wrong", machineId);
				// Only the password differs from the successful conversion, so the refusal comes
				// from the credentials.
				LicenseHandlerResult refused = Convert(LicenseHandler.ConvertToViewer);
				Assert.False(refused.IsConversionSuccessful);
				Assert.Equal("Unknown email or password", refused.Message);
				Assert.False(ValdaroRegistry.IsViewer);
				Assert.False(store.Server.IsViewer(machineId));
			}
			finally
			{
				credentials.SetCredentials(user, password, machine);
				ValdaroRegistry.IsViewer = wasViewer;
				// Set back to false rather than to a saved value, since its earlier value was not
				// recorded.
				ObjectFactory.SessionManager().RequestLicenseUpdates = false;
			}
		}
	}
}
