using System.Windows;
using Valdaro.Output;
using Valdaro.Utils;

namespace Valdaro
{
    /// <summary>
    /// The audience window of the Solo and Dual display modes. Display moves the audience
    /// screen's display host into it and shows it over a screen; a CoverStageWindow lies over it
    /// and takes the mouse and keys while interaction is locked.
    /// </summary>
    public partial class StageWindow : Window, IHookedWindow, IStageWindow
    {
        private CoverStageWindow cover;

        public StageWindow(Window1 mainWindow)
        {
            InitializeComponent();
            // MainWindow must be set before the cover is made, which reads it.
            MainWindow = mainWindow;
            cover = new CoverStageWindow(this);
            PreviewKeyDown += MainWindow.Window_PreviewKeyDown;
        }

        public Window1 MainWindow { get; private set; }

        #region IStageWindow Methods

        /// <summary>
        /// The bounds are the screen's, in device pixels; the window takes them in WPF units. The
        /// cover follows the stage's place, size and visibility by itself.
        /// </summary>
        public void MakeActive(System.Drawing.Rectangle bounds)
        {
            Rect area = ScreenInfo.FromDeviceBounds(bounds);
            Left = area.Left;
            Top = area.Top;
            Width = area.Width;
            Height = area.Height;
            Show();
            Activate();
        }

        public void MakeInactive()
        {
            Hide();
        }

        public void SetInteractiveMode(bool isEnabled)
        {
            cover.SetInteractiveMode(isEnabled);
        }

        #endregion

        #region IHookedWindow Methods

        /// <summary>
        /// The stage shows nothing in place of the host it hands back.
        /// </summary>
        public DisplayHost UnhookChild(bool showPreview)
        {
            DisplayHost child = DisplayPane.Child as DisplayHost;
            DisplayPane.Child = null;
            return child;
        }

        public void HookChild(DisplayHost newChild)
        {
            DisplayPane.Child = newChild;
        }

        #endregion
    }
}
