/*
 * Numbering starts at one, so a default value matches no named status.
 */
namespace Valdaro.Interfaces
{
	public enum OfflineRegistrationStatus
	{
		None = 1,
		Pending = 2,
		Confirmed = 3
	}
}
