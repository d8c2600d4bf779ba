/*
 * Simple information window: once it has loaded, keyboard focus moves to its OK button, and
 * clicking that button closes the window; nothing is read or returned.
 */
using System.Windows;
using System.Windows.Controls;

namespace Valdaro
{
    /// <summary>
    /// Interaction logic for CueInformation.xaml
    /// </summary>
    public partial class CueInformation : Window
    {
        public CueInformation()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(CueInformation_Loaded);
        }

        void CueInformation_Loaded(object sender, RoutedEventArgs e)
        {
            OKButton.Focus();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        
    }
}
