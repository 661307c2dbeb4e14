using System;
using Valdero.MapReduce.Common;

namespace Valdero.MapReduce.Utility
{
    /// <summary>
    /// Summary description for QuickSort.
    /// 
    /// Recursive implementation
    /// </summary>
    public class QuickSort
    {
        /// <summary>
        /// One shared generator is used by all instances. Random is not thread-safe.
        /// </summary>
        private static Random random = new Random();

        /// <summary>
        /// The comparator interface which is used to compare keys 
        /// </summary>
		private IComparator comparator;

        /// <summary>
        /// Construtor with a comparator for sorting
        /// </summary>
        /// <param name="comparator">The comparator for this sorting</param>
        public QuickSort(IComparator comparator)
        {
            this.comparator = comparator;
        }

        /// <summary>
        /// The sort method for sorting keys.
        /// </summary>
        /// <param name="array">The array to be sorted</param>
        /// <param name="low">begin index of sorting</param>
        /// <param name="high">The end index of sorting</param>
        public void Sort(int[] array, int low, int high)
        {
            // Unlike the other sorts, high here is inclusive.
            if (low < high)
            {
                // Partition s.t. pivot is at low
                
                int pivot = low+random.Next(high-low);
                Swap(array, low, pivot);
                int v = array[low];
                int lt = low, gt = high, j = low + 1;
                while (j <= gt)
                {
                    // Keys equal to the pivot are gathered in the middle, so duplicates
                    // do not unbalance the split.
                    int cmp = comparator.Compare(array[j], v);
                    if (cmp < 0)
                        Swap(array, lt++, j++);
                    else if (cmp > 0)
                        Swap(array, j, gt--);
                    else
                        ++j;
                }
                // Keys equal to the pivot are now at lt..gt, their final positions.
                // Call self recursively
                Sort(array, low, lt - 1);
                Sort(array, gt + 1, high);
            }
        }

        /// <summary>
        /// To swap the position of contents pointed by two pointers
        /// </summary>
        /// <param name="array">the array of the pointers</param>
        /// <param name="a">the first pointer</param>
        /// <param name="b">the second pointer</param>
        private void Swap(int[] array, int a, int b)
        {
            int temp = array[a];
            array[a] = array[b];
            array[b] = temp;
        }//end of swap
    }//end of class
}//end of name space
