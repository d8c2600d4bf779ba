/*
 * Tests the parts of the portal client that MyValdaRo builds on. They cover reading the gofile
 * list and permissions from XML, building and refreshing the group tree, mapping HTTP replies to
 * exceptions in CheckCredentials, and the multipart form that WebUploader posts. Gofile XML is
 * built by string concatenation and wrapped in an XPathDocument for the data source classes. The
 * network tests start an HttpListener at the configured portal URL and answer from a separate
 * thread, so the client call on the test thread blocks until that thread replies. The thread is
 * joined before the listener is closed and before its recorded bodies are checked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.XPath;
using Valdaro.MyValdaro;
using Xunit;

namespace Valdaro.Tests
{
	// MyValdaRo's constructor loads the program's resources (PresentationCore) and its refresh runs
	// through the Dispatcher, neither of which Mono has; so the list and permissions are read through
	// the classes MyValdaRo's refresh uses, and the portal's replies reach MyValdaRo through
	// CheckCredentials on an instance made without its constructor.
	public class MyValdaroTests
	{
		/// <summary>
		/// Values are inserted without XML escaping, so titles and owners must not contain markup
		/// characters. For example, Gofile(12, "Tour", "Band", "ann") gives name Tour.play, fileID
		/// 12 and displayName ANN.
		/// </summary>
		static string Gofile(long id, string title, string group, string owner)
		{
			return "<gofile><title>" + title + "</title><description>About " + title + "</description><name>" + title + ".play</name>"
				+ "<fileID>" + id + "</fileID><link>http://localhost/files/</link><size>2048</size><date>2009-05-01T10:30:00</date>"
				+ "<owner>" + owner + "</owner><displayName>" + owner.ToUpper() + "</displayName><groupName>" + group + "</groupName></gofile>";
		}

		static XPathDocument Doc(string xml)
		{
			return new XPathDocument(new StringReader(xml));
		}

		/// <summary>
		/// Wraps the records in a gofiles root, reads them through the data source, and returns a
		/// list so that tests can index it.
		/// </summary>
		static List<IMyValdaroGofileDTO> Gofiles(params string[] records)
		{
			return new MyValdaroXMLDataSource(Doc("<gofiles>" + string.Concat(records) + "</gofiles>")).Gofiles.ToList();
		}

		/// <summary>
		/// Pairs each key with its upper-case form, for example ("groups", "GROUPS"). The tree
		/// titles its groups with the second value, as the GROUPS and PEOPLE check below shows.
		/// </summary>
		static List<KeyValuePair<string, string>> Path(params string[] keys)
		{
			return keys.Select(k => new KeyValuePair<string, string>(k, k.ToUpper())).ToList();
		}

		[Fact]
		public void PortalListReadsIntoTheTreeAndARefreshKeepsWhatStays()
		{
			var files = Gofiles(Gofile(12, "Tour", "Band", "ann"), Gofile(13, "Song", "null", "bob"));
			var tour = files[0];
			// Comparing object arrays shows every field when one fails. 12L and 2048L are written
			// as longs because a boxed int never equals a boxed long.
			Assert.Equal(new object[] { "Tour", "About Tour", "Tour.play", 12L, "http://localhost/files/", 2048L, new DateTime(2009, 5, 1, 10, 30, 0), "ann", "ANN", "Band", true },
				new object[] { tour.Title, tour.Description, tour.Name, tour.FileID, tour.Link, tour.Size, tour.Date, tour.Owner, tour.DisplayName, tour.GroupName, tour.HasGroupName });
			// The literal group text "null" reads as no group: HasGroupName is false and GroupName
			// is empty.
			Assert.False(files[1].HasGroupName);
			Assert.Equal("", files[1].GroupName);

			var root = new MyValdaroGroup("MyValdaRo", "MyValdaRo", true);
			// The gofile ends up under a group for each path entry, root then GROUPS then BAND,
			// which is why band is reached as Children[0].Children[0].
			root.AddGofile(files[0], Path("groups", "Band"));
			root.AddGofile(files[1], Path("people", "bob"));
			Assert.Equal(new[] { "GROUPS", "PEOPLE" }, root.Children.Select(g => g.Title));
			var band = root.Children[0].Children[0];
			var tourNode = (MyValdaroGofile)band.Children[0];
			Assert.True(band.IsGroupContainer);
			Assert.False(tourNode.IsGroupContainer);
			Assert.Equal(new object[] { "Tour", "Tour.play", 2048L }, new object[] { tourNode.Title, tourNode.Name, tourNode.Size });

			// The next refresh lists the tour renamed and no longer lists the song.
			root.MarkAllForDelete();
			root.AddGofile(Gofiles(Gofile(12, "Tour 2", "Band", "ann"))[0], Path("groups", "Band"));
			root.DeleteMarked();
			Assert.Single(root.Children);
			// Same, not Equal: the existing group and gofile objects are kept and updated in place
			// rather than replaced.
			Assert.Same(band, root.Children[0].Children[0]);
			Assert.Same(tourNode, band.Children.Single());
			Assert.Equal("Tour 2", tourNode.Title);
		}

		[Fact]
		public void PermissionsReadInOrder()
		{
			var permissions = new MyValdaroXMLPermissions(Doc("<permissions><permission><displayString>Public</displayString><value>PUBLIC</value></permission>"
				+ "<permission><displayString>Band</displayString><value>7</value></permission></permissions>")).Permissions;
			Assert.Equal(new[] { "Public=PUBLIC", "Band=7" }, permissions.Select(p => p.DisplayString + "=" + p.Value));
		}

		// The gofile list for user "ann" is served at /xml/HEX616E6E/<password> (MyValdaRo's path
		// starts with "//"; the password is one escaped path segment); each password picks a reply.
		[Theory]
		[InlineData("good", "")]
		[InlineData("pass/w%41rd", "")]
		[InlineData("wrong", "InvalidMyValdaroCredentialsException")]
		[InlineData("broken", "MyValdaroDataException")]
		[InlineData("badsize", "MyValdaroDataException")]
		public void PortalRepliesAreTurnedIntoTheirResults(string password, string expected)
		{
			// Replies are keyed by password. "wrong" has no entry, so the server answers 403,
			// which CheckCredentials turns into InvalidMyValdaroCredentialsException. "broken" is
			// truncated XML and "badsize" has a non-numeric size, and both give
			// MyValdaroDataException.
			var replies = new Dictionary<string, string> {
				{ "good", "<gofiles>" + Gofile(1, "A", "null", "ann") + "</gofiles>" },
				{ "pass/w%41rd", "<gofiles>" + Gofile(1, "A", "null", "ann") + "</gofiles>" },
				{ "broken", "<gofiles><gofile>" },
				{ "badsize", "<gofiles>" + Gofile(1, "A", "null", "ann").Replace("2048", "big") + "</gofiles>" },
			};
			// Every field keeps its default, so this works only while CheckCredentials needs
			// nothing that the constructor sets.
			var myValdaro = (MyValdaRo)FormatterServices.GetUninitializedObject(typeof(MyValdaRo));
			var listener = new HttpListener();
			// HttpListener requires each prefix to end with "/".
			listener.Prefixes.Add(Valdaro.Utils.FPConfiguration.MyValdaroUrl() + "/");
			listener.Start();
			try
			{
				var server = new Thread(() =>
				{
					var context = listener.GetContext();
					string reply;
					// The password is matched escaped by Uri.EscapeDataString. "pass/w%41rd" must
					// therefore arrive as the single segment pass%2Fw%2541rd, with the slash
					// escaped and %41 not decoded.
					if (context.Request.RawUrl.EndsWith("/xml/HEX616E6E/" + Uri.EscapeDataString(password)) && replies.TryGetValue(password, out reply))
					{
						byte[] body = Encoding.UTF8.GetBytes(reply);
						context.Response.OutputStream.Write(body, 0, body.Length);
					}
					else
						context.Response.StatusCode = 403;
					// Closing sends the reply: status 200 with the body when matched, otherwise
					// the 403 set above.
					context.Response.Close();
				});
				server.Start();
				// Captures any exception instead of failing, so its type name can be compared. An
				// expected "" means no exception.
				var error = Record.Exception(() => myValdaro.CheckCredentials("ann", password));
				// Waiting for the thread ensures it has answered before the listener is closed in
				// finally.
				server.Join();
				Assert.Equal(expected, error == null ? "" : error.GetType().Name);
			}
			finally
			{
				listener.Close();
			}
		}

		/// <summary>
		/// A minimal progress sink. CancelPending is always false, so an upload is never asked to
		/// stop, and Progress is read after each upload.
		/// </summary>
		class UploadProgress : Valdaro.Utils.IBackgroundTaskProgress
		{
			public string Status { get; set; }
			public int Progress { get; set; }
			public bool CancelPending { get { return false; } }
			public bool Cancelled { get; set; }
		}

		// A gofile upload posts its fields and file as a form; three in a row, the first and last
		// without a file (an empty file name), as the portal receives them.
		[Fact]
		public void UploadsPostTheirFieldsAndFile()
		{
			// GetTempFileName creates the file, and finally deletes it.
			string file = System.IO.Path.GetTempFileName();
			File.WriteAllText(file, "playlist");
			var listener = new HttpListener();
			listener.Prefixes.Add(Valdaro.Utils.FPConfiguration.MyValdaroUrl() + "/");
			listener.Start();
			try
			{
				var bodies = new List<string>();
				var server = new Thread(() =>
				{
					// Serves exactly three requests, one per upload. If fewer uploads arrived,
					// GetContext would block and Join would never return.
					for (int i = 0; i < 3; i++)
					{
						var context = listener.GetContext();
						// The boundary is taken from after the "=" in Content-Type and replaced by
						// "B" in the body, so the expected text does not depend on the generated
						// boundary.
						string boundary = context.Request.ContentType.Split('=')[1];
						bodies.Add(new StreamReader(context.Request.InputStream).ReadToEnd().Replace(boundary, "B"));
						context.Response.Close();
					}
				});
				server.Start();
				var fields = new Dictionary<string, string> { { "uname", "ann" } };
				var progress = new UploadProgress();
				// An empty name uploads the fields only, as bodies[0] and bodies[2] show.
				foreach (string name in new[] { "", file, "" })
				{
					// Reset before each upload, so the 100 below comes from this upload and not
					// the previous one.
					progress.Progress = 0;
					new Valdaro.Utils.WebUploader().UploadPostAsync(new Uri(Valdaro.Utils.FPConfiguration.MyValdaroUrl() + "/upload"), name, "new_file", fields, progress);
					// Checked as soon as the call returns, so the upload has finished by then.
					Assert.Equal(100, progress.Progress);
				}
				server.Join();
				// Each field is a boundary line, a Content-Disposition header with its name, a
				// blank line, then the value. The body closes with "--B--".
				string field = "--B\r\nContent-Disposition: form-data; name=\"uname\"\r\n\r\nann\r\n";
				Assert.Equal(field + "--B--\r\n", bodies[0]);
				Assert.Equal(field + "--B\r\nContent-Disposition: form-data; name=\"new_file\"; filename=\"" + System.IO.Path.GetFileName(file)
					+ "\"\r\nContent-Type: application/octet-stream\r\n\r\nplaylist\r\n--B--\r\n", bodies[1]);
				Assert.Equal(bodies[0], bodies[2]);
			}
			finally
			{
				listener.Close();
				File.Delete(file);
			}
		}
	}
}
