using System;
using System.Collections.Generic;
using System.IO;
using Valdaro.ApplicationFramework;
using Valdaro.DTO;
using Valdaro.Interfaces;
using Valdaro.Utils;

namespace Valdaro.CuesNew
{
    /// <summary>
    /// A cue list kept as a playlist of the engine. Its cues are read once, by Populate; an edit
    /// made before that goes to the playlist only, and Populate reads it with the rest. Access
    /// failures come out as the CuesNew exceptions.
    /// </summary>
    public class GRCuelist : Cuelist
    {
        private GRCuelistCatalog _catalog;
        private uint _cuelistID;
        private IPlaylistConnector _connector;
        private bool _populated;

        internal GRCuelist(GRCuelistCatalog catalog, CuelistDTO cuelist)
            : base(catalog, cuelist.Name)
        {
            _catalog = catalog;
            _cuelistID = cuelist.ID;
        }

        public uint CuelistID
        {
            get { return _cuelistID; }
        }

        internal IPlaylistConnector Connector
        {
            get
            {
                if (_connector == null)
                {
                    _connector = _catalog.Connector.GetPlaylistConnector(CuelistID);
                }
                return _connector;
            }
        }

        internal IMWProxy MWProxy
        {
            get { return _catalog.MWProxy; }
        }

        internal ISystemMessages MessageProxy
        {
            get { return _catalog.MessageProxy; }
        }

        /// <summary>
        /// Reads the cues once; a list that several tasks load at the same time is read by one.
        /// </summary>
        public override void Populate()
        {
            lock (Collection)
            {
                if (_populated)
                {
                    return;
                }
                List<CueDTO> cues;
                try
                {
                    cues = Connector.GetCuesInOrder();
                }
                catch (PlaylistAccessIncompletePlaylistException e)
                {
                    cues = e.PartialList;
                    IsIncomplete = true;
                }
                foreach (CueDTO c in cues)
                {
                    Collection.Add(new GRCue(this, c));
                }
                _populated = true;
            }
        }

        public override void Rename(string newName)
        {
            try
            {
                Name = _catalog.Connector.Rename(CuelistID, newName).Name;
            }
            catch (PlaylistAccessException e)
            {
                throw new PlaylistRenameFailedException("Could not rename playlist", e);
            }
        }

        public override void AppendFileCue(string fileName)
        {
            InsertFileCue(null, fileName);
        }

        /// <summary>
        /// Inserts the file before the given cue; a null cue appends it.
        /// </summary>
        public override void InsertFileCue(ICue cue, string fileName)
        {
            FileInfo fi = new FileInfo(fileName);
            if (!fi.Exists)
            {
                throw new FileNotFoundException("File not found", fileName);
            }
            if (!ObjectFactory.AppResources.IsSupportedFileType(fi))
            {
                throw new PlaylistCueInsertAppendInvalidFileTypeException(fileName);
            }
            InsertCue(cue, fi.FullName, 0);
        }

        public override void AppendURLCue(string url)
        {
            InsertURLCue(null, url);
        }

        public override void InsertURLCue(ICue cue, string url)
        {
            // Throws UriFormatException for an address that is not one.
            new Uri(url);
            MediaDTO media = MWProxy.FindRecord(url, true);
            if (media == null)
            {
                throw new PlaylistCueInsertAppendFailedException("Could not add " + url);
            }
            InsertCue(cue, null, media.ID);
        }

        /// <summary>
        /// Inserts a copy of the cue (its media, marks, thumbnail, volume, loop and what
        /// GRCueStorage keeps) before the target, or after it with pasteAfter; a null target
        /// appends. Returns the new cue once the list is populated.
        /// </summary>
        public override ICue PasteCue(ICue target, ICue cue, bool pasteAfter)
        {
            CueDTO source = ((Cue)cue).ToDTO();
            int position = PositionOf(target, pasteAfter);
            CueDTO pasted = Insert(position, null, source.BackgroundMediaID);
            pasted.Update(position, source.ThumbLoc, source.MarkIn, source.MarkOut, source.Volume, source.Loop);
            try
            {
                Connector.SetCueInfo(pasted);
            }
            catch (PlaylistAccessException e)
            {
                throw new PlaylistCueInsertAppendFailedException("Could not paste cue", e);
            }
            GRCueStorage.Copy(((GRCuelist)cue.Cuelist).CuelistID, source.ID, CuelistID, pasted.ID);
            return _populated ? Added(position, pasted) : null;
        }

