/*
 * Full-cover control that blocks the application while the configured license features are not
 * usable. On load it fetches the system configurator, checks the features at once and rechecks
 * them whenever they change. It hides itself only when the features are valid and include full or
 * simple mode; otherwise it shows itself and keeps focus on the Renew button. From here the user
 * can convert to the viewer through LicenseHandler, with failures shown through HasError and
 * ErrorValue, or shut the application down.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Valdaro.ApplicationFramework;
using Valdaro.Interfaces;
using Valdaro.Utils;

namespace Valdaro
{

    /// <summary>
    /// Interaction logic for LicenseExpired.xaml
    /// </summary>
    public partial class LicenseExpired : UserControl
    {
        public LicenseExpired()
        {
            InitializeComponent();
            this.DataContext = this;
            this.Loaded += (sender, e) =>
            {
                _Configurator = ObjectFactory.SystemConfigurator();
                _Configurator.FeaturesChanged += (sender2, e2) =>
                {
                    // Instead of calling CheckFeatures directly, the handler queues it on this
                    // control's dispatcher at Background priority, so the check and the visibility
                    // change run on the UI thread.
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action<object>(d => CheckFeatures()), null);
                };
                CheckFeatures();
            };
            // Both focus-loss events call FocusThis, which returns focus to RenewButton while the
            // cover is visible, so focus stays on the cover.
            this.LostFocus += (sender, e) => FocusThis();
            this.LostKeyboardFocus += (sender, e) => FocusThis();
            this.CommandBindings.Add(new CommandBinding(Utils.ValdaroCommands.ConvertToViewerCmd, ConvertToViewerExecuted, ConvertToViewerCanExecute));
        }

        public static readonly DependencyProperty HasErrorProperty =
            DependencyProperty.Register("HasError", typeof(bool), typeof(LicenseExpired), new PropertyMetadata(false));

        public static readonly DependencyProperty ErrorValueProperty =
                     DependencyProperty.Register("ErrorValue", typeof(string), typeof(LicenseExpired), new PropertyMetadata(""));
        
        private ISystemConfigurator _Configurator;
        public Window1 MainWindow { get { return Application.Current.MainWindow as Window1; } }

        private void CheckFeatures()
        {
            if (_Configurator.IsFeaturesValid && (_Configurator.HasFeature(ConfigurationFeatures.FullMode) || _Configurator.HasFeature(ConfigurationFeatures.SimpleMode)))
                Visibility = System.Windows.Visibility.Hidden;
            else
            {
                Visibility = System.Windows.Visibility.Visible;
                FocusThis();
            }
        }

        private void FocusThis()
        {
            if(IsActive)
                RenewButton.Focus();
        }

        public bool IsActive
        {
            get { return Visibility == System.Windows.Visibility.Visible; }
        }

        public bool HasError
        {
            set
            {
                SetValue(LicenseExpired.HasErrorProperty, value);
            }
            get
            {
                return (bool)GetValue(LicenseExpired.HasErrorProperty);
            }
        }

        public string ErrorValue
        {
            set
            {
                SetValue(LicenseExpired.ErrorValueProperty, value);
            }
            get
            {
                return (string)GetValue(LicenseExpired.ErrorValueProperty);
            }
        }

        /// <summary>
        /// The text is set before HasError becomes true, and HasError is cleared before the text.
        /// So, through this method, HasError is never true alongside an empty ErrorValue; null or
        /// empty input clears the error.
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

        private Valdaro.Interfaces.ICredentialStore CredentialStore { get { return ObjectFactory.CredentialStore(); } }


        private void ConvertToViewerCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Conversion is offered only while the main window is not already a viewer.
            e.CanExecute = !MainWindow.IsViewer;
        }

        private void ConvertToViewerExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Both buttons stay disabled until the callback runs, so neither a second conversion
            // nor a renew can start while one is pending; on failure the result message is set
            // before they are re-enabled.
            RenewButton.IsEnabled = false;
            ConvertToViewerButton.IsEnabled = false;
                        
            LicenseHandler.ConvertToViewer(result =>
            {
                if (!result.IsConversionSuccessful)
                    SetError(result.Message);                    
                
                RenewButton.IsEnabled = true;
                ConvertToViewerButton.IsEnabled = true;

            });
        }
        
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();

        }

    }
}
