/*
 * Wraps a native media-database handle held in m_MW and offers three kinds of call on it. It
 * decrements a media item's reference count, takes and releases the database lock, and turns a
 * native TMwRecord into a MediaDTO. DecrementRefCount wraps any exception from its native call in
 * PlaylistAccessInfrastructureException, keeping the original as the inner exception. LockDatabase
 * and UnlockDatabase call native functions that take no handle, so the lock is not tied to this
 * instance and callers must pair the two calls themselves. Dispose(true) releases the native
 * handle through ReleaseNative.
 */
namespace GrassrootConnection {
    using System;
    using Valdaro.Interfaces;
    
    
    public partial class TMwDbProxy : IMWProxy, System.IDisposable {
        
        private unsafe TMwDb* m_MW;
        
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
        public virtual unsafe bool DecrementRefCount(uint mediaID) {
            System.Exception inner = null;
            bool result;
            try {
                result = NativeMethods.MwDbDecrementRefCount(this.m_MW, mediaID);
            }
            catch (System.Exception ex) {
                inner = ex;
                throw new PlaylistAccessInfrastructureException("TMwDbProxy::DecrementRefCount failed", inner);
            }
            return result;
        }
        
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
        public virtual bool LockDatabase(int timeout) {
            bool result = NativeMethods.LockDatabase(timeout);
            return result;
        }
        
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
        public virtual bool LockDatabase() {
            // The parameterless overload passes a timeout of 1000 unchanged to the native lock
            // call.
            bool result = this.LockDatabase(1000);
            return result;
        }
        
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
        public virtual bool UnlockDatabase() {
            bool result = NativeMethods.UnlockDatabase();
            return result;
        }
        
        private unsafe Valdaro.DTO.MediaDTO ToDTO(TMwRecord* rec) {
            DateTime dt = default(DateTime);
            // An all-zero date pair is treated as no date and replaced by the current local time.
            if (((rec->filedateHi != 0) 
                        || (rec->filedateLo != 0))) {
                // Both halves are cast to uint before widening, so a low word with its top bit set
                // is not sign-extended. Example: hi 1 and lo 0x80000000 give 0x180000000, which is
                // 6442450944.
                long ltmp = ((long)((((long)(((uint)(rec->filedateHi)))) 
                            << 32))) 
                            + ((uint)(rec->filedateLo));
                // FromFileTime reads the value as a Windows file time and converts it to local
                // time.
                dt = System.DateTime.FromFileTime(ltmp);
            }
            else {
                dt = System.DateTime.Now;
            }
            // Duration is cast from uint to int. The seven ints from offset 304 onward are passed
            // by position, in field order.
            Valdaro.DTO.MediaDTO ret = new Valdaro.DTO.MediaDTO(((uint)(rec->MediaID)), this.UnMarshalString(rec->Filename), dt, rec->MediaType, ((int)(rec->Duration)), rec->Noload, rec->NoDB, rec->NoMeters, rec->NoLibrary, rec->NoProcess, rec->NoImport, rec->NoRun);
            return ret;
        }
        
        private unsafe void MarshalString(string inStr, sbyte* buf, int size) {
            int i;
            sbyte* cbuf;
            // The string is copied into a temporary unmanaged ANSI buffer, which is freed once the
            // copy is done.
            System.IntPtr tmpLPtr = System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(inStr);
            cbuf = ((sbyte*)(tmpLPtr.ToPointer()));
            // Clearing all size bytes first leaves every byte after the copied text at zero.
            for (i = 0; i < size; i = (i + 1)) {
                buf[i] = ((sbyte)(0));
            }
            // strcpy_s is told the buffer holds size-1 bytes, so the last byte of buf is never
            // written and stays zero from the fill.
            NativeMethods.strcpy_s(buf, ((uint)((size - 1))), cbuf);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(tmpLPtr);
        }
        
        private unsafe string UnMarshalString(sbyte* buf) {
            // Reads ANSI bytes from buf up to the first zero byte.
            string outStr = System.Runtime.InteropServices.Marshal.PtrToStringAnsi(((System.IntPtr)(buf)));
            return outStr;
        }
        
        protected virtual void Dispose([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing) {
            if (disposing) {
                this.ReleaseNative();
            }
        }
        
        public void Dispose() {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
        
        /// <summary>
        /// The explicit offsets must match the native record exactly, and declaration order does
        /// not matter. Filename fills bytes 28..287, directly before filedateLo at 288. Bytes
        /// 300..303 hold the media type.
        /// </summary>
        [System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Explicit)]
        public unsafe struct TMwRecord {
            
            [System.Runtime.InteropServices.FieldOffsetAttribute(28)]
            public fixed sbyte Filename[260];
            
            [System.Runtime.InteropServices.FieldOffsetAttribute(20)]
            public uint MediaID;

            [System.Runtime.InteropServices.FieldOffsetAttribute(296)]
            public uint Duration;

            /// <summary>
            /// The media type bits follow Duration. The ints from 304 on carry, in this order, the
            /// DTO's thumbLoc, thumbCount, thumbSize, left, right, top and bottom; NoThumb at 332 is
            /// not read.
            /// </summary>
            [System.Runtime.InteropServices.FieldOffsetAttribute(300)]
            public uint MediaType;
            
            [System.Runtime.InteropServices.FieldOffsetAttribute(304)]
            public int Noload;

            [System.Runtime.InteropServices.FieldOffsetAttribute(308)]
            public int NoDB;

            [System.Runtime.InteropServices.FieldOffsetAttribute(312)]
            public int NoMeters;

            [System.Runtime.InteropServices.FieldOffsetAttribute(316)]
            public int NoLibrary;

            [System.Runtime.InteropServices.FieldOffsetAttribute(320)]
            public int NoProcess;

            [System.Runtime.InteropServices.FieldOffsetAttribute(324)]
            public int NoImport;

            [System.Runtime.InteropServices.FieldOffsetAttribute(328)]
            public int NoRun;

            [System.Runtime.InteropServices.FieldOffsetAttribute(332)]
            public int NoThumb;
            
            [System.Runtime.InteropServices.FieldOffsetAttribute(292)]
            public uint filedateHi;

            [System.Runtime.InteropServices.FieldOffsetAttribute(288)]
            public uint filedateLo;
        }
    }
}
