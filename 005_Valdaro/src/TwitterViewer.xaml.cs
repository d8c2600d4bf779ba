/*
 * Panel that shows a Twitter page for a saved search inside a Frame, loading it in two steps. When
 * the control is visible, Reload shows a local loading page; otherwise it blanks the frame. When
 * the loading page finishes, LoadCompleted clears TF_tryURL and navigates to the search or index
 * URL, so later completions do nothing. A navigation failure, or a throw while navigating, shows a
 * local failure page at most once per reload. Embed and tear-off clicks only raise
 * WindowRequestedStateChanged for the host.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Valdaro.ApplicationFramework;
using Valdaro.Utils;

namespace Valdaro
{
    /// <summary>
    /// Interaction logic for TwitterViewer.xaml
    /// </summary>
    public partial class TwitterViewer : UserControl
    {        
        public delegate void WindowRequestedStateChangedEventHandler(object sender, WindowRequestedStateChangedEventArgs e);
        public event WindowRequestedStateChangedEventHandler WindowRequestedStateChanged;
        
        /// <summary>
        /// TF_tryURL is true while the next completed load should start the web navigation.
        /// TF_FailPageLoaded stops the failure page from being navigated to more than once, so
        /// repeated failures show it only once.
        /// </summary>
        private bool TF_tryURL = true;
        private bool TF_FailPageLoaded = false;

        public static readonly DependencyProperty IsEmbeddedProperty =
            DependencyProperty.Register("IsEmbedded", typeof(bool), typeof(TwitterViewer), new UIPropertyMetadata(true));

        /// <summary>
        /// The default is read from the local configuration store once, when the type's static
        /// fields are initialised, and is shared by every instance; values saved later do not
        /// change it.
        /// </summary>
        public static readonly DependencyProperty TwitterSearchTextProperty =
            DependencyProperty.Register("TwitterSearchText", typeof(string), typeof(TwitterViewer), new UIPropertyMetadata(Valdaro.ApplicationFramework.ObjectFactory.LocalConfigurationStore().TwitterSearch));


        public TwitterViewer()
        {
            InitializeComponent();
            // Bindings inside ViewerContent resolve IsEmbedded and TwitterSearchText against this
            // control.
            this.ViewerContent.DataContext = this;
        }

        public bool IsEmbedded
        {
            set
            {
                SetValue(IsEmbeddedProperty, value);
            }
            get
            {
                return (bool)GetValue(IsEmbeddedProperty);
            }
        }
        
        public void Reload()
        {
            if (this.IsVisible)
            {
                TF_tryURL = true;
                TF_FailPageLoaded = false;
                TwitterFrame.Navigate(TwitterFrame.FindResource("LoadingPage") as Page);
            }
            else
                TwitterFrame.Navigate((Uri)null);
        }

        private void Clean()
        {
            TwitterFrame.Navigate((Uri)null);
        }

        private void NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            LoadFailedPage();            
            e.Handled = true;
        }

        private void LoadFailedPage()
        {
            if (!TF_FailPageLoaded)
            {
                TF_FailPageLoaded = true;
                TwitterFrame.Navigate(TwitterFrame.FindResource("LoadFailedPage") as Page);
            }

        }

        private void NavigateWeb()
        {
            System.UriBuilder BuildUri = null;
            // An empty search uses the index URL; otherwise the encoded text is formatted into the
            // search URL's {0} placeholder.
            if (string.IsNullOrEmpty(TwitterSearchText))
                BuildUri = new System.UriBuilder(FPConfiguration.TwitterIndexUrl());
            else
                BuildUri = new System.UriBuilder(string.Format(FPConfiguration.TwitterSearchUrl(), HttpUtility.UrlEncode(TwitterSearchText)));

            try
            {
                TwitterFrame.Navigate(BuildUri.Uri);
            }
            catch
            {
                LoadFailedPage();
            }
        }

        private void LoadCompleted(object sender, NavigationEventArgs e)
        {
            if (TF_tryURL)
            {
                TF_tryURL = false;
                NavigateWeb();
            }
        }

        private void TwitterFrame_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Reload();
        }


        public string TwitterSearchText
        {
            set
            {
                SetValue(TwitterSearchTextProperty, value);
            }
            get
            {
                return (string)GetValue(TwitterSearchTextProperty);
            }
        }

        private void Refresh(object sender, RoutedEventArgs e)
        {
            // Trims, saves and reads the search back so the box shows exactly what was stored,
            // e.g. "  news " becomes "news", then reloads.
            ObjectFactory.LocalConfigurationStore().TwitterSearch = TwitterSearchText.Trim();            
            TwitterSearchText =  ObjectFactory.LocalConfigurationStore().TwitterSearch;
            Reload();
        }

        private void Embed_Click(object sender, RoutedEventArgs e)
        {
            OnWindowRequestedStateChanged(WindowRequestedState.Contracted);
        }

        private void Tearoff_Click(object sender, RoutedEventArgs e)
        {
            OnWindowRequestedStateChanged(WindowRequestedState.Expanded);
        }

        private void OnWindowRequestedStateChanged(WindowRequestedState newState)
        {
            if (WindowRequestedStateChanged != null)
            {
                WindowRequestedStateChanged(this, new WindowRequestedStateChangedEventArgs(newState));
            }
        }
    }
}
