/*
 * Defines the cue list contract and its base class: a named, ordered list of cues owned by a
 * catalog, with the storage work (populating, renaming, adding, pasting, moving, deleting,
 * exporting) left abstract for subclasses. Navigation reads the catalog's requested or playing
 * cue, keeps it only if it belongs to this list, and walks the collection with Step. The cue
 * chosen is handed back to the catalog through ShowCue, so the catalog holds the shared record of
 * what is shown and playing. Locking, saving a copy and deleting the list also pass straight to
 * the catalog.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Valdaro.Utils;

namespace Valdaro.CuesNew
{
    public interface ICuelist
    {
        string Name { get; }
        ICuelistCatalog Catalog { get; }
        CueCollection Collection { get; }
        ICue CurrentRequested { get; }

        void Populate();
        void Rename(string newName);

        void AppendFileCue(string fileName);
        void InsertFileCue(ICue cue, string fileName);
        void AppendURLCue(string url);
        void InsertURLCue(ICue cue, string url);
        ICue PasteCue(ICue target, ICue cue);
        ICue PasteCue(ICue target, ICue cue, bool pasteAfter);
        void MoveCue(ICue cue, ICue target);

        void ShowCue(ICue cue, bool outOfSequence, CueMoveDirection direction);

        bool LockDatabase();
        bool UnlockDatabase();
        void Export(string fileName, string cuelistName, IBackgroundTaskProgress progress);
    }

    /// <summary>
    /// The cues of one cue list, in running order.
    /// </summary>
    public class CueCollection : ObservableCollection<ICue>
    {
        private ICuelist _cuelist;

        /// <summary>
        /// Only code in this assembly makes one; each Cuelist builds its own in its constructor.
        /// </summary>
        internal CueCollection(ICuelist cuelist)
        {
            this.Cuelist = cuelist;
        }

        public ICuelist Cuelist
        {
            get { return _cuelist; }
            private set { _cuelist = value; }
        }
    }

    /// <summary>
    /// A named cue list of a catalog. It moves through its cues (showing, playing, sub-cues) by
    /// asking the catalog to show them; subclasses keep the cues in storage.
    /// </summary>
    public abstract class Cuelist : ICuelist, INotifyPropertyChanged
    {
        private ICuelistCatalog _catalog;
        private string _name;
        private CueCollection _collection;
        private bool _isIncomplete;

        public event PropertyChangedEventHandler PropertyChanged;

        protected Cuelist(ICuelistCatalog catalog, string name)
        {
            _catalog = catalog;
            _name = name;
            // Made once here, and Collection has no setter, so references to it stay valid for the
            // life of the list.
            _collection = new CueCollection(this);
        }

        public abstract void Populate();
        public abstract void Rename(string newName);
        public abstract void AppendFileCue(string fileName);
        public abstract void InsertFileCue(ICue cue, string fileName);
        public abstract void AppendURLCue(string url);
        public abstract void InsertURLCue(ICue cue, string url);
        public abstract ICue PasteCue(ICue target, ICue cue, bool pasteAfter);
        public abstract void MoveCue(ICue cue, ICue target);
        public abstract void Export(string fileName, string cuelistName, IBackgroundTaskProgress progress);
        internal abstract void DeleteCue(Cue cue);

        public string Name
        {
            get { return _name; }
            protected set
            {
                _name = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Name"));
            }
        }

        public ICuelistCatalog Catalog
        {
            get { return _catalog; }
        }

        public CueCollection Collection
        {
            get { return _collection; }
        }

        /// <summary>
        /// Set when the cues could be read only in part.
        /// </summary>
        public bool IsIncomplete
        {
            // Unlike Name, a change here raises no PropertyChanged.
            get { return _isIncomplete; }
            set { _isIncomplete = value; }
        }

        /// <summary>
        /// The catalog's requested cue when it belongs to this list, else null.
        /// </summary>
        public ICue CurrentRequested
        {
            // A requested cue that belongs to another list reads as null, so navigation then
            // starts as if nothing of this list were shown.
            get { return InThisList(Catalog.CurrentRequested); }
        }

        public ICue PasteCue(ICue target, ICue cue)
        {
            return PasteCue(target, cue, false);
        }

        public ICuelist SaveCopy(string newName)
        {
            return Catalog.SaveCopyCuelist(this, newName);
        }

        public void Delete()
        {
            Catalog.DeleteCuelist(this);
        }

        public bool LockDatabase()
        {
            return Catalog.LockDatabase();
        }

        public bool UnlockDatabase()
        {
            return Catalog.UnlockDatabase();
        }

        internal virtual void InternalDelete()
        {
            // Each entry must be a Cue, as the loop casts it; each one raises its own
            // CueDeletingEvent.
            foreach (Cue c in Collection)
            {
                c.InternalDelete();
            }
        }

        #region Navigation
        public void ShowCue(ICue cue, bool outOfSequence, CueMoveDirection direction)
        {
            // Only passes the request on; the catalog decides what is shown and keeps track of it.
            Catalog.ShowCue(cue, outOfSequence, direction);
        }

        /// <summary>
        /// Moves from the requested cue: first through its sub-cues (unless ignoreSubCues), then to
        /// the next cue in the direction, passing over audio cues when skipAudio is set and
        /// wrapping round when loopPlaylist is set. With blankAudio, the audio stops when a cue
        /// that is not audio is shown.
        /// </summary>
        public void Show(CueMoveDirection direction, bool ignoreSubCues, bool skipAudio, bool blankAudio, bool loopPlaylist)
        {
            ICue current = CurrentRequested;
            // Sub-cues come first: with three slides and slide 1 showing, Advance moves to slide 2
            // and returns without leaving the cue.
            if (!ignoreSubCues && HasSubCueToMove(current, direction))
            {
                ((Cue)current).MoveSubCue(direction);
                return;
            }
            // The predicate passes every cue when skipAudio is off, and otherwise only cues that
            // are not audio. Step starts one past current, so current itself is reached again only
            // by wrapping.
            ICue next = Step(current, direction, loopPlaylist, delegate(ICue c) { return !skipAudio || !IsAudio(c); });
            if (next != null)
            {
                // The blanking call comes before the new cue is shown, and only when blankAudio is
                // set and the cue found is not audio.
                if (blankAudio && !IsAudio(next))
                {
                    Catalog.PlayCue(null, false);
                }
                ShowCue(next, false, direction);
            }
        }

        public bool CanShowNext
        {
            // Uses the same rules as ShowNext (sub-cues first, audio skipped, no wrapping), so
            // true here means ShowNext will move.
            get { return CanShow(CueMoveDirection.Advance); }
        }

        public bool CanShowPrevious
        {
            get { return CanShow(CueMoveDirection.Prev); }
        }

        public void ShowNext()
        {
            // Fixed settings: honour sub-cues, skip audio, leave audio playing, stop at the ends
            // of the list.
            Show(CueMoveDirection.Advance, false, true, false, false);
        }

        public void ShowPrevious()
        {
            Show(CueMoveDirection.Prev, false, true, false, false);
        }

        /// <summary>
        /// Playing moves from the audio cue now playing to the next audio cue of this list.
        /// </summary>
        public bool CanPlayNext
        {
            // Counted from the catalog's NowPlaying cue, not the requested one. If nothing of this
            // list is playing, Advance finds the first audio cue and Prev finds none.
            get { return NextAudio(CueMoveDirection.Advance) != null; }
        }

        public bool CanPlayPrevious
        {
            get { return NextAudio(CueMoveDirection.Prev) != null; }
        }

        public void PlayNext()
        {
            Play(CueMoveDirection.Advance);
        }

        public void PlayPrevious()
        {
            Play(CueMoveDirection.Prev);
        }

        private void Play(CueMoveDirection direction)
        {
            // Audio cues are shown through ShowCue like any other cue; at either end of the list
            // nothing happens.
            ICue next = NextAudio(direction);
            if (next != null)
            {
                ShowCue(next, false, direction);
            }
        }

        private ICue NextAudio(CueMoveDirection direction)
        {
            return Step(InThisList(Catalog.NowPlaying), direction, false, IsAudio);
        }

        private bool CanShow(CueMoveDirection direction)
        {
            ICue current = CurrentRequested;
            return HasSubCueToMove(current, direction) ||
                (Step(current, direction, false, delegate(ICue c) { return !IsAudio(c); }) != null);
        }

        /// <summary>
        /// Uses the index of the sub-cue now showing within SubCues, which is -1 when none shows.
        /// Prev needs an index above 0; Advance needs one below the last. With three sub-cues at
        /// index 2 Advance is false and the list moves on; at index -1 it is true and the first
        /// sub-cue comes next.
        /// </summary>
        private static bool HasSubCueToMove(ICue cue, CueMoveDirection direction)
        {
            if (cue == null || !cue.HasSubCues)
            {
                return false;
            }
            SubCueCollection subCues = ((Cue)cue).SubCues;
            int index = subCues.IndexOf(cue.SubCueNowShowing as ICue);
            return (direction == CueMoveDirection.Prev) ? (index > 0) : (index < subCues.Count - 1);
        }

        /// <summary>
        /// The first cue after (or, for Prev, before) the given one that is accepted. With no
        /// cue to start from, going forwards starts at the first cue and going back finds none.
        /// </summary>
        private ICue Step(ICue from, CueMoveDirection direction, bool loop, Predicate<ICue> accept)
        {
            // Example with 3 cues: from index 2 going Advance gives 3, which ends the search
            // without loop and wraps to (3+3)%3 = 0 with it. From index 0 going Prev wraps to
            // (-1+3)%3 = 2. A null or foreign cue gives -1, so Advance tests index 0 first.
            int count = Collection.Count;
            int step = (direction == CueMoveDirection.Prev) ? -1 : 1;
            int index = Collection.IndexOf(from);
            if (index < 0 && step < 0)
            {
                return null;
            }
            // At most count tests are made, so the walk ends even when no cue is accepted; when
            // wrapping, the last test lands back on the starting cue. An empty list returns null
            // without testing.
            for (int n = 0; n < count; n++)
            {
                index += step;
                if (index < 0 || index >= count)
                {
                    if (!loop)
                    {
                        return null;
                    }
                    index = (index + count) % count;
                }
                if (accept(Collection[index]))
                {
                    return Collection[index];
                }
            }
            return null;
        }

        private static bool IsAudio(ICue cue)
        {
            // Both Audio and AudioLive count as audio for skipping and for playing.
            return cue.CueType == CueType.Audio || cue.CueType == CueType.AudioLive;
        }

        private ICue InThisList(ICue cue)
        {
            // Compares the cue's owning list with this one by reference, as == on an interface
            // type does.
            return (cue != null && cue.Cuelist == this) ? cue : null;
        }
        #endregion

        protected internal void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }
    }
}
