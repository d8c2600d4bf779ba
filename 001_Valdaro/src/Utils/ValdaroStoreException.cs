/*
 * Defines an exception that passes its message, and optionally the exception that caused it,
 * unchanged to the base Exception.
 */
using System;

namespace Valdaro.Utils
{
    public class ValdaroStoreException : Exception
    {
        public ValdaroStoreException(string message)
            : base(message)
        {
        }

        public ValdaroStoreException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
