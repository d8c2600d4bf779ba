/*
 * Gives cue-level access to one playlist through a TPlaylistProxy that the constructor opens and
 * Dispose releases. Each method forwards to the proxy and turns a zero cue ID, a null CueDTO or a
 * false result into its own PlaylistAccess exception. Insert and Append re-read the new cue
 * through GetCueInfo, so they return the stored cue info or throw
 * PlaylistAccessCueNotFoundException. GetCues follows the chain of cue IDs, while GetCuesInOrder
 * walks positions. Both compare what they gathered with GetCueCount and, on a mismatch, throw an
 * incomplete-playlist exception that carries the partial list.
 */
namespace GrassrootConnection
{
    using System;
    using System.Collections.Generic;
    using Valdaro.Interfaces;
    using Valdaro.DTO;

    public class PlaylistConnector : IPlaylistConnector, System.IDisposable
    {
        private TPlaylistProxy proxy;

        public PlaylistConnector(UInt32 PlaylistID)
        {
            this.proxy = new TPlaylistProxy();
            // The proxy is released before throwing because a constructor that throws leaves the
            // caller no object to dispose.
            if (!this.proxy.Open(PlaylistID))
            {
                this.proxy.Dispose();
                this.proxy = null;
                throw new PlaylistAccessMissingPlaylistException("Playlist ID " + PlaylistID + " not found");
            }
        }

        public virtual int Count()
        {
            int result = this.proxy.GetCueCount();
            return result;
        }

        // Returns a list of Cue info for this Playlist
        public virtual List<CueDTO> GetCues()
        {
            uint cueID;
            List<CueDTO> cues = null;
            CueDTO c = null;
            cues = new List<CueDTO>();
            uint previousCueID;
            // The count is taken before the walk. The list can then come up short only when a
            // cue's info is null and the cue is skipped.
            int expectedLength = this.proxy.GetCueCount();

            previousCueID = 0; /* The ZERO returns the first cue */
            cueID = 0;
            while (true)
            {
             // Passing 0 yields the first cue, and a returned 0 ends the walk. Each found ID is
             // fed back in to get the next one.
             cueID = this.proxy.GetNextByID(previousCueID);
             if (cueID == 0)
             {
                 break;
             }
             c = this.proxy.GetCueInfo(cueID);
             if (c != null)
             {
                 cues.Add(c);
                }
                previousCueID = cueID;
            }
            // Example: with 3 cues expected and one null info, the message is "Expected 3 cues:
            // found 2", and the two readable cues are attached to the exception.
            if (cues.Count != expectedLength)
            {
                string s = "Expected " + expectedLength + " cues: found " + cues.Count;
                throw new PlaylistAccessIncompletePlaylistException(s, cues);
            }
            return cues;
        }

                public virtual List<CueDTO> GetCuesInOrder()
        {
            List<CueDTO> cues = null;
            int i;
            int count;
            CueDTO c = null;
            cues = new List<CueDTO>();
            count = this.proxy.GetCueCount();

            // Positions run from 0 to count-1. A position whose info is null is skipped, and the
            // count check below catches the shortfall.
            for (i = 0; i < count; i = i + 1) {
            c = this.proxy.GetCueInfoByOrder(i);
             if (c != null)
             {
                 cues.Add(c);
                }

            }
            if (cues.Count != count)
            {
                string s = "Expected " + count + " cues: found " + cues.Count;
                throw new PlaylistAccessIncompletePlaylistException(s, cues);
            }
            return cues;
        }

        // Get the info for a particular cue
        public virtual CueDTO GetCueInfo(uint CueID)
        {
            CueDTO result = null;
            // A null result means the proxy has no cue with this ID.
            result = this.proxy.GetCueInfo(CueID);
            if (result != null)
            {
                return result;
            }
            else
            {
                throw new PlaylistAccessCueNotFoundException(CueID);
            }
        }

        // Updates the info for a cue
        public virtual void SetCueInfo(CueDTO info)
        {
            if (!this.proxy.SetCueInfo(info))
            {
                throw new PlaylistAccessCueSetInfoFailedException();
            }
        }

        // Insert a media item at a given position.
        // Returns the cue info
        public virtual CueDTO Insert(UInt32 MediaID, int Position)
        {
            UInt32 cueID;
            CueDTO result;
            // The proxy returns the new cue's ID, and 0 means the insert failed. A successful
            // insert can still throw if the re-read in GetCueInfo finds nothing.
            cueID = this.proxy.InsertCue(MediaID, Position);
            if (cueID != 0)
            {
                result = this.GetCueInfo(cueID);
            } else {
                throw new PlaylistAccessCueInsertFailedException();
            }
            return result; 
        }

        public virtual CueDTO Insert(string filename, int Position)
        {
            UInt32 cueID;
            CueDTO result;
            cueID = this.proxy.InsertCue(filename, Position);
            if (cueID != 0)
            {
                result = this.GetCueInfo(cueID);
            } else {
                throw new PlaylistAccessCueInsertFailedException();
            }
            return result; 
        }

        public virtual CueDTO Append(UInt32 MediaID)
        {
            UInt32 cueID;
            CueDTO result;
            // Inserting at the current cue count places the cue after the last one; with 4 cues it
            // goes to position 4.
            cueID = this.proxy.InsertCue(MediaID, this.proxy.GetCueCount());
            if (cueID != 0)
            {
                result = this.GetCueInfo(cueID);
            } else {
                throw new PlaylistAccessCueInsertFailedException("Append failed");
            }
            return result; 
        }

        public virtual CueDTO Append(string filename)
        {
            UInt32 cueID;
            CueDTO result;
            // As in the MediaID overload, the current count is the position just past the last
            // cue.
            cueID = this.proxy.InsertCue(filename, this.proxy.GetCueCount());
            if (cueID != 0)
            {
                result = this.GetCueInfo(cueID);
            } else {
                throw new PlaylistAccessCueInsertFailedException("Append failed");
            }
            return result; 
        }

        // Move a cue and update the playlist
        public virtual void Move(uint CueID, int Position)
        {
            // A false result, for example for an unknown cue or a rejected position, is reported
            // only as PlaylistAccessCueMoveFailedException.
            if (!this.proxy.MoveCue(CueID, Position))
            {
                throw new PlaylistAccessCueMoveFailedException();
            }
        }

        // Delete a cue
        public virtual void Delete(uint CueID)
        {
            if (!this.proxy.DeleteCue(CueID))
            {
                throw new PlaylistAccessCueDeleteFailedException();
            }
        }

        protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool NeedDispose)
        {
            if (NeedDispose)
            {
                // Only the explicit Dispose path releases the proxy; with false nothing is freed.
                this.ReleaseProxy();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        private void ReleaseProxy()
        {
            // The null check makes a second Dispose, or a Dispose after a failed Open, a no-op.
            if (this.proxy != null)
            {
                this.proxy.Dispose();
                this.proxy = null;
            }
        }
    }
}
