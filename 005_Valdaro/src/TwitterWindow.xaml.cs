using System.Windows;

namespace Valdaro
{
    /// <summary>
    /// Interaction logic for TwitterWindow.xaml: the torn-off Twitter pane.
    /// </summary>
    public partial class TwitterWindow : Window
    {
        public static readonly DependencyProperty MainWindowProperty = DependencyProperty.Register(name: "MainWindow", propertyType: typeof(Window1), ownerType: typeof(TwitterWindow), typeMetadata: new UIPropertyMetadata(null));

        public TwitterWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Only windows owned by mainWindow are searched, so at most one instance opens per owner.
        /// </summary>
        public static void OpenWindow(Window mainWindow)
        {
            Window twitterWindow = FindWindow(mainWindow);

            if (twitterWindow == null)
            {
                new TwitterWindow()
                {
                    // Owner must be set so later OpenWindow and CloseWindow calls find this window
                    // through OwnedWindows.
                    Owner = mainWindow,
                    MainWindow = mainWindow as Window1
                }.Show();
            }
            else
            {
                twitterWindow.Focus();
            }
        }

        /// <summary>
        /// Does nothing when no owned Twitter window exists.
        /// </summary>
        public static void CloseWindow(Window mainWindow)
        {
            Window twitterWindow = FindWindow(mainWindow);

            if (twitterWindow != null)
            {
                twitterWindow.Close();
            }
        }

        private static Window FindWindow(Window mainWindow)
        {
            foreach (Window window in mainWindow.OwnedWindows)
            {
                if (window is TwitterWindow) return window;
            }
            return null;
        }

        public Window1 MainWindow
        {
            get { return (Window1)GetValue(MainWindowProperty); }
            set { SetValue(MainWindowProperty, value); }
        }

        private void Twitter_ChangeWindowState(object sender, WindowRequestedStateChangedEventArgs e)
        {
            //dispatch event back to mainWindow
            this.MainWindow.Twitter_ChangeWindowState(sender, e);
        }
    }
}
