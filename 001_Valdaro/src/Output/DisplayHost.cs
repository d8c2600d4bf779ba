/*
 * WPF element that hosts a native child window created through user32. When WPF builds the host,
 * BuildWindowCore creates a "STATIC" window under the parent handle WPF supplies, using the stored
 * name and size. DestroyWindowCore destroys that window when WPF tears the host down.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace Valdaro.Output
{
    public class DisplayHost : HwndHost
    {
        public delegate bool LP_EnumWindowsProc(IntPtr hWnd, UIntPtr lParam);

        [DllImport("user32.dll")]
        public static extern IntPtr CreateWindowEx(
            int dwExStyle, string className, string windowName,
            int dwStyle, int x, int y,
            uint width, uint height, IntPtr hWndParent, IntPtr hMenu,
             IntPtr hInstance, object lpParam);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        public static extern bool EnumChildWindows(IntPtr hWnd, LP_EnumWindowsProc lpEnumFunc, UIntPtr lParam);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        public static extern bool MoveWindow(IntPtr hWnd, int x, int y, uint width, uint height, bool repaint);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        public static extern bool DestroyWindow(IntPtr hWnd);

        string _windowName;
        IntPtr _windowHandle;

        /// <summary>
        /// The one-name constructor leaves both dimensions at this value, and it is passed to
        /// CreateWindowEx unchanged.
        /// </summary>
        uint _width = 0x80000000;
        uint _height = 0x80000000;

        public DisplayHost(string windowName)
        {
            _windowName = windowName;
            SnapsToDevicePixels = true;
        }

        /// <summary>
        /// Unlike the one-name constructor, this overload leaves SnapsToDevicePixels at its
        /// default.
        /// </summary>
        public DisplayHost(string windowName, uint width, uint height)
        {
            _windowName = windowName;
            _width = width;
            _height = height;
        }

        protected override HandleRef BuildWindowCore(HandleRef hwndParent)
        {

            // The style includes WS_CHILD and WS_VISIBLE, so the window is created as a visible
            // child of the parent handle WPF passes in. The window starts at the parent's origin.
            _windowHandle = CreateWindowEx(
                0, "STATIC",
                _windowName,
                0x00000001 | 0x00000004 | 0x40000000 | 0x10000000,
                0, 0, _width, _height, hwndParent.Handle,
                IntPtr.Zero, IntPtr.Zero, null);
            // WPF keeps this handle to position the native window and later hands it back to
            // DestroyWindowCore.
            return new HandleRef(this, _windowHandle);
        }

        protected override void DestroyWindowCore(HandleRef hwnd)
        {
            DestroyWindow(hwnd.Handle);
        }
    }
}
