/*
 * Hands out the application's shared service objects. Most accessors create their object lazily on
 * first call and keep it in a static field, guarded by a lock object of its own. The connector,
 * display and output accessors return a new object on every call instead. Constructor arguments
 * are resolved by calling other accessors of this class while a lock is held. The first call to
 * SystemConfigurator or VersionChecker can therefore build a chain of singletons: license manager,
 * session manager, credential stores, local configuration store, trace and file locator.
 */
using System.Data.SqlClient;
using System.Windows;
using Valdaro.Configuration;
using Valdaro.Interfaces;
using Valdaro.Utils;
using GrassrootConnection;


namespace Valdaro.ApplicationFramework {
	public class ObjectFactory {
		/// <summary>
		/// Guards only the creation of the messages object.
		/// </summary>
		static         object              FactoryLock           = new object();
        static ISystemMessages _SystemMessages = null;
        public static ISystemMessages SystemMessages() {

            // Double-checked creation. The outer test skips the lock once the object exists. The
            // inner test stops a thread that was waiting on the lock from building a second
            // instance.
            if (_SystemMessages == null)
            {
                lock (FactoryLock)
                {
                    if (_SystemMessages == null)
                    {
                        _SystemMessages = new Messages();
                    }
                }
            }

            return _SystemMessages;
		}

        static object              ConfiguratorLock      = new object();
        static ISystemConfigurator _SystemConfigurator = null;
        public static ISystemConfigurator SystemConfigurator() {

            if (_SystemConfigurator == null)
            {
                lock (ConfiguratorLock)
                {
                    if (_SystemConfigurator == null)
                    {
                        // Runs while ConfiguratorLock is held. LicenseManager pulls in the session
                        // manager, credential store, local configuration store, trace and file
                        // locator. ValdaroStoreConnector pulls in the machine credential store.
                        _SystemConfigurator = new Configurator(LicenseManager(),
                            FeatureStoreConnector(),
                            SystemMessages(),
                            ValdaroStoreConnector(),
                            CredentialStore());
                    }
                }
            }

            return _SystemConfigurator;
        }
		
		static object              CredentialStoreLock   = new object();
        static ICredentialStore _CredentialStore      = null;
        public static ICredentialStore CredentialStore() {
			
			if (_CredentialStore == null) {
				lock(CredentialStoreLock) {
					if (_CredentialStore == null) {						
						// Wraps the single local configuration store, so both objects stay one per
						// process.
						_CredentialStore = new CredentialStore(LocalConfigurationStore());						
					}
				}
			}
			
			return _CredentialStore;
		}
		
        static object MachineCredentialStoreLock = new object();
        static IMachineCredentialStore _MachineCredentialStore = null;
        public static IMachineCredentialStore MachineCredentialStore() {
            
            if (_MachineCredentialStore == null) {
                lock (MachineCredentialStoreLock) {
                    if (_MachineCredentialStore == null) {
                        _MachineCredentialStore = new MachineCredentialStore();
                    }
                }
            }

            return _MachineCredentialStore;
        }
        
        /// <summary>
        /// Not cached: each call builds a new connector.
        /// </summary>
        public static IFeatureStoreConnector FeatureStoreConnector() {			
            return new FeatureStoreConnector();
		}
		
        public static IValdaroStoreConnector ValdaroStoreConnector() {
            // A new connector on each call, but every one of them gets the same machine credential
            // store.
            return new ValdaroStoreConnector(MachineCredentialStore());
        }

        public static IPlaylistCollectionConnector PlaylistCollectionConnector() {
            return new PlaylistCollectionConnector();
        }
        
        public static IDisplayConfiguration DisplayConfigurator()
        {
            return new GrassrootDisplayConfigurator();
        }

        /// <summary>
        /// Each listed device type maps to a proxy type constant. Any other value falls out of the
        /// switch and returns null, so callers must check the result.
        /// </summary>
        public static IOutputProxy OutputDevice(OutputDeviceType devType) {
            switch(devType) {
                case OutputDeviceType.Main:
                    return new TOutputProxy(TOutputProxy.MainOutputType);
                case OutputDeviceType.Audio:
                    return new TOutputProxy(TOutputProxy.AudioPlayerType);
                case OutputDeviceType.VideoPrep:
                    return new TOutputProxy(TOutputProxy.VideoPrepType);
            }
            return null;
        }

