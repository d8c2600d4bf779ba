/*
 * Keeps a client session with the store server alive on a background thread and publishes any
 * package the server sends. Start launches RunSession, which starts a session, pings every 30
 * seconds until exitNow is signalled, ends the session, and repeats the cycle if Restart set
 * continueSession. Each request runs asynchronously on the shared WebStoreClient with its own
 * AutoResetDataEvent. The completion callback turns the response into AsyncReturnData and signals
 * that event, and the session thread waits on either the event or exitNow. WebStoreClient reads
 * the X-SessionID, X-ResponseType and X-ClientResult headers, and the results are exposed through
 * Package, PackageErrorCode, PackageErrorMessage and PackageChanged.
 */
using System;
using System.Diagnostics;
using Valdaro.Interfaces;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Text;

namespace Valdaro.Utils
{
    public class SessionManager : ISessionManager, IPackageDelivery
    {
        /// <summary>
        /// Carries the outcome of one request from the callback thread to the waiting session
        /// thread, through AutoResetDataEvent.ReturnData.
        /// </summary>
        private class AsyncReturnData
        {
            internal string ResponseType { get; set; }
            internal byte[] Data { get; set; }
            internal long? SessionID { get; set; }
            internal Exception ErrorDetail { get; set; }
            internal int? ErrorCode { get; set; }
            internal string ErrorMessage { get; set; }
        };

        private ICredentialStore _credentialStore;
        private ITrace _trace;
        /// <summary>
        /// Set by Restart and cleared at the start of each pass; RunSession repeats its outer loop
        /// only while it is true.
        /// </summary>
        private bool continueSession;
        /// <summary>
        /// Auto-reset event signalled by End and Restart. Each wait that selects it consumes the
        /// signal, so only one waiting point sees a given request to stop.
        /// </summary>
        private AutoResetEvent exitNow = new AutoResetEvent(false);

        public SessionManager(ICredentialStore credentialStore, ITrace trace)
        {
            _trace = trace;
            _credentialStore = credentialStore;
            // Any change of machine ID restarts the session, which also starts a thread that
            // exited because no ID was set.
            _credentialStore.MachineIDChanged += new EventHandler(credentialStore_MachineIDChanged);
            StoreClient = new WebStoreClient(FPConfiguration.ValdaroInsecureStoreURL());
            StoreClient.Proxy.Credentials = CredentialCache.DefaultCredentials;
            // One handler serves every asynchronous download on this client and tells the requests
            // apart by their UserState events.
            StoreClient.DownloadDataCompleted += new DownloadDataCompletedEventHandler(StoreClient_DownloadDataCompleted);
        }

        private void credentialStore_MachineIDChanged(object sender, EventArgs e)
        {
            _trace.TraceInfo("SessionManager: Machine ID changed");
            Restart();
        }

        private WebStoreClient StoreClient { get; set; }

        private Uri GetClientUri(string subPart)
        {
            Uri u = new Uri(new Uri(FPConfiguration.ValdaroInsecureStoreURL()),
                "/Client" + subPart);
            return u;
        }

        private void OnNewLicenseInformationReceived()
        {
        }

        /// <summary>
        /// Manage a client session with the server, in a background thread.
        /// </summary>
        private void RunSession()
        {
            try 
            {
                do
                {
                    // Clears a signal left over from the previous pass, such as the one Restart
                    // sets, so the new pass does not end at once.
                    exitNow.Reset();
                    continueSession = false;
                    // Each pass starts online again, so an offline state from the previous pass
                    // does not keep suppressing pings.
                    IsOnline = true;

                    if (string.IsNullOrEmpty(_credentialStore.UniqueMachineID))
                    {
                        // Without a machine ID the thread ends. A later MachineIDChanged event
                        // finds the thread dead and starts a new one.
                        return;
                    }
                    // False means the server answered with a result code other than 0, or a stop
                    // was requested while the start was pending.
                    bool ok = StartSessionAsync();
                    if (!ok)
                    {
                        // A restart asked for while the start was pending begins the next pass.
                        if (continueSession)
                        {
                            continue;
                        }
                        return;
                    }
                    // Ends when exitNow is signalled during the 30-second wait, or when PingAsync
                    // returns false because it was signalled during a ping. Offline pings return
                    // true without contacting the server, so the loop then only waits.
                    while (ok && !exitNow.WaitOne(30 * 1000, false))
                    {
                        ok = PingAsync();
                    }
                    EndSession();
                } while (continueSession);
            }
            catch (Exception e)
            {
                // Any exception ends the session thread after it is traced; Restart then sees a
                // dead thread and starts a new one.
                _trace.TraceError(string.Format("SessionManager: {0}: {1}", e.Message, e.StackTrace));
            }
        }

