/*
 * Wraps a native playlist collection that the constructor creates and Dispose releases; the other
 * operations run through NativeCall.Run under a label naming the operation. Calls that return a
 * name share Named, which gives the engine one StringBuilder of NameSize characters and reads it
 * only on a nonzero result. GetName and Rename turn their bool into 1 or 0 so they can use Named,
 * then compare the result with 0. The playlists can be walked by calling GetNextID, starting from
 * 0.
 */
namespace GrassrootConnection {
    using System;
    using System.Text;
    
    
    /// <summary>
    /// The engine's collection of playlists. Names are unique there, so New, Rename and Copy hand
    /// back the name the engine actually gave; a returned ID of 0 means failure.
    /// </summary>
    public class TPlaylistCollectionProxy : System.IDisposable {
        
        /// <summary>
        /// Serves both as the StringBuilder's capacity and as the buffer size passed to the engine,
        /// so the two always agree.
        /// </summary>
        private const int NameSize = 260;
        
        private unsafe TPlaylistCollection* m_PC;
        
        public unsafe TPlaylistCollectionProxy() {
            this.m_PC = NativeMethods.CreatePlaylistCollection();
        }
        
        public unsafe void Dispose() {
            if ((this.m_PC != null)) {
                NativeMethods.DestroyPlaylistCollection(this.m_PC, 1);
                // Clearing m_PC after destroying it makes a second Dispose do nothing.
                this.m_PC = null;
            }
        }
        
        public unsafe int GetCount() {
            return NativeCall.Run("TPlaylistCollection::GetCount", () => NativeMethods.PlaylistCollectionGetCount(this.m_PC));
        }
        
        /// <summary>
        /// Passing 0 gives the first playlist ID; 0 comes back after the last.
        /// </summary>
        public unsafe uint GetNextID(uint prevID) {
            return NativeCall.Run("TPlaylistCollection::GetNextID", () => NativeMethods.PlaylistCollectionGetNextID(this.m_PC, prevID));
        }
        
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
        public unsafe bool GetName(uint PlaylistID, out string name) {
            // A false result becomes 0u, so Named sets name to null and GetName returns false.
            return this.Named("GetName", buf => NativeMethods.PlaylistCollectionGetName(this.m_PC, PlaylistID, buf, NameSize) ? 1u : 0u, out name) != 0;
        }
        
        public unsafe uint New(string name, out string actualName) {
            return this.Named("New", buf => NativeMethods.PlaylistCollectionNew(this.m_PC, name, buf, NameSize), out actualName);
        }
        
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
        public unsafe bool Rename(uint PlaylistID, string newName, out string actualName) {
            return this.Named("Rename", buf => NativeMethods.PlaylistCollectionRename(this.m_PC, PlaylistID, newName, buf, NameSize) ? 1u : 0u, out actualName) != 0;
        }
        
        public unsafe uint Copy(uint PlaylistID, string newName, out string actualName) {
            return this.Named("Copy", buf => NativeMethods.PlaylistCollectionCopy(this.m_PC, PlaylistID, newName, buf, NameSize), out actualName);
        }
        
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
        public unsafe bool Delete(uint PlaylistID) {
            return NativeCall.Run("TPlaylistCollection::Delete", () => NativeMethods.PlaylistCollectionDelete(this.m_PC, PlaylistID));
        }
        
        /// <summary>
        /// The name comes back through buf; it is null when the call failed (returned 0).
        /// </summary>
        private uint Named(string what, Func<StringBuilder, uint> call, out string name) {
            StringBuilder buf = new StringBuilder(NameSize);
            // The engine fills buf inside this call, so buf is read only after Run returns.
            uint result = NativeCall.Run("TPlaylistCollection::" + what, () => call(buf));
            // For example, New returning ID 7 yields the buffer's text, while a result of 0 yields
            // null whatever the buffer holds.
            name = ((result != 0) ? buf.ToString() : null);
            return result;
        }
    }
}