        static object FileLocatorLock = new object();
        static IFileLocator _FileLocator = null;
        public static IFileLocator FileLocator()
        {
            if (_FileLocator == null) 
            {
                lock (FileLocatorLock)
                {
                    if (_FileLocator == null)
                    {
                        // Builds the Valdaro.Utils implementation, not the FileLocator class
                        // declared in this namespace.
                        _FileLocator = new Valdaro.Utils.FileLocator();
                    }
                }
            }
            return _FileLocator;
        }
        
        static object TraceLock = new object();
        static ITrace _TraceObj = null;
        public static ITrace Trace() 
        {
            if (_TraceObj == null)
            {
                lock (TraceLock)
                {
                    if (_TraceObj == null)
                    {
                        // The data path is read from the file locator once, when the trace object
                        // is first created.
                        _TraceObj = new ValdaroTrace(FileLocator().AppDataPath);
                    }
                }
            }
            return _TraceObj;
        }

        static object               LocalConfigurationStoreLock = new object();
        static ILocalConfigurationStore _LocalConfigurationStoreObj = null;
        public static ILocalConfigurationStore LocalConfigurationStore()
        {
            if (_LocalConfigurationStoreObj == null)
            {
                lock (LocalConfigurationStoreLock)
                {
                    if (_LocalConfigurationStoreObj == null)
                    {
                        _LocalConfigurationStoreObj = new LocalConfigurationStore();
                    }
                }
            }
            return _LocalConfigurationStoreObj;
        }

        static object VersionCheckerLock = new object();
        public static IVersionChecker VersionChecker()
        {
            if (_VersionCheckerObj == null)
            {
                lock (VersionCheckerLock)
                {
                    if (_VersionCheckerObj == null)
                    {
                        _VersionCheckerObj = new Valdaro.Utils.VersionChecker(
                            ValdaroStoreConnector(),
                            SystemConfigurator(),
                            CredentialStore(),
                            FileLocator());
                    }
                }
            }
            return _VersionCheckerObj;
        }

        /// <summary>
        /// Declared below its accessor, but it is still null before the first VersionChecker call.
        /// </summary>
        static IVersionChecker _VersionCheckerObj = null;


        static object SessionManagerLock = new object();
        /// <summary>
        /// Typed as the concrete class so that the one object can be returned both as
        /// ISessionManager and as IPackageDelivery.
        /// </summary>
        static SessionManager _SessionManagerObj = null;
        public static ISessionManager SessionManager()
        {
            if (_SessionManagerObj == null)
            {
                lock (SessionManagerLock)
                {
                    if (_SessionManagerObj == null)
                    {
                        _SessionManagerObj = new SessionManager(CredentialStore(), Trace());
                    }
                }
            }
            return _SessionManagerObj;

        }
        
        /// <summary>
        /// Shares its field and lock with SessionManager(). Whichever method runs first creates the
        /// single instance, and both methods return it.
        /// </summary>
        public static IPackageDelivery SessionManagerDelivery()
        {
            if (_SessionManagerObj == null)
            {
                lock (SessionManagerLock)
                {
                    if (_SessionManagerObj == null)
                    {
                        _SessionManagerObj = new SessionManager(CredentialStore(), Trace());
                    }
                }
            }
            return _SessionManagerObj;
        }


        static object LicenseManagerLock = new object();
        static ILicenseManager _LicenseManagerObj = null;
        public static ILicenseManager LicenseManager()
        {
            if (_LicenseManagerObj == null)
            {
                lock (LicenseManagerLock)
                {
                    if (_LicenseManagerObj == null)
                    {
                        // Receives the shared session manager through its IPackageDelivery view.
                        _LicenseManagerObj = new LicenseManager(SessionManagerDelivery(),
                            CredentialStore(),
                            FileLocator());
                    }
                }
            }
            return _LicenseManagerObj;
        }

        static object AppResourcesLock = new object();
        static IResourceManager _AppResourcesObj = null;
        public static IResourceManager AppResources
        {
            get
            {
                if (_AppResourcesObj == null)
                {
                    lock (AppResourcesLock)
                    {
                        if (_AppResourcesObj == null)
                        {
                            // The LookAndFeel string is read once, on first access.
                            // ResourceManager splits it on commas and layers those resource sets
                            // over the Default set. A null or empty value yields only the
                            // defaults.
                            _AppResourcesObj = new Valdaro.Configuration.ResourceManager(LocalConfigurationStore().LookAndFeel);
                        }
                    }
                }
                return _AppResourcesObj;
            }
        }
    }
}
