using System;
using System.Collections.Generic;
using System.Reflection;
using Valdaro.DTO;
using Valdaro.Interfaces;

namespace Valdaro.Utils
{
    /// <summary>
    /// Gives the program's version. The features now come from the licence (LicenseManager), so
    /// the older feature store queries are not served.
    /// </summary>
    public class FeatureStoreConnector : IFeatureStoreConnector
    {
        /// <summary>
        /// The version of the program that runs (of this library when there is no entry assembly),
        /// as "a.b.c.d".
        /// </summary>
        public string GetVersion()
        {
            Assembly program = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            return program.GetName().Version.ToString();
        }

        public void Connect(string machineKey)
        {
            throw new NotSupportedException("Features come from the licence");
        }

        public List<SubscriptionDTO> GetSubscriptions()
        {
            throw new NotSupportedException("Features come from the licence");
        }

        public List<FeatureDTO> GetFeatures()
        {
            throw new NotSupportedException("Features come from the licence");
        }
    }
}
