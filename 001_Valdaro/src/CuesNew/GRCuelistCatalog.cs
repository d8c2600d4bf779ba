/*
 * Implements the cuelist catalog over a playlist database connector and a system-message proxy, as
 * one static instance created on the first List call and loaded with every stored playlist.
 * Messages from the proxy about now-showing cues are mapped to NowShowing and CurrentRequested,
 * while playlist and media record updates are forwarded to each GRCuelist. Status changes on the
 * audio output set NowPlaying. Local show requests are reported back through the proxy as taken,
 * advanced or reversed messages, and connector failures are rewrapped into playlist create, copy
 * and delete exceptions.
 */
using System;
using System.Collections.Generic;

using Valdaro.Utils;
using Valdaro.Interfaces; //for wcf proxies

namespace Valdaro.CuesNew
{
    public class GRCuelistCatalog : CuelistCatalog
    {
        //The list
        private static GRCuelistCatalog _list;

        //We need a proxy to connect to the database...
        private IPlaylistCollectionConnector _connector;

        //...and another to receive system messages
        private ISystemMessages _messageProxy;

        /// <summary>
        /// Return the list. Insert it if it doesn't exist.
        /// </summary>
        /// <returns></returns>
        public static ICuelistCatalog List(IPlaylistCollectionConnector conn,
            ISystemMessages systemMessages)
        {
            // Once the instance exists, later calls return it and ignore their arguments.
            if (_list == null)
            {
                //cleanup if we are recovering from a crash
                try
                {
                    // Failures are swallowed so a cleanup problem never stops the catalog from
                    // loading.
                    GRFileImporter.CleanTemporaryDirectory();
                }
                catch (Exception)
                {
                    //ignore errors
                }

                // The playlists are read first, so a failed read leaves no empty catalog behind and
                // the next call tries again. The catalog is assigned before the lists are added so
                // each GRCuelist can be built with the catalog as its owner.
                List<DTO.CuelistDTO> playlists = conn.GetCuelists();
                _list = new GRCuelistCatalog(conn, systemMessages);
                foreach (DTO.CuelistDTO playlist in playlists)
                {
                    _list.Add(new GRCuelist(_list, playlist));
                }
            }
            return _list;
        }


        /// <summary>
        /// Constructs the list.
        /// </summary>
        private GRCuelistCatalog(IPlaylistCollectionConnector connector,
            ISystemMessages systemMessages)
        {
            // The constructor subscribes to three message events; the handlers below translate
            // playlist and cue IDs into catalog state.
            Connector = connector;
            MessageProxy = systemMessages;
            MessageProxy.OnNowShowingChanged += new NowShowingChangedEventHandler(MessageProxy_OnNowShowingChanged);
            MessageProxy.OnPlaylistRecordUpdate += new PlaylistRecordUpdateEventHandler(MessageProxy_OnPlaylistRecordUpdate);
            MessageProxy.OnMediaRecordUpdate += new MediaRecordUpdateEventHandler(MessageProxy_OnMediaRecordUpdate);
        }

        /// <summary>
        /// Each media update goes to every GRCuelist; lists of other types are skipped.
        /// </summary>
        private void MessageProxy_OnMediaRecordUpdate(uint MediaID)
        {
            foreach (ICuelist c in Collection)
            {
                if (c is GRCuelist)
                {
                    ((GRCuelist)c).Messages_MediaRecordUpdate(MediaID);
                }
            }
        }

        private void MessageProxy_OnPlaylistRecordUpdate(uint cueID, uint playlistID)
        {
            foreach (ICuelist c in Collection)
            {
                if (c is GRCuelist)
                {
                    ((GRCuelist)c).Messages_PlaylistRecordUpdate(cueID, playlistID);
                }
            }
        }

