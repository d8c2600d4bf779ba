/*
 * Declares what a cue-list catalog offers: its two outputs, the collection of lists, what is
 * showing, requested and playing, and the editing of lists. Import works in two steps:
 * ImportCuelist reads a file into an IImportedCuelist, and InsertImportedCuelist then adds it. The
 * catalog also offers database locking, with and without a timeout.
 */
using Valdaro.Utils;

namespace Valdaro.CuesNew
{
    /// <summary>
    /// A cue list read from an import file and not yet in the catalog's collection.
    /// </summary>
    public interface IImportedCuelist
    {
    }

    public interface ICuelistCatalog
    {
        IOutput AudioOutput { get; set; }
        IOutput MainOutput { get; set; }
        CuelistCollection Collection { get; }
        int Count { get; }

        ICue NowShowing { get; }
        ICue CurrentRequested { get; }
        ICue NowPlaying { get; }

        void ShowCue(ICue cue, bool outOfSequence, CueMoveDirection direction);
        void ShowBlank();
        void PlayCue(ICue cue, bool outOfSequence);

        ICuelist NewCuelist(string name);
        void RenameCuelist(ICuelist c, string newName);
        ICuelist SaveCopyCuelist(ICuelist c, string newName);
        void DeleteCuelist(ICuelist c);
        ICuelist FindCuelist(string cuelistName);

        IImportedCuelist ImportCuelist(string fileName, string newCuelistName, IBackgroundTaskProgress progress);
        IImportedCuelist ImportCuelist(string fileName, IBackgroundTaskProgress progress);
        void InsertImportedCuelist(IImportedCuelist icl);

        bool LockDatabase();
        bool LockDatabase(int timeout);
        bool UnlockDatabase();
    }
}
