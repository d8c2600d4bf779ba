namespace GrassrootConnection {
    using System;
    using Valdaro.DTO;
    
    
    public partial class TPlaylistProxy {
        
        /// <summary>
        /// File names may also be web addresses, so the buffer takes the longest one.
        /// </summary>
        private const int FilenameSize = 2084;
        
        private unsafe delegate bool CueCall(TCueRecord* rec);
        
        public unsafe TPlaylistProxy() {
            this.m_PL = NativeMethods.CreatePlaylist();
        }
        
        /// <summary>
        /// Null when the open playlist has no cue with this ID.
        /// </summary>
        public unsafe CueDTO GetCueInfo(uint CueID) {
            return this.ReadCue("GetCueInfo", rec => NativeMethods.PlaylistGetCueInfo(this.m_PL, CueID, rec));
        }
        
        /// <summary>
        /// Null when no cue stands at this position (0 is the first).
        /// </summary>
        public unsafe CueDTO GetCueInfoByOrder(int Position) {
            return this.ReadCue("GetCueInfoByOrder", rec => NativeMethods.PlaylistGetCueInfoByOrder(this.m_PL, Position, rec));
        }
        
        private unsafe CueDTO ReadCue(string what, CueCall call) {
            return NativeCall.Run("TPlaylist::" + what, () => {
                TCueRecord rec;
                return call(&rec) ? this.ToDTO(&rec) : null;
            });
        }
        
        private unsafe CueDTO ToDTO(TCueRecord* rec) {
            return new CueDTO(rec->CueID, rec->ForegroundMediaID, rec->BackgroundMediaID, rec->Position, rec->ThumbLoc, rec->MarkIn, rec->MarkOut, this.UnMarshalString(rec->ThumbPath), rec->Volume, (rec->Loop != 0));
        }
        
        /// <summary>
        /// The playback values of the cue named by info.ID are replaced; its place in the order is
        /// changed only by MoveCue. False when the cue is not in the open playlist.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
        public unsafe bool SetCueInfo(CueDTO info) {
            return NativeCall.Run("TPlaylist::SetCueInfo", () => {
                TCueRecord rec = new TCueRecord();
                rec.CueID = info.ID;
                rec.ForegroundMediaID = info.ForegroundMediaID;
                rec.BackgroundMediaID = info.BackgroundMediaID;
                rec.Position = info.Position;
                rec.ThumbLoc = info.ThumbLoc;
                rec.MarkIn = info.MarkIn;
                rec.MarkOut = info.MarkOut;
                rec.Volume = info.Volume;
                rec.Loop = ((byte)((info.Loop ? 1 : 0)));
                return NativeMethods.PlaylistSetCueInfo(this.m_PL, &rec);
            });
        }
        
        /// <summary>
        /// The engine finds the file (or web address) among its media, or enters it there, before
        /// the cue is inserted. 0 means the insert failed.
        /// </summary>
        public unsafe uint InsertCue(string filename, int Position) {
            return NativeCall.Run("TPlaylist::InsertCue", () => {
                sbyte* buf = stackalloc sbyte[FilenameSize];
                this.MarshalString(filename, buf, FilenameSize);
                return NativeMethods.PlaylistInsertFileCue(this.m_PL, buf, Position, true);
            });
        }
    }
}
