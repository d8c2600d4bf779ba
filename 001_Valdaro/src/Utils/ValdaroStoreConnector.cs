/*
 * Talks to the store web service with HTTP GET requests that carry their parameters in the query
 * string, and turns each reply into results or typed ValdaroStoreException errors. Each request
 * builds its URL on the base from FPConfiguration.ValdaroStoreURL and sends it through
 * MakeStoreRequest, which parses the body into a ClientReturn. The caller then switches on
 * ReturnStatus and, on success, reads numbered values from the reply. Register and info replies
 * feed GetFeatures and GetProducts, which split pipe-delimited text into features and product
 * records. The injected machine credential store only adds a domain machine id to client
 * registration.
 */
using System;
using System.Collections.Generic;
using Valdaro.Interfaces;
using System.Net;
using System.IO;

using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Valdaro.Utils
{
    public class ValdaroStoreConnector : IValdaroStoreConnector
    {
        /// <summary>
        /// Consulted only in RegisterClient, to decide whether to send the domain machine id.
        /// </summary>
        private IMachineCredentialStore _MachineCredentialStore;

        public ValdaroStoreConnector(IMachineCredentialStore machineCredentialStore)
        {
            _MachineCredentialStore = machineCredentialStore;
        }
        /// <summary>
        /// Each shorter RegisterClient overload fills in the missing arguments and forwards to the
        /// next one. Password and name become empty strings, and the current machine id, telephone
        /// and company become null, ending in the seven-argument version.
        /// </summary>
        public IList<ConfigurationFeatures> RegisterClient(string email, out string machineId)
        {
            return RegisterClient(email, string.Empty, string.Empty, out machineId);
        }

        public IList<ConfigurationFeatures> RegisterClient(string email, string password, out string machineId)
        {
            return RegisterClient(email, password, string.Empty, out machineId);
        }

        public IList<ConfigurationFeatures> RegisterClient(string email, string password, string name, out string machineId)
        {
            return RegisterClient(email, password, name, null, out machineId);
        }

        public IList<ConfigurationFeatures> RegisterClient(string email, string password, string name, string currentMachineId, out string machineId)
        {
            return RegisterClient(email, password, name, null, null, currentMachineId, out machineId);
        }

        /// <summary>
        /// Registers this client with the store and returns the enabled features, and on success
        /// machineId gets the id from reply value 2. Every non-zero status throws, so machineId is
        /// assigned only on the path that returns.
        /// </summary>
        public IList<ConfigurationFeatures> RegisterClient(string email, string password, string name, string telephone, string company, string currentMachineId, out string machineId)
        {
            StringBuilder targetURL = new StringBuilder();
            targetURL.Append(FPConfiguration.ValdaroStoreURL());
            targetURL.Append("/Client/RegisterClient");

            // A null or empty email makes an anonymous registration, and any password is then left
            // out of the URL. Later parameters all start with & because one of these two branches
            // always opens the query string.
            if (string.IsNullOrEmpty(email))
            {
                targetURL.Append("?anonymous=true");
            }
            else
            {
                // User-supplied values are URL-encoded so that characters such as & or = cannot
                // split the query string.
                targetURL.Append("?email=").Append(HttpUtility.UrlEncode(email));
                if (!string.IsNullOrEmpty(password))
                    targetURL.Append("&password=").Append(HttpUtility.UrlEncode(password));
            }

            if (!string.IsNullOrEmpty(currentMachineId))
                targetURL.Append("&machineid=").Append(currentMachineId);

            if (_MachineCredentialStore.IsDomainClient)
            {
                targetURL.Append("&domainmachineid=").Append(_MachineCredentialStore.DomainMachineID);
            }

            if (!string.IsNullOrEmpty(name))
                targetURL.Append("&name=").Append(HttpUtility.UrlEncode(name));

            if (!string.IsNullOrEmpty(telephone))
                targetURL.Append("&telephone=").Append(HttpUtility.UrlEncode(telephone));

            if (!string.IsNullOrEmpty(company))
                targetURL.Append("&company=").Append(HttpUtility.UrlEncode(company));

            // Sends DOMAIN\MACHINE when the user's domain differs from the machine name (compared
            // ignoring case), and otherwise just the machine name. Domain CORP and machine PC1
            // give CORP\PC1, sent encoded as CORP%5cPC1, while a local account whose domain equals
            // PC1 sends PC1.
            if (!string.IsNullOrEmpty(Environment.UserDomainName) && Environment.UserDomainName.ToLower() != Environment.MachineName.ToLower())
            {
                targetURL.Append("&clientMachineName=").Append(HttpUtility.UrlEncode(Environment.UserDomainName + @"\" + Environment.MachineName));
            }
            else
            {
                targetURL.Append("&clientMachineName=").Append(HttpUtility.UrlEncode(Environment.MachineName));
            }
            targetURL.Append("&clientUserName=").Append(HttpUtility.UrlEncode(Environment.UserName));
            // The trial product type and the viewer flag come from ValdaroRegistry and are added
            // only when set.
            string trialProduct = ValdaroRegistry.TrialProductType;
            if (!string.IsNullOrEmpty(trialProduct))
                targetURL.Append("&trialProduct=").Append(HttpUtility.UrlEncode(trialProduct));

            if (ValdaroRegistry.IsViewer)
                targetURL.Append("&isViewer=true");

            try
            {
                // Status 0 succeeds, and each of 1 to 8 and 10 to 13 throws its own exception.
                // Status 5 passes the server's message text through to the user, while 9 and any
                // unlisted value fall to the generic failure.
                ClientReturn returnCodes = MakeStoreRequest(targetURL.ToString());
                switch (returnCodes.ReturnStatus)
                {
                    case 0:
                        machineId = returnCodes.GetStringValue(2);
                        return GetFeatures(returnCodes);
                    case 1:
                        throw new ValdaroStoreInvalidCredentialsException();
                    case 2:
                        throw new ValdaroStoreUnregisteredUserException();
                    case 3:
                        throw new ValdaroStoreTooManyClientsException();
                    case 4:
                        throw new ValdaroStoreException("Could not register client at this time");
                    case 5:
                        // Message is formatted as an information text for the user
                        throw new ValdaroStoreException(returnCodes.Message);
                    case 6:
                        throw new ValdaroStoreNoLicenseException();
                    case 7:
                        throw new ValdaroStoreDuplicateUserException();
                    case 8:
                        throw new ValdaroStoreRegisterException();
                    case 10:
                        throw new ValdaroStoreAuthenticationRequiredException();
                    // Statuses 11, 12 and 13 all raise the same exception type, so callers cannot
                    // tell them apart by type.
                    case 11:
                        // machine not whitelisted return with instructions to contact IT
                        throw new ValdaroStoreSiteLicenseException();
                    case 12:
                        // client user account not registered to matching machine range
                        throw new ValdaroStoreSiteLicenseException();
                    case 13:
                        // user has surpassed the number of free trials for the product
                        throw new ValdaroStoreSiteLicenseException();
                    default:
                        throw new ValdaroStoreException("Could not register client at this time");
                }
            }
            catch (FormatException wx)
            {
                // A FormatException raised while requesting or interpreting the reply is reported
                // as an unexpected server response.
                throw new ValdaroStoreException("Unexpected response from Valdaro server", wx);
            }
            catch (ValdaroStoreException)
            {
                // Rethrows the specific store exceptions from the switch unchanged. Without this
                // clause the general catch below would wrap them and hide their type.
                throw;
            }
            catch (Exception ex)
            {
                // Any other failure, such as a WebException from the request, is traced with the
                // password masked in the logged URL and then wrapped as a connection error.
                ValdaroTrace.Instance.TraceCritical(ex.GetType().Name);
                ValdaroTrace.Instance.TraceCritical(ex.Message + ":" + ex.StackTrace);
                ValdaroTrace.Instance.TraceError("RegisterURL=" + MaskPassword(targetURL.ToString(), password));
                throw new ValdaroStoreException("Unable to connect to Valdaro server", ex);
            }
        }

        /// <summary>
        /// Removes a client registration, and always sends email, password and machine id, even
        /// when empty. Statuses 1 and 4 both mean bad credentials, 9 means an unknown client, and
        /// any other non-zero value is a generic failure.
        /// </summary>
        public void DeregisterClient(string email, string password, string machineId)
        {
            StringBuilder targetURL = new StringBuilder();
            targetURL.Append(FPConfiguration.ValdaroStoreURL()).Append("/Client/DeregisterClient");

            targetURL.Append("?email=").Append(HttpUtility.UrlEncode(email));
            targetURL.Append("&password=").Append(HttpUtility.UrlEncode(password));
            targetURL.Append("&machineId=").Append(HttpUtility.UrlEncode(machineId));

            try
            {
                ClientReturn returnCodes = MakeStoreRequest(targetURL.ToString());
                switch (returnCodes.ReturnStatus)
                {
                    case 0:
                        return;
                    case 1:
                    case 4:
                        throw new ValdaroStoreInvalidCredentialsException();
                    case 9:
                        throw new ValdaroStoreException("Unknown client");
                    default:
                        throw new ValdaroStoreException("Could not deregister client at this time");
                }
            }
            catch (FormatException wx)
            {
                throw new ValdaroStoreException("Unexpected response from Valdaro server", wx);
            }
            catch (ValdaroStoreException)
            {
                throw;
            }
            catch (Exception ex)
            {
                ValdaroTrace.Instance.TraceCritical(ex.GetType().Name);
                ValdaroTrace.Instance.TraceCritical(ex.Message + ":" + ex.StackTrace);
                ValdaroTrace.Instance.TraceError("DeregisterURL=" + MaskPassword(targetURL.ToString(), password));
                throw new ValdaroStoreException("Unable to connect to Valdaro server", ex);
            }
        }

        /// <summary>
        /// Hides the password in a URL before it is logged by replacing the exact encoded form that
        /// was appended. For password a&amp;b, the text &amp;password=a%26b becomes
        /// &amp;password=***. With no password the URL comes back unchanged.
        /// </summary>
        private static string MaskPassword(string url, string password)
        {
            if (string.IsNullOrEmpty(password))
                return url;
            return url.Replace("&password=" + HttpUtility.UrlEncode(password), "&password=***");
        }

        /// <summary>
        /// Registers the machine with an installation key and returns the domain machine id from
        /// reply value 2. It only ever returns true: statuses 1 and 3 and every unlisted value
        /// throw a generic error, while 4 and 5 throw invalid credentials.
        /// </summary>
        public bool RegisterMachine(string installationKey, out string domainMachineId)
        {
            StringBuilder targetURL = new StringBuilder();
            targetURL.Append(FPConfiguration.ValdaroStoreURL());
            targetURL.Append("/Client/RegisterMachine");

            targetURL.Append("?installationKey=").Append(installationKey);

            if (!string.IsNullOrEmpty(Environment.UserDomainName) && Environment.UserDomainName.ToLower() != Environment.MachineName.ToLower())
            {
                targetURL.Append("&clientMachineName=").Append(HttpUtility.UrlEncode(Environment.UserDomainName + @"\" + Environment.MachineName));
            }
            else
            {
                targetURL.Append("&clientMachineName=").Append(HttpUtility.UrlEncode(Environment.MachineName));
            }

            try
            {
                ClientReturn returnCodes = MakeStoreRequest(targetURL.ToString());
                switch (returnCodes.ReturnStatus)
                {
                    case 0:
                        domainMachineId = returnCodes.GetStringValue(2);
                        return true;
                    case 1:
                    case 3:
                    default:
                        throw new ValdaroStoreException("Could not register machine at this time");
                    case 4:
                    case 5:
                        throw new ValdaroStoreInvalidCredentialsException();
                }
            }
            catch (FormatException wx)
            {
                throw new ValdaroStoreException("Unexpected response from Valdaro server", wx);
            }
            catch (ValdaroStoreException)
            {
                throw;
            }
            catch (Exception ex)
            {
                ValdaroTrace.Instance.TraceCritical(ex.GetType().Name);
                ValdaroTrace.Instance.TraceCritical(ex.Message + ":" + ex.StackTrace);
                ValdaroTrace.Instance.TraceError("RegisterURL=" + targetURL.ToString());
                throw new ValdaroStoreException("Unable to connect to Valdaro server", ex);
            }
        }

        /// <summary>
        /// Fetches client info by machine id alone, and status 55 means the client is not
        /// registered. Unlike the register methods, connection failures here are wrapped without
        /// being traced.
        /// </summary>
        private ClientReturn GetClientInfoFromServer(string machineId)
        {
            StringBuilder targetURL = new StringBuilder();
            targetURL.Append(FPConfiguration.ValdaroStoreURL()).Append("/Client/GetInfo");

            targetURL.Append("?machineid=").Append(HttpUtility.UrlEncode(machineId));
            try
            {
                ClientReturn returnCodes = MakeStoreRequest(targetURL.ToString());
                switch (returnCodes.ReturnStatus)
                {
                    case 0:
                        return returnCodes;
                    case 55:
                        throw new ValdaroStoreException("Unregistered client");

                    default:
                        throw new ValdaroStoreException("Could not get information at this time");
                }
            }
            catch (FormatException wx)
            {
                throw new ValdaroStoreException("Unexpected response from Valdaro server", wx);
            }
            catch (ValdaroStoreException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new ValdaroStoreException("Unable to connect to Valdaro server", ex);
            }
        }

        /// <summary>
        /// Authenticated form of the info request, where the password is optional. Status 10
        /// signals that the account needs one, and VerifyUnauthenticatedClient relies on that.
        /// </summary>
        private ClientReturn GetClientInfoFromServer(string email, string password, string machineId)
        {
            StringBuilder targetURL = new StringBuilder();
            targetURL.Append(FPConfiguration.ValdaroStoreURL()).Append("/Client/GetInfoAuthenticated");

            targetURL.Append("?machineid=").Append(HttpUtility.UrlEncode(machineId));
            targetURL.Append("&email=").Append(HttpUtility.UrlEncode(email));
            if (!string.IsNullOrEmpty(password))
                targetURL.Append("&password=").Append(HttpUtility.UrlEncode(password));
            try
            {
                ClientReturn returnCodes = MakeStoreRequest(targetURL.ToString());
                switch (returnCodes.ReturnStatus)
                {
                    case 0:
                        return returnCodes;
                    case 1:
                        throw new ValdaroStoreInvalidCredentialsException();
                    case 4:
                        throw new ValdaroStoreException("Server error");
                    case 10:
                        throw new ValdaroStoreAuthenticationRequiredException();
                    case 55:
                        throw new ValdaroStoreException("Unregistered client");
                    default:
                        throw new ValdaroStoreException("Could not get information at this time");
                }
            }
            catch (FormatException wx)
            {
                throw new ValdaroStoreException("Unexpected response from Valdaro server", wx);
            }
            catch (ValdaroStoreException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new ValdaroStoreException("Unable to connect to Valdaro server", ex);
            }
        }

        /// <summary>
        /// GetInfo, GetProductInfo and GetRegisteredEMail each send their own info request and read
        /// a different value of the reply: 1 holds the features, 0 the products and 2 the email.
        /// </summary>
        public IList<ConfigurationFeatures> GetInfo(string machineId)
        {
            ClientReturn returnCodes = GetClientInfoFromServer(machineId);
        
            return GetFeatures(returnCodes);

        }
   
        public IList<IProductInformation> GetProductInfo(string machineId)
        {
            ClientReturn returnCodes = GetClientInfoFromServer(machineId);

            return GetProducts(returnCodes);
        }

        public string GetRegisteredEMail(string machineId)
        {
            ClientReturn returnCodes = GetClientInfoFromServer(machineId);
            string result = returnCodes.GetStringValue(2);
            return result;
        }

        /// <summary>
        /// One product from the info reply, read-only after construction.
        /// </summary>
        private class ProductInformation : IProductInformation
        {
            internal ProductInformation(string name, string description, string date)
            {
                Name = name;
                Description = description;
                
                // Expiration stays null when the date is empty or DateTime.TryParse rejects it
                // under the current culture, so WillExpire is false for such products.
                if (!string.IsNullOrEmpty(date))
                {
                    DateTime dt;
                    if (DateTime.TryParse(date, out dt))
                    {
                        Expiration = dt;
                    }
                    else
                    {
                        Expiration = null;
                    }
                }
                else
                {
                    Expiration = null;
                }

                // Marks a product as a trial when its name contains trial in any letter case, for
                // example Pro TRIAL.
                IsTrial = Name.ToLowerInvariant().Contains("trial");
            }
            public string Name { get; private set; }

            public string Description { get; private set; }

            public DateTime? Expiration { get; private set; }

            public bool WillExpire
            {
                get
                {
                    return Expiration.HasValue;
                }
            }

            public bool IsTrial { get; private set; }
        }

        /// <summary>
        /// Returns true when the store answers status 0 with no password sent, and false only for
        /// status 10. Any other failure propagates as an exception.
        /// </summary>
        public bool VerifyUnauthenticatedClient(string email, string machineId)
        {
            try
            {
                ClientReturn returnCodes = GetClientInfoFromServer(email, null, machineId);
                return true;
            }
            catch (ValdaroStoreAuthenticationRequiredException)
            {
                return false;
            }
        }

        /// <summary>
        /// Without both an email and a password no request is made, and subURL is appended directly
        /// to the store base URL, so /Account gives the base followed by /Account.
        /// </summary>
        public string GetPrivateURL(string email, string password, string subURL)
        {
            if (string.IsNullOrEmpty(email)|| string.IsNullOrEmpty(password))
            {
                return string.Format("{0}{1}", FPConfiguration.ValdaroStoreURL(), subURL);
            }
            StringBuilder targetURL = new StringBuilder();
            targetURL.Append(FPConfiguration.ValdaroStoreURL()).Append("/Client/GetRedirectURL");

            targetURL.Append("?email=").Append(HttpUtility.UrlEncode(email));
            targetURL.Append("&password=").Append(HttpUtility.UrlEncode(password));
            targetURL.Append("&requestedUri=").Append(HttpUtility.UrlEncode(subURL));

            try
            {
                // On status 0, reply value 0 is the redirect URL. Status 1 returns null instead of
                // throwing, so callers have to handle a null result.
                ClientReturn returnCodes = MakeStoreRequest(targetURL.ToString());
                switch (returnCodes.ReturnStatus)
                {
                    case 0:
                        return returnCodes.GetStringValue(0);
                    case 1:
                        return null;
                    default:
                        throw new ValdaroStoreException("Could not get information at this time");
                }
            }
            catch (FormatException wx)
            {
                throw new ValdaroStoreException("Unexpected response from Valdaro server", wx);
            }
            catch (ValdaroStoreException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new ValdaroStoreException("Unable to connect to Valdaro server", ex);
            }
        }

        /// <summary>
        /// Asks the store whether a build newer than currentVersion exists. It returns true only on
        /// status 1, with updateURL taken from value 0 and size from value 1 when present. Status 0
        /// and any other status return false with the empty defaults rather than an error.
        /// </summary>
        public bool CheckVersion(string machineID, int currentVersion, out string updateURL, out long size)
        {
            if (string.IsNullOrEmpty(machineID))
                throw new ArgumentException("machineID is null or empty.", "machineID");
            if (currentVersion <= 0)
                throw new ArgumentException("currentVersion is <= 0", "currentVersion");

            // The outputs are set before any request so that they hold defined values on every
            // false return.
            updateURL = string.Empty;
            size = 0;

            StringBuilder targetURL = new StringBuilder();
            targetURL.Append(FPConfiguration.ValdaroStoreURL()).Append("/Client/CheckVersion");
            targetURL.Append("?machineID=").Append(HttpUtility.UrlEncode(machineID));
            targetURL.Append("&version=").Append(currentVersion);

            // The framework version is optional, and any failure while reading it, including a
            // missing registry key, just leaves the parameter out.
            try
            {
                string frameworkVersion = SystemInfo.FrameworkVersion;
                targetURL.Append("&frameworkVersion=").Append(frameworkVersion);
            }
            catch (Exception)
            {
                // we're just going to ignore it if this doesn't work. It's not a big deal, but we'll lose
                // potentially one data point on framework versions.
            }

            try
            {
                ClientReturn returnCodes = MakeStoreRequest(targetURL.ToString());
                switch (returnCodes.ReturnStatus)
                {
                    case 0:
                        return false;
                    case 1:
                        updateURL = returnCodes.GetStringValue(0);
                        if( returnCodes.GetIntValue(1) != null)
                            size = returnCodes.GetIntValue(1).Value;
                        return true;

                    default:
                        return false;
                }

            }
            catch (FormatException wx)
            {
                throw new ValdaroStoreException("Unexpected response from Valdaro server", wx);
            }
            catch (ValdaroStoreException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new ValdaroStoreException("Unable to connect to Valdaro server", ex);
            }
        }

        /// <summary>
        /// Sends one GET request, giving the proxy the default credentials, and reads the whole
        /// response body into a ClientReturn. It does no status checking of its own, so web and
        /// parsing errors reach the calling method's catch clauses.
        /// </summary>
        private ClientReturn MakeStoreRequest(string targetURL)
        {
            HttpWebRequest httpRequest = (HttpWebRequest)HttpWebRequest.Create(targetURL);
            httpRequest.Method = "GET";
            httpRequest.Proxy.Credentials = CredentialCache.DefaultCredentials;

            HttpWebResponse httpResponse = (HttpWebResponse)httpRequest.GetResponse();

            string responseStr;
            using (StreamReader httpResponseStreamReader = new StreamReader(httpResponse.GetResponseStream()))
            {
                responseStr = httpResponseStreamReader.ReadToEnd();
                httpResponseStreamReader.Close();
            }

            ClientReturn returnCodes = new ClientReturn(responseStr);
            return returnCodes;
        }

        /// <summary>
        /// Reads reply value 1 as entries separated by ||, with fields separated by |. Only entries
        /// with exactly two fields count, and their first field is parsed as a
        /// ConfigurationFeatures name ignoring case. For A|1||B|0||C, the entries A|1 and B|0 are
        /// parsed and C is dropped. Names that fail to parse throw ArgumentException and are
        /// skipped, while numeric text is accepted by Enum.Parse.
        /// </summary>
        private IList<ConfigurationFeatures> GetFeatures(ClientReturn result)
        {
            List<ConfigurationFeatures> features = new List<ConfigurationFeatures>();
            if (!string.IsNullOrEmpty(result.GetStringValue(1)))
            {
                string[] featureInfo = result.GetStringValue(1).Split(new string[] { "||" }, StringSplitOptions.None);
                foreach (string f in featureInfo)
                {
                    string[] featureProps = f.Split("|".ToCharArray());
                    try
                    {
                        if (featureProps.Length == 2)
                        {
                            features.Add((ConfigurationFeatures)Enum.Parse(typeof(ConfigurationFeatures), featureProps[0], true));
                        }
                    }
                    catch (ArgumentException)
                    {
                    }
                }
            }
            return features;
        }

        /// <summary>
        /// Reads reply value 0 as a flat |-separated list in groups of four fields: name,
        /// description, expiry date and a fourth field that is not read. Eight fields give two
        /// products. The last group needs at least three fields, or indexing past the end throws
        /// IndexOutOfRangeException, which GetProductInfo does not catch.
        /// </summary>
        private IList<IProductInformation> GetProducts(ClientReturn result)
        {
            List<IProductInformation> products = new List<IProductInformation>();

            if (!string.IsNullOrEmpty(result.GetStringValue(0)))
            {
                string[] piDetails = result.GetStringValue(0).Split("|".ToCharArray(), StringSplitOptions.None);

                for (int n = 0; n < piDetails.Length; n += 4)
                {
                    products.Add(new ProductInformation(piDetails[n], piDetails[n + 1], piDetails[n + 2]));
                }
            }

            return products;
        }

        /// <summary>
        /// Reports the highest .NET Framework version recorded in the registry, for CheckVersion's
        /// optional parameter.
        /// </summary>
        private class SystemInfo
        {
            public static string FrameworkVersion
            {
                get
                {
                    // Only a SecurityException becomes Unknown, and other failures, such as a
                    // missing key, reach the caller.
                    try
                    {
                        using (Microsoft.Win32.RegistryKey baseKey = NetFrameworkInstallationPath)
                            return getHighestVersion(baseKey);
                    }
                    catch (System.Security.SecurityException)
                    {
                        return "Unknown";
                    }
                }
            }

            /// <summary>
            /// Scans the direct subkeys of NDP and keeps the Version value that sorts highest by
            /// culture-sensitive string comparison. When SP is above zero it appends SP and the
            /// service pack number, so 3.5.30729 with SP 1 gives 3.5.30729 SP1. Subkeys without a
            /// Version are skipped, and the result is an empty string when none has one.
            /// </summary>
            private static string getHighestVersion(Microsoft.Win32.RegistryKey baseKey)
            {
                string highVersion = "";
                foreach (string subKeyName in baseKey.GetSubKeyNames())
                {
                    using (Microsoft.Win32.RegistryKey subKey = baseKey.OpenSubKey(subKeyName))
                    {
                        string version = (string)subKey.GetValue("Version", "");
                        int sp = (int)subKey.GetValue("SP", 0);
                        if (!string.IsNullOrEmpty(version) && version.CompareTo(highVersion) > 0)
                            highVersion = string.Format("{0}{1}", version, (sp > 0 ? " SP" + sp : ""));
                    }
                }
                return highVersion;
            }


            /// <summary>
            /// Opens HKLM\Software\Microsoft\NET Framework Setup\NDP read-only. If any level is
            /// missing, OpenSubKey returns null and the next call throws NullReferenceException.
            /// </summary>
            public static Microsoft.Win32.RegistryKey NetFrameworkInstallationPath
            {
                get
                {
                    return Microsoft.Win32.Registry.LocalMachine
                        .OpenSubKey("Software")
                        .OpenSubKey("Microsoft")
                        .OpenSubKey("NET Framework Setup")
                        .OpenSubKey("NDP");
                }
            }
        }
    }
}
