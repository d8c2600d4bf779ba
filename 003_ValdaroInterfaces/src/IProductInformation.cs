/*
 * Describes one product; the nullable Expiration sits alongside the WillExpire and IsTrial flags.
 */
using System;

namespace Valdaro.Interfaces
{
	public interface IProductInformation
	{
		string Name { get; }
		string Description { get; }
		Nullable<DateTime> Expiration { get; }
		bool WillExpire { get; }
		bool IsTrial { get; }
	}
}
