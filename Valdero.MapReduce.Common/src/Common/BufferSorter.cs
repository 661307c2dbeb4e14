using System;
using System.Collections.Generic;

namespace Valdero.MapReduce.Common
{
    /// <summary>
    /// This class sorts the serialized data buffer in memory.
    /// Table-based sorting algorithms are provided
    /// </summary>
    public abstract class BufferSorter : IComparator
    {
        /// <summary>
        /// All four parallel arrays start at this length and always grow together.
        /// </summary>
        private const int DefaultLength = 1024;

        /// <summary>
        /// The type for a serialized key.
        /// </summary>
        private Type keyType;
        
        /// <summary>
        /// The comparator for a specific type.
        /// </summary>
        private ITypeComparator comparator;

        /// <summary>
        /// The buffer which keeps serialized key-value pairs.
        /// </summary>
        protected CollectorBuffer buffer;
        
        /// <summary>
        /// Number of key-value into this sorter
        /// </summary>
        protected int count;
        
        /// <summary>
        /// The array of key offset within the buffer.
        /// </summary>
        protected int[] startOffests;
        
        /// <summary>
        /// The array of key length.
        /// </summary>
        protected int[] keyLengths;

        /// <summary>
        /// The array of value length
        /// </summary>
        protected int[] valueLengths;

        /// <summary>
        /// Pointer to buffer data.
        /// </summary>
        private byte[] pointerData;

        /// <summary>
        /// Position pointers to the key.
        /// </summary>
        protected int[] pointers;

        /// <summary>
        /// Returns the list of iterators.
        /// </summary>
        /// <returns>The list of iterators</returns>
        public abstract System.Collections.IEnumerator Sort();

        /// <summary>
        /// Gets the memory used by this sorter.
        /// </summary>
        public int MemoryConsumption
        {
            // This counts four parallel int arrays at four bytes each. For the default length of
            // 1024, that is 16384 bytes.
            get { return pointers.Length * 4 * 4; }
        }

        /// <summary>
        /// Constructs a sorter with a comparator for keys,comparator normally
        /// targets at specific byte sequence.
        /// </summary>
        /// <param name="comparator">The comparator used by this sorter</param>
        /// <param name="keyType">The type of the serialized keys</param>
        public BufferSorter(ITypeComparator comparator, Type keyType)
        {
            this.comparator = comparator;
            this.keyType = keyType;
            this.count = 0;
            // pointers holds record indices, not byte offsets. The sorts permute it while the
            // other three arrays keep insertion order.
            this.pointers = new int[DefaultLength];
            
            this.startOffests = new int[DefaultLength];
            this.keyLengths = new int[DefaultLength];
            this.valueLengths = new int[DefaultLength];   
        }

        /// <summary>
        /// Sets the buffer used to sort keys.
        /// </summary>
        /// <param name="buffer">The buffer which keeps serialized buffer data that should be sorted</param>
        
        public void SetBuffer(CollectorBuffer buffer)
        {
            this.buffer = buffer;
            // The array is captured once. If the collector's stream grows afterward, this still
            // points at the old array, so set the buffer after all writes are done.
            pointerData = buffer.GetData();
        }

        /// <summary>
        /// Clears the sorter and makes it reusable later.
        /// </summary>
        public void Reset()
        {
            // Only the count is reset. The arrays keep their grown length and their old entries
            // are overwritten later.
            this.count = 0;
        }
        
        /// <summary>
        /// Adds one key-value pair to the sorter, indicating the start
        /// offest and length
        /// </summary>
        /// <param name="offset">The array position which indicates the position of one key</param>
        /// <param name="keyLength">The length of one key</param>
        /// <param name="valueLength">the length of the value</param>
        public void AddKeyValue(int offset, int keyLength, int valueLength)
        {
            // The test uses startOffests alone, which is safe because all four arrays share one
            // length.
            if (count == startOffests.Length)
            {
                Grow();
            }

            // Each pointer starts at its own index, so an unsorted table is the identity mapping.
            pointers[count] = count;
            startOffests[count] = offset;
            keyLengths[count] = keyLength;
            valueLengths[count] = valueLength;
            count++;
        }

        /// <summary>
        /// Compares two positions of keys and internally retrive actual position of 
        /// this two.
        /// </summary>
        /// <param name="i">one position of the key</param>
        /// <param name="j">another position of the key</param>
        /// <returns>result of comparison</returns>
        public int Compare(int i, int j)
        {
            // use comparator to compare serialized keys
            int result= comparator.Compare(pointerData, startOffests[i], keyLengths[i], 
                                     pointerData, startOffests[j], keyLengths[j]);
            return result;
        }

        /// <summary>
        /// Grows the sorter to hold more elements.
        /// </summary>
        private void Grow()
        {
            // The arrays grow by half. For example, 1024 becomes 1536, then 2304.
            int newLength = startOffests.Length * 3 / 2;
            pointers = Grow(pointers, newLength);
            startOffests = Grow(startOffests, newLength);
            keyLengths = Grow(keyLengths, newLength);
            valueLengths = Grow(valueLengths, newLength);

        }

        /// <summary>
        /// Grows one array to specificed length
        /// </summary>
        /// <param name="array">The array to be grown</param>
        /// <param name="newLength">New length after grow</param>
        /// <returns>The newly grown array</returns>
        private int[] Grow(int[] array, int newLength)
        {
            int[] grown = new int[newLength];
            array.CopyTo(grown, 0);
            return grown;
        }

    }//end of class
}//end of namespace
