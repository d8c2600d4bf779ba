/*
 * Defines the exceptions the cue system uses to report failed playlist, playlist-cue and sub-cue
 * operations. Every type derives from the abstract CueSystemException, so one catch of that base
 * handles them all. The more specific types let callers tell which operation failed. The
 * constructors add no logic beyond storing a file name, and pass the message and inner exception
 * straight through to Exception.
 */
using System;

namespace Valdaro.CuesNew
{
    /// <summary>
    /// Abstract so that only a specific failure type can be thrown, while a catch on this type
    /// still receives any of them. The parameterless overload leaves Exception's default message in
    /// place.
    /// </summary>
    public abstract class CueSystemException : Exception
    {
        public CueSystemException()
        {

        }

        public CueSystemException(string message)
            : base(message)
        {

        }

        public CueSystemException(string message, Exception innerException)
            :base(message, innerException)
        {

        }
    }
    #region Playlist Exceptions
    /// <summary>
    /// The four playlist types share the same three constructor shapes and add no members, so they
    /// differ only by type, which is what catch clauses select on.
    /// </summary>
    public class PlaylistCreationFailedException : CueSystemException
    {
        public PlaylistCreationFailedException()
        {

        }

        public PlaylistCreationFailedException(string message)
            : base(message)
        {

        }

        public PlaylistCreationFailedException(string message, Exception innerException)
            : base(message, innerException)
        {

        }
    }
    public class PlaylistCopyFailedException : CueSystemException
    {
        public PlaylistCopyFailedException()
        {

        }

        public PlaylistCopyFailedException(string message)
            : base(message)
        {

        }

        public PlaylistCopyFailedException(string message, Exception innerException)
            : base(message, innerException)
        {

        }
    }
    public class PlaylistRenameFailedException : CueSystemException
    {
        public PlaylistRenameFailedException()
        {

        }

        public PlaylistRenameFailedException(string message)
            : base(message)
        {

        }

        public PlaylistRenameFailedException(string message, Exception innerException)
            : base(message, innerException)
        {

        }
    }
    public class PlaylistDeleteFailedException : CueSystemException
    {
        public PlaylistDeleteFailedException()
        {

        }

        public PlaylistDeleteFailedException(string message)
            : base(message)
        {

        }

        public PlaylistDeleteFailedException(string message, Exception innerException)
            : base(message, innerException)
        {

        }
    }
    #endregion
    #region Playlist Cue Exceptions
    /// <summary>
    /// Base for failures while inserting or appending cues; the invalid-file-type case derives from
    /// it, so a catch here also receives that case.
    /// </summary>
    public class PlaylistCueInsertAppendFailedException : CueSystemException
    {
        public PlaylistCueInsertAppendFailedException()
        {

        }

        public PlaylistCueInsertAppendFailedException(string message)
            : base(message)
        {

        }

        public PlaylistCueInsertAppendFailedException(string message, Exception innerException)
            : base(message, innerException)
        {

        }
    }
    /// <summary>
    /// Because this derives from PlaylistCueInsertAppendFailedException, a catch clause for it must
    /// come before one for its parent, or the C# compiler rejects the later clause as unreachable.
    /// </summary>
    public class PlaylistCueInsertAppendInvalidFileTypeException : PlaylistCueInsertAppendFailedException
    {
        /// <summary>
        /// Every overload takes the file name first; none checks it, so a null name is stored as
        /// given.
        /// </summary>
        public PlaylistCueInsertAppendInvalidFileTypeException(string fileName)
            :base()
        {
            FileName = fileName;
        }

        public PlaylistCueInsertAppendInvalidFileTypeException(string fileName, string message)
            : base(message)
        {
            FileName = fileName;
        }

        public PlaylistCueInsertAppendInvalidFileTypeException(string fileName, string message, Exception innerException)
            : base(message, innerException)
        {
            this.FileName = fileName;
        }

        /// <summary>
        /// Set only by the constructors, giving handlers the name of the rejected file.
        /// </summary>
        public string FileName { get; private set; }
    }
    /// <summary>
    /// Move and delete failures for playlist cues sit directly under the base, not under the
    /// insert/append type, so catching PlaylistCueInsertAppendFailedException never receives them.
    /// </summary>
    public class PlaylistCueMoveFailedException : CueSystemException
    {
        public PlaylistCueMoveFailedException()
        {

        }

        public PlaylistCueMoveFailedException(string message)
            : base(message)
        {

        }

        public PlaylistCueMoveFailedException(string message, Exception innerException)
            : base(message, innerException)
        {

        }
    }
    public class PlaylistCueDeleteFailedException : CueSystemException
    {
        public PlaylistCueDeleteFailedException()
        {

        }

        public PlaylistCueDeleteFailedException(string message)
            : base(message)
        {

        }

        public PlaylistCueDeleteFailedException(string message, Exception innerException)
            : base(message, innerException)
        {

        }
    }
    #endregion
    #region Sub Cue Exceptions
    /// <summary>
    /// Named for the sub cue area rather than for a single operation, and it has the same three
    /// forwarding constructors as the others.
    /// </summary>
    public class SubCueException : CueSystemException
    {
        public SubCueException()
        {

        }

        public SubCueException(string message)
            : base(message)
        {

        }

        public SubCueException(string message, Exception innerException)
            : base(message, innerException)
        {

        }
    }
    #endregion
}
