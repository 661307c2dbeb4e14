/*
 * Orders the records held by the inherited BufferSorter with a merge sort and exposes them through
 * a SortResultEnumerator, which reads records from the buffer in the order of a sorted copy of the
 * pointer array.
 */
using System;
using System.Collections.Generic;
using Valdero.MapReduce.Utility;

namespace Valdero.MapReduce.Common
{
    public class MergeSorter : BufferSorter
    {
        #region public interface
        public MergeSorter(ITypeComparator comparator, Type keyType)
            : base(comparator, keyType)
        {

        }

        public override System.Collections.IEnumerator Sort()
        {
            MergeSort sorter = new MergeSort(this);

            // Returns null, not an empty enumerator, when nothing is buffered, so callers must
            // check.
            if (count <= 0)
            {
                return null;
            }

            int[] sortedPointers = new int[count];

            // Only the first count entries are live; the sort receives both the inherited pointers
            // and this copy, and the enumerator reads the copy.
            Array.Copy(pointers, sortedPointers, count);

            sorter.Sort(pointers, sortedPointers, 0, count);

            SortResultEnumerator enumerator = new SortResultEnumerator(
                buffer, count, sortedPointers, startOffests,
                keyLengths, valueLengths);

            return enumerator;
        }
        #endregion
    }
}
