using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Valdero
{
    [Serializable]
    public class CompositeException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the CompositeException class.
        /// </summary>
        public CompositeException() :
            base()
        { }

        /// <summary>
        /// Initializes a new instance of the CompositeException class.
        /// </summary>
        public CompositeException(String message) :
            base(message)
        { }

        /// <summary>
        /// Initializes a new instance of the CompositeException class.
        /// </summary>
        public CompositeException(SerializationInfo info, StreamingContext context) :
            base(info, context)
        {
            Exception [] exceptions =  (Exception[])info.GetValue("exceptions", typeof(Exception []));
            this.exceptions.AddRange(exceptions);
        }

        /// <summary>
        /// Populates the provided System.Runtime.Serialization.SerializationInfo with the data needed to serialize the current instance of CompositeException.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            Exception [] exceptions = this.exceptions.ToArray();
            info.AddValue("exceptions", exceptions, typeof(Exception[]));
        }

       private List<Exception> exceptions = new List<Exception>();

        /// <summary>
        /// Return a collection of exceptions.
        /// </summary>
        public IList<Exception> Exceptions
        {
            get
            {
                return exceptions;
            }
        }
    }
}
