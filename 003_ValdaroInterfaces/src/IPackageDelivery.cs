/*
 * Exposes a package as raw bytes, with a nullable error code, a message and a change event.
 */
using System;

namespace Valdaro.Interfaces
{
	public interface IPackageDelivery
	{
		byte[] Package { get; }
		Nullable<int> PackageErrorCode { get; }
		String PackageErrorMessage { get; }

		event EventHandler PackageChanged;
	}
}
