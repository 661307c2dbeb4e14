/*
 * Contract that maps a key/value pair to one of parNumber partitions.
 */
namespace Valdero.MapReduce.Common
{
    public interface IPartitioner
    {
        int GetPartition(object key, object value, int parNumber);
    }
}
