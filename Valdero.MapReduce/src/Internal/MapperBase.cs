using System;

namespace Valdero.MapReduce.Internal
{
    /// <summary>
    /// Provides the common implemenation that could be user for mapper
    /// instanes.
    /// The user is responsible to implement the semantic capability of the map
    /// operation on the input values and emitting the outcomes using emit
    /// method.
    /// </summary>
    public abstract class MapperBase: IKeyValuePairTypeAware
    {
        #region Protected Fields
        /// <summary>
        /// The actual callback to be called for the emit operation.
        /// </summary>
        protected MapEmitDelegate doEmit = null;
        #endregion

        #region Semantics of Map Operation
        /// <summary>
        /// Mapping the key-value pair to a key-value map.
        /// </summary>
        /// <param name="input">The input key-value pair reader.</param>
        /// <param name="emit">
        /// The delegate to call to emit each key-value pair
        /// </param>
        public abstract void Map(IMapInput input, MapEmitDelegate emit);
        #endregion

        #region IKeyValuePairTypeAware Members

        /// <summary>
        /// Get the key type of the KeyValuePair implemented in this class.
        /// </summary>
        /// <returns>The type of KeyValuePair supported by this class.</returns>
        public abstract Type GetKeyType();

        /// <summary>
        /// Get the value type of the KeyValuePair implemented in this class.
        /// </summary>
        /// <returns>The type of value supported by this class.</returns>
        public abstract Type GetValueType();
        #endregion

        #region Class Constructor
        protected MapperBase()
        { }
        #endregion

        #region Protected Helper Method
        /// <summary>
        /// Emit both key and values to the output.
        /// </summary>
        protected void Emit(object key, object value)
        {
            // A missing callback or a null key or value is dropped without notice, not raised as
            // an error.
            if ((null != this.doEmit) &&
                (null != key) && (null != value))
            {
                this.doEmit(key, value);
            }
        }
        #endregion
    }
}
