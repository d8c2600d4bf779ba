using System;
using System.Configuration;
using System.Threading;
using Microsoft.Win32;
using Xunit;

namespace Valdaro.Tests
{
	/// <summary>
	/// Starts the store stand-in at the address that app.config gives the program. Another test
	/// run on this machine may hold the port for a while, so starting is retried. The store
	/// connector's first use creates the program's registry key (ValdaroRegistry), which is removed
	/// again at the end when it was not there before.
	/// </summary>
	public sealed class StoreServerFixture : IDisposable
	{
		readonly bool hadRegistryKey = Registry.CurrentUser.OpenSubKey(@"Software\Valdaro") != null;

		public StoreServerFixture()
		{
			string url = ConfigurationManager.AppSettings["Valdaro.ValdaroStoreURL"];
			for (DateTime until = DateTime.Now.AddMinutes(3); ; Thread.Sleep(500))
			{
				Server = new StoreServer.Server(url);
				try
				{
					Server.Start();
					return;
				}
				catch (Exception) when (DateTime.Now < until)
				{
					Server.Dispose();
				}
			}
		}

		public StoreServer.Server Server { get; private set; }

		public void Dispose()
		{
			Server.Dispose();
			if (!hadRegistryKey)
				Registry.CurrentUser.DeleteSubKeyTree(@"Software\Valdaro", false);
		}
	}

	[CollectionDefinition("Store")]
	public class StoreCollection : ICollectionFixture<StoreServerFixture>
	{
	}
}
