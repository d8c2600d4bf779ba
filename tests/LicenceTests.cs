/*
 * Checks how LicenseManager behaves over a licence file in a temporary folder when the session is
 * refused, and when the file alone is loaded. Each test registers a machine anonymously with the
 * store connector, writes licence.xml, and then builds SessionManager and LicenseManager over the
 * same credential store and folder. The session has to exist first because the licence manager
 * takes it in its constructor. The first test starts the session and waits for
 * LicenseInformationChanged. The second checks only what the constructor loads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using DalsaZo.Licensing;
using Valdaro.ApplicationFramework;
using Valdaro.Utils;
using Xunit;

namespace Valdaro.Tests
{
	/// <summary>
	/// The session and licence services joined as ObjectFactory joins them, over a test folder in
	/// place of the application data folder, against the store stand-in (which grants no licence).
	/// </summary>
	[Collection("Store")]
	public class LicenceTests
	{
		/// <summary>
		/// Gets a fresh machine ID from the store connector and saves it as anonymous credentials
		/// in a store whose config lives in the test folder, so the session has a machine to
		/// report.
		/// </summary>
		static CredentialStore RegisteredMachine(TempAppData folder)
		{
			string machineId;
			ObjectFactory.ValdaroStoreConnector().RegisterClient(null, out machineId);
			CredentialStore credentials = new CredentialStore(new LocalConfigurationStore(folder));
			credentials.SetAnonymousCredentials(machineId);
			return credentials;
		}

		/// <summary>
		/// Writes a licence with one Desktop product and one PlanningEnabled feature, using the
		/// licence type's own Write. The assertions show the manager takes no licence from this
		/// file.
		/// </summary>
		static void WriteLicence(string path)
		{
			LicenseManager.LicenseInformationInst licence = new LicenseManager.LicenseInformationInst();
			licence.Products.Add(new Product("Valdaro", "Desktop", false, null, Product.ProductTypeEnum.Individual));
			licence.Features.Add(new Feature("PlanningEnabled", null, Feature.FeatureTypeEnum.Owner));
			using (Stream file = File.Create(path))
				licence.Write(file);
		}

		[Fact]
		public void RefusedSessionLeavesTheLicenceManagerWithAnErrorAndNoLicence()
		{
			using (TempAppData folder = new TempAppData())
			{
				CredentialStore credentials = RegisteredMachine(folder);
				WriteLicence(folder.File("license.xml"));
				SessionManager session = new SessionManager(credentials, ObjectFactory.Trace());
				LicenseManager licenses = new LicenseManager(session, credentials, folder);
				// Constructing the manager over the written file gives neither a licence nor an
				// error before the session runs.
				Assert.Null(licenses.LicenseInformation);
				Assert.False(licenses.LicenseError);

				// Subscribed before Start, so a change raised quickly on another thread still sets
				// the event.
				ManualResetEvent changed = new ManualResetEvent(false);
				licenses.LicenseInformationChanged += (sender, e) => changed.Set();
				session.Start();

				// Fails after 20 seconds rather than hanging if no change is announced.
				Assert.True(changed.WaitOne(20000));
				Assert.True(licenses.LicenseError);
				Assert.Null(licenses.LicenseInformation);
				Assert.Equal(6, session.PackageErrorCode);
				// The file goes just after the change is announced.
				Assert.True(SpinWait.SpinUntil(() => !File.Exists(folder.File("license.xml")), 5000));
				// Ended inside the using block, so the session stops before the temporary folder
				// is disposed.
				session.End();
			}
		}

		[Fact]
		public void LicenceFileThatDoesNotVerifyIsRefused()
		{
			using (TempAppData folder = new TempAppData())
			{
				CredentialStore credentials = RegisteredMachine(folder);
				string path = folder.File("license.xml");
				WriteLicence(path);

				LicenseManager licenses = new LicenseManager(new SessionManager(credentials, ObjectFactory.Trace()), credentials, folder);
				Assert.Null(licenses.LicenseInformation);
				Assert.False(licenses.LicenseError);
			}
		}
	}
}
