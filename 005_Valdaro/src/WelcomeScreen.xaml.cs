/*
 * Welcome window that loads a loading page and then the online getting-started page into its
 * frame. If navigation fails, it falls back once to a failed page. Two flags step the frame
 * through its first two completed loads. The check box writes the setting that decides whether the
 * application shows this window at startup.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using Valdaro.ApplicationFramework;
using Valdaro.Interfaces;
using Valdaro.Utils;

namespace Valdaro
{
    public partial class WelcomeScreen : Window
    {
        /// <summary>
        /// first and second make each step of LoadCompleted run once; failfirst does the same for
        /// the failure page.
        /// </summary>
        private bool first = true;
        private bool second = true;
        private bool failfirst = true;

        public WelcomeScreen()
        {
            InitializeComponent();

            DataContext = this;
        }

        private Valdaro.Interfaces.ISystemConfigurator Configurator() 
        {
            return Valdaro.ApplicationFramework.ObjectFactory.SystemConfigurator();
        }

        private void Clock_Click(object sender, RoutedEventArgs e)
        {
            DisplayFrame.Source = null;
            Close();
        }


        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void ShowAgain_Checked(object sender, RoutedEventArgs e)
        {
            // Read by the application when the main window opens, to decide whether to show this
            // window.
            Valdaro.ApplicationFramework.ObjectFactory.LocalConfigurationStore().ShowInitialHelp =
                true;
        }

        private void ShowAgain_Unchecked(object sender, RoutedEventArgs e)
        {
            Valdaro.ApplicationFramework.ObjectFactory.LocalConfigurationStore().ShowInitialHelp =
                false;
        }

        private void DisplayFrame_LoadCompleted(object sender, NavigationEventArgs e)
        {
            // Load 1 switches to the LoadingPage resource; when that page has loaded, load 2 sets
            // the support URL; later loads, including that URL, change nothing.
            if (first)
            {
                first = false;
                DisplayFrame.Navigate((DisplayFrame.FindResource("LoadingPage")) as Page);
            }
            else if (second)
            {
                second = false;
                // With online support, the page is requested with viewer=true added to its query.
                if (Configurator().HasFeature(ConfigurationFeatures.OnlineSupport))
                    DisplayFrame.Source = new Uri(String.Format("{0}/Support/GettingStartedEmbed?viewer=true",
                        Valdaro.Utils.FPConfiguration.ValdaroUrl()));
                else
                    DisplayFrame.Source = new Uri(String.Format("{0}/Support/GettingStartedEmbed",
                        Valdaro.Utils.FPConfiguration.ValdaroUrl()));
            }

        }

        private void DisplayFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            // Every failure is handled here, so it is not rethrown. Only the first failure shows
            // the failed page, so a failure while loading that page cannot loop.
            e.Handled = true;
            if (failfirst)
            {
                failfirst = false;
                DisplayFrame.Navigate((DisplayFrame.FindResource("FailedPage")) as Page);
            }
        }

    }
}
