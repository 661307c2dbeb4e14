using System;
using System.Reflection;
using System.Runtime.Serialization;

namespace Valdero
{
    /// <summary>
    /// Class SerializableException definition.
    /// This class defines an exception which can be serialized and then
    /// deserialized to be used without any constraint.
    /// Since version 2.0 this class has been improved providing callers
    /// with the necessary information to pack remote exception into their
    /// serializable representation; this is possible through the two
    /// properties <see cref="OriginalType"/> and <see cref="OriginalAssembly"/>.
    /// </summary>
    [Serializable]
    public class SerializableException : Exception
    {
        #region Protected fields

        /// <summary>
        /// The properties below hide the base Exception members rather than overriding them. Code
        /// holding an Exception reference still sees the base values, not these fields.
        /// </summary>
        protected MethodBase targetSite;
        protected string source;
        protected string stackTrace;
        protected string wrappedType;
        protected string wrappedAssembly;

        #endregion

        #region Public properties

        /// <summary> 
        /// Retrieves the exception method which raised the exception.
        /// </summary>
        public MethodBase TargetSite
        {
            get { return this.targetSite; }
        }


        /// <summary> 
        /// Retrieves the name of the exception assembly.
        /// </summary>
        public string Source
        {
            get { return this.source; }
        }


        /// <summary> 
        /// Retrieves the stack trace.
        /// </summary>
        public string StackTrace
        {
            get { return this.stackTrace; }
        }

        /// <summary>
        /// Gets a string representing the full name (with namespace) of the type from
        /// this exception has been originated.
        /// </summary>
        public string OriginalType
        {
            get { return this.wrappedType; }
        }

        /// <summary>
        /// Gets a string representing the full name (with version etc.) of the assembly
        /// this exception has been originated.
        /// </summary>
        public string OriginalAssembly
        {
            get { return wrappedAssembly; }
        }

        #endregion

        #region Constructors
        /// <summary>
        /// Constructor. Prepares an instance of an SerializableException object
        /// </summary>
        /// <param name="info">Serialization info object, SerializationInfo.</param> 
        /// <param name="context">Serialization detail, StreamingContext.</param> 
        public SerializableException(SerializationInfo info, StreamingContext context) : base(info, context)
        {

            // Retrieves the serialized object content
            this.source = info.GetString("source");
            // Keys must match those written in GetObjectData. A missing key makes deserialization
            // throw.
            this.stackTrace = info.GetString("stackTrace");

            this.targetSite = (MethodBase)info.GetValue("targetSite", typeof(MethodBase));

            this.wrappedType = info.GetString("wrappedType");
            this.wrappedAssembly = info.GetString("wrappedAssembly");
        }

        /// <summary>
        /// Constructor. Prepares an instance of an SerializableException object
        /// </summary>
        /// <param name="error">The <see cref="System.Exception"/> instance to wrap into
        /// a serializable representation.
        /// </param> 
        public SerializableException(Exception error)
            : base(error.Message, GetWrapper(error.InnerException))
        {
            // The base constructor already received a serializable form of the inner chain from
            // GetWrapper. Only the outer exception's own details are copied here.
            targetSite = error.TargetSite;
            stackTrace = error.StackTrace;

            source = error.Source;
            HelpLink = error.HelpLink;

            // Records the original type and assembly, so a receiver can tell what was wrapped even
            // when it cannot load that type.
            Type exceptionType = error.GetType();

            this.wrappedType = exceptionType.FullName;
            this.wrappedAssembly = exceptionType.Assembly.FullName;

            // Entries are copied by reference, with the same keys and values as the source.
            foreach (Object obj in error.Data.Keys)
            {
                this.Data.Add(obj, error.Data[obj]);
            }
        }

        #endregion

        /// <summary>
        /// Gets a <see cref="System.Exception"/> object which is guaranteed to be serializable and that 
        /// represents the given exception.
        /// </summary>
        /// <param name="error">The <see cref="System.Exception"/> instance to check</param>
        /// <returns>The input argument if it is serializable or a wrapper class around it.
        /// </returns>
        private static Exception GetWrapper(Exception error)
        {
            // A null inner exception ends the recursion.
            if (error == null)
            {
                return null;
            }

            Type exceptionType = error.GetType();

            // Types marked serializable pass through unchanged. Only composites have their
            // children rewritten.
            if (exceptionType.IsSerializable)
            {
                // Check for composite exceptions as they require a special handling
                if (exceptionType == typeof(CompositeException))
                {
                    CompositeException compositeException = (error as CompositeException);

                    for (int i = 0; i < compositeException.Exceptions.Count; i++)
                    {
                        Exception inner = compositeException.Exceptions[i];
                        // Replaces items in place, so the caller's CompositeException itself is
                        // modified.
                        compositeException.Exceptions[i] = GetWrapper(inner);
                    }
                }
                return error;
            }

            // If the exception is not serializable then it is embedded in a serialaizable wrapper
            return new SerializableException(error);
        }

        #region ISerializable Members
        /// <summary> 
        /// Stores the content of the exception into the serialization info.
        /// </summary>
        /// <param name="info">Serialization info object, SerializationInfo.</param> 
        /// <param name="context">Serialization detail, StreamingContext.</param> 
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The base call must come first, so message, inner exception and data are stored for
            // base(info, context) to read back.
            base.GetObjectData(info, context);

            // Serializes this instance of SerializableException
            info.AddValue("targetSite", this.targetSite, typeof(MethodBase));
            info.AddValue("stackTrace", this.stackTrace);
            info.AddValue("source", this.source);

            info.AddValue("wrappedType", this.wrappedType);
            info.AddValue("wrappedAssembly", this.wrappedAssembly);

        }
        #endregion

    }
}
