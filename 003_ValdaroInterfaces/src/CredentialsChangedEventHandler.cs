/*
 * Sender-and-args callback type for the ICredentialStore.CredentialsChanged event.
 */
namespace Valdaro.Interfaces
{
	public delegate void CredentialsChangedEventHandler(object sender, CredentialsChangedEventArgs e);
}
