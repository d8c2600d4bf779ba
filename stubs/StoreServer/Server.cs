// Stand-in for the vendor's store, sign-in and licence server: a small HTTP server on this machine
// (HttpListener) that the tests start. It answers the client requests the program makes in
// ClientReturn's reply format ("!CODE&i0=status&iN=number&sN='text'") and the session requests
// with SessionManager's headers (X-SessionID, X-ClientResult: "code message"). It keeps the
// accounts and machines it registered in memory. It grants no licence: every session start is
// refused with a non-zero X-ClientResult and no package, and no features are ever returned.
// Main runs it as a program of its own, so that Valdaro.exe can be started against it.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading;

namespace StoreServer
{
    public class Server : IDisposable
    {
        private class Account
        {
            internal string EMail;
            internal string Password;
            internal string Name;
        }

        private class Release
        {
            internal int Version;
            internal string URL;
            internal long Size;
        }

        private readonly object _lock = new object();
        private readonly Dictionary<string, Account> _accounts = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);
        // Each client machine the store registered, with its account (null when anonymous).
        private readonly Dictionary<string, Account> _machines = new Dictionary<string, Account>();
        // The client machines whose last registration said the copy is a viewer (isViewer).
        private readonly HashSet<string> _viewers = new HashSet<string>();
        // Installation keys handed out for domain installations, and the machines registered with
        // them ("key|machine name" to domain machine ID).
        private readonly HashSet<string> _installationKeys = new HashSet<string>();
        private readonly Dictionary<string, string> _domainMachines = new Dictionary<string, string>();
        private Release _release;

        private readonly HttpListener _listener = new HttpListener();
        private Thread _thread;

        /// <summary>
        /// Serves at the address given as the argument, or at the one 005's App.config gives the
        /// program, until Enter.
        /// </summary>
        public static void Main(string[] args)
        {
            using (Server server = new Server(args.Length > 0 ? args[0] : "http://localhost:47620"))
            {
                server.Start();
                Console.WriteLine(server.BaseUrl);
                Console.ReadLine();
            }
        }

        /// <summary>
        /// baseUrl is the store address the program is given, such as http://localhost:PORT.
        /// </summary>
        public Server(string baseUrl)
        {
            BaseUrl = baseUrl.TrimEnd('/');
            _listener.Prefixes.Add(BaseUrl + "/");
        }

        public string BaseUrl { get; private set; }

        public void Start()
        {
            _listener.Start();
            _thread = new Thread(Serve) { IsBackground = true };
            _thread.Start();
        }

        public void Dispose()
        {
            _listener.Close();
        }

        /// <summary>
        /// Whether the client machine's last registration said the copy is a viewer.
        /// </summary>
        public bool IsViewer(string machineId)
        {
            lock (_lock)
            {
                return _viewers.Contains(machineId);
            }
        }

        /// <summary>
        /// Hands out a key with which one domain installation can register its machines.
        /// </summary>
        public string IssueInstallationKey()
        {
            string key = Guid.NewGuid().ToString("N");
            lock (_lock)
            {
                _installationKeys.Add(key);
            }
            return key;
        }

        /// <summary>
        /// Publishes a release: clients of an older version are told to update to it.
        /// </summary>
        public void PublishRelease(int version, string downloadURL, long size)
        {
            lock (_lock)
            {
                _release = new Release { Version = version, URL = downloadURL, Size = size };
            }
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    // The listener was closed.
                    return;
                }

