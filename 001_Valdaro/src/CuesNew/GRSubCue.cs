using System.ComponentModel;
using Valdaro.DTO;

namespace Valdaro.CuesNew
{
    /// <summary>
    /// One sub-cue (a slide, a page) of a GRCue. Its number counts from 1, as the output positions
    /// do; its notes are kept under its 0-based index, as exports and imports write them.
    /// </summary>
    public class GRSubCue : Cue, ISubCue
    {
        private GRCue _parent;
        private uint _number;

        internal GRSubCue(GRCue parent, uint number, SubCueDTO subCue)
            : base(parent.Cuelist)
        {
            _parent = parent;
            _number = number;
        }

        public override string DisplayString
        {
            get { return _number.ToString(); }
        }

        /// <summary>
        /// A sub-cue has no record of its own; it stands for its cue.
        /// </summary>
        protected override CueDTO implToDTO()
        {
            return _parent.ToDTO();
        }

        public override string SpeakerNotes
        {
            get { return GRCueStorage.SpeakerNotes(_parent.CuelistID, _parent.CueID, (int)_number - 1); }
            set
            {
                GRCueStorage.SetSpeakerNotes(_parent.CuelistID, _parent.CueID, (int)_number - 1, value);
                OnPropertyChanged(new PropertyChangedEventArgs("SpeakerNotes"));
                _parent.OnPropertyChanged(new PropertyChangedEventArgs("SubCueSpeakerNotes"));
            }
        }

        /// <summary>
        /// The engine shows the cue at this sub-cue.
        /// </summary>
        public override void ShowCue(bool outOfSequence, CueMoveDirection direction)
        {
            (Cuelist as GRCuelist).MessageProxy.SendSubcueTaken(_parent.CueID, _parent.CuelistID, _number);
        }
    }
}
