using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using Screen = System.Windows.Forms.Screen;

namespace Valdaro.Utils
{
	/// <summary>
	/// The screens of the machine by number (their order in Screen.AllScreens), and areas placed
	/// relative to the screen they are on. Screens count in device pixels and windows in WPF
	/// units, so the areas, points and bounds here are turned into WPF units with the main
	/// window's transform.
	/// </summary>
	public static class ScreenInfo
	{
		public static int Count
		{
			get { return Screen.AllScreens.Length; }
		}

		/// <summary>
		/// A number that is no longer a screen gives the primary screen.
		/// </summary>
		public static Rect BoundsFor(int screen)
		{
			Screen[] screens = Screen.AllScreens;
			return FromDeviceBounds((screen >= 0 && screen < screens.Length) ? screens[screen].Bounds : Screen.PrimaryScreen.Bounds);
		}

		/// <summary>
		/// Screen bounds, in device pixels, in WPF units.
		/// </summary>
		public static Rect FromDeviceBounds(System.Drawing.Rectangle r)
		{
			return Rect.Transform(new Rect(r.X, r.Y, r.Width, r.Height), FromDevice);
		}

		/// <summary>
		/// The area relative to the screen that holds most of it, with that screen's number.
		/// </summary>
		public static Rect MapAreaToScreen(Rect area, out int screen)
		{
			Rect device = Rect.Transform(area, ToDevice);
			screen = IndexOf(Screen.FromRectangle(new System.Drawing.Rectangle((int)device.X, (int)device.Y, (int)device.Width, (int)device.Height)));
			Rect bounds = BoundsFor(screen);
			return new Rect(area.X - bounds.X, area.Y - bounds.Y, area.Width, area.Height);
		}

		public static Point MapPointToScreen(Point point, out int screen)
		{
			Point device = ToDevice.Transform(point);
			screen = IndexOf(Screen.FromPoint(new System.Drawing.Point((int)device.X, (int)device.Y)));
			Rect bounds = BoundsFor(screen);
			return new Point(point.X - bounds.X, point.Y - bounds.Y);
		}

		/// <summary>
		/// The bounds of the screen the window is on.
		/// </summary>
		public static System.Drawing.Rectangle CurrentDisplayBoundsFor(Window window)
		{
			return ScreenOf(window).Bounds;
		}

		/// <summary>
		/// The bounds of a screen other than the window's, or of the window's own when there is
		/// only one.
		/// </summary>
		public static System.Drawing.Rectangle AlternateDisplayBoundsFor(Window window)
		{
			Screen current = ScreenOf(window);
			foreach (Screen s in Screen.AllScreens)
			{
				if (!s.Equals(current))
				{
					return s.Bounds;
				}
			}
			return current.Bounds;
		}

		private static Screen ScreenOf(Window window)
		{
			return Screen.FromHandle(new WindowInteropHelper(window).Handle);
		}

		private static Matrix FromDevice
		{
			get
			{
				PresentationSource source = (Application.Current == null || Application.Current.MainWindow == null)
					? null : PresentationSource.FromVisual(Application.Current.MainWindow);
				return (source == null) ? Matrix.Identity : source.CompositionTarget.TransformFromDevice;
			}
		}

		private static Matrix ToDevice
		{
			get
			{
				Matrix m = FromDevice;
				m.Invert();
				return m;
			}
		}

		private static int IndexOf(Screen screen)
		{
			return Math.Max(0, Array.IndexOf(Screen.AllScreens, screen));
		}
	}
}
