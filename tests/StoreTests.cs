/*
 * Runs the store connector from ObjectFactory against the server of the shared "Store" collection
 * fixture. The tests cover client registration with and without a password, duplicate sign-up,
 * machine registration by installation key, and the version check. Each test builds its own
 * connector. Two tests first seed the server, one by issuing an installation key and one by
 * publishing a release.
 */
using System;
using Valdaro.ApplicationFramework;
using Valdaro.Interfaces;
using Valdaro.Utils;
using Xunit;

namespace Valdaro.Tests
{
	/// <summary>
	/// Registration, machine registration and the update check through the store connector that
	/// ObjectFactory hands out, against the store stand-in.
	/// </summary>
	[Collection("Store")]
	public class StoreTests
	{
		readonly StoreServerFixture store;

		public StoreTests(StoreServerFixture store)
		{
			this.store = store;
		}

		/// <summary>
		/// The 32-hex-digit GUID makes each address new to the server, so every registration test
		/// starts from an unknown account.
		/// </summary>
		static string NewAddress()
		{
			return Guid.NewGuid().ToString("N") + "@example.com";
		}

		[Fact]
		public void NewAddressRegistersAndThenNeedsItsPassword()
		{
			IValdaroStoreConnector connector = ObjectFactory.ValdaroStoreConnector();
			string email = NewAddress(), machineId, again;

			Assert.Empty(connector.RegisterClient(email, "pa'ss word", null, null, out machineId));
			Assert.False(string.IsNullOrEmpty(machineId));

			// Once the address has a password, a null password with the known machine id needs
			// authentication and a wrong password is rejected. Only the right password returns the
			// original machine id.
			Assert.Throws<ValdaroStoreAuthenticationRequiredException>(() => connector.RegisterClient(email, null, null, machineId, out again));
			Assert.Throws<ValdaroStoreInvalidCredentialsException>(() => connector.RegisterClient(email, "wrong", null, machineId, out again));
			connector.RegisterClient(email, "pa'ss word", null, machineId, out again);
			Assert.Equal(machineId, again);

			// The licence wait window's check of a user who registered without the password.
			Assert.False(connector.VerifyUnauthenticatedClient(email, machineId));
		}

		[Fact]
		public void AddressWithoutPasswordAndAnonymousClientsRegister()
		{
			IValdaroStoreConnector connector = ObjectFactory.ValdaroStoreConnector();
			string email = NewAddress(), machineId, anonymousId;

			connector.RegisterClient(email, out machineId);
			Assert.True(connector.VerifyUnauthenticatedClient(email, machineId));

			// Signing up (Register in the main window) completes the account with its password.
			connector.RegisterClient(email, "secret12", "A Name", "555 0100", "Company", machineId, out machineId);
			Assert.False(connector.VerifyUnauthenticatedClient(email, machineId));

			// A null address registers an anonymous client, which gets a different machine id.
			// Checking a named address against that id throws invalid credentials instead of
			// returning false.
			Assert.Empty(connector.RegisterClient(null, out anonymousId));
			Assert.NotEqual(machineId, anonymousId);
			Assert.Throws<ValdaroStoreInvalidCredentialsException>(() => connector.VerifyUnauthenticatedClient(email, anonymousId));
		}

		[Fact]
		public void SigningUpAnAddressTwiceIsADuplicate()
		{
			IValdaroStoreConnector connector = ObjectFactory.ValdaroStoreConnector();
			string email = NewAddress(), machineId;

			connector.RegisterClient(email, "secret12", "A Name", "555 0100", "Company", null, out machineId);
			// The first sign-up passes a null machine id. Repeating it for the same address
			// throws, even when given the machine id the first call returned.
			Assert.Throws<ValdaroStoreDuplicateUserException>(() => connector.RegisterClient(email, "secret12", "A Name", "555 0100", "Company", machineId, out machineId));
		}

		[Fact]
		public void MachineRegistersOnlyWithAnIssuedKey()
		{
			IValdaroStoreConnector connector = ObjectFactory.ValdaroStoreConnector();
			string domainId, again;

			string key = store.Server.IssueInstallationKey();
			Assert.True(connector.RegisterMachine(key, out domainId));
			// Registering an already issued key again yields the same domain id, while a key the
			// server never issued throws.
			connector.RegisterMachine(key, out again);
			Assert.Equal(domainId, again);

			Assert.Throws<ValdaroStoreInvalidCredentialsException>(() => connector.RegisterMachine("unknown", out again));
		}

		[Fact]
		public void UpdateCheckOffersANewerReleaseOnly()
		{
			IValdaroStoreConnector connector = ObjectFactory.ValdaroStoreConnector();
			string machineId, url;
			long size;
			connector.RegisterClient(null, out machineId);
			store.Server.PublishRelease(200030004, store.Server.BaseUrl + "/Updates/ValdaroSetup.msi", 1234);

			// The published release is 200030004, so the lower 200030003 is offered its URL and
			// size, while an equal version is not.
			Assert.True(connector.CheckVersion(machineId, 200030003, out url, out size));
			Assert.Equal(store.Server.BaseUrl + "/Updates/ValdaroSetup.msi", url);
			Assert.Equal(1234, size);
			Assert.False(connector.CheckVersion(machineId, 200030004, out url, out size));
		}
	}
}
