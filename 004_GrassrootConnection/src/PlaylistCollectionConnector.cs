/*
 * Exposes a playlist collection through two proxies that the constructor creates together.
 * Playlist operations go to the collection proxy, and MWProxy hands out the media-database proxy
 * unchanged. Each operation turns the proxy's status result, a zero ID or false, into a DTO or a
 * specific PlaylistAccess exception. GetCuelists walks the collection by feeding each returned ID
 * back into GetNextID, starting and stopping at 0. Dispose releases both proxies together and sets
 * both fields to null, so the connector must not be used after it.
 */
namespace GrassrootConnection
{
    using System;
    using System.Collections.Generic;
    using Valdaro.Interfaces;
    using Valdaro.DTO;

    public class PlaylistCollectionConnector : IPlaylistCollectionConnector, System.IDisposable
    {
        private TPlaylistCollectionProxy proxy;

        private TMwDbProxy mwProxy;

        public PlaylistCollectionConnector()
        {
            this.proxy = new TPlaylistCollectionProxy();
            this.mwProxy = new TMwDbProxy();
        }

        /// <summary>
        /// Only proxy is null-checked because mwProxy is always set and cleared alongside it. After
        /// the first call, a repeat call does nothing.
        /// </summary>
        private void ReleaseProxies()
        {
            if (this.proxy != null)
            {
                this.proxy.Dispose();
                this.proxy = null;
                this.mwProxy.Dispose();
                this.mwProxy = null;
            }
        }

        /// <summary>
        /// Returns the instance owned by this connector, so disposing the connector also disposes
        /// the object the caller holds.
        /// </summary>
        public virtual IMWProxy MWProxy()
        {
            IMWProxy result = this.mwProxy;
            return result;
        }

        /// <summary>
        /// The new connector opens the playlist itself and throws
        /// PlaylistAccessMissingPlaylistException if the ID cannot be opened. It owns its own proxy
        /// and is IDisposable, so the caller must dispose it.
        /// </summary>
        public virtual IPlaylistConnector GetPlaylistConnector(UInt32 PlaylistID)
        {
            IPlaylistConnector result = new PlaylistConnector(PlaylistID);
return result;
        }

        public virtual int Count()
        {
            int result = this.proxy.GetCount();
            return result;
        }

        // Get the name of a playlist
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
        public virtual bool GetName(UInt32 PlaylistID, out string name)
        {
bool result = this.proxy.GetName(PlaylistID, out name);
return result;
        }

        // Creates a new empty playlist :
        // The given ID and name, on success.
        public virtual CuelistDTO New(string name)
        {
            int playlistID;
            CuelistDTO result;
            string tmpname = null;
            // The proxy reports the new ID and the stored name, and an ID of 0 means creation
            // failed. The DTO carries the name the proxy returned, not the name argument.
            playlistID = ((int)(this.proxy.New(name, out tmpname)));
            if (playlistID != 0)
            {
                result = new CuelistDTO(((uint)(playlistID)), tmpname);
            }
            else 
            {
                throw new PlaylistAccessCreationFailedException();
            }
            return result;
        }


        // Create a list of all playlists in the collection
        public virtual List<CuelistDTO> GetCuelists()
        {
            UInt32 playlist;
            List<Valdaro.DTO.CuelistDTO> cuelistlist = null;
            uint previousID;
            Valdaro.DTO.CuelistDTO c = null;
            bool success;
            string name = null;
            cuelistlist = new List<CuelistDTO>();
            previousID = 0; /* The ZERO returns the first playlist */
            playlist = 0;
            while (true)
            {
                // Example: with playlists 3 and 7, GetNextID(0) gives 3, GetNextID(3) gives 7 and
                // GetNextID(7) gives 0, which ends the loop.
                playlist = proxy.GetNextID(previousID);
                if (playlist == 0)
                {
                    break;
                }
                success = this.proxy.GetName(playlist, out name);
                // A playlist whose name cannot be read is left out of the list. Its ID still
                // advances the walk, so the playlists after it are reached.
                if (success)
                {
                    c = new Valdaro.DTO.CuelistDTO(playlist, name);
                    cuelistlist.Add(c);
                }
                previousID = playlist;
            }
            return cuelistlist;
        }


        // Renames an existing playlist and updates it in the DB
        public virtual Valdaro.DTO.CuelistDTO Rename(uint PlaylistID, string newName)
        {
            Valdaro.DTO.CuelistDTO result;
            bool success;
            string tmpname = null;

            // On success the DTO carries the name returned by the proxy in tmpname, not newName.
            success = this.proxy.Rename(PlaylistID, newName, out tmpname);
            if (success)
            {
                result = new Valdaro.DTO.CuelistDTO(PlaylistID, tmpname);
            }
            else
            {
                throw new PlaylistAccessRenameFailedException();
            }
            return result;
        }

        // Copy an existing playlist and name it
        // The given ID and name, on success.
        public virtual Valdaro.DTO.CuelistDTO Copy(uint PlaylistID, string newName)
        {
            int playlistID;
            Valdaro.DTO.CuelistDTO result;
            string tmpname = null;
            // Returns the ID of the copy, with 0 meaning failure, as in New.
            playlistID = ((int)(this.proxy.Copy(PlaylistID, newName, out tmpname)));
            if (playlistID != 0)
            {
                result = new CuelistDTO(((uint)(playlistID)), tmpname);
            }
            else
            {
                throw new PlaylistAccessCopyFailedException();
            }
            return result;
        }

        public virtual void Delete(uint PlaylistID)
        {
            // A false result from the proxy becomes PlaylistAccessDeleteFailedException.
            if (!this.proxy.Delete(PlaylistID))
            {
                throw new PlaylistAccessDeleteFailedException();
            }
        }

        protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool NeedDispose)
        {
            // With false nothing is released; only the explicit Dispose path frees the proxies.
            if (NeedDispose)
            {
                this.ReleaseProxies();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // Finalization is suppressed because the proxies have already been released.
            System.GC.SuppressFinalize(this);
        }
    }
}