        private void MessageProxy_OnNowShowingChanged(uint cueID, uint playlistID)
        {
            // A zero cue or playlist ID means nothing is showing.
            if (cueID != 0 && playlistID != 0)
            {
                ICue newNowShowing = FindCue(playlistID, cueID);
                // The request follows the showing cue only when nothing was requested or the
                // request was the showing cue; otherwise the operator has moved on and the request
                // is kept. This check reads the old NowShowing, so it must come before the
                // assignment below.
                if ((CurrentRequested == null) ||
                    ((NowShowing != null) && (NowShowing.Equals(CurrentRequested))))
                {
                    CurrentRequested = newNowShowing;
                }
                // If FindCue finds no match this becomes null.
                NowShowing = newNowShowing;
            }
            else
            {
                NowShowing = null;
            }
        }

        protected override void OnAudioOutputChanged(OutputChangedEventArgs e)
        {
            base.OnAudioOutputChanged(e);
            // Moves the StatusChanged subscription to the new output, so only the current audio
            // output drives NowPlaying.
            if (e.OldValue != null)
            {
                e.OldValue.StatusChanged -= AudioOutput_StatusChanged;
            }
            if (e.NewValue != null)
            {
                e.NewValue.StatusChanged += AudioOutput_StatusChanged;
            }
        }

        private void AudioOutput_StatusChanged(object sender, EventArgs e)
        {
            // Same zero rule as the now-showing message: a zero playlist or cue ID clears
            // NowPlaying.
            if (AudioOutput.PlaylistID != 0 && AudioOutput.CueID != 0)
            {
                ICue newNowPlaying = FindCue(AudioOutput.PlaylistID, AudioOutput.CueID);
                NowPlaying = newNowPlaying;
            }
            else
            {
                NowPlaying = null;
            }
        }

        #region public

        internal IPlaylistCollectionConnector Connector
        {
            get
            {
                return _connector;
            }
            private set
            {
                _connector = value;
            }
        }

        internal IMWProxy MWProxy
        {
            get
            {
                // Fetched from the connector on every access.
                return Connector.MWProxy();
            }
        }

        internal ISystemMessages MessageProxy
        {
            get
            {
                return _messageProxy;
            }
            set
            {
                _messageProxy = value;
            }
        }
        #endregion

        #region private

        //for internal use
        private void Add(ICuelist cuelist)
        {
            //record exists, so no insert
            Collection.Add(cuelist);
        }


        protected override ICuelist implNewCueList(string name)
        {
            try
            {
                // The connector creates the record; the returned DTO becomes the new GRCuelist.
                return new GRCuelist(this, Connector.New(name));
            }
            catch (PlaylistAccessCreationFailedException e)
            {
                // A creation-specific access failure gets its own message; other access failures
                // are reported as a system failure.
                throw new PlaylistCreationFailedException("Could not create playlist", e);
            }
            catch (PlaylistAccessException e)
            {
                throw new PlaylistCreationFailedException("System failure", e);
            }
        }

        protected override ICuelist implSaveCopyCuelist(ICuelist c, string newName)
        {
            GRCuelist grc = c as GRCuelist;
            // Lists of other types are rejected before the connector is called.
            if (grc == null)
            {
                throw new PlaylistCopyFailedException("Bad playlist");
            }
            try
            {
                return new GRCuelist(this, Connector.Copy(grc.CuelistID, newName));
            }
            catch (PlaylistAccessCopyFailedException e)
            {
                throw new PlaylistCopyFailedException("Could not copy playlist", e);
            }
            catch (PlaylistAccessException e)
            {
                throw new PlaylistCopyFailedException("System failure", e);
            }
        }

        protected override void implDeleteCuelist(ICuelist c)
        {
            // Throwing here makes the base DeleteCuelist add the list back to Collection.
            GRCuelist grc = c as GRCuelist;
            if (grc == null)
            {
                throw new PlaylistDeleteFailedException("Bad playlist");
            }
            try
            {
                Connector.Delete(grc.CuelistID);
            }
            catch (PlaylistAccessDeleteFailedException e)
            {
                throw new PlaylistDeleteFailedException("Could not delete playlist", e);
            }
            catch (PlaylistAccessException e)
            {
                throw new PlaylistDeleteFailedException("System failure", e);
            }
        }

