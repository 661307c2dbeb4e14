/*
 * Orders the records held by the inherited BufferSorter with a quicksort and exposes them through
 * a SortResultEnumerator that follows a sorted copy of the pointer array.
 */
using System;
using System.Collections.Generic;
using Valdero.MapReduce.Utility;

namespace Valdero.MapReduce.Common
{
    public class QuickSorter : BufferSorter
    {
        #region public interface
        public QuickSorter(ITypeComparator comparator, Type keyType)
            : base(comparator, keyType)
        {

        }
        public override System.Collections.IEnumerator Sort()
        {
            QuickerSort sorter = new QuickerSort(this);

            // Returns null, not an empty enumerator, when nothing is buffered, so callers must
            // check.
            if (count <= 0)
            {
                return null;
            }

            int[] sortedPointers = new int[count];

            // Only the first count entries are live; just this copy goes to the sort, and the
            // enumerator reads it.
            Array.Copy(pointers, sortedPointers, count);

            sorter.Sort(sortedPointers, 0, count);

            SortResultEnumerator enumerator = new SortResultEnumerator(
                buffer, count, sortedPointers, startOffests,
                keyLengths, valueLengths);

            return enumerator;
        }
        #endregion

    }
}
