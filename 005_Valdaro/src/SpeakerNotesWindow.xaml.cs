using System;
using System.Windows;
using System.Windows.Controls;



namespace Valdaro
{
    /// <summary>
    /// Interaction logic for SpeakerNotesWindow.xaml
    /// </summary>
    public partial class SpeakerNotesWindow : Window
    {
        public static readonly DependencyProperty MainWindowProperty = DependencyProperty.Register(name: "MainWindow", propertyType: typeof(Window1), ownerType: typeof(SpeakerNotesWindow), typeMetadata: new UIPropertyMetadata(null));

        public SpeakerNotesWindow()
        {
            InitializeComponent();

        }

        /// <summary>
        /// Only windows owned by mainWindow are searched, so at most one instance opens per owner.
        /// </summary>
        public static void OpenWindow(Window mainWindow)
        {
            Window speakerNotesWindow = null;

            // Search for an existing, open Speaker Notes
            // window
            foreach (Window window in mainWindow.OwnedWindows)
            {
                if (window is SpeakerNotesWindow) { speakerNotesWindow = window; break; }
            }

            // If not open, then create a new Speaker Notes
            // window
            if (speakerNotesWindow == null)
            {
                new SpeakerNotesWindow()
                {
                    // Owner must be set so later OpenWindow and CloseWindow calls find this window
                    // through OwnedWindows; MainWindow stays null when the owner is not a Window1.
                    Owner = mainWindow,
                    MainWindow = mainWindow as Window1
                }.Show();
            }
            else
            {

                // If open, then just focus on it
                speakerNotesWindow.Focus();

            }
        }


        /// <summary>
        /// Does nothing when no owned speaker notes window exists.
        /// </summary>
        public static void CloseWindow(Window mainWindow)
        {
            Window speakerNotesWindow = null;

            // Search for an existing, open Speaker Notes
            // window and close it
            foreach (Window window in mainWindow.OwnedWindows)
            {
                if (window is SpeakerNotesWindow) { speakerNotesWindow = window; break; }
            }

            // If not null, then close window
            // Otherwise do not call the close function
            if (speakerNotesWindow != null)
            {
                speakerNotesWindow.Close();
            }
        }

        public Window1 MainWindow
        {
            get { return (Window1)GetValue(MainWindowProperty); }
            set { SetValue(MainWindowProperty, value); }
        }

        private void Viewer_MoveRequested(object sender, EventArgs e)
        {
            // DragMove is only valid while the left mouse button is held down.
            this.DragMove();
        }

        private void SpeakerNotes_ChangeWindowState(object sender, WindowRequestedStateChangedEventArgs e)
        {
            //dispatch event back to mainWindow
            this.MainWindow.SpeakerNotes_ChangeWindowState(sender, e);
        }



    }
}
