/*
 * Answers path queries by forwarding each property read to a proxy that is created once per
 * instance. Every getter asks the proxy afresh through an out parameter, so no value is cached and
 * each read returns whatever the proxy reports at that moment.
 */
using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Windows;
using Valdaro.Interfaces;
using GrassrootConnection;


namespace Valdaro.ApplicationFramework
{
    class FileLocator : IFileLocator
    {

        /// <summary>
        /// Created in the constructor and shared by all getters of this instance.
        /// </summary>
        IMWProxy proxy;
        
        public FileLocator() : base()
        {                        
            proxy = new TMwDbProxy();
        }

        public string AppDataRoot {
            get{                
                string result;
                proxy.GetAppDataRoot(out result);
                return result;
            }
        }

        public string AppDataPath {
            get{
                string result;
                proxy.GetAppDataPath(out result);
                return result;
                    
            }
        }

        public string ShadowPath {
            get{
	            
			string result;
                proxy.GetShadowPath(out result);
                return result;
            }            
        }

        public string UpdatePath {
            get{
            	string result;
                proxy.GetUpdatePath(out result);
                return result;
            }            
        }

        public bool IsMachineInstallation
        {
            get { throw new NotImplementedException(); }
        }
    }
}
