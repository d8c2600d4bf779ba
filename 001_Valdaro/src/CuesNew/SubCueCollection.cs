using System.Collections.ObjectModel;
using Valdaro.Interfaces;

namespace Valdaro.CuesNew
{
    // Collection of the sub-cues belonging to a parent cue.
    // Basically just an ObservableCollection<>.
    public class SubCueCollection : ObservableCollection<ICue>
    {
        private ICue _parentCue;
        internal SubCueCollection(ICue parentCue)
        {
            // The parent is fixed at construction; the setter is private, so no other code can
            // reassign it.
            this.ParentCue = parentCue;
        }

        public ICue ParentCue
        {
            get { return _parentCue; }
            private set { _parentCue = value; }
        }
    }

}
