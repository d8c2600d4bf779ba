/*
 * Reports the version as both a string and an int, refreshes features and exposes validity flags,
 * lists products, and answers HasFeature for one ConfigurationFeatures member.
 */
using System;
using System.Collections.Generic;

namespace Valdaro.Interfaces
{
	public interface ISystemConfigurator
	{
		string GetVersion();
		int GetVersionNumber();

		void RefreshFeatures();
		bool IsFeaturesValid { get; }
		bool IsFeaturesUnavailable { get; }

		IList<IProductInformation> GetProducts();

		bool HasFeature(ConfigurationFeatures feature);
		bool IsTrial { get; }

		event EventHandler FeaturesChanged;
	}
}
