using System;
using System.Runtime.Serialization;

namespace Valdero
{

    /// <summary>
    /// Base class for the framework's exceptions.
    /// </summary>
    [Serializable]
    public class ValderoException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the ValderoException class.
        /// </summary>
        public ValderoException()
        { }
        /// <summary>
        /// Initializes a new instance of the ValderoException class.
        /// </summary>
        public ValderoException(String message) :
            base(message)
        { }
        /// <summary>
        /// Initializes a new instance of the ValderoException class.
        /// </summary>
        public ValderoException(String message, Exception innerException) :
            base(message, innerException)
        { }
        /// <summary>
        /// Initializes a new instance of the ValderoException class.
        /// </summary>
        protected ValderoException(SerializationInfo info, StreamingContext context) :
            base(info, context)
        { }
    }

    /// <summary>
    /// This exception is thrown whenever a runtime error is found.
    /// </summary>
    [Serializable]
    public class FrameworkException : ValderoException
    {
        /// <summary>
        /// Initializes a new instance of the FrameworkException class.
        /// </summary>
        public FrameworkException()
        { }
        /// <summary>
        /// Initializes a new instance of the FrameworkException class.
        /// </summary>
        public FrameworkException(String message) :
            base(message)
        { }
        /// <summary>
        /// Initializes a new instance of the FrameworkException class.
        /// </summary>
        public FrameworkException(String message, Exception innerException) :
            base(message, innerException)
        { }
        /// <summary>
        /// Initializes a new instance of the FrameworkException class.
        /// </summary>
        protected FrameworkException(SerializationInfo info, StreamingContext context) :
            base(info, context)
        { }
    }
}
