namespace GrassrootConnection {
    using System;
    using System.Collections.Generic;
    using Valdaro.DTO;
    
    
    public partial class TMwDbProxy {
        
        private const int PathSize = 260;
        
        private unsafe delegate bool RecordCall(TMwRecord* rec);
        
        private unsafe delegate bool PathCall(sbyte* buf, int size);
        
        public unsafe TMwDbProxy() {
            this.m_MW = NativeMethods.CreateMwDb();
        }
        
        /// <summary>
        /// Clearing m_MW after destroying it makes a second Dispose do nothing.
        /// </summary>
        private unsafe void ReleaseNative() {
            if ((this.m_MW != null)) {
                NativeMethods.DestroyMwDb(this.m_MW, 1);
                this.m_MW = null;
            }
        }
        
        /// <summary>
        /// The file is copied into the shadow folder, and the caller holds one reference to the new
        /// record until DecrementRefCount. Null when the file cannot be taken in.
        /// </summary>
        public virtual unsafe MediaDTO CreateRecord(string path, bool deleteAfterCopy) {
            return this.Record("CreateRecord", path, rec => NativeMethods.MwDbCreateRecord(this.m_MW, rec, deleteAfterCopy));
        }
        
        /// <summary>
        /// Null when the path is unknown (and not inserted). An inserted record holds no reference.
        /// </summary>
        public virtual unsafe MediaDTO FindRecord(string path, bool insert) {
            return this.Record("FindRecord", path, rec => NativeMethods.MwDbFindRecordByName(this.m_MW, rec, insert));
        }
        
        public virtual unsafe MediaDTO FindRecord(uint mediaID) {
            return this.Record("FindRecord", "", rec => NativeMethods.MwDbFindRecord(this.m_MW, mediaID, rec));
        }
        
        /// <summary>
        /// The record goes to the engine with its file name filled in, and comes back filled.
        /// </summary>
        private unsafe MediaDTO Record(string what, string path, RecordCall call) {
            return NativeCall.Run("TMwDbProxy::" + what, () => {
                TMwRecord rec = new TMwRecord();
                this.MarshalString(path, rec.Filename, PathSize);
                return call(&rec) ? this.ToDTO(&rec) : null;
            });
        }
        
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
        public virtual unsafe bool GetMediaPath(uint mediaID, out string mediaPath) {
            return this.GetPath("GetMediaPath", (buf, size) => NativeMethods.MwDbGetMediaPath(this.m_MW, mediaID, buf, size), out mediaPath);
        }
        
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
        public virtual unsafe bool GetAppDataRoot(out string path) {
            return this.GetPath("GetAppDataRoot", (buf, size) => NativeMethods.MwDbGetFolder(this.m_MW, NativeMethods.FolderAppDataRoot, buf, size), out path);
        }
        
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
        public virtual unsafe bool GetAppDataPath(out string path) {
            return this.GetPath("GetAppDataPath", (buf, size) => NativeMethods.MwDbGetFolder(this.m_MW, NativeMethods.FolderAppData, buf, size), out path);
        }
        
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
        public virtual unsafe bool GetShadowPath(out string path) {
            return this.GetPath("GetShadowPath", (buf, size) => NativeMethods.MwDbGetFolder(this.m_MW, NativeMethods.FolderShadow, buf, size), out path);
        }
        
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
        public virtual unsafe bool GetUpdatePath(out string path) {
            return this.GetPath("GetUpdatePath", (buf, size) => NativeMethods.MwDbGetFolder(this.m_MW, NativeMethods.FolderUpdate, buf, size), out path);
        }
        
        /// <summary>
        /// The path is null when the engine has none to give.
        /// </summary>
        private unsafe bool GetPath(string what, PathCall call, out string path) {
            string result = null;
            bool success = NativeCall.Run("TMwDbProxy::" + what, () => {
                sbyte* buf = stackalloc sbyte[PathSize];
                bool found = call(buf, PathSize);
                result = found ? this.UnMarshalString(buf) : null;
                return found;
            });
            path = result;
            return success;
        }
        
        /// <summary>
        /// Read one by one until the engine has no more; media without sub-cues give an empty list.
        /// </summary>
        public virtual unsafe IList<SubCueDTO> GetSubCues(uint mediaID) {
            return NativeCall.Run("TMwDbProxy::GetSubCues", () => {
                List<SubCueDTO> subCues = new List<SubCueDTO>();
                TSubCueRecord rec;
                for (int i = 0; NativeMethods.MwDbGetSubCue(this.m_MW, mediaID, i, &rec); i = (i + 1)) {
                    subCues.Add(new SubCueDTO(rec.ID, this.UnMarshalString(rec.ThumbPath), rec.IsHidden != 0));
                }
                return (IList<SubCueDTO>)subCues;
            });
        }
    }
}
