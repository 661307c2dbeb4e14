using System;

namespace Valdero.MapReduce.Internal
{
    /// <summary>
    /// Exposes the key and value types that CreateJobInfo records for the mapper and the reducer.
    /// </summary>
    public interface IKeyValuePairTypeAware
    {
        /// <summary>
        /// Get the key type of the KeyValuePair implemented in this class.
        /// </summary>
        /// <returns>The type of KeyValuePair supported by this class.</returns>
        Type GetKeyType();

        /// <summary>
        /// Get the value type of the KeyValuePair implemented in this class.
        /// </summary>
        /// <returns>The type of value supported by this class.</returns>
        Type GetValueType();
    }
}
