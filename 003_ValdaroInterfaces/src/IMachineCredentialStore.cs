/*
 * Holds a settable domain machine id, plus a domain-client flag and a writability flag.
 */
namespace Valdaro.Interfaces
{
	public interface IMachineCredentialStore
	{
		bool IsDomainClient { get; }
		string DomainMachineID { get; set; }

		bool IsWritable { get; }
	}
}
