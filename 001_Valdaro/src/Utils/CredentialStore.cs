using System;
using System.Text;
using Valdaro.Interfaces;

namespace Valdaro.Utils
{
    /// <summary>
    /// Keeps the permanent credentials in the local configuration store: the user name and
    /// password in its Credentials value, and the ID the store gave this machine in its MachineID
    /// value. Temporary credentials (a My Valdaro log-in) are kept in memory only; while they are
    /// set, Username and Password give them in place of the permanent pair.
    /// </summary>
    public class CredentialStore : ICredentialStore
    {
        private ILocalConfigurationStore _store;
        private object lockObject = new object();
        private string _temporaryUsername;
        private string _temporaryPassword;

        public CredentialStore(ILocalConfigurationStore store)
        {
            _store = store;
        }

        public string Username_Permanent
        {
            get { return ReadCredentials()[0]; }
        }

        public string Password_Permanent
        {
            get { return ReadCredentials()[1]; }
        }

        public string Username
        {
            get
            {
                lock (lockObject)
                {
                    return UsingTemporaryCredentials ? _temporaryUsername : Username_Permanent;
                }
            }
        }

        public string Password
        {
            get
            {
                lock (lockObject)
                {
                    return UsingTemporaryCredentials ? _temporaryPassword : Password_Permanent;
                }
            }
        }

        /// <summary>
        /// The store has registered this machine, with a user or anonymously.
        /// </summary>
        public bool IsRegistered
        {
            get { return !string.IsNullOrEmpty(UniqueMachineID); }
        }

        /// <summary>
        /// A user is known, so work can be done in that user's name.
        /// </summary>
        public bool IsValid
        {
            get { return !string.IsNullOrEmpty(Username); }
        }

        /// <summary>
        /// The user is known together with the password that proves it.
        /// </summary>
        public bool IsAuthenticated
        {
            get { return IsValid && !string.IsNullOrEmpty(Password); }
        }

        public bool IsAnonymous
        {
            get { return IsRegistered && string.IsNullOrEmpty(Username_Permanent); }
        }

        public string UniqueMachineID
        {
            get { return _store.MachineID; }
        }

        /// <summary>
        /// The password may be null, for a user registered by e-mail address alone.
        /// </summary>
        public void SetCredentials(string username, string password, string machineID)
        {
            bool machineIDChanged;
            lock (lockObject)
            {
                _store.Credentials = Encode(username) + ":" + Encode(password);
                machineIDChanged = UniqueMachineID != (machineID ?? "");
                if (machineIDChanged)
                {
                    _store.MachineID = machineID ?? "";
                }
            }

            OnCredentialsChanged(CredentialsChangedState.Permanent);
            if (machineIDChanged)
            {
                OnMachineIDChanged();
            }
        }

        public void SetCredentials(string username, string machineID)
        {
            SetCredentials(username, null, machineID);
        }

        public void SetAnonymousCredentials(string machineID)
        {
            SetCredentials(null, null, machineID);
        }

        public void ChangeUsername(string newUsername)
        {
            SetCredentials(newUsername, Password_Permanent, UniqueMachineID);
        }

        /// <summary>
        /// Forgets the user and the machine's registration.
        /// </summary>
        public void ClearCredentials()
        {
            SetCredentials(null, null, null);
        }

        public void SetTemporaryCredentials(string username, string password)
        {
            lock (lockObject)
            {
                _temporaryUsername = username;
                _temporaryPassword = password;
            }
            OnCredentialsChanged(CredentialsChangedState.Temporary);
        }

        public void ClearTemporaryCredentials()
        {
            SetTemporaryCredentials(null, null);
        }

        public bool UsingTemporaryCredentials
        {
            get { return !string.IsNullOrEmpty(_temporaryUsername); }
        }

        public event CredentialsChangedEventHandler CredentialsChanged;

        public event EventHandler MachineIDChanged;

        private void OnCredentialsChanged(CredentialsChangedState state)
        {
            if (CredentialsChanged != null)
            {
                CredentialsChanged(this, new CredentialsChangedEventArgs(state));
            }
        }

        private void OnMachineIDChanged()
        {
            if (MachineIDChanged != null)
            {
                MachineIDChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// The Credentials value is "user:password", each part Base64 of its UTF-8 text so that
        /// either may hold a ':'; a missing or empty part reads as null.
        /// </summary>
        private string[] ReadCredentials()
        {
            string[] parts = (_store.Credentials ?? "").Split(':');
            if (parts.Length != 2)
            {
                return new string[] { null, null };
            }
            return new string[] { Decode(parts[0]), Decode(parts[1]) };
        }

        private static string Encode(string value)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(value ?? ""));
        }

        private static string Decode(string value)
        {
            string result = Encoding.UTF8.GetString(Convert.FromBase64String(value));
            return result.Length == 0 ? null : result;
        }

        // Offline registration is no longer used: nothing calls these.
        [Obsolete]
        public OfflineRegistrationStatus OfflineStatus
        {
            get { return string.IsNullOrEmpty(_store.OfflineID) ? OfflineRegistrationStatus.None : OfflineRegistrationStatus.Pending; }
        }

        [Obsolete]
        public string OfflineKey
        {
            get { return _store.OfflineID; }
        }

        [Obsolete]
        public void SetOfflineConfirmed()
        {
            throw new NotSupportedException("Offline registration is no longer used");
        }
    }
}
