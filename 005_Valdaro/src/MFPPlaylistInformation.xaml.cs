/*
 * A window that gives its OK button focus once it has loaded and closes itself when that button is
 * clicked.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using Valdaro.Interfaces;

namespace Valdaro
{
    public partial class MFPPlaylistInformation : Window
    {
        public MFPPlaylistInformation()
        {
            InitializeComponent();
            // Focus is set in Loaded rather than in the constructor because the button can't take
            // focus before the window is shown.
            this.Loaded += new RoutedEventHandler(MFPPlaylistInformation_Loaded);
        }

        private void MFPPlaylistInformation_Loaded(object sender, RoutedEventArgs e)
        {
            OKButton.Focus();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
