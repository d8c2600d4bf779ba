/*
 * Exception with one fixed message that the feature store is not yet available.
 */
using System;

namespace Valdaro.Interfaces
{
	public class FeatureStorePendingException : Exception
	{
		public FeatureStorePendingException()
			:
			base("Feature store is not yet available")
		{
		}
	}
}