        /// <summary>
        /// Moves the cue before the target; a null target moves it to the end.
        /// </summary>
        public override void MoveCue(ICue cue, ICue target)
        {
            int from = Collection.IndexOf(cue);
            if (from < 0)
            {
                throw new PlaylistCueMoveFailedException("Cue is not in this playlist");
            }
            int to = (target == null) ? Collection.Count - 1 : Collection.IndexOf(target);
            if (target != null && to > from)
            {
                to--;
            }
            try
            {
                Connector.Move(((GRCue)cue).CueID, to);
            }
            catch (PlaylistAccessException e)
            {
                throw new PlaylistCueMoveFailedException("Could not move cue", e);
            }
            Collection.Move(from, to);
            Renumber();
        }

        public override void Export(string fileName, string cuelistName, IBackgroundTaskProgress progress)
        {
            Populate();
            new GRFileExporter(this, fileName, cuelistName, progress, _catalog).Export();
        }

        internal override void DeleteCue(Cue cue)
        {
            int index = Collection.IndexOf(cue);
            if (index < 0)
            {
                throw new PlaylistCueDeleteFailedException("Cue is not in this playlist");
            }
            try
            {
                Connector.Delete(((GRCue)cue).CueID);
            }
            catch (PlaylistAccessException e)
            {
                throw new PlaylistCueDeleteFailedException("Could not delete cue", e);
            }
            Collection.RemoveAt(index);
            Renumber();
            cue.InternalDelete();
        }

        internal override void InternalDelete()
        {
            base.InternalDelete();
            GRCueStorage.Delete(CuelistID);
            IDisposable connector = _connector as IDisposable;
            if (connector != null)
            {
                connector.Dispose();
            }
            _connector = null;
        }

        internal GRCue FindCue(uint cueID)
        {
            foreach (ICue c in Collection)
            {
                GRCue grc = c as GRCue;
                if (grc != null && grc.CueID == cueID)
                {
                    return grc;
                }
            }
            return null;
        }

        /// <summary>
        /// A list not yet populated holds no cues to refresh: Populate reads them as they are.
        /// </summary>
        internal void Messages_PlaylistRecordUpdate(uint cueID, uint playlistID)
        {
            if (_populated && playlistID == CuelistID)
            {
                RefreshCue(cueID);
            }
        }

        internal void Messages_MediaRecordUpdate(uint mediaID)
        {
            if (_populated)
            {
                RefreshMedia(mediaID);
            }
        }

        private void RefreshCue(uint cueID)
        {
            GRCue cue = FindCue(cueID);
            if (cue != null)
            {
                cue.Refresh(Connector.GetCueInfo(cueID));
            }
        }

        private void RefreshMedia(uint mediaID)
        {
            MediaDTO media = null;
            foreach (ICue c in Collection)
            {
                GRCue grc = c as GRCue;
                if (grc != null && grc.BackgroundMediaID == mediaID)
                {
                    if (media == null)
                    {
                        media = MWProxy.FindRecord(mediaID);
                    }
                    grc.Refresh(media);
                }
            }
        }

        /// <summary>
        /// The playlist position of the cue, or the one after it with after set; with no cue,
        /// the end of the playlist.
        /// </summary>
        private int PositionOf(ICue cue, bool after)
        {
            int index = Collection.IndexOf(cue);
            if (index < 0)
            {
                return Connector.Count();
            }
            return after ? index + 1 : index;
        }

        /// <summary>
        /// Puts the file, or else the media record, into the playlist before the cue (at the end
        /// for none), and into Collection if the list is populated.
        /// </summary>
        private void InsertCue(ICue before, string fileName, uint mediaID)
        {
            int position = PositionOf(before, false);
            CueDTO inserted = Insert(position, fileName, mediaID);
            if (_populated)
            {
                Added(position, inserted);
            }
        }

        /// <summary>
        /// Puts the file, or else the media record, into the playlist at the position.
        /// </summary>
        private CueDTO Insert(int position, string fileName, uint mediaID)
        {
            CueDTO cue;
            try
            {
                cue = (fileName != null) ? Connector.Insert(fileName, position) : Connector.Insert(mediaID, position);
            }
            catch (PlaylistAccessException e)
            {
                throw new PlaylistCueInsertAppendFailedException("Could not insert cue", e);
            }
            return cue;
        }

        /// <summary>
        /// The new cue, in Collection at the position.
        /// </summary>
        private ICue Added(int position, CueDTO cue)
        {
            GRCue c = new GRCue(this, cue);
            Collection.Insert(position, c);
            Renumber();
            return c;
        }

        /// <summary>
        /// Keeps each cue's position equal to its place in the list after an edit.
        /// </summary>
        private void Renumber()
        {
            for (int i = 0; i < Collection.Count; i++)
            {
                ((GRCue)Collection[i]).Position = i;
            }
        }
    }
}
