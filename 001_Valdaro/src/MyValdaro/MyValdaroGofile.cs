using System.Threading;
using System.Windows;

namespace Valdaro.MyValdaro {
	/// <summary>
	/// A gofile in the My Valdaro tree: the leaf node for one record of the portal's list, known in
	/// its group by the record's FileID and showing its title.
	/// </summary>
	public class MyValdaroGofile : MyValdaroGroup, IMyValdaroGofile {

		public static readonly DependencyProperty DownloadInProgressProperty = DependencyProperty.Register("DownloadInProgress", typeof(bool), typeof(MyValdaroGofile));

		IMyValdaroGofileDTO _gofile;

		internal MyValdaroGofile(IMyValdaroGofileDTO gofile)
			: base(gofile.FileID.ToString(), gofile.Title, false) {
			_gofile = gofile;
		}

		internal void Update(IMyValdaroGofileDTO gofile) {
			_gofile = gofile;
			Title = gofile.Title;
		}

		public string Description {
			get {
				return _gofile.Description;
			}
		}

		public string Name {
			get {
				return _gofile.Name;
			}
		}

		public string Link {
			get {
				return _gofile.Link;
			}
		}

		public long Size {
			get {
				return _gofile.Size;
			}
		}

		public System.DateTime Date {
			get {
				return _gofile.Date;
			}
		}

		public string DisplayName {
			get {
				return _gofile.DisplayName;
			}
		}

		/// <summary>
		/// Set by a download from its worker thread, so the value is passed to the tree's thread.
		/// </summary>
		public bool DownloadInProgress {
			get {
				return (bool)GetValue(DownloadInProgressProperty);
			}

			set {
				Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new SendOrPostCallback(delegate {
					SetValue(DownloadInProgressProperty, value);
				}), value);
			}
		}
	}
}
