/*
 * Takes a machine key in Connect and returns the version, subscriptions and features as DTO lists.
 */
using System.Collections.Generic;
using Valdaro.DTO;

namespace Valdaro.Interfaces
{
	public interface IFeatureStoreConnector
	{
		void Connect(string machineKey);
		string GetVersion();
		List<SubscriptionDTO> GetSubscriptions();
		List<FeatureDTO> GetFeatures();
	}
}
