using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;

namespace Valdaro.MyValdaro {
	/// <summary>
	/// A node of the My Valdaro tree: a group (IsGroupContainer) whose Children are groups and
	/// gofiles, or a gofile (MyValdaroGofile). Within a group a node is known by its Key. A refresh
	/// marks every node below the root, adds each gofile again, which unmarks the nodes on its path,
	/// and then deletes the nodes still marked, so nodes that stay keep their place in the tree.
	/// </summary>
	public class MyValdaroGroup : DependencyObject, IMyValdaroGroup {

		public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(MyValdaroGroup));

		ObservableCollection<MyValdaroGroup> _children = new ObservableCollection<MyValdaroGroup>();
		string _title;
		bool _markedForDelete = false;

		public MyValdaroGroup(string key, string title, bool isGroupContainer) {
			Key = key;
			Title = title;
			IsGroupContainer = isGroupContainer;
		}

		public string Key {
			get;
			private set;
		}

		/// <summary>
		/// Kept in a field too, so that a download task can read it off the UI thread; the
		/// dependency property tells the tree of a change.
		/// </summary>
		public string Title {
			get {
				return _title;
			}

			internal set {
				_title = value;
				SetValue(TitleProperty, value);
			}
		}

		public bool IsGroupContainer {
			get;
			private set;
		}

		public ObservableCollection<MyValdaroGroup> Children {
			get {
				return _children;
			}
		}

		public void MarkAllForDelete() {
			foreach (MyValdaroGroup child in _children) {
				child._markedForDelete = true;
				child.MarkAllForDelete();
			}
		}

		public void DeleteMarked() {
			for (int i = _children.Count - 1; i >= 0; i--) {
				if (_children[i]._markedForDelete)
					_children.RemoveAt(i);
				else
					_children[i].DeleteMarked();
			}
		}

		/// <summary>
		/// Puts the gofile under the groups named by path (key, title), made where missing. A gofile
		/// already there with the same FileID takes the new record.
		/// </summary>
		public void AddGofile(IMyValdaroGofileDTO gofile, List<KeyValuePair<string, string>> path) {
			MyValdaroGroup group = this;

			foreach (KeyValuePair<string, string> step in path) {
				MyValdaroGroup next = group.Find(step.Key, true);

				if (next == null) {
					next = new MyValdaroGroup(step.Key, step.Value, true);
					group._children.Add(next);
				}
				next._markedForDelete = false;
				next.Title = step.Value;
				group = next;
			}

			MyValdaroGofile file = group.Find(gofile.FileID.ToString(), false) as MyValdaroGofile;

			if (file == null)
				group._children.Add(new MyValdaroGofile(gofile));
			else {
				file._markedForDelete = false;
				file.Update(gofile);
			}
		}

		MyValdaroGroup Find(string key, bool isGroupContainer) {
			foreach (MyValdaroGroup child in _children) {
				if (child.Key == key && child.IsGroupContainer == isGroupContainer)
					return child;
			}
			return null;
		}
	}
}
