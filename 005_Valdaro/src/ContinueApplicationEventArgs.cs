/*
 * Carries the feature list returned by a successful client registration to
 * ContinueApplicationEvent listeners.
 */
using Valdaro.Interfaces;
using System.Collections.Generic;

namespace Valdaro
{
    public class ContinueApplicationEventArgs
    {
        public ContinueApplicationEventArgs(IList<ConfigurationFeatures> features)
        {
            this.Features = features;
        }

        public IList<ConfigurationFeatures> Features
        {
            get;
            private set;
        }
    }
}
