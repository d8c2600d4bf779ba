/*
 * Derives from PlaylistAccessException, so any catch for that base type also catches this subtype.
 */
using System;

namespace Valdaro.Interfaces
{
    public class PlaylistAccessInfrastructureException : PlaylistAccessException
    {
        public PlaylistAccessInfrastructureException()
        {
        }

        public PlaylistAccessInfrastructureException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Stores the causing exception as InnerException.
        /// </summary>
        public PlaylistAccessInfrastructureException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
