/*
 * Holds a native playlist pointer in m_PL and exposes its operations as managed calls. Each public
 * operation calls one native function. Any exception thrown during that call is wrapped in
 * PlaylistAccessInfrastructureException, named after the operation. A false or zero result is
 * returned as it is, for the caller to interpret. ReleaseNative destroys the native playlist and
 * clears the pointer, so repeated Dispose calls do nothing. MarshalString and UnMarshalString
 * convert between managed strings and fixed ANSI byte buffers.
 */
namespace GrassrootConnection {
    using System;
    
    
    public partial class TPlaylistProxy : System.IDisposable {
        
        private unsafe TPlaylist* m_PL;
        
        private unsafe void ReleaseNative() {
            if ((this.m_PL != null)) {
                TPlaylist* plist = this.m_PL;
                // The return value is not used. The pointer is cleared next, so it is never passed
                // to DestroyPlaylist twice.
                void* value = NativeMethods.DestroyPlaylist(plist, 1);
                this.m_PL = null;
            }
        }
        
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
        public unsafe bool DeleteCue(uint CueID) {
            System.Exception inner = null;
            bool result;
            try {
                // The ID is cast to int for the native call, so an ID above int.MaxValue, such as
                // 0x80000000, arrives as -2147483648.
                result = NativeMethods.PlaylistDeleteCue(this.m_PL, ((int)(CueID)));
            }
            catch (System.Exception ex) {
                inner = ex;
                throw new Valdaro.Interfaces.PlaylistAccessInfrastructureException("TPlaylist::DeleteCue failed", inner);
            }
            return result;
        }
        
        public unsafe int GetCueCount() {
            System.Exception inner = null;
            int result;
            try {
                result = NativeMethods.PlaylistGetCueCount(this.m_PL);
            }
            catch (System.Exception ex) {
                inner = ex;
                throw new Valdaro.Interfaces.PlaylistAccessInfrastructureException("TPlaylist::GetCueCount failed", inner);
            }
            return result;
        }
        
        public unsafe uint GetNextByID(uint CueID) {
            System.Exception inner = null;
            uint result;
            try {
                // An argument of 0 asks for the first cue, and a result of 0 means there is no
                // further cue.
                result = NativeMethods.PlaylistGetNextByID(this.m_PL, CueID);
            }
            catch (System.Exception ex) {
                inner = ex;
                throw new Valdaro.Interfaces.PlaylistAccessInfrastructureException("TPlaylist::GetNextByID failed", inner);
            }
            return result;
        }
        
        public unsafe uint InsertCue(uint MediaID, int Position) {
            System.Exception inner = null;
            uint result;
            try {
                // The final argument is always true here. Callers treat a returned 0 as a failed
                // insert.
                result = NativeMethods.PlaylistInsertCue(this.m_PL, MediaID, Position, true);
            }
            catch (System.Exception ex) {
                inner = ex;
                throw new Valdaro.Interfaces.PlaylistAccessInfrastructureException("TPlaylist::InsertCue failed", inner);
            }
            return result;
        }
        
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
        public unsafe bool MoveCue(uint CueID, int newPosition) {
            System.Exception inner = null;
            bool result;
            try {
                result = NativeMethods.PlaylistMoveCue(this.m_PL, CueID, newPosition);
            }
            catch (System.Exception ex) {
                inner = ex;
                throw new Valdaro.Interfaces.PlaylistAccessInfrastructureException("TPlaylist::MoveCue failed", inner);
            }
            return result;
        }
        
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
        public unsafe bool Open(uint PlaylistID) {
            System.Exception inner = null;
            bool result;
            try {
                // A false result means the playlist could not be opened; PlaylistConnector then
                // disposes this proxy and throws.
                result = NativeMethods.PlaylistOpen(this.m_PL, PlaylistID);
            }
            catch (System.Exception ex) {
                inner = ex;
                throw new Valdaro.Interfaces.PlaylistAccessInfrastructureException("TPlaylist::Open failed", inner);
            }
            return result;
        }
        
        private unsafe void MarshalString(string inStr, sbyte* buf, int size) {
            int i;
            sbyte* cbuf;
            // The ANSI copy lives in unmanaged memory and is freed right after strcpy_s.
            System.IntPtr tmpLPtr = System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(inStr);
            cbuf = ((sbyte*)(tmpLPtr.ToPointer()));
            // Zero-filling all size bytes leaves the tail of buf cleared after the copied text.
            for (i = 0; i < size; i = (i + 1)) {
                buf[i] = ((sbyte)(0));
            }
            // Passing size-1 as the destination size means the last byte of buf is never written
            // and stays zero.
            NativeMethods.strcpy_s(buf, ((uint)((size - 1))), cbuf);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(tmpLPtr);
        }
        
        private unsafe string UnMarshalString(sbyte* buf) {
            // Decodes ANSI bytes up to the first zero byte.
            string outStr = System.Runtime.InteropServices.Marshal.PtrToStringAnsi(((System.IntPtr)(buf)));
            return outStr;
        }
        
        protected virtual void Dispose([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing) {
            if (disposing) {
                // Only the explicit Dispose path destroys the native playlist; with false nothing
                // is freed.
                this.ReleaseNative();
            }
        }
        
        public void Dispose() {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
    }
}
