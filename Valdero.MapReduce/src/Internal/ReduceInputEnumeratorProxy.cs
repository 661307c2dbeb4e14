/*
 * Gives a typed view over an untyped reduce-input enumerator. MoveNext, Reset and Dispose are
 * passed straight to the source, so the proxy and the source share one position. Current casts the
 * source's element to V on each read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Valdero.MapReduce.Common;

namespace Valdero.MapReduce.Internal
{
    /// <summary>
    /// Typed version of the IReduceInputEnumerator.
    /// This acts like a proxy of the underlying IReduceInputEnumerator.
    /// </summary>
    internal class ReduceInputEnumeratorProxy<V> :
        IReduceInputEnumerator<V>
    {
        #region Protected Field
        protected IReduceInputEnumerator source;
        #endregion

        #region Class Constructor
        public ReduceInputEnumeratorProxy(IReduceInputEnumerator source)
        {
            this.source = source;
        }
        #endregion

        #region IReduceInputEnumerator<V> Implementation
        public void Dispose()
        {
            // A source that does not implement IDisposable is left as it is.
            if (this.source is IDisposable)
            {
                ((IDisposable)this.source).Dispose();
            }
        }

        object IEnumerator.Current
        {
            get { return this.source.Current; }
        }

        public bool MoveNext()
        {
            return this.source.MoveNext();
        }

        public void Reset()
        {
            this.source.Reset();
        }

        public V Current
        {
            // The cast runs on every read and throws InvalidCastException when the element is not
            // a V. The untyped IEnumerator.Current returns the element without a cast.
            get { return (V)this.source.Current; }
        }
        #endregion
    }
}
