/*
 * Keeps one shared tree of MyValdaro gofiles in step with a web service, and offers private links,
 * downloads and uploads against that service. RefreshInternal starts a BackgroundWorker that
 * fetches the XML file list and then the permissions over HTTP. The completion handler rebuilds
 * the tree by marking, adding and deleting items, and it stores Permissions. Refreshes come from a
 * repeating timer, from Refresh, and from SetCredentialStore and credential changes; the last two
 * empty the tree first. Requests read the user name and password from the credential store, so
 * SetCredentialStore must run before them. HTTP and XML failures become MyValdaro exception types,
 * and the completion handler turns those into user messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.ComponentModel;
using System.IO;
using System.Threading;
using Valdaro.ApplicationFramework;
using Valdaro.Utils;
using Valdaro.DTO;
using System.Timers;
using Valdaro.Interfaces;
using System.Xml.XPath;
using System.Xml;
using System.Net;

namespace Valdaro.MyValdaro {
	public class MyValdaRo : MyValdaroGroup, IMyValdaro, INotifyPropertyChanged {

		/// <summary>
		/// The only instance, handed out by Instance; the constructor is private, so all callers
		/// share this object, its timer and its worker.
		/// </summary>
		private static MyValdaRo _myValdaro = null;
		System.Timers.Timer refreshTimer = null;

		/// <summary>
		/// Creates the instance on the first call and returns that same instance on every later
		/// call.
		/// </summary>
		public static IMyValdaro Instance() {
			if (_myValdaro == null)
				_myValdaro = new MyValdaRo();

			return _myValdaro;
		}

		/// <summary>
		/// The worker is created before the timer starts, because an elapsed timer calls
		/// RefreshInternal, which locks on _refreshWorker.
		/// </summary>
		private MyValdaRo()
			: base("MyValdaRo", "MyValdaRo", true) {

			//
			//	Load static strings to initialize
			//
			InitBackgroundWorker();
			GroupsLabel = ObjectFactory.AppResources.GetString("Catalog_Header_MyValdaro_Groups");
			ContactsLabel = ObjectFactory.AppResources.GetString("Catalog_Header_MyValdaro_Contacts");

			//
			//	Set up refresh timer
			//
			refreshTimer = new System.Timers.Timer(FPConfiguration.MyValdaroRefreshMinutes() * 60 * 1000);	//minutes x 60 seconds/minute x 1000 msec/sec
			// The interval is read from configuration in minutes; for 5 minutes it is 5 × 60 ×
			// 1000 = 300000 ms, and the timer keeps repeating until it is stopped.
			refreshTimer.Elapsed += new ElapsedEventHandler(refreshTimer_Elapsed);
			refreshTimer.Start();
		}

		/// <summary>
		/// Elapsed fires on a thread-pool thread, so the refresh is run on the object's dispatcher;
		/// Invoke blocks the timer thread until RefreshInternal has returned.
		/// </summary>
		void refreshTimer_Elapsed(object sender, ElapsedEventArgs e) {
			// Post to dispatcher thread
			Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new SendOrPostCallback(delegate {
				RefreshInternal(true);
				// no error messages for refreshes triggered by timer
			}), this);
		}

        /// <summary>
        /// True from the start of a worker run until its completion handler finishes, whatever the
        /// outcome.
        /// </summary>
        public static readonly DependencyProperty IsRefreshingProperty = DependencyProperty.Register("IsRefreshing", typeof(bool), typeof(MyValdaRo));

		string _GroupsLabel;
		string GroupsLabel {
			get {
				return _GroupsLabel;
			}

			set {
				_GroupsLabel = value;
			}
		}

		string _ContactsLabel;
		string ContactsLabel {
			get {
				return _ContactsLabel;
			}

			set {
				_ContactsLabel = value;
			}
		}

		/// <summary>
		/// Set by SetCredentialStore; UserName, Password, IsLoggedIn and IsAnonymous all read
		/// through it, so none of them can be used before that call.
		/// </summary>
		ICredentialStore _credentialStore = null;
		string UserName {
			get {
				return _credentialStore.Username;
			}
		}

		string Password {
			get {
				return _credentialStore.Password;
			}
		}

		bool IsLoggedIn {
			get {
				return _credentialStore.IsValid;
			}
		}

		/// <summary>
		/// Anonymous means not authenticated, which is a separate test from IsLoggedIn (IsValid);
		/// the fetches choose the everyone feed by IsAnonymous, while the download and upload URLs
		/// choose by IsLoggedIn.
		/// </summary>
		bool IsAnonymous {
			get {
				return !_credentialStore.IsAuthenticated;
			}
		}

		/// <summary>
		/// Fetches the file list with the given credentials and throws the result away; rejected
		/// credentials surface as the exception MyValdaroData throws on HTTP 403, so a normal
		/// return is always true.
		/// </summary>
		public bool CheckCredentials(string userName, string password) {
			MyValdaroData(false, userName, password);
			return true;
		}

		/// <summary>
		/// The first refresh runs with errors hidden and before the handler is attached; later
		/// credential changes refresh with errors shown.
		/// </summary>
		public void SetCredentialStore(ICredentialStore credentialStore) {
			this._credentialStore = credentialStore;

			RefreshAll(true);

			credentialStore.CredentialsChanged += new CredentialsChangedEventHandler(credentialStore_CredentialsChanged);
		}

		void credentialStore_CredentialsChanged(object sender, CredentialsChangedEventArgs e) {
			RefreshAll(false);
		}

		/// <summary>
		/// Marks and deletes every item before refreshing, so the previous user's items are gone
		/// while the new request runs.
		/// </summary>
		private void RefreshAll(bool suppressErrors) {
			MarkAllForDelete();
			DeleteMarked();
			Refresh(suppressErrors);
		}

		/// <summary>
		/// Set by each successful refresh; null for anonymous users, because MyValdaroPermissions
		/// returns null for them.
		/// </summary>
		public IMyValdaroPermissions Permissions {
			get;
			private set;
		}

		/// <summary>
		/// Anonymous users get the registration page without any request. Otherwise the credentials
		/// are POSTed to the login script, with passthru_url naming the wanted page, and the first
		/// line of the response body is returned. This runs synchronously on the caller's thread
		/// with a 10 s timeout.
		/// </summary>
		public string GetPrivateURL(string subURL) {
			string result;

			if (IsAnonymous) {
				result = FPConfiguration.MyValdaroUrl() + @"/_invite/register.php";
			}
			else {
                    UriBuilder uri = new UriBuilder(FPConfiguration.MyValdaroUrl() + @"/login/client.php");
				// passthru_url keeps a literal USERNAME segment, and subURL is appended to it
				// before the whole value is escaped.
				string postData = @"username=" + EncodeUsername(UserName) + "&password=" + Uri.EscapeDataString(Password) + "&passthru_url=" + Uri.EscapeDataString(FPConfiguration.MyValdaroUrl() + "/USERNAME" + subURL);

				// ASCII is enough here because every value in postData was either hex-encoded or
				// escaped above.
				ASCIIEncoding encoding = new ASCIIEncoding();
				byte[] data = encoding.GetBytes(postData);

                    HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(uri.Uri);
				webRequest.Method = WebRequestMethods.Http.Post;
				webRequest.ContentType = @"application/x-www-form-urlencoded";
				webRequest.ContentLength = data.Length;
				webRequest.Timeout = 10000; // Milliseconds
				webRequest.Proxy.Credentials = CredentialCache.DefaultCredentials;

				HttpWebResponse webResponse = null;
				Stream webStream = null;
				StreamReader readStream = null;

				try {
					// Get the request stream and send it
					webStream = webRequest.GetRequestStream();
					webStream.Write(data, 0, data.Length);
					webStream.Close();
					webStream = null;

					// Get the response and return the data from it
					webResponse = (HttpWebResponse)webRequest.GetResponse();
					readStream = new StreamReader(webResponse.GetResponseStream());
					result = readStream.ReadLine();
				}
				catch (WebException webException) {
                        if (webException.Response is HttpWebResponse) {
                            switch (((HttpWebResponse)webException.Response).StatusCode) {
                                case HttpStatusCode.Forbidden:
                                    throw new InvalidMyValdaroCredentialsException();
                                case HttpStatusCode.InternalServerError:
                                    throw new MyValdaroConnectionException(webException);
                                default:
                                    throw new MyValdaroConnectionException(webException);
                            }
                        }
                        else {
                            throw new MyValdaroConnectionException(webException);
                        }
				}
				catch (Exception) {
					throw;
				}
				finally {
					if (webStream != null)
						webStream = null;
					if (readStream != null)
						readStream.Close();
					if (webResponse != null)
						webResponse.Close();
				}
			}
			return result;
		}

		/// <summary>
		/// Runs one refresh at a time; its completion is raised through the synchronization context
		/// current at RunWorkerAsync, which is the dispatcher on the timer path.
		/// </summary>
		private BackgroundWorker _refreshWorker;

		/// <summary>
		/// Called once from the constructor; a second call throws.
		/// </summary>
		void InitBackgroundWorker() {
			if (_refreshWorker != null)
				throw new Exception("Attempt to initialize background worker twice");

			_refreshWorker = new BackgroundWorker();
			_refreshWorker.DoWork += new DoWorkEventHandler(_refreshWorker_DoWork);
			_refreshWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(_refreshWorker_RunWorkerCompleted);
		}

		/// <summary>
		/// On cancel or error, the tree and Permissions keep their old values. Errors show a
		/// message only when the run was started without suppressErrors: connection errors and
		/// exceptions outside the MyValdaro types say unable to connect, data errors say data
		/// error, and other MyValdaroException types show nothing.
		/// </summary>
		void _refreshWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
			try {
				if (e.Cancelled)
					return;

				if (e.Error != null) {
					if (!_RunWorker_SuppressErrors) {
						if (typeof(MyValdaroConnectionException).IsInstanceOfType(e.Error))
							ApplicationErrorHandler.ShowError(ObjectFactory.AppResources.GetString("MyValdaro_Error_UnableToConnect"));
						else if (typeof(MyValdaroDataException).IsInstanceOfType(e.Error))
							ApplicationErrorHandler.ShowError(ObjectFactory.AppResources.GetString("MyValdaro_Error_DataError"));
						else if (!typeof(MyValdaroException).IsInstanceOfType(e.Error))
							ApplicationErrorHandler.ShowError(ObjectFactory.AppResources.GetString("MyValdaro_Error_UnableToConnect"));
					}
					return;
				}

				MyValdaroUserResults result = (MyValdaroUserResults)e.Result;

				// Marking first and deleting only after the loop brackets the whole result, so
				// DeleteMarked runs after every gofile of this result has gone through AddGofile.
				if (result.data != null) {
					MarkAllForDelete();

					foreach (IMyValdaroGofileDTO gofile in result.data.Gofiles) {
						// Group files go under groups then the group name; other files go under
						// people then the owner, shown by display name when one is set, or
						// directly under people when Owner is empty. For example, owner u1 with
						// display name User One gets the keys people and u1, with the captions
						// ContactsLabel and User One.
						List<KeyValuePair<string, string>> path = new List<KeyValuePair<string, string>>();

						if (gofile.HasGroupName) {
							path.Add(new KeyValuePair<string, string>("groups", GroupsLabel));
							path.Add(new KeyValuePair<string, string>(gofile.GroupName, gofile.GroupName));
						}
						else {
							path.Add(new KeyValuePair<string, string>("people", ContactsLabel));

							if (gofile.Owner != "") {
								path.Add(new KeyValuePair<string, string>(gofile.Owner, gofile.DisplayName != "" ? gofile.DisplayName : gofile.Owner));
							}
						}
						AddGofile(gofile, path);
					}
					DeleteMarked();
				}
				else {
					// A result without a data source empties the tree.
					MarkAllForDelete();
					DeleteMarked();
				}

				Permissions = result.permissions;
			}
			finally {
				// Placed in finally so the flag is reset even when the handler returns early or
				// throws.
				IsRefreshing = false;
			}
		}

		/// <summary>
		/// Written on the worker thread in DoWork and read by the completion handler of the same
		/// run.
		/// </summary>
		bool _RunWorker_SuppressErrors;

		/// <summary>
		/// Runs on a worker thread and makes two blocking HTTP fetches, the file list and then the
		/// permissions; any exception ends the run and reaches the completion handler as e.Error.
		/// </summary>
		void _refreshWorker_DoWork(object sender, DoWorkEventArgs e) {
			_RunWorker_SuppressErrors = (bool)e.Argument;
			MyValdaroUserResults result;

			result.data = MyValdaroData();
			result.permissions = MyValdaroPermissions();

			e.Result = result;
		}

		/// <summary>
		/// Carries both fetch results from DoWork to the completion handler in e.Result.
		/// </summary>
		private struct MyValdaroUserResults {
			internal IMyValdaroDataSource data;
			internal IMyValdaroPermissions permissions;
		}

		/// <summary>
		/// Reads go through Dispatcher.Invoke, so any thread can read the dependency property;
		/// writes are queued with BeginInvoke and take effect later at background priority.
		/// </summary>
		public bool IsRefreshing {
			get {
				return (bool)Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new System.Windows.Threading.DispatcherOperationCallback(delegate {
					return (bool)GetValue(IsRefreshingProperty);
				}), IsRefreshingProperty);
			}

			private set {
				Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new SendOrPostCallback(delegate {
					SetValue(IsRefreshingProperty, value);
				}), value);
			}
		}

		public void Refresh() {
			Refresh(false);
		}

		/// <summary>
		/// Restarting the timer moves the next automatic refresh to a full interval after this
		/// manual one.
		/// </summary>
		public void Refresh(bool suppressErrors) {
			refreshTimer.Stop();
			refreshTimer.Start();

			RefreshInternal(suppressErrors);
		}

		/// <summary>
		/// The lock and the IsBusy check turn a request that arrives during a run into a no-op; the
		/// request is not queued.
		/// </summary>
		private void RefreshInternal(bool suppressErrors) {
			lock (_refreshWorker) {
				if (!_refreshWorker.IsBusy) {
					IsRefreshing = true;
					_refreshWorker.RunWorkerAsync(suppressErrors);
				}
			}
		}

		private MyValdaroXMLDataSource MyValdaroData() {
			return MyValdaroData(IsAnonymous, UserName, Password);
		}

		/// <summary>
		/// Writes HEX and then each character's UTF-16 code as uppercase hex without padding; for
		/// example, "ab" becomes HEX6162.
		/// </summary>
		private string EncodeUsername(string username) {
			//	Participant IDs are typically email addresses.  However, in the MyValdaro data source, the "access list"
			//	is a comma-delimited list of access IDs.  In order to avoid communication mixups, we treat all email address
			//	participant IDs in hex, as "hex email address".
			StringBuilder param = new StringBuilder();
			char[] usernameChars = username.ToCharArray();

			param.Append("HEX");
			foreach (char c in usernameChars)
				param.Append(Convert.ToInt16(c).ToString("X"));

			return param.ToString();
		}

        /// <summary>
        /// Anonymous requests read /xml/everyone/; the others put the encoded user name and the
        /// escaped password in the path. An empty configured URL throws
        /// MyValdaroConfigurationException, unparsable XML becomes MyValdaroDataException, and HTTP
        /// failures are mapped as in GetPrivateURL.
        /// </summary>
        private MyValdaroXMLDataSource MyValdaroData(bool isAnonymous, string userName, string password) {

            if (FPConfiguration.MyValdaroUrl() != @"") {
                UriBuilder uri = new UriBuilder(FPConfiguration.MyValdaroUrl());

                if (isAnonymous) {
                    uri.Path += @"/xml/everyone/";
                }
                else {
                    uri.Path += @"/xml/" + EncodeUsername(userName) + "/" + Uri.EscapeDataString(password);
                }

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri.Uri);
                request.Proxy.Credentials = CredentialCache.DefaultCredentials;

                HttpWebResponse response = null;

                try {
                    response = (HttpWebResponse)request.GetResponse();
                    XPathDocument dataDocument = new XPathDocument(response.GetResponseStream());

                    MyValdaroXMLDataSource dataSource = new MyValdaroXMLDataSource(dataDocument);
                    return dataSource;
                }
                catch (WebException webException) {
                    if (webException.Response is HttpWebResponse) {
                        switch (((HttpWebResponse)webException.Response).StatusCode) {
                            case HttpStatusCode.Forbidden:
                                throw new InvalidMyValdaroCredentialsException();
                            case HttpStatusCode.InternalServerError:
                                throw new MyValdaroConnectionException(webException);
                            default:
                                throw new MyValdaroConnectionException(webException);
                        }
                    }
                    else {
                        throw new MyValdaroConnectionException(webException);
                    }
                }
                catch (XmlException xmlException) {
                    throw new MyValdaroDataException(xmlException);
                }
                finally {
                    if (response != null)
                        response.Close();
                }
            }
            else {
                throw new MyValdaroConfigurationException();
            }
		}

        private IMyValdaroPermissions MyValdaroPermissions() {
            return MyValdaroPermissions(IsAnonymous, UserName, Password);
        }

        /// <summary>
        /// Uses the same request and error pattern as MyValdaroData against /xmlaccess/, except
        /// that anonymous users get null without any request.
        /// </summary>
        private IMyValdaroPermissions MyValdaroPermissions(bool isAnonymous, string userName, string password) {

            if (FPConfiguration.MyValdaroUrl() != @"") {

                if (isAnonymous) {
                    return null;
                }
                else {
                    UriBuilder uri = new UriBuilder(FPConfiguration.MyValdaroUrl());
                    uri.Path += @"/xmlaccess/" + EncodeUsername(userName) + "/" + Uri.EscapeDataString(password);

                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri.Uri);
                    request.Proxy.Credentials = CredentialCache.DefaultCredentials;

                    HttpWebResponse response = null;

                    try {
                        response = (HttpWebResponse)request.GetResponse();
                        XPathDocument dataDocument = new XPathDocument(response.GetResponseStream());

                        IMyValdaroPermissions permissions = new MyValdaroXMLPermissions(dataDocument);
                        return permissions;
                    }
                    catch (WebException webException) {
                        if (webException.Response is HttpWebResponse) {
                            switch (((HttpWebResponse)webException.Response).StatusCode) {
                                case HttpStatusCode.Forbidden:
                                    throw new InvalidMyValdaroCredentialsException();
                                case HttpStatusCode.InternalServerError:
                                    throw new MyValdaroConnectionException(webException);
                                default:
                                    throw new MyValdaroConnectionException(webException);
                            }
                        }
                        else {
                            throw new MyValdaroConnectionException(webException);
                        }
                    }
                    catch (XmlException xmlException) {
                        throw new MyValdaroDataException(xmlException);
                    }
                    finally {
                        if (response != null)
                            response.Close();
                    }
                }
            }
            else {
                throw new MyValdaroConfigurationException();
            }
        }


        /// <summary>
        /// Blocks the caller while WebClient downloads in the background. It polls every 500 ms and
        /// forwards a pending cancel with CancelAsync, until the completed handler clears
        /// inProgress. On success it returns the temp file path, and the caller then owns that
        /// file. It returns null for a gofile that is not a MyValdaroGofile, or after a cancel.
        /// </summary>
        public string Download(IMyValdaroGofile goFile, IBackgroundTaskProgress progress) {
            MyValdaroGofile gf = goFile as MyValdaroGofile;
            if (gf != null) {
                bool inProgress = false;
                bool cancelled = false;
                Exception downloadError = null;
                long fileSize = gf.Size;

                WebClient httpClient = new WebClient();

                httpClient.Headers.Add("user-agent", @"Mozilla/4.0 (compatible; Valdaro client;)");

                // Add handlers that will leave inProgress == false and record the results of the download
                httpClient.DownloadFileCompleted += delegate(object sender, AsyncCompletedEventArgs e) {
                    inProgress = false;
                    cancelled = e.Cancelled;
                    downloadError = e.Error;
                };

                // Handler that reports download progress to the progress object
                httpClient.DownloadProgressChanged += delegate(object sender, DownloadProgressChangedEventArgs e) {
                    // When the server sends no length, TotalBytesToReceive is negative and the
                    // percentage comes from the size captured at the start; 250 of 1000 bytes
                    // gives 25.
                    if (e.TotalBytesToReceive < 0 && fileSize > 0) {
                        //	Race condition means we cannot depend on "Size" of the file for the result to remain > 0, so check above
                        progress.Progress = (int)((e.BytesReceived * 100) / fileSize);
                    }
                    else {
                        progress.Progress = e.ProgressPercentage;
                    }
                };

                // Figure out where to put the downloaded file
                string fileName = Path.GetTempFileName();

                // Try to download the file
                inProgress = true;
                // DownloadInProgress stays true for the whole wait and is cleared before the
                // outcome is checked.
                gf.DownloadInProgress = true;
                httpClient.DownloadFileAsync(GetDownloadURL(gf), fileName);

                while (inProgress) {
                    // Wait until the file download is complete
                    Thread.Sleep(500);

                    // Check for cancel operations
                    if (progress.CancelPending)
                        httpClient.CancelAsync();
                }
                gf.DownloadInProgress = false;

                // A cancel takes precedence over an error: the temp file is deleted and
                // progress.Cancelled is set. An error without a cancel also deletes the file, and
                // is then rethrown as a connection exception.
                if (cancelled || downloadError != null) {
                    // A download that failed is reported as its failure, not as a cancel.
                    if (!cancelled) {
                        File.Delete(fileName);
                        throw new MyValdaroConnectionException(downloadError);
                    }

                    // Let the caller know that the process was cancelled
                    progress.Cancelled = true;

                    File.Delete(fileName);
                    return null;
                }

                return fileName;
            }
            else
                return null;
        }

        /// <summary>
        /// Logged-in users get link + HEX user + / + escaped password + / + name; everyone else
        /// gets link + name.
        /// </summary>
        private Uri GetDownloadURL(MyValdaroGofile gf) {
            if (IsLoggedIn) {
                return new Uri(gf.Link + EncodeUsername(UserName) + @"/" + Uri.EscapeDataString(Password) + @"/" + gf.Name);
            }
            else {
                return new Uri(gf.Link + gf.Name);
            }
        }

        /// <summary>
        /// Sends the file with form fields for the user's credentials, title, description, keywords
        /// and access, with folder always -1. The URL is null when the user is not logged in.
        /// RefreshSuggested is raised as soon as UploadPostAsync returns.
        /// </summary>
        public void Upload(
            string fileName,
            string playlistName,
            string description,
            string keywords,
            string permission,
            IBackgroundTaskProgress progress
        ) {
            ObjectFactory.Trace().TraceInfo("Uploading " + fileName + " as " + playlistName + " access " + permission);

            WebUploader u = new WebUploader();
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("action", "files:uploadfile");
            parameters.Add("folder", "-1");
            parameters.Add("uname", UserName);
            parameters.Add("pass", Password);
            parameters.Add("new_file_title", playlistName);
            parameters.Add("new_file_description", description);
            parameters.Add("new_file_keywords", keywords);
            parameters.Add("new_file_access", permission);

            try {
                u.UploadPostAsync(GetUploadURL(), fileName, "new_file", parameters, progress);
                OnRefreshSuggested();
            }
            catch (Exception ) {
                throw;
            }
        }

        private Uri GetUploadURL() {
            if (IsLoggedIn) {
                return new Uri(FPConfiguration.MyValdaroUrl() + @"/mod/file/client_upload.php");
            }
            else {
                return null;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        internal void OnPropertyChanged(PropertyChangedEventArgs e) {
            if (PropertyChanged != null)
                PropertyChanged(this, e);
        }

        public event EventHandler RefreshSuggested;
        private void OnRefreshSuggested() {
            if (RefreshSuggested != null)
                RefreshSuggested(this, new EventArgs());
        }
    }

    /// <summary>
    /// Base of the MyValdaro error types; its constructors are internal, so only this assembly can
    /// derive from it.
    /// </summary>
    public abstract class MyValdaroException : Exception {
        internal MyValdaroException(string message) : base(message) {}
        internal MyValdaroException(string message, Exception innerException) : base(message, innerException) { }
    }
}
