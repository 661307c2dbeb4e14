using Valdero.MapReduce.Internal;

namespace Valdero.MapReduce
{
    /// <summary>
    /// Represents the map task input source.
    /// </summary>
    /// <typeparam name="K">The input key type.</typeparam>
    /// <typeparam name="V">The input value type.</typeparam>
    public interface IMapInput<K, V> :
        Valdero.MapReduce.Internal.IMapInput
    {
        /// <summary>
        /// Typed views of the same values as the untyped Key and Value.
        /// </summary>
        K Key { get; }
        V Value { get; }
    }
}
