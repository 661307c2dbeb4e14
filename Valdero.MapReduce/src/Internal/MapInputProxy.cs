/*
 * Gives a mapper a typed view of an untyped map input. Nothing is stored but the source, and each
 * read of Key or Value goes back to it.
 */
namespace Valdero.MapReduce.Internal
{
    /// <summary>
    /// Provides a basic proxy capable of wrapping an instance of IMapInput
    /// or IReaderProvider.
    /// </summary>
    internal class MapInputProxy<K, V> : IMapInput<K, V>
    {
        #region Private Field
        IMapInput source = null;
        #endregion

        #region Class Constructors
        public MapInputProxy(IMapInput source)
        {
            this.source = source;
        }
        #endregion 

        #region IMapInput<K,V> Members
        public K Key
        {
            // The cast runs on every read. A source key of another type, or a null key when K is a
            // value type, throws here and not at construction.
            get { return (K)this.source.Key; }
        }

        public V Value
        {
            get { return (V)this.source.Value; }
        }
        #endregion

        #region IMapInput Members
        /// <summary>
        /// Explicit untyped members return the source's objects without a cast.
        /// </summary>
        object IMapInput.Key
        {
            get { return this.source.Key; }
        }

        object IMapInput.Value
        {
            get { return this.source.Value; }
        }
        #endregion
    }
}
