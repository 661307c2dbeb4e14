namespace Valdero.MapReduce.Common
{
    /// <summary>
    /// This class holds a view onto an array: the start offset and the byte count. It does not own
    /// or copy the array.
    /// </summary>
    public class BufferInMemory
    {
        private byte[] buffer;

        public byte[] Data
        {
            get { return buffer; }
        }

        private int position;

        public int Position
        {
            get { return position; }
        }

        private int length;
        
        public int Length
        {
            get { return length; }
        }

	public BufferInMemory()
	{
		buffer = null;
		position = 0;
		length = 0;
	}

        /// <summary>
        /// Resets this buffer to the given data
        /// </summary>
        /// <param name="buffer">the buffer</param>
        /// <param name="position">offset within the buffer</param>
        /// <param name="length">length of this buffer</param>
        public void Reset(byte[] buffer, int position, int length)
        {
            // The array is shared, not copied. Later writes by its owner show through this view.
            this.buffer = buffer;
            this.position = position;
            this.length = length;
        }

        /// <summary>
        /// Resets the buffer to the data, position and length of another buffer
        /// </summary>
        /// <param name="bufferInMemory">the buffer to copy from</param>
        public void Reset(BufferInMemory bufferInMemory)
        {
            // A null argument leaves the current view unchanged instead of clearing it.
            if (bufferInMemory != null)
            {
                this.buffer = bufferInMemory.Data;
                this.position = bufferInMemory.Position;
                this.length = bufferInMemory.Length;
            }
               
        }
    }
}
