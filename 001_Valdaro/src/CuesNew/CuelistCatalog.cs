/*
 * Defines an abstract catalog that keeps cuelists in a bindable collection, tracks two outputs and
 * three cue pointers (the cue requested, the cue showing and the cue playing), and raises
 * property-change and custom events when any of them change. The public create, copy, delete,
 * import and insert operations call a protected abstract impl method for the storage work and
 * update Collection around that call. Subclasses supply the impl methods and database locking, and
 * drive NowShowing, CurrentRequested and NowPlaying through their protected setters. Two exception
 * types for file import and export failures are declared alongside; their Message returns the base
 * message unchanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Valdaro.Utils;
using System.IO;

namespace Valdaro.CuesNew
{
    public class GRFileImportException : Exception
    {
        public GRFileImportException(string message) : base(message) { }

        public GRFileImportException(string message, Exception previousException) : base(message, previousException) { }

        public override string Message
        {
            get
            {
                return base.Message;
            }
        }
    }

    public class GRFileExportException : Exception
    {
        public GRFileExportException(string message) : base(message) { }

        public GRFileExportException(string message, Exception previousException) : base(message, previousException) { }

        public override string Message
        {
            get
            {
                return base.Message;
            }
        }
    }

    /// <summary>
    /// Base for concrete catalogs; Collection is created in the constructor, so it exists before
    /// any subclass constructor body runs.
    /// </summary>
    public abstract class CuelistCatalog : ICuelistCatalog, INotifyPropertyChanged
    {
        private IOutput _audioOutput;
        private IOutput _mainOutput;
        private CuelistCollection _collection;
        private ICue _nowShowing;
        private ICue _CurrentRequested;
        private ICue _nowPlaying;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// NewCuelist adds whatever this returns to Collection, so the implementation only builds
        /// and stores the list.
        /// </summary>
        protected abstract ICuelist implNewCueList(string name);


        /// <summary>
        /// SaveCopyCuelist adds the returned copy to Collection.
        /// </summary>
        protected abstract ICuelist implSaveCopyCuelist(ICuelist c, string newName);


        /// <summary>
        /// Runs after DeleteCuelist has already removed the list from Collection; throwing here
        /// makes DeleteCuelist put it back.
        /// </summary>
        protected abstract void implDeleteCuelist(ICuelist c);


        /// <summary>
        /// Returns imported data that is not yet in Collection; InsertImportedCuelist adds it
        /// later.
        /// </summary>
        protected abstract IImportedCuelist implImportCuelist(string fileName, string newCuelistName, IBackgroundTaskProgress progress);


        /// <summary>
        /// A null return means nothing is added to Collection.
        /// </summary>
        protected abstract ICuelist implInsertImportedCuelist(IImportedCuelist icl);


        /// <summary>
        /// The parameterless overload calls this with a timeout of 1000.
        /// </summary>
        public abstract bool LockDatabase(int timeout);


        public abstract bool UnlockDatabase();


        #region Protected members
        protected CuelistCatalog()
        {
            Collection = new CuelistCollection(this);
        }
        #endregion

        #region ICuelistCatalog Members
        public IOutput AudioOutput
        {
            get
            {
                return _audioOutput;
            }
            set
            {
                // Interface operands compare by reference, so assigning the same output again
                // raises nothing.
                if (_audioOutput != value)
                {
                    IOutput oldOutput = _audioOutput;
                    _audioOutput = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("AudioOutput"));
                    // The old output is passed on so overrides can detach handlers from it before
                    // attaching to the new one.
                    OnAudioOutputChanged(new OutputChangedEventArgs(oldOutput, value));
                }
            }
        }

        public IOutput MainOutput
        {
            get
            {
                return _mainOutput;
            }
            set
            {
                if (_mainOutput != value)
                {
                    IOutput oldOutput = _mainOutput;
                    _mainOutput = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("MainOutput"));
                    OnMainOutputChanged(new OutputChangedEventArgs(oldOutput, value));
                }
            }
        }

        public CuelistCollection Collection
        {
            get
            {
                return _collection;
            }
            //required or binding engine will not pick up property changes
            private set
            {
                _collection = value;
            }
        }

        public int Count
        {
            get { return Collection.Count; }
        }

        public ICue NowShowing
        {
            get
            {
                return _nowShowing;
            }
            protected set
            {
                // Values that are not Cue are treated as null for the notification logic below,
                // although the field still stores them.
                Cue old = _nowShowing as Cue;
                Cue newValue = value as Cue;
                // The field is written before the equality check, so a different instance that
                // Equals the old cue replaces it without raising any event.
                _nowShowing = value;
                if (old != null && newValue != null && old.Equals(newValue))
                {
                    return;
                }
                PropertyChangedEventArgs e = new PropertyChangedEventArgs("NowShowing");
                // Asks WPF to re-query command CanExecute, since show commands depend on which cue
                // is showing.
                CommandManager.InvalidateRequerySuggested();
                if (old != null)
                {
                    old.OnNowShowingChanged();
                }
                if (newValue != null)
                {
                    newValue.OnNowShowingChanged();
                }
                // Example: null to null notifies no cue and raises no event, though the requery
                // above has already run; A to B notifies both cues, then raises PropertyChanged
                // and NowShowingChanged.
                if (old == null && newValue == null)
                {
                    return;
                }
                OnPropertyChanged(e);
                OnNowShowingChanged(new NowOperatingChangedEventArgs(old, newValue));
            }
        }

        /// <summary>
        /// Out-of-sequence requests for audio or live-audio cues, or for cues with sub-cues shown
        /// in a separate window, are ignored; a null cue leaves CurrentRequested unchanged.
        /// </summary>
        public virtual void ShowCue(ICue cue, bool outOfSequence, CueMoveDirection direction)
        {
            if (cue != null)
            {
                if (outOfSequence && ((cue.CueType == CueType.Audio || cue.CueType == CueType.AudioLive) ||
                    (cue.HasSubCues && cue.ShowInSeparateWindow)))
                {
                    return;
                }
                else
                {
                    CurrentRequested = cue;
                }
            }
        }

        public void ShowBlank()
        {
            // The null cue goes through the virtual ShowCue so overrides can react to a blank; the
            // base does nothing for null, so CurrentRequested is cleared here.
            ShowCue(null, true, CueMoveDirection.Advance);
            CurrentRequested = null;
        }

        public ICue CurrentRequested
        {
            get
            {
                return _CurrentRequested;
            }
            protected set
            {
                // Unlike NowShowing, the change block runs whenever either side is null, so null
                // to null still notifies, but the catalog events need at least one non-null side.
                Cue old = _CurrentRequested as Cue;
                Cue newValue = value as Cue;
                _CurrentRequested = value;
                //only stop here if no changes
                //if either old or newValue is null, then complete
                if ((old == null) || (newValue == null) || !old.Equals(newValue))
                {
                    PropertyChangedEventArgs e = new PropertyChangedEventArgs("CurrentRequested");
                    CommandManager.InvalidateRequerySuggested();

                    if (old != null)
                    {
                        // Each cue and its owning cuelist are told too, so per-cue and per-list
                        // bindings refresh.
                        old.OnPropertyChanged(e);
                        if (old.Cuelist != null)
                        {
                            ((Cuelist)old.Cuelist).OnPropertyChanged(e);
                        }
                    }
                    if (newValue != null)
                    {
                        newValue.OnPropertyChanged(e);
                        if (newValue.Cuelist != null)
                        {
                            ((Cuelist)newValue.Cuelist).OnPropertyChanged(e);
                        }
                    }
                    //only fully stop here if no actual changes
                    if (old != null || newValue != null)
                    {
                        OnPropertyChanged(e);
                        OnCurrentRequestedChanged(new NowOperatingChangedEventArgs(old, newValue));
                    }
                }
                // These three notifications are raised on every assignment, even when the cue did
                // not change.
                OnPropertyChanged(new PropertyChangedEventArgs("CanShowPrevious"));
                OnPropertyChanged(new PropertyChangedEventArgs("CanShowNext"));
                OnShowPlayChanged(new EventArgs());
            }
        }

        public ICue NowPlaying
        {
            get
            {
                return _nowPlaying;
            }
            protected set
            {
                // Same equality rule as CurrentRequested, but the CanPlay notifications below sit
                // inside the change block, so assigning an equal cue raises nothing.
                Cue old = _nowPlaying as Cue;
                Cue newValue = value as Cue;

                _nowPlaying = value;

                //only stop here if no changes
                //if either old or newValue is null, then complete
                if (old == null || newValue == null || !old.Equals(newValue))
                {
                    PropertyChangedEventArgs e = new PropertyChangedEventArgs("NowPlaying");
                    CommandManager.InvalidateRequerySuggested();

                    if (old != null)
                    {
                        old.OnPropertyChanged(e);
                    }
                    if (newValue != null)
                    {
                        newValue.OnPropertyChanged(e);
                    }
                    //only fully stop here if no actual changes
                    if (old != null || newValue != null)
                    {
                        OnPropertyChanged(e);
                        OnNowPlayingChanged(new NowOperatingChangedEventArgs(old, newValue));
                    }
                    OnPropertyChanged(new PropertyChangedEventArgs("CanPlayPrevious"));
                    OnPropertyChanged(new PropertyChangedEventArgs("CanPlayNext"));
                    OnShowPlayChanged(new EventArgs());
                }
            }
        }

        /// <summary>
        /// Does nothing in the base; subclasses decide how to play.
        /// </summary>
        public virtual void PlayCue(ICue cue, bool outOfSequence)
        { }

        public ICuelist NewCuelist(string name)
        {
            ICuelist result = implNewCueList(name);
            Collection.Add(result);
            return result;
        }

        /// <summary>
        /// Only the list itself is renamed; Collection keeps the same object.
        /// </summary>
        public void RenameCuelist(ICuelist c, string newName)
        {
            c.Rename(newName);
        }

        public ICuelist SaveCopyCuelist(ICuelist c, string newName)
        {
            ICuelist result = implSaveCopyCuelist(c, newName);
            Collection.Add(result);
            return result;
        }

        /// <summary>
        /// The list leaves Collection first; if the storage delete or InternalDelete throws, it is
        /// added back and the original exception rethrown with its stack intact.
        /// </summary>
        public void DeleteCuelist(ICuelist c)
        {
            Collection.Remove(c);
            try
            {
                implDeleteCuelist(c);
                ((Cuelist)c).InternalDelete(); //does not throw exceptions
            }
            catch (Exception)
            {
                Collection.Add(c);
                throw;
            }
        }

        public IImportedCuelist ImportCuelist(string fileName, string newCuelistName, IBackgroundTaskProgress progress)
        {
            return implImportCuelist(fileName, newCuelistName, progress);
        }

        public IImportedCuelist ImportCuelist(string fileName, IBackgroundTaskProgress progress)
        {
            FileInfo f = new FileInfo(fileName);

            // Strips the extension from the file name: "Show%20One.grp" is 14 characters with a
            // 4-character extension, giving Substring(0, 10) = "Show%20One".
            string cuelistName = f.Name.Substring(0, f.Name.Length - f.Extension.Length);
            //escaped characters are sometimes generated by the browser 
            cuelistName = HttpUtility.UrlDecode(cuelistName);
            return implImportCuelist(fileName, cuelistName, progress);
        }

        public void InsertImportedCuelist(IImportedCuelist icl)
        {
            // A null result, such as an import type the subclass does not handle, is skipped.
            ICuelist result = implInsertImportedCuelist(icl);
            if (result != null)
            {
                Collection.Add(result);
            }
        }

        /// <summary>
        /// Linear scan returning the first list whose name matches exactly (ordinal,
        /// case-sensitive), or null; foreach casts each item to Cuelist.
        /// </summary>
        public ICuelist FindCuelist(string cuelistName)
        {
            foreach (Cuelist c in Collection)
            {
                if (c.Name == cuelistName)
                {
                    return c;
                }
            }
            return null;
        }

        public bool LockDatabase()
        {
            return LockDatabase(1000);
        }
        #endregion

        #region INotifyPropertyChanged Members
        /// <summary>
        /// Private, so subclasses raise property changes only through the setters above.
        /// </summary>
        private void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }
        #endregion

        #region INotifyOutputChanged Members
        /// <summary>
        /// Empty hooks called after PropertyChanged for the matching output property.
        /// </summary>
        protected virtual void OnAudioOutputChanged(OutputChangedEventArgs e)
        {

        }

        protected virtual void OnMainOutputChanged(OutputChangedEventArgs e)
        {

        }
        #endregion

        public delegate void NowOperatingChangedEventHandler(object sender, NowOperatingChangedEventArgs e);

        #region INowShowingChanging Members
        public event NowOperatingChangedEventHandler NowShowingChanged;

        private void OnNowShowingChanged(NowOperatingChangedEventArgs e)
        {
            if (NowShowingChanged != null)
            {
                NowShowingChanged(this, e);
            }
        }
        #endregion

        #region INowPlayingChanging Members

        public event NowOperatingChangedEventHandler NowPlayingChanged;

        private void OnNowPlayingChanged(NowOperatingChangedEventArgs e)
        {
            if (NowPlayingChanged != null)
            {
                NowPlayingChanged(this, e);
            }
        }
        #endregion

        #region IShowPlayChanging Members

        public event EventHandler ShowPlayChanged;

        /// <summary>
        /// Raised by both the CurrentRequested and NowPlaying setters, so listeners refresh show
        /// and play state together.
        /// </summary>
        private void OnShowPlayChanged(EventArgs e)
        {
            if (ShowPlayChanged != null)
            {
                ShowPlayChanged(this, e);
            }
        }
        #endregion

        #region ICurrentRequestedChanging Members

        public event NowOperatingChangedEventHandler CurrentRequestedChanged;

        private void OnCurrentRequestedChanged(NowOperatingChangedEventArgs e)
        {
            if (CurrentRequestedChanged != null)
            {
                CurrentRequestedChanged(this, e);
            }
        }
        #endregion
    }
}
