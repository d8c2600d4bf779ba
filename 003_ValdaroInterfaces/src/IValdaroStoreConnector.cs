/*
 * Declares store calls keyed by e-mail and machine id. Each RegisterClient overload returns a
 * ConfigurationFeatures list and passes a machine id back through an out parameter. GetInfo
 * returns the same list type for an existing machine id.
 */
using System.Collections.Generic;

namespace Valdaro.Interfaces
{
	public interface IValdaroStoreConnector
	{
		IList<ConfigurationFeatures> RegisterClient(string email, out string machineId);
		IList<ConfigurationFeatures> RegisterClient(string email, string password, out string machineId);
		IList<ConfigurationFeatures> RegisterClient(string email, string password, string name, out string machineId);
		IList<ConfigurationFeatures> RegisterClient(string email, string password, string name, string currentMachineId, out string machineId);
		IList<ConfigurationFeatures> RegisterClient(string email, string password, string name, string telephone, string company, string currentMachineId, out string machineId);
		bool RegisterMachine(string installationKey, out string domainMachineId);
		IList<ConfigurationFeatures> GetInfo(string machineId);
		IList<IProductInformation> GetProductInfo(string machineId);
		string GetRegisteredEMail(string machineId);
		bool VerifyUnauthenticatedClient(string email, string machineId);
		void DeregisterClient(string email, string password, string machineId);
		string GetPrivateURL(string email, string password, string subURL);
		/// <summary>
		/// Takes the version as an int, the form ISystemConfigurator.GetVersionNumber returns, and
		/// gives back an update URL and a long size.
		/// </summary>
		bool CheckVersion(string machineID, int currentVersion, out string updateURL, out long size);
	}
}
