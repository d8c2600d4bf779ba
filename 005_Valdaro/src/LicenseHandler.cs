using System;
using System.ComponentModel;
using Valdaro.ApplicationFramework;
using Valdaro.Interfaces;
using Valdaro.Utils;

namespace Valdaro
{
    /// <summary>
    /// Converts this copy to the viewer and back. A conversion records the choice in the
    /// registry, registers the client with the store again (the request tells the store whether
    /// the copy is a viewer) and asks the session for a new licence, which then arrives through
    /// the licence manager. The callback gets the result on the thread that asked, the UI thread.
    /// </summary>
    public static class LicenseHandler
    {
        private class ConversionRequest
        {
            public bool isViewer;
            public string email;
            public string password;
            public string machineId;
        }

        public static void ConvertToViewer(Action<LicenseHandlerResult> callback)
        {
            Convert(true, callback);
        }

        public static void ConvertFromViewer(Action<LicenseHandlerResult> callback)
        {
            Convert(false, callback);
        }

        /// <summary>
        /// Credentials are read on the calling thread; only the store request runs in the
        /// background. A failed request puts the registry flag back, so nothing has changed.
        /// </summary>
        private static void Convert(bool isViewer, Action<LicenseHandlerResult> callback)
        {
            ICredentialStore store = ObjectFactory.CredentialStore();
            ConversionRequest request = new ConversionRequest()
            {
                isViewer = isViewer,
                email = store.Username_Permanent,
                password = store.Password_Permanent,
                machineId = store.UniqueMachineID
            };

            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (sender, e) =>
            {
                ConversionRequest arg = e.Argument as ConversionRequest;
                bool wasViewer = ValdaroRegistry.IsViewer;
                ValdaroRegistry.IsViewer = arg.isViewer;
                try
                {
                    string machineID;
                    ObjectFactory.ValdaroStoreConnector().RegisterClient(
                        arg.email, arg.password, null, arg.machineId, out machineID);
                    e.Result = machineID;
                }
                catch
                {
                    ValdaroRegistry.IsViewer = wasViewer;
                    throw;
                }
            };
            worker.RunWorkerCompleted += (sender, e) =>
            {
                LicenseHandlerResult result = new LicenseHandlerResult();
                if (e.Error == null)
                {
                    // The store may hand back another machine ID; the credentials keep the one it
                    // gave.
                    store.SetCredentials(request.email, request.password, e.Result as string);
                    ObjectFactory.SessionManager().RequestLicenseUpdates = true;
                    result.IsConversionSuccessful = true;
                }
                else
                    result.Message = e.Error.Message;
                callback(result);
            };
            worker.RunWorkerAsync(request);
        }
    }
}