                using (HttpListenerResponse response = context.Response)
                {
                    // Each request gets its own connection, so that no client reuses one that
                    // this server has already let go.
                    response.KeepAlive = false;
                    lock (_lock)
                    {
                        Answer(context.Request.Url.AbsolutePath, context.Request.QueryString, response);
                    }
                }
            }
        }

        private void Answer(string path, System.Collections.Specialized.NameValueCollection query, HttpListenerResponse response)
        {
            string reply;
            switch (path)
            {
                case "/Client/RegisterClient":
                    reply = RegisterClient(query);
                    break;
                case "/Client/RegisterMachine":
                    reply = RegisterMachine(query["installationKey"], query["clientMachineName"]);
                    break;
                case "/Client/GetInfoAuthenticated":
                    reply = GetInfoAuthenticated(query["machineid"], query["email"], query["password"]);
                    break;
                case "/Client/GetRedirectURL":
                    reply = GetRedirectURL(query["email"], query["password"], query["requestedUri"]);
                    break;
                case "/Client/CheckVersion":
                    reply = CheckVersion(query["machineID"], query["version"]);
                    break;
                case "/Client/StartSessionX":
                    // No licence is granted: the session is refused and no package is sent.
                    response.Headers["X-ClientResult"] = _machines.ContainsKey(query["machineId"] ?? "")
                        ? "6 No valid license" : "55 Unregistered client";
                    return;
                case "/Client/PingX":
                case "/Client/EndSessionX":
                    // No session is ever started, so none is known.
                    response.Headers["X-ClientResult"] = "9 Unknown session";
                    return;
                default:
                    response.StatusCode = 404;
                    return;
            }

            byte[] body = Encoding.UTF8.GetBytes(reply);
            response.OutputStream.Write(body, 0, body.Length);
        }

        /// <summary>
        /// A new e-mail address opens an account; a known one must give its password, if the
        /// account has one, and cannot be signed up again (a sign-up sends a name). The machine
        /// keeps its ID when it had one from this store. An account registered without name and
        /// password is completed instead: it keeps the name and password of the sign-up.
        /// </summary>
        private string RegisterClient(System.Collections.Specialized.NameValueCollection query)
        {
            string email = query["email"];
            string password = query["password"];
            Account account = null;

            if (query["anonymous"] != "true")
            {
                if (string.IsNullOrEmpty(email))
                {
                    return Reply("REG", 8);
                }
                if (_accounts.TryGetValue(email, out account))
                {
                    if (query["name"] != null)
                    {
                        if (account.Name != null || account.Password != null)
                        {
                            return Reply("REG", 7);
                        }
                        account.Name = query["name"];
                        account.Password = password;
                    }
                    if (account.Password != null && password == null)
                    {
                        return Reply("REG", 10);
                    }
                    if (account.Password != null && password != account.Password)
                    {
                        return Reply("REG", 1);
                    }
                }
                else
                {
                    account = new Account { EMail = email, Password = password, Name = query["name"] };
                    _accounts.Add(email, account);
                }
            }

            string machineId = query["machineid"];
            if (machineId == null || !_machines.ContainsKey(machineId))
            {
                machineId = Guid.NewGuid().ToString("N");
            }
            _machines[machineId] = account;
            if (query["isViewer"] == "true")
            {
                _viewers.Add(machineId);
            }
            else
            {
                _viewers.Remove(machineId);
            }
            return Reply("REG", 0, "s2", machineId);
        }

        private string RegisterMachine(string installationKey, string machineName)
        {
            if (installationKey == null || !_installationKeys.Contains(installationKey))
            {
                return Reply("RGM", 4);
            }

            string domainMachineId;
            string entry = installationKey + "|" + machineName;
            if (!_domainMachines.TryGetValue(entry, out domainMachineId))
            {
                domainMachineId = Guid.NewGuid().ToString("N");
                _domainMachines.Add(entry, domainMachineId);
            }
            return Reply("RGM", 0, "s2", domainMachineId);
        }

        private string GetInfoAuthenticated(string machineId, string email, string password)
        {
            Account account;
            if (machineId == null || !_machines.TryGetValue(machineId, out account))
            {
                return Reply("IFO", 55);
            }
            if (account == null || !string.Equals(account.EMail, email, StringComparison.OrdinalIgnoreCase))
            {
                return Reply("IFO", 1);
            }
            if (account.Password != null && password == null)
            {
                return Reply("IFO", 10);
            }
            if (account.Password != null && password != account.Password)
            {
                return Reply("IFO", 1);
            }
            return Reply("IFO", 0, "s2", account.EMail);
        }

        private string GetRedirectURL(string email, string password, string requestedUri)
        {
            Account account;
            if (email == null || !_accounts.TryGetValue(email, out account) || (account.Password != null && account.Password != password))
            {
                return Reply("PVT", 1);
            }
            return Reply("PVT", 0, "s0", BaseUrl + requestedUri);
        }

        private string CheckVersion(string machineId, string version)
        {
            int current;
            if (machineId == null || !_machines.ContainsKey(machineId) || !int.TryParse(version, out current))
            {
                return Reply("VER", 55);
            }
            if (_release != null && current < _release.Version)
            {
                return Reply("VER", 1, "s0", _release.URL, "i1", _release.Size);
            }
            return Reply("VER", 0);
        }

        /// <summary>
        /// "!CODE&amp;i0=status" and then the values given as key and value pairs ("s2", text or
        /// "i1", number); texts are quoted, with a quote inside doubled.
        /// </summary>
        private static string Reply(string code, int status, params object[] values)
        {
            StringBuilder reply = new StringBuilder("!" + code + "&i0=" + status);
            for (int n = 0; n < values.Length; n += 2)
            {
                string key = (string)values[n];
                string value = values[n + 1].ToString();
                reply.Append('&').Append(key).Append('=')
                    .Append(key[0] == 's' ? "'" + value.Replace("'", "''") + "'" : value);
            }
            return reply.ToString();
        }
    }
}
