/*
 * Declares an exception type for playlist access failures, with the three usual constructors
 * forwarding message and inner exception to Exception.
 */
using System;

namespace Valdaro.Interfaces
{
    public class PlaylistAccessException : Exception
    {
        public PlaylistAccessException()
        {
        }

        public PlaylistAccessException(string message)
            : base(message)
        {
        }

        public PlaylistAccessException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