        private bool StartSessionAsync()
        {
            // A new event per request serves as the UserState, so the callback can signal exactly
            // this waiter.
            AutoResetDataEvent autoResetEvent = new AutoResetDataEvent(false);
            try
            {
                StoreClient.DownloadDataAsync(
                    GetClientUri("/StartSessionX?" + "machineId=" + _credentialStore.UniqueMachineID), autoResetEvent
                    );
            }
            catch (WebException e)
            {
                // Returning true here keeps the thread in the ping loop, whose pings do nothing
                // while offline, until exitNow is signalled.
                _trace.TraceInfo(string.Format("SessionManager: StartSession: {0}", e.Message));
                IsOnline = false;
                return true;
            }

            // Index 0 means the request completed and 1 means exitNow. If both are signalled,
            // WaitAny returns the lower index, and exitNow stays set for the ping loop's next
            // wait.
            int waitIndex = WaitHandle.WaitAny(new WaitHandle[] { autoResetEvent, exitNow });

            switch (waitIndex)
            {
                case 0: // Operation completed
                    AsyncReturnData r = autoResetEvent.ReturnData as AsyncReturnData;
                    // The callback sets ErrorDetail only for transport errors, where it also sets
                    // ErrorCode 999, so this branch must be checked before the ErrorCode branch.
                    if (r.ErrorDetail != null)
                    {
                        _trace.TraceInfo(string.Format("SessionManager: StartSession: {0}", r.ErrorDetail.Message));
                        IsOnline = false;
                        RecordStartSession(null);
                        break;
                    }
                    else
                        if (r.ErrorCode != null)
                        {
                            _trace.TraceInfo(string.Format("SessionManager: StartSession: {0} {1}",
                                r.ErrorCode.Value, r.ErrorMessage));
                            Package = null;
                            PackageErrorCode = r.ErrorCode;
                            PackageErrorMessage = r.ErrorMessage;
                            OnPackageChanged();
                            return false;
                        }
                        else
                            if (r.Data != null && r.Data.Length > 0)
                            {
                                _trace.TraceInfo("SessionManager: StartSession: Received package");
                                Package = r.Data;
                                PackageErrorCode = null;
                                PackageErrorMessage = null;
                                OnPackageChanged();
                                RecordStartSession(r.SessionID);
                            }
                            else
                            {
                                // Also reached when the X-ClientResult header is missing or cannot
                                // be parsed. No session is recorded, so later pings trace "No
                                // active session".
                                _trace.TraceInfo("SessionManager: StartSession: OK");
                            }
                    break;
                case 1: // Shutdown requested
                    // Cancelling makes the callback return early on e.Cancelled, after it sets the
                    // event; waiting for that frees the client for the next request.
                    StoreClient.CancelAsync();
                    autoResetEvent.WaitOne();
                    return false;
            }
            return true;
        }

        private bool PingAsync()
        {
            // Returns true whenever it does not stop for exitNow, including when it skips the
            // request, so only a stop request ends the ping loop.
            if (!IsOnline)
            {
                return true;
            }

            if (!IsSessionActive)
            {
                _trace.TraceError("SessionManager: PingAsync: No active session");
                return true;
            }

            AutoResetDataEvent autoResetEvent = new AutoResetDataEvent(false);
            try
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat("/PingX?sessionID={0}", SessionID);
                if (RequestLicenseUpdates)
                {
                    // Asks the server to include license data in its reply while the
                    // RequestLicenseUpdates flag is on.
                    sb.Append("&requestLicense=true");
                }

                StoreClient.DownloadDataAsync(GetClientUri(sb.ToString()), autoResetEvent);
            }
            catch (WebException e)
            {
                _trace.TraceInfo(string.Format("SessionManager: PingAsync: {0}", e.Message));
                IsOnline = false;
                return true;
            }

            int waitIndex = WaitHandle.WaitAny(new WaitHandle[] { autoResetEvent, exitNow });

