using Valdero.MapReduce.Common;

namespace Valdero.MapReduce.Utility
{
	/// <summary>
	/// Summary description for MergeSort.
	/// 
	/// Recursive implementation
	/// </summary>
	public class MergeSort
	{
        /// <summary>
        /// The comparator interface which is used to compare keys 
        /// </summary>
		private IComparator comparator;

        /// <summary>
        /// Construtor with a comparator for sorting
        /// </summary>
        /// <param name="comparator">The comparator for this sorting</param>
		public MergeSort(IComparator comparator)
		{
			this.comparator = comparator;
		}

		/// <summary>
        /// The sort method for sorting keys.
		/// </summary>
		/// <param name="src">The source array, holding the same contents as dest</param>
		/// <param name="dest">The array which receives the sorted result</param>
		/// <param name="low">begin index of sorting</param>
		/// <param name="high">The end index of sorting</param>
		public void Sort(int[] src, int[] dest, int low, int high)
		{
			// The range is half-open: low is included and high is not. Both arrays must hold the
			// same contents on entry, because each level swaps their roles and the halves sorted
			// into src are then merged back into dest.
			int length = high - low;

            // Nothing to sort on arrays with less than two elements
            if (length < 2)
            {
                return;
            }

			// Recursively sort halves of dest into src 
			int mid = (low + high) / 2;

		    // The roles of src and dest are swapped on purpose, so each half ends up sorted in
		    // src, ready to be merged into dest without copying.
		    Sort(dest, src, low, mid);
            Sort(dest, src, mid, high);

            // Merge sorted halves (now in src) into dest
		    for (int i = low, p = low, q = mid; i < high; i++) 
                
		    {
		        // Once the right run is used up, the left run is taken. Otherwise the left element
		        // is taken only when it is strictly smaller, so on a tie the right element goes
		        // first.
		        if (q >= high || p < mid && comparator.Compare(src[p], src[q]) < 0)
		            dest[i] = src[p++];
		        else
		            dest[i] = src[q++];
		    }
            
		}//end of sort

        /// <summary>
        /// To swap the position of contents pointed by two pointers
        /// </summary>
        /// <param name="array">the array of the pointers</param>
        /// <param name="a">the first pointer</param>
        /// <param name="b">the second pointer</param>
		private void Swap(int[] array, int a, int b)
		{
			// Exchanges the two entries in place.
			int temp = array[a];
			array[ a ] = array[ b ];
			array[  b ] = temp;
		}//end of swap
        
	}//end of class
}//end of name space
