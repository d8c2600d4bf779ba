/*
 * Shows a notice panel offering a conversion from viewer when the configurator's features are
 * valid and include Disabled and ViewerToPersonal, and the local setting still asks for the
 * notice. The configurator is fetched on Loaded, and each FeaturesChanged queues a re-check on the
 * control's dispatcher. While the panel is visible, lost focus is pulled back to the convert
 * button. Conversion errors are exposed through the HasError and ErrorValue dependency properties
 * for the XAML bindings.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Valdaro.ApplicationFramework;
using Valdaro.Interfaces;
using Valdaro.Utils;

namespace Valdaro
{
    /// <summary>
    /// Interaction logic for LicenseAvailable.xaml
    /// </summary>
    public partial class LicenseAvailable : UserControl
    {
        /// <summary>
        /// Assigned in the Loaded handler; CheckFeatures reads it, so it must not run before
        /// Loaded.
        /// </summary>
        private ISystemConfigurator _Configurator;

        public LicenseAvailable()
        {
            InitializeComponent();
            // Lets the XAML bind straight to HasError and ErrorValue on this control.
            DataContext = this;

            Loaded += (sender, e) =>
                          {
                              _Configurator = ObjectFactory.SystemConfigurator();
                              _Configurator.FeaturesChanged += (sender2, e2) =>
                                                                   {
                                                                       // Queued at Background priority on this control's
                                                                       // dispatcher, so the check runs on the UI thread
                                                                       // after higher-priority work and the event raiser
                                                                       // does not wait for it.
                                                                       this.Dispatcher.BeginInvoke(
                                                                           System.Windows.Threading.
                                                                               DispatcherPriority.Background,
                                                                           new System.Threading.
                                                                               SendOrPostCallback(
                                                                               (d) => CheckFeatures()), null);
                                                                   };
                              CheckFeatures();
                          };
            // Both focus events go to FocusThis, which acts only while the panel is visible.
            LostFocus += (sender, e) =>
                             {
                                 FocusThis();
                             };
            LostKeyboardFocus += (sender, e) =>
                                     {
                                         FocusThis();
                                     };
            CommandBindings.Add(
                        new CommandBinding(ValdaroCommands.ConvertFromViewerCmd, ConvertFromViewerExecuted,
                                           ConvertFromViewerCanExecute));
        }

        public Window1 MainWindow
        {
            get
            {
                return Application.Current.MainWindow as Window1;
            }
        }

        /// <summary>
        /// All four conditions must hold to show the panel; if any one fails it is hidden, and
        /// Hidden still reserves its layout space, unlike Collapsed.
        /// </summary>
        private void CheckFeatures()
        {
            if (_Configurator.IsFeaturesValid &&
                _Configurator.HasFeature(ConfigurationFeatures.Disabled) &&
                _Configurator.HasFeature(ConfigurationFeatures.ViewerToPersonal) &&
                ObjectFactory.LocalConfigurationStore().NotifyLicenseAvailability)
            {
                Visibility = Visibility.Visible;
                FocusThis();
            }
            else
            {
                Visibility = Visibility.Hidden;
            }
        }

        private void FocusThis()
        {
            if (IsActive)
                ConvertFromViewerButton.Focus();
        }

        public bool IsActive
        {
            get
            {
                return Visibility == Visibility.Visible;
            }
        }

        public bool HasError
        {
            get { return (bool)GetValue(HasErrorProperty); }
            set { SetValue(HasErrorProperty, value);}
        }

        public string ErrorValue
        {
            get { return (string)GetValue(ErrorValueProperty); }
            set { SetValue(ErrorValueProperty, value); }
        }

        /// <summary>
        /// Null or empty clears the error; otherwise the text is set before HasError turns true, so
        /// the bound text is in place when the flag flips.
        /// </summary>
        public void SetError(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                HasError = false;
                ErrorValue = "";
            }
            else
            {
                ErrorValue = value;
                HasError = true;
            }
        } 

        #region Private


        private ICredentialStore CredentialStore
        {
            get { return ObjectFactory.CredentialStore(); }
        }

        private void ConvertFromViewerCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Both buttons stay disabled until the conversion callback runs; they are re-enabled
        /// whatever the outcome, and success leaves any earlier error text in place.
        /// </summary>
        private void ConvertFromViewerExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            SuppressButton.IsEnabled = false;
            ConvertFromViewerButton.IsEnabled = false;
            LicenseHandler.ConvertFromViewer(
                (result) =>
                    {
                        if (!result.IsConversionSuccessful)
                            SetError(result.Message);
                        SuppressButton.IsEnabled = true;
                        ConvertFromViewerButton.IsEnabled = true;
                    }
                );
            
        }

        /// <summary>
        /// Hides only until the next CheckFeatures; Suppress instead stores the setting as false,
        /// so later checks keep the panel hidden.
        /// </summary>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Visibility = Visibility.Hidden;
        }

        private void SuppressButton_Click(object sender, RoutedEventArgs e)
        {
            ObjectFactory.LocalConfigurationStore().NotifyLicenseAvailability = false;
            CheckFeatures();
        }
        #endregion

        #region Dependency properties

        /// <summary>
        /// Defaults are false and "", matching the cleared state that SetError sets.
        /// </summary>
        public static readonly DependencyProperty HasErrorProperty =
            DependencyProperty.Register("HasError", typeof(bool), typeof(LicenseAvailable),
                                           new PropertyMetadata(false));
        public static readonly DependencyProperty ErrorValueProperty =
            DependencyProperty.Register("ErrorValue", typeof(string), typeof(LicenseAvailable),
                                           new PropertyMetadata(""));

        #endregion

    }
}
