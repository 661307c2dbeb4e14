using System;

namespace Valdero.MapReduce.Internal
{
    /// <summary>
    /// Provides the common implemenation of a reducer that could be used
    /// for all forms of Mapreduce jobs.
    /// The user is responsible to implement the semantic capability of reduce
    /// operation over the iterating values and emitting the outcome using
    /// emit method.
    /// </summary>
    public abstract class ReducerBase : IKeyValuePairTypeAware
    {
        #region Protected Fields
        protected ReduceEmitDelegate doEmit = null;
        #endregion

        #region Protected Semantic Methods
        /// <summary>
        /// The reduce operation.
        /// </summary>
        /// <param name="input">The input value iterator.</param>
        /// <param name="emit">The emit delegate to be called by the user.</param>
        public abstract void Reduce(
            Common.IReduceInputEnumerator input, ReduceEmitDelegate emit);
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
        protected ReducerBase()
        { }
        #endregion

        #region Protected Method
        /// <summary>
        /// Emit the value.
        /// </summary>
        public void Emit(object value)
        {
            // A null value or an unset callback is dropped without notice.
            if ((null != this.doEmit) && (null != value))
            {
                this.doEmit(value);
            }
        }
        #endregion
    }
}
