using System;
using Valdaro.Interfaces;

namespace Valdaro.MyValdaro
{
  /// <summary>
  /// Carries the staged file path and its playlist name to import event handlers; both values are
  /// fixed once constructed.
  /// </summary>
  public class ImportFileEventArgs : EventArgs
  {
    #region Private properties

    private string _fileName;
    private string _playlistName;
    #endregion

    #region Constructors and destructors

    /// <summary>
    /// Both arguments are stored as given, with no check for null or empty.
    /// </summary>
    public ImportFileEventArgs(string filename, string playlistName)
    {
      Filename     = filename;
      PlaylistName = playlistName;
    }
    #endregion

    #region Properties

    /// <summary>
    /// The absolute local path of the file that was recently added to the
    /// import staging area.
    /// </summary>
    public string Filename
    {
      get { return _fileName; }
      private set { _fileName = value; }
    }

    /// <summary>
    /// The MyValdaro playlist that the filename is associated with
    /// </summary>
    public string PlaylistName
    {
      get { return _playlistName; }
      private set { _playlistName = value; }
    }
    #endregion
  }
}
