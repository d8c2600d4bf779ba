using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using Valdaro.DTO;

namespace Valdaro.CuesNew
{
    /// <summary>
    /// The values are those of DTOCueType, so a media record's cue type converts by number.
    /// </summary>
    public enum CueType
    {
        Image = DTOCueType.Image,
        Movie = DTOCueType.Movie,
        URL = DTOCueType.URL,
        Interactive = DTOCueType.Interactive,
        PPT = DTOCueType.PPT,
        PDF = DTOCueType.PDF,
        Spreadsheet = DTOCueType.Spreadsheet,
        Text = DTOCueType.Text,
        Audio = DTOCueType.Audio,
        AudioLive = DTOCueType.AudioLive,
        Unknown = DTOCueType.Unknown,
        // A blank show; no media record has it (Window1 clears the cue panels for it).
        Blank
    }

    /// <summary>
    /// Advance moves forwards, Prev backwards; Requested is a cue picked directly by the user.
    /// </summary>
    public enum CueMoveDirection
    {
        Advance,
        Prev,
        Requested
    }

    /// <summary>
    /// Marks a sub-cue, such as one slide of a presentation cue.
    /// </summary>
    public interface ISubCue
    {
    }

    public interface ICue : INotifyPropertyChanged
    {
        ICuelist Cuelist { get; }
        CueType CueType { get; }
        string DisplayString { get; }
        string FileLocation { get; }
        bool NowShowing { get; }
        bool IsMovieCue { get; }
        bool IsCut { get; set; }

        bool HasSubCues { get; }
        ISubCue SubCueNowShowing { get; }
        string SubCueSpeakerNotes { get; }
        void RefreshSubCueSpeakerNotes();
        void AddSubCueViewer(object viewer);
        void RemoveSubCueViewer(object viewer);

        bool ShowInSeparateWindow { get; set; }
        Rect WindowLocation { get; set; }
        bool IsContracted { get; set; }
        Point ContractedLocation { get; set; }
        string SpeakerNotes { get; set; }

        void ShowCue(bool outOfSequence, CueMoveDirection direction);
        void SaveAs(string fileName);
        void Delete();

        event EventHandler CueDeletingEvent;
    }

    public class NowOperatingChangedEventArgs : EventArgs
    {
        private ICue _oldCue;
        private ICue _newCue;

        public NowOperatingChangedEventArgs(Cue oldCue, Cue newCue)
        {
            _oldCue = oldCue;
            _newCue = newCue;
        }

        public ICue OldCue
        {
            get { return _oldCue; }
        }

        public ICue NewCue
        {
            get { return _newCue; }
        }
    }

    /// <summary>
    /// A cue of a cue list. The virtual members hold plain values here; a subclass backed by
    /// storage overrides them. Showing and deleting go through the owning cue list.
    /// </summary>
    public abstract class Cue : ICue
    {
        private ICuelist _cuelist;
        private bool _isCut;
        // The sub-cue viewers now open on this cue; when the last one closes the subclass is told.
        private List<object> _subCueViewers = new List<object>();

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler CueDeletingEvent;

        protected Cue(ICuelist cuelist)
        {
            _cuelist = cuelist;
        }

        protected abstract CueDTO implToDTO();

        public CueDTO ToDTO()
        {
            return implToDTO();
        }

        public ICuelist Cuelist
        {
            get { return _cuelist; }
        }

        #region Values a subclass overrides
        public virtual int MarkIn { get; protected set; }
        public virtual int MarkOut { get; protected set; }
        public virtual long PlayDuration { get; protected set; }
        public virtual CueType CueType { get; internal set; } = CueType.Unknown;

        public virtual CueType OverlayCueType
        {
            get { return CueType; }
        }

        public virtual string DisplayString
        {
            get { return ""; }
        }

        /// <summary>
        /// The cue list's columns show a cue as its display string.
        /// </summary>
        public override string ToString()
        {
            return DisplayString;
        }

        public virtual string FileLocation
        {
            get { return ""; }
        }

        public virtual long FileSize
        {
            get { return 0; }
        }

        public virtual ImageSource OverlayIcon
        {
            get { return null; }
        }

        public virtual ImageSource ActiveThumbnail
        {
            get { return Thumbnail; }
        }

        public virtual ImageSource Thumbnail
        {
            get { return null; }
        }

        public virtual bool HasSubCues
        {
            get { return false; }
        }

        public virtual SubCueCollection SubCues
        {
            get { return null; }
        }

        public virtual ISubCue SubCueNowShowing { get; protected set; }

        public virtual double Magnification { get; set; }
        public virtual bool ShowInSeparateWindow { get; set; }
        public virtual Rect WindowLocation { get; set; }
        public virtual bool IsContracted { get; set; }
        public virtual Point ContractedLocation { get; set; }
        public virtual string SpeakerNotes { get; set; }

        public virtual void SaveAs(string fileName)
        {
            throw new NotSupportedException("This cue has no media to save");
        }

        public virtual void MoveSubCue(CueMoveDirection direction)
        {
        }

        public virtual void RefreshSubCueSpeakerNotes()
        {
        }

        protected virtual void AllSubCueViewersClosed()
        {
        }

        /// <summary>
        /// Called once the cue has left its list: anyone holding it is told through
        /// CueDeletingEvent.
        /// </summary>
        internal virtual void InternalDelete()
        {
            if (CueDeletingEvent != null)
            {
                CueDeletingEvent(this, EventArgs.Empty);
            }
        }
        #endregion

        public long Duration { get; protected set; }

        public DateTime LastModified { get; protected set; }

        public IOutput MainOutput
        {
            get { return (Cuelist != null && Cuelist.Catalog != null) ? Cuelist.Catalog.MainOutput : null; }
        }

        public bool NowShowing
        {
            get { return Cuelist != null && Cuelist.Catalog != null && Equals(Cuelist.Catalog.NowShowing); }
        }

        public bool IsMovieCue
        {
            get { return CueType == CueType.Movie; }
        }

        public bool IsCut
        {
            get { return _isCut; }
            set
            {
                _isCut = value;
                OnPropertyChanged(new PropertyChangedEventArgs("IsCut"));
            }
        }

        /// <summary>
        /// The notes of the sub-cue now showing, or null when none is.
        /// </summary>
        public string SubCueSpeakerNotes
        {
            get
            {
                ICue subCue = SubCueNowShowing as ICue;
                return (subCue != null) ? subCue.SpeakerNotes : null;
            }
        }

        public virtual void ShowCue(bool outOfSequence, CueMoveDirection direction)
        {
            Cuelist.ShowCue(this, outOfSequence, direction);
        }

        public void Delete()
        {
            ((Cuelist)Cuelist).DeleteCue(this);
        }

        public void AddSubCueViewer(object viewer)
        {
            _subCueViewers.Add(viewer);
        }

        public void RemoveSubCueViewer(object viewer)
        {
            if (_subCueViewers.Remove(viewer) && _subCueViewers.Count == 0)
            {
                AllSubCueViewersClosed();
            }
        }

        internal void OnNowShowingChanged()
        {
            OnPropertyChanged(new PropertyChangedEventArgs("NowShowing"));
        }

        protected internal void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
                // The notes shown for the sub-cue follow the sub-cue now showing.
                if (e.PropertyName == "SubCueNowShowing")
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("SubCueSpeakerNotes"));
                }
            }
        }
    }
}
