namespace Valdero.MapReduce.Common
{
    /// <summary>
    /// This compares bytes as unsigned values, so for ASCII text the order is ordinal. A key that
    /// is a prefix of another sorts first, for example "ab" before "abc".
    /// </summary>
    public class StringTypeComparator: ITypeComparator
    {
        /// <summary>
        /// Compares two byte sequences as a sequence of bytes
        /// </summary>
        /// <param name="leftData">left sequence</param>
        /// <param name="leftOffset">left sequence offset</param>
        /// <param name="leftKeyLength">the length of the left sequence</param>
        /// <param name="rightData">right sequence</param>
        /// <param name="rightOffset">right sequence offset</param>
        /// <param name="rightKeyLength">the length of the right sequence</param>
        /// <returns>result of comparison</returns>
        public int Compare(byte[] leftData, int leftOffset, int leftKeyLength, byte[] rightData, int rightOffset, int rightKeyLength)
        {
            int end1 = leftOffset + leftKeyLength;
            int end2 = rightOffset + rightKeyLength;
            for (int i = leftOffset, j = rightOffset; i < end1 && j < end2; i++, j++)
            {
                if (leftData[i] != rightData[j])
                {
                    return (leftData[i] - rightData[j]);
                }
            }
            // Runs only when one key is a prefix of the other. The shorter key sorts first and
            // equal lengths return 0.
            return leftKeyLength - rightKeyLength;
        }
    }
}
