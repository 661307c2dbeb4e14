using Valdero.MapReduce.Common;

namespace Valdero.MapReduce.Utility
{
    /// <summary>
    /// Summary description for QuickerSort.
    /// 
    /// Recursive implementation
    /// </summary>
    public class QuickerSort
    {
        /// <summary>
        /// These counters are shared by every instance and every thread, and they are never reset
        /// here.
        /// </summary>
        public static int stack = 0;
        public static int pivotComparison = 0;
        public static int samePivot = 0;

        /// <summary>
        /// The comparator interface which is used to compare keys 
        /// </summary>
		private IComparator comparator;

        /// <summary>
        /// Construtor with a comparator for sorting
        /// </summary>
        /// <param name="comparator">The comparator for this sorting</param>
        public QuickerSort(IComparator comparator)
        {
            this.comparator = comparator;
        }

        /// <summary>
        /// The sort method for sorting keys.
        /// </summary>
        /// <param name="src">The array to be sorted</param>
        /// <param name="low">begin index of sorting</param>
        /// <param name="high">The end index of sorting</param>
        public void Sort(int[] src, int low, int high)
        {
            // Tails-call recursion elimination
            stack++;
            // The range is half-open, like MergeSort. Each pass sorts the smaller side by
            // recursion and loops on the larger one, which limits the recursion depth.
            for (int length = high-low; length > 1; length=high-low) // Only a single key. Okay
            {
                // Get that medium of pivots
                pivotComparison++;
                // The shift binds more loosely than the addition, so this equals (low + high) / 2.
                int mid = low + high >> 1;
                SwapIfBigger(src, mid, low); // Make low the smallest
                SwapIfBigger(src, mid, high - 1); // Make high the biggest
                SwapIfBigger(src, low, high - 1); // Make mid the median

                // Set our interval values
                int h = low;
                // k and q start at high, past the end. The pre-decrements below move them into the
                // range.
                int k = high;
                int p = low;
                int q = high;

                while (true)
                {
                    int compare;
                    // Partition s.t pivot is the lowest
                    while (++h < k)
                    {
                        // The pivot is the element at low. Keys equal to it are gathered at the
                        // left edge, from low + 1 up to p.
                        compare = comparator.Compare(src[h], src[low]);
                        if (compare > 0)
                        {
                            break;
                        }
                        if (compare == 0 && ++p != h)
                        {
                            Swap(src, p, h);
                        }
                    }
                    // continue the partition
                    while (--k > h)
                    {
                        // Keys equal to the pivot are gathered at the right edge, from q up to
                        // high - 1.
                        compare = comparator.Compare(src[low], src[k]);
                        if (compare > 0)
                        {
                            break;
                        }
                        if (compare == 0 && --q != k)
                        {
                            Swap(src, q, k);
                        }
                    }
                    if (h < k)
                    {
                        Swap(src, h, k);
                    }
                    else
                    {
                        break;
                    }
                }

                // k has now moved to a right position. Keep in mind that
                // The pivot now resides at low as well
                k = (h);

                // We must now handle the duplicates, and move the
                // that now reside at the border to the middle before we
                // split again
                while (p >= low) // Borders
                {
                    // The equal keys at the left edge, the pivot included, are swapped into the
                    // slots just before h.
                    Swap(src, p--, --h);
                    samePivot++;
                }

                while (q < high) // The remaining from the upper border
                {
                    // The equal keys at the right edge are swapped into the slots starting at k.
                    // This leaves all keys equal to the pivot between h and k, already in their
                    // final place.
                    Swap(src, q++, k++);
                    samePivot++;
                }

                // Now sort the smallest value first
                if ((h - low) < (high - k))
                {
                    Sort(src, low, h);
                    low = k; // Can be seen as tails-call elimination of h + 1 ex.
                }
                else
                {
                    Sort(src, k, high);
                    high = h; // Continuation at low. Tails-call elimination
                }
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

        private void SwapIfBigger(int[] src, int i, int j)
        {
            // The keys held in the two slots, src[i] and src[j], are passed to the comparator.
            if (comparator.Compare(src[i], src[j]) > 0)
                Swap(src, i, j);
        }

    }//end of class
}//end of name space
