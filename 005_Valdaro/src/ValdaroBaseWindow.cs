using System.Windows;
using Valdaro.ApplicationFramework;
using Valdaro.Interfaces;

namespace Valdaro
{
    /// <summary>
    /// Valdaro.ValdaroBaseWindow ss probably all windows should specilize from. It handles the registration
    /// of a window with The ISystemMessages for display of alert messages.
    /// </summary>
    public class ValdaroBaseWindow : Window
    {
        public ISystemConfigurator Configurator { 
            get;
            private set;
        }

        public ISystemMessages MessageHandler { 
            get; 
            private set;
        }

        /// <summary>
        /// The base constructor runs before a derived window's constructor, so Configurator and
        /// MessageHandler are already set there.
        /// </summary>
        public ValdaroBaseWindow()
        {
            MessageHandler = ObjectFactory.SystemMessages();
            Configurator = ObjectFactory.SystemConfigurator();

            // Hooking waits for Loaded, when the window has been loaded.
            Loaded += (sender, e) => MessageHandler.HookWindow(sender as Window);
        }
    }
}