        public override void ShowCue(ICue cue, bool outOfSequence, CueMoveDirection direction)
        {
            // The base call updates CurrentRequested first; the messages below then announce the
            // cue.
            base.ShowCue(cue, outOfSequence, direction);

            if (cue != null)
            {
                GRCue grc = cue as GRCue;
                //This cue is now showing
                //Not all messages from this class get to here, and that's ok. It's
                //inefficient to have all cues reporting themselves back to here.
                //Assumes no external device
                if (outOfSequence)
                {
                    // Out-of-sequence cues are reported as taken; in-sequence moves are reported
                    // as advanced, and any other direction as reversed.
                    MessageProxy.SendCueTaken(grc.CueID, grc.CuelistID);
                }
                else
                {
                    if (direction == CueMoveDirection.Advance)
                    {
                        MessageProxy.SendCueAdvanced(grc.CueID, grc.CuelistID);
                    }
                    else
                    {
                        MessageProxy.SendCueReversed(grc.CueID, grc.CuelistID);
                    }
                }
                // ShowCueEvent is raised only for non-null cues.
                OnShowCue(cue);
            }
            else
            {
                //We set nowshowing as we do expect it to change, and are unlikely
                //to receive a message telling us that nothing is playing
                MessageProxy.SendCueTaken(0, 0);
                // The 0, 0 pair matches what the now-showing handler treats as nothing showing.
                NowShowing = null;
            }
        }

        public delegate void ShowCueEventHandler(ICue cue);

        public event ShowCueEventHandler ShowCueEvent;

        private void OnShowCue(ICue cue)
        {
            if (ShowCueEvent != null)
            {
                ShowCueEvent(cue);
            }
        }

        public override void PlayCue(ICue cue, bool outOfSequence)
        {
            // Only a null cue is handled here: it stops the audio output; non-null cues are left
            // alone.
            if (cue == null && AudioOutput != null)
            {
                AudioOutput.Playing = false;
            }
        }

        protected override IImportedCuelist implImportCuelist(string fileName, string newCuelistName, IBackgroundTaskProgress progress)
        {
            // Import work is delegated to GRFileImporter, with this catalog passed to it.
            return new GRFileImporter(fileName, newCuelistName, progress, this).Import();
        }

        protected override ICuelist implInsertImportedCuelist(IImportedCuelist icl)
        {
            // Imported data of any other type returns null, so the base adds nothing.
            GRImportedCuelist glc = icl as GRImportedCuelist;
            if (glc != null)
            {
                ICuelist newCuelist = new GRCuelist(this, glc.cldto);
                foreach (DTO.CueDTO cue in glc.cues)
                {
                    // Empty notes are skipped; notes are stored by list ID and cue ID, and sub-cue
                    // notes are also keyed by sub-cue number.
                    if (!string.IsNullOrEmpty(cue.SpeakerNotes))
                    {
                        GRCueStorage.SetSpeakerNotes(glc.cldto.ID, cue.ID, cue.SpeakerNotes);
                    }
                    if (cue.SubCueSpeakerNotes != null)
                    {
                        foreach (int subCueNumber in cue.SubCueSpeakerNotes.Keys)
                        {
                            GRCueStorage.SetSpeakerNotes(glc.cldto.ID, cue.ID, subCueNumber, cue.SubCueSpeakerNotes[subCueNumber]);
                        }
                    }
                }
                return newCuelist;
            }
            return null;
        }
        #endregion

        public ICue FindCue(uint CuelistID, uint CueID)
        {
            // The first list with a matching ID decides the result; other lists are not searched
            // even if that list lacks the cue. foreach casts each item to GRCuelist.
            foreach (GRCuelist c in Collection)
            {
                if (c.CuelistID == CuelistID)
                {
                    return (ICue)c.FindCue(CueID);
                }
            }
            return null;
        }

        /// <summary>
        /// Returns false when no proxy is available, otherwise the proxy's own lock result.
        /// </summary>
        public override bool LockDatabase(int timeout)
        {
            //control can be displayed in the designer and DB could be null
            return MWProxy != null && MWProxy.LockDatabase(timeout);
        }

        /// <summary>
        /// Same null guard as LockDatabase.
        /// </summary>
        public override bool UnlockDatabase()
        {
            //control can be displayed in the designer and DB could be null
            return MWProxy != null && MWProxy.UnlockDatabase();
        }
    }
}
