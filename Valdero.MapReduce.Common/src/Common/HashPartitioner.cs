/*
 * Picks a partition from the key's hash alone; the value is ignored.
 */
namespace Valdero.MapReduce.Common
{
    public class HashPartitioner: IPartitioner
    {
        #region IPartitioner Members

        public int GetPartition(object key, object value, int parNumber)
        {
            int result = key.GetHashCode() % parNumber;

            // The remainder keeps the hash's sign: hash -7 with 3 partitions gives -1, flipped to
            // 1.
            if (result < 0)
            {
                result = -result;
            }

            return result;
        }

        #endregion IPartitioner Members
    }
}
