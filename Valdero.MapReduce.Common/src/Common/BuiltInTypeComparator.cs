using System;

namespace Valdero.MapReduce.Common
{
    /// <summary>
    /// This is the class which provides comparison methods for those built-in types,including
    /// short, int, long, ushort, uint, ulong, float, double, char, string.
    /// String is compared byte by byte.
    /// </summary>
    public class BuiltInTypeComparator: ITypeComparator
    {
        /// <summary>
        /// This stays null until InitializeComparator succeeds. Calling Compare before that throws.
        /// </summary>
        private ITypeComparator comparator = null;

        /// <summary>
        /// Initializes the comparator to use for a builtin type
        /// </summary>
        /// <param name="type">Builtin type</param>
        /// <returns>Boolean indicating whether the comparator for the type could be determined</returns>
        public bool InitializeComparator(Type type)
        {
            if (!BuiltinTypeCache.IsBuiltinType (type))
            {
                return false;
            }

            // Every other listed type goes to ValueTypeComparator, which boxes each key on every
            // compare.
            if (type.ToString() == typeof(string).ToString())
            {
                comparator = new StringTypeComparator();
            }
            else
            {
               comparator = new ValueTypeComparator(type); 
            }

            return true;
        }

        /// <summary>
        /// Compares two bytes sequences
        /// </summary>
        /// <param name="leftData">left sequence</param>
        /// <param name="leftOffset">left sequence offset</param>
        /// <param name="leftKeyLength">the length of the left sequence</param>
        /// <param name="rightData">right sequence</param>
        /// <param name="rightOffset">right sequences offset</param>
        /// <param name="rightKeyLength">the length of the right sequence</param>
        /// <returns>result of comparison</returns>
        public int Compare(byte[] leftData, int leftOffset, int leftKeyLength, byte[] rightData, int rightOffset, int rightKeyLength)
        {
            return comparator.Compare(leftData, leftOffset, leftKeyLength, rightData, rightOffset, rightKeyLength);
        }
    }
}
