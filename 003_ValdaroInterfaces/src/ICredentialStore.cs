/*
 * Declares a credential store that keeps a permanent username and password next to the current
 * pair. It has setters for full, username-only, anonymous and temporary credentials, each tied to
 * a machine id where one is passed. CredentialsChanged reports through CredentialsChangedState
 * whether the permanent or the temporary set changed.
 */
using System;

namespace Valdaro.Interfaces
{
	public interface ICredentialStore
	{
		string Username_Permanent { get; }
		string Password_Permanent { get; }

		string Username { get; }
		string Password { get; }

		bool IsRegistered { get; }
		bool IsValid { get; }
		bool IsAuthenticated { get; }
		bool IsAnonymous { get; }

		void SetCredentials(string username, string password, string machineID);
		void SetCredentials(string username, string machineID);
		void SetAnonymousCredentials(string machineID);
		void ChangeUsername(string newUsername);
		void ClearCredentials();

		void SetTemporaryCredentials(string username, string password);
		void ClearTemporaryCredentials();
		bool UsingTemporaryCredentials { get; }

		event CredentialsChangedEventHandler CredentialsChanged;
		/// <summary>
		/// Machine id changes get their own plain EventHandler, separate from CredentialsChanged.
		/// </summary>
		event System.EventHandler MachineIDChanged;

		string UniqueMachineID { get; }

		// obsolete methods
		[Obsolete]
		OfflineRegistrationStatus OfflineStatus { get; }
		[Obsolete]
		string OfflineKey { get; }
		[Obsolete]
		void SetOfflineConfirmed();
	}
}
