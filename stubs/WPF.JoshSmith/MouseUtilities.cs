// Stand-in for the MouseUtilities helper of the WPF.JoshSmith drag-and-drop library: the mouse
// position relative to a visual, read from the cursor itself so that it is right during a drag,
// when WPF's Mouse position is not updated. Written from its caller (CuelistCatalogListBox).
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;

namespace WPF.JoshSmith.Controls.Utilities
{
	public static class MouseUtilities
	{
		[StructLayout(LayoutKind.Sequential)]
		private struct Win32Point
		{
			public int X;
			public int Y;
		}

		[DllImport("user32.dll")]
		[return: MarshalAs(UnmanagedType.Bool)]
		private static extern bool GetCursorPos(ref Win32Point pt);

		/// <summary>
		/// The cursor position in the coordinates of relativeTo.
		/// </summary>
		public static Point GetMousePosition(Visual relativeTo)
		{
			Win32Point cursor = new Win32Point();
			GetCursorPos(ref cursor);
			return relativeTo.PointFromScreen(new Point(cursor.X, cursor.Y));
		}
	}
}
