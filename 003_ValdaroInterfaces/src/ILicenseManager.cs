/*
 * Exposes untyped license information, an error flag and a change event.
 */
using System;

namespace Valdaro.Interfaces
{
	public interface ILicenseManager
	{
		object LicenseInformation { get; }
		bool LicenseError { get; }

		event EventHandler LicenseInformationChanged;
	}
}
