/*
 * Carries the outcome of an application run: elapsed time, an optional exception and optional
 * extra data, all fixed at construction.
 */
using System;

namespace Valdero.Entity
{
    public class ApplicationEventArgs : EventArgs
    {
        public ApplicationEventArgs(TimeSpan duration)
            : this(duration, null, null)
        {
        }

        public ApplicationEventArgs(TimeSpan duration, Exception exception)
            : this(duration, exception, null)
        {
        }

        /// <summary>
        /// ApplicationBase.OnApplicationFinished treats a null exception as success and a non-null
        /// one as Finished plus Error; the shorter constructors pass null.
        /// </summary>
        public ApplicationEventArgs(TimeSpan duration, Exception exception, object data)
        {
            this.duration = duration;
            this.exception = exception;
            this.data = data;
        }

        object data;
        public object Data
        {
            get { return data; }
        }

        Exception exception;
        public Exception Exception
        {
            get { return exception; }
        }

        TimeSpan duration;
        public TimeSpan Duration
        {
            get { return this.duration; }
        }
    }
}