            switch (waitIndex)
            {
                case 0: // Operation completed
                    AsyncReturnData r = autoResetEvent.ReturnData as AsyncReturnData;
                    if (r.ErrorDetail != null)
                    {
                        _trace.TraceInfo(string.Format("SessionManager: PingAsync: {0}", r.ErrorDetail.Message));
                        // Once offline, later pings and EndSession skip the server until the next
                        // pass of RunSession sets IsOnline back to true.
                        IsOnline = false;
                    }
                    else
                        if (r.ErrorCode != null)
                        {
                            _trace.TraceInfo(string.Format("SessionManager: PingAsync: {0} {1}",
                                r.ErrorCode.Value, r.ErrorMessage));
                            // Unlike a failed start, an error code on a ping clears the package
                            // but keeps the session pinging.
                            Package = null;
                            PackageErrorCode = r.ErrorCode;
                            PackageErrorMessage = r.ErrorMessage;
                            OnPackageChanged();
                        }
                        else
                            if (r.Data != null && r.Data.Length > 0)
                            {
                                _trace.TraceInfo("SessionManager: PingAsync: Received package");
                                // SessionID is not updated from pings; it comes only from the
                                // start response.
                                Package = r.Data;
                                PackageErrorCode = null;
                                PackageErrorMessage = null;
                                OnPackageChanged();
                            }
                            else
                            {
                                _trace.TraceInfo("SessionManager: PingAsync: OK");
                            }
                    break;
                case 1: // Shutdown requested
                    StoreClient.CancelAsync();
                    autoResetEvent.WaitOne();
                    return false;
            }
            return true;
        }

        private void EndSession()
        {
            // While offline, neither the server call nor RecordEndSession runs, so session state
            // stays as it was.
            if (!IsOnline)
            {
                return;
            }

            if (!IsSessionActive)
            {
                _trace.TraceError("SessionManager: EndSession: No active session");
            }

            var sid = SessionID; // This needs to be forwarded
            RecordEndSession();  // Most recent session doesn't matter anymore
            try
            {
                // Synchronous call on the shared client; the preceding request has already
                // completed or been cancelled, so the client is free.
                StoreClient.DownloadData(GetClientUri("/EndSessionX?" + "sessionID=" + sid.ToString()));
                _trace.TraceInfo("SessionManager: EndSession: OK");
            }
            catch (WebException e)
            {
                _trace.TraceInfo(string.Format("SessionManager: EndSession: {0}", e.Message));
                IsOnline = false;
            }
        }

        /// <summary>
        /// Runs on a callback thread; it ignores calls not started with an AutoResetDataEvent, and
        /// only signals cancelled ones.
        /// </summary>
        void StoreClient_DownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
        {
            WebStoreClient ws = sender as WebStoreClient;
            if (ws == null)
            {
                return;
            }

            AutoResetDataEvent ev = e.UserState as AutoResetDataEvent;
            if (ev == null)
            {
                return;
            }

            if (e.Cancelled)
            {
                // The waiting thread only learns that the client is free again.
                ev.Set();
                return;
            }

            // Build the return value
            AsyncReturnData returnData = new AsyncReturnData();
            // A transport failure gets the fixed code 999 together with the exception, which the
            // waiters test first.
            if (e.Error != null)
            {
                returnData.SessionID = null;
                returnData.ResponseType = "";
                returnData.Data = null;
                returnData.ErrorCode = 999;
                returnData.ErrorMessage = e.Error.Message;
                returnData.ErrorDetail = e.Error;
            }
            else
            {
                returnData.SessionID = ws.SessionID;
                returnData.ResponseType = ws.ResponseType;
                // Data is passed on only when the header parsed to exactly 0. For example, "0 OK"
                // gives code 0, while "403 Denied" gives code 403 and message "Denied".
                if (ws.ClientResultCode.GetValueOrDefault(1).Equals(0) && ws.ClientResultCode.HasValue)
                {
                    returnData.Data = e.Result;
                }
                else
                {
                    // With no valid X-ClientResult header both values are null, which the waiters
                    // treat as success without a package.
                    returnData.ErrorCode = ws.ClientResultCode;
                    returnData.ErrorMessage = ws.ClientResultMessage;
                }
            }
            // ReturnData is assigned before Set, so the woken thread finds it filled in.
            ev.ReturnData = returnData;
            ev.Set();
        }

        public byte[] Package { get; private set; }

        public int? PackageErrorCode { get; private set; }

        public string PackageErrorMessage { get; private set; }

        private event EventHandler PackageChangedEvent;

