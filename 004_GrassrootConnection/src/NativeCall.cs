namespace GrassrootConnection {
    using System;
    using Valdaro.Interfaces;
    
    
    /// <summary>
    /// Runs one native call for a proxy. Whatever the call throws is wrapped, with the original as
    /// the inner exception; its return value is handed back unchanged.
    /// </summary>
    internal static class NativeCall {
        
        internal static T Run<T>(string what, Func<T> call) {
            try {
                return call();
            }
            catch (System.Exception ex) {
                throw new PlaylistAccessInfrastructureException(what + " failed", ex);
            }
        }
        
        internal static void Run(string what, Action call) {
            Run(what, () => { call(); return 0; });
        }
    }
}
