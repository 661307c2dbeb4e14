using System;

namespace Valdero.Entity
{
    /// <summary>
    /// This class represents an error response message.
    /// </summary>
    [Serializable]
    public class ErrorMessage : Message
    {
        /// <summary>
        /// Never null once constructed through a public constructor, because the chained
        /// constructors all end in the null check below.
        /// </summary>
        private Exception cause;

        /// <summary>
        /// Initializes a new empty instance of the <see cref="ErrorMessage"/> class.
        /// Constructs an empty error message. It's protected to force users to use
        /// provide the mandatory inforamtion needed by the constructor using the given
        /// implementation.
        /// </summary>
        protected ErrorMessage()
        {
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="ErrorMessage"/> class.
        /// </summary>
        /// <param name="cause">cause of the error condition.</param>
        public ErrorMessage(Exception cause) : this(string.Empty, string.Empty, cause)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ErrorMessage"/> class.
        /// </summary>
        /// <param name="sourceService">the name of the service which has error.</param>
        /// <param name="targetService">the name of the service which triggered the error.</param>
        /// <param name="errorMessage">The description of the error.</param>
        public ErrorMessage(string sourceService, string targetService, string errorMessage)
            : this(sourceService, targetService, new FrameworkException(errorMessage))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ErrorMessage"/> class.
        /// </summary>
        /// <param name="sourceService">the name of the service which has error.</param>
        /// <param name="targetService">the name of the service which triggered the error.</param>
        /// <param name="cause">cause of the error condition.</param> 
        public ErrorMessage(string sourceService, string targetService, Exception cause) 
            : base(sourceService, targetService)
        {
            // Every public constructor funnels into this one, so this check is the single place
            // that enforces a non-null cause.
            if (cause == null)
            {
                throw new ArgumentNullException("cause");
            }
            this.cause = cause;
        }

        /// <summary>
        /// Gets the cause of the error.
        /// </summary>
        public Exception Cause
        {
            get { return cause ; }
        }

        /// <summary>
        /// Returns the string representation of this error message.
        /// It contains the string representation of the base message
        /// followed by a newline and the string representation of the
        /// <see cref="Cause"/>.
        /// </summary>
        /// <returns>the string representation of this error message.</returns>
        /// <seealso cref="Object.ToString()"/>
        public override string ToString()
        {
            // The output is the base text, a "\n", the full type name, the platform newline, and
            // then the cause's own ToString, which usually includes its stack trace.
            return base.ToString() + string.Format("\n{0}{1}{2}",
                      GetType().FullName, Environment.NewLine, cause);
        }

        /// <summary>
        /// Creates and returns an error message instance with the given cause
        /// of the error.
        /// </summary>
        /// <param name="ex">the cause of the error condition.</param>
        /// <returns>the error message instance built from the given exception.</returns>
        /// <exception cref="ArgumentNullException">
        /// This exception is thrown in case <paramref name="ex"/> is a null value.
        /// </exception>
        public static ErrorMessage CreateErrorMessage(Exception ex)
        {
            // A null ex reaches the ArgumentNullException in the three-argument constructor,
            // because both service names are passed on as string.Empty.
            ErrorMessage msg = new ErrorMessage(ex);
            return msg;
        }

        /// <summary>
        /// Creates and returns error message instance given its source and target
        /// services and the cause of the error.
        /// </summary>
        /// <param name="sourceService">the name of the service which had the error.</param>
        /// <param name="targetService">the name of the service that triggered the error.</param>
        /// <param name="ex">the underlying error cause.</param>
        /// <returns>the error message instance built from the given cause.</returns>
        public static ErrorMessage CreateErrorMessage(string sourceService, 
                                                      string targetService, 
                                                      Exception ex)
        {
            ErrorMessage msg = new ErrorMessage(sourceService, targetService, ex);
            return msg;
        }

        /// <summary>
        /// Creates and returns error message instance given the error message text.
        /// </summary>
        /// <param name="errorMessage">The error message.</param>
        /// <param name="args">string formatter arguments.</param>
        /// <returns>an error messag instance built from the given message.</returns>
        /// <exception cref="ArgumentNullException">
        /// This exception is thrown in case <paramref name="errorMessage"/> is a
        /// null reference.
        /// </exception>
        public static ErrorMessage CreateErrorMessage(string errorMessage, params object [] args)
        {
            // The text is run through string.Format first, so literal braces in errorMessage must
            // be doubled. For example, "Job {0} failed" with args "42" gives "Job 42 failed".
            ErrorMessage msg = new ErrorMessage(new FrameworkException(string.Format(errorMessage, args)));
            return msg;
        }
    }
}
