using System;
using System.IO;

namespace Valdero.MapReduce.Common
{
    /// <summary>
    /// Keys and values are appended back to back with no length prefixes, so the caller must record
    /// the offsets and lengths of each pair.
    /// </summary>
    public class CollectorBuffer
    {
        /// <summary>
        /// Default buffer size
        /// </summary>
        private const int DefaultCapacity = 10240;
        
        /// <summary>
        /// The buffer array.
        /// </summary>
        private MemoryStream buffer;
        
        /// <summary>
        /// The binary writer used to write key-value to
        /// the buffer
        /// </summary>
        private BinaryWriter writer;

        /// <summary>
        /// the single key size
        /// </summary>
        private int bufferSize;

        /// <summary>
        /// Creates a buffer collector which uses default capacity
        /// </summary>
		/// <param name="keyType">The type of key</param>
		/// <param name="valueType">The type of value</param>

        public CollectorBuffer(Type keyType, Type valueType)
            : this(DefaultCapacity, keyType, valueType)
        {
           
        }

		/// <summary>
		/// A type with no converter leaves these null, and the first Put call then fails.
		/// </summary>
		private BuiltInTypeConverterFactory.TypeToByteArrayConverter keyConverter = null;
		private BuiltInTypeConverterFactory.TypeToByteArrayConverter valueConverter = null;
        /// <summary>
        /// Creates a buffer collector and initialize the underlying buffer
        /// </summary>
        /// <param name="capacity">The capacity to be used</param>
		/// <param name="keyType">The type of the key</param>
		/// <param name="valueType">The type of the value</param>
        public CollectorBuffer(int capacity, Type keyType, Type valueType)
        {
            // A MemoryStream created with a capacity grows as needed, so the capacity is only the
            // initial size.
            buffer = new MemoryStream(capacity);
            bufferSize = 0;
            writer = new BinaryWriter(buffer);
			
			keyConverter = BuiltInTypeConverterFactory.GetByteConverter(keyType);
			valueConverter = BuiltInTypeConverterFactory.GetByteConverter(valueType);
        }

        public void PutKey(object item)
        {
            byte[] data = null;
			data = keyConverter(item);
            // Writing a null key fails inside the converter cast, before it reaches this line.
            writer.Write(data, 0, data.Length);
        }//end of putkey

        public void PutValue(object item)
        {
			byte[] data = null;
			data = valueConverter(item);
			
			writer.Write(data, 0, data.Length);
        }//end of putvalue

        public byte[] GetData()
        {
            // This returns the live internal array, which can be longer than the data written so
            // far. When the stream grows, it switches to a new array and the reference returned
            // here goes stale.
            return buffer.GetBuffer();
        }


        public void Reset()
        {
            // Only the position is rewound. The old bytes and the length stay, and the next writes
            // overwrite them in place.
            buffer.Seek(0, SeekOrigin.Begin);
        }//end of reset

        public int Position()
        {
            return (int)buffer.Position;
        }//end of position
    }
}