        public event EventHandler PackageChanged
        {
            // Synchronized locks on this instance, so concurrent add and remove calls cannot lose
            // a handler.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                PackageChangedEvent += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                PackageChangedEvent -= value;
            }
        }

        private void OnPackageChanged()
        {
            // Read once, as the last listener may leave from another thread.
            EventHandler handler = PackageChangedEvent;
            if (handler != null)
            {
                handler(this, new EventArgs());
            }
        }

        /// <summary>
        /// Restart checks whether this thread is still alive to decide between signalling the
        /// current loop and starting a new one.
        /// </summary>
        private Thread sessionThread;

        public void Start()
        {
            sessionThread = new Thread(new ThreadStart(RunSession));
            sessionThread.Start();
        }

        public void End()
        {
            exitNow.Set();
        }

        public bool RequestLicenseUpdates { get; set; }

        public void Restart()
        {
            if (sessionThread != null && sessionThread.IsAlive)
            {
                // continueSession must be set before exitNow, so the thread sees it when it wakes
                // and runs another pass.
                continueSession = true;
                exitNow.Set();
            }
            else
            {
                // Restart falls back to Start when no thread has run yet or the last one has
                // exited.
                Start();
            }
        }

        private DateTime _StartTime;

        private void RecordStartSession(long? sessionID)
        {
            SessionID = sessionID;
            StartTime = System.DateTime.UtcNow;
            IsSessionActive = true;
        }

        private void RecordEndSession()
        {
            IsSessionActive = false;
            SessionID = null;
        }

        public bool IsSessionActive { get; private set; }

        public long? SessionID { get; set; }

        public System.DateTime StartTime
        {
            get
            {
                // StartTime and Duration both throw while no session is recorded; callers should
                // check IsSessionActive first.
                if (!IsSessionActive)
                    throw new Exception();
                return _StartTime;
            }
            private set
            {
                _StartTime = value;
            }
        }

        public System.TimeSpan Duration
        {
            get
            {
                if (IsSessionActive)
                    return DateTime.UtcNow - StartTime;
                else
                    throw new Exception();
            }
        }

        public bool IsOnline { get; private set; }

    }

    /// <summary>
    /// Overrides both GetWebResponse overloads, the one used by DownloadData and the one used by
    /// asynchronous downloads, so headers are parsed on either path before the body is returned.
    /// Results are stored on the client, so they describe the most recent response.
    /// </summary>
    public class WebStoreClient : WebClient
    {
        public WebStoreClient(string webStoreURL)
        {
            this.BaseAddress = webStoreURL;
        }

        public long? SessionID { get; private set; }

        public string ResponseType { get; private set; }

        public int? ClientResultCode { get; private set; }

        public string ClientResultMessage { get; private set; }

        protected override WebResponse GetWebResponse(WebRequest request)
        {
            WebResponse r = base.GetWebResponse(request);
            ParseHeaders(r);
            return r;
        }

        protected override WebResponse GetWebResponse(WebRequest request, IAsyncResult result)
        {
            WebResponse r = base.GetWebResponse(request, result);
            ParseHeaders(r);
            return r;
        }

        private void ParseHeaders(WebResponse resp)
        {
            // Resets first, so a header missing from this response does not keep the value from
            // the previous one.
            SessionID = null;
            ResponseType = null;
            ClientResultCode = null;
            ClientResultMessage = null;

            string sessionIDString = resp.Headers["X-SessionID"];
            long sessionID;
            if (!string.IsNullOrEmpty(sessionIDString) && long.TryParse(sessionIDString, out sessionID))
            {
                SessionID = sessionID;
            }

            ResponseType = resp.Headers["X-ResponseType"];

            string result = resp.Headers["X-ClientResult"];
            if (!string.IsNullOrEmpty(result))
            {
                // Splits at the first space only, so "403 Access denied" gives code 403 and
                // message "Access denied". A value with no space, such as "500", sets neither
                // field.
                string[] rs = result.Split(" ".ToCharArray(), 2);
                int resultCode;
                if (rs.Length == 2 && int.TryParse(rs[0], out resultCode))
                {
                    ClientResultCode = resultCode;
                    ClientResultMessage = rs[1];
                }
            }
        }
    }

    /// <summary>
    /// Auto-reset wait handle that also carries a result object from the thread that signals it to
    /// the thread that waits.
    /// </summary>
    public class AutoResetDataEvent : EventWaitHandle
    {
        public AutoResetDataEvent(bool initialState) : base(initialState, EventResetMode.AutoReset) { }
        public object ReturnData { get; set; }
    }
}
