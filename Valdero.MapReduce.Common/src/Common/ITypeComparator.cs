/*
 * Contract comparing two serialized keys, each given as array, offset and length.
 */
namespace Valdero.MapReduce.Common
{
    public interface ITypeComparator
    {
        int Compare(byte[] leftData, int leftOffset, int leftLength,
            byte[] rightData, int rightOffset, int rightLength);
    }
}
