using System;
using System.Runtime.Serialization;


namespace Valdaro
{
    /// <summary>
    /// The base class for all image manager loading exceptions
    /// </summary>
    [Serializable]
    public class ImageManagerException : Exception
    {
        #region "Constructors"
        public ImageManagerException()
        { }

        public ImageManagerException(string message)
            : base(message)
        { }

        /// <summary>
        /// Lets an underlying image load failure be wrapped as the inner exception, keeping the
        /// original cause for callers.
        /// </summary>
        public ImageManagerException(string message, Exception innerException)
            : base(message, innerException)
        { }

        //**
        //ISerializable classes MUST implement this ctor in
        // order to be serialized/deserialized properly (e.g. Remoting)
        //**
        protected ImageManagerException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
        #endregion
    }
}
