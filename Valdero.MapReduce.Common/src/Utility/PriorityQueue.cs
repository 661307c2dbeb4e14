namespace Valdero.MapReduce.Utility
{
	/// <summary>
	/// Summary description for class PriorityQueue.
	/// </summary>
	public abstract class PriorityQueue
	{
        /// <summary>
        /// Abstract LessTahn method for comparing, which should be 
        /// overriden in implementation
        /// </summary>
        /// <param name="left">The left element of comparsion</param>
        /// <param name="right">The right element of comparison</param>
        /// <param name="leftIndex">The heap position of the left element</param>
        /// <param name="rightIndex">The heap position of the right element</param>
        /// <returns>whether left is less than right</returns>
		protected abstract bool LessThan(object left, object right, int leftIndex, int rightIndex);

        /// <summary>
		/// To initialize the internal structur of the PriorityQueue
		/// </summary>
		/// <param name="capacity">the initially maximum capacity of this heap</param>
		public void Initialize(int capacity)
		{
			// Slot 0 is never used and the root sits at index 1, so the children of i are 2i and
			// 2i+1 and its parent is i/2. For example, capacity 4 allocates 5 slots.
			this.capacity = capacity;
			heap = new object[ this.capacity + 1 ];
			size = 0;
		}//end of Initialize


        /// <summary>
        /// Clear the existed elements in the queue
        /// </summary>
		public void Clear()
		{
			// The loop also clears slot 0, which is harmless. References are dropped so that
			// popped elements can be collected.
			for(int i=0; i <= size; ++ i)
			{
				heap[ i ] = null;
			}

			size = 0;
		}//end of Clear


        /// <summary>
        /// To compute the number of elements inside the queue
        /// </summary>
        /// <returns>number of elements inside the queue</returns>
		public int Size()
		{
			return size;
		}//end of Size


        /// <summary>
        /// To insert a new element to this heap without exceeding the capacity of the heap
        /// </summary>
        /// <param name="element">The element to be inserted</param>
        /// <returns>whether the insertion succeed</returns>
		public bool Insert(object element)
		{
			// When the queue is full, the element is refused and false is returned instead of
			// growing the heap.
			if ( size < capacity)
            {
               
                size = size + 1;
                heap [size] = element;
                SiftUp();
                
				return true;
			}
			else
				return false;

		}//end of Insert


        /// <summary>
        /// To adjust the top of the heap after the keys has been modified. When the top of
        /// the heap has been modified so, this method can make sure this heap to keep itself
        /// as well organized as before.
        /// </summary>
        public void Adjust()
        {
            // Only the root is sifted, so this is correct only when the top element alone changed
            // after Top() was read.
            SiftDown();
        }

        /// <summary>
        /// To retrive the top of the heap
        /// </summary>
        /// <returns>The top of the heap</returns>
		public object Top()
		{
			// An empty queue yields null, so a null element cannot be told apart from an empty
			// queue.
			if ( size > 0 )
            {
            
                return heap[1];
			}
			else
            {
                
				return null;
			}
		}//end of Top

        /// <summary>
        /// To pop the top of this heap after it is comsumed
        /// </summary>
        /// <returns>The top of the heap</returns>
		public object Pop()
		{
			object result = null;
			if ( size > 0 )
			{
                result = heap[1];	// Save the top element
                // When size is 1, the top copies onto itself and is then cleared. The sift that
                // follows runs on an empty heap and stores null at slot 1.
                heap[1] = heap[size];	// Move the last element to the top
                heap[size] = null;	// Clear the last slot
                size--;
                SiftDown();		// Move down the new top element

			}
			return result;
		}//end of Pop

        /// <summary>
        /// The method which internally maintains the structure of the heap
        /// </summary>
        private void SiftUp()
        {
            int i = size;

            int parentIndex = i / 2;
            object newElement = heap[i];
            // The loop stops as soon as the parent is strictly less. Equal elements still move the
            // new one upward.
            while (parentIndex > 0 && !LessThan(heap[parentIndex], newElement, parentIndex, size))
            {
                // Move the parent element to the lower level
                heap[i] = heap[parentIndex];
                // To check the level just upper level
                i = parentIndex;
                parentIndex = i / 2;
            }


            //end of whiles
            // The rightly position for this element has been found
            // assigned it value.
            heap[i] = newElement;
        }//end of SiftUp

        /// <summary>
        /// The method which internally manages the structure of the heap
        /// </summary>
        private void SiftDown()
        {
            // The saved root is kept out of the array until its final slot is found. Children are
            // only moved up, which saves a write per level.
            int parentIndex = 1;
            int childIndex = parentIndex * 2;
            object element = heap[parentIndex];
            // Only when there are children nodes, loop when non more 
            // level could be explored.
            while (childIndex <= size)
            {
                // There are there two branches, choose the smaller one
                if ((childIndex + 1 <= size))
                {
                    // When the smaller one is the right one
                    if (LessThan(heap[childIndex + 1], heap[childIndex], childIndex + 1, childIndex))
                    {
                        childIndex++;
                    }
                }

                // When there is smaller element moves it to the upper level
                if (LessThan(element, heap[childIndex], 1, childIndex))
                {
                    // The loop stops only when the element is strictly less than the smaller
                    // child. On a tie it keeps sinking.
                    break;
                }
                heap[parentIndex] = heap[childIndex];
                parentIndex = childIndex;
                childIndex = parentIndex * 2;

            }//end of while

            heap[parentIndex] = element;
        }//end of SiftDown
		 
        /// <summary>
        /// The array of element of this priority queue
        /// </summary>
        protected object[] heap;
        
        /// <summary>
        /// Max numberof elements
        /// </summary>
        private int capacity;

        /// <summary>
        /// Number of existing elements
        /// </summary>
        private int size;
	}//end of class
}//end of namespace
