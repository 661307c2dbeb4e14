/*
 * Untyped key and value pair that a map task reads as its input.
 */
namespace Valdero.MapReduce.Internal
{
    public interface IMapInput
    {
        object Key { get; }
        object Value { get; }
    }
}
