/*
 * Has no zero member, so a default value matches neither name.
 */
namespace Valdaro.Interfaces
{
	public enum CredentialsChangedState
	{
		Permanent = 1,
		Temporary = 2,
	}
}
