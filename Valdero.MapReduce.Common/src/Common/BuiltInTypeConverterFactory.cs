/*
 * Looks up, by Type, delegates that turn one of ten built-in values into bytes and back, so that
 * writers and readers of a buffer agree on a fixed layout. Numbers and char go through
 * BitConverter in the machine's byte order, so an Int32 always takes four bytes and a double
 * eight, while a string takes one ASCII byte per character. Both tables are filled once by static
 * initializers and only read afterwards, keyed by Type.ToString(). CollectorBuffer fetches the
 * to-bytes delegates for its key and value types when it is constructed and calls them for each
 * pair.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Valdero.MapReduce.Common
{
    /// <summary>
    /// Factory class for dealing with conversion to-and-from bytes for basic datatypes
    /// </summary>
    public static class BuiltInTypeConverterFactory
    {
        #region Conversion Delegates

        /// <summary>
        /// Delegates for converting between basic datatypes and bytes
        /// </summary>
        public delegate byte[] TypeToByteArrayConverter(object source);

        /// <summary>
        /// Delegates for converting between basic datatypes and bytes
        /// </summary>
        public delegate object ByteArrayToTypeConverter(byte[] buffer, int startIndex, int count);
        #endregion

        /// <summary>
        /// Encoding used for string type conversion to-and-from bytes
        /// </summary>
        private static System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();

        /// <summary>
        /// table for quickly hooking the right type converter delegate
        /// </summary>
		private static IDictionary<string, TypeToByteArrayConverter> mapTypeToByte = BuildTypeToBytesConverters();
        /// <summary>
        /// Static initializers run in textual order, so encoding is set before these tables are
        /// built. The builders only create delegates, and encoding is first read when StrToBytes or
        /// StringConverter actually runs.
        /// </summary>
        private static IDictionary<string, ByteArrayToTypeConverter> mapByteToType = BuildBytesToTypeConverters();

        /// <summary>
        /// Returns the right converter to get bytes for builtin types
        /// </summary>
        /// <param name="type">System type for which converter is requested</param>
        /// <returns>converter delegate</returns>
        public static ByteArrayToTypeConverter GetTypeConverter(Type type)
        {
            // Type.ToString() gives the full name, for example "System.UInt16" for both ushort and
            // UInt16, which matches how the tables were keyed.
            string key = type.ToString();
			if (mapByteToType.ContainsKey(key))
				return mapByteToType[key];
            // Null means no converter exists, because the type is not one of the ten registered in
            // BuildBytesToTypeConverters.
            return null;
        }

        /// <summary>
        /// Returns the right converter delegate to get bytes from basic type
        /// </summary>
        /// <param name="type">The basic type to convert to bytes</param>
        /// <returns>Converter delegate</returns>
        public static TypeToByteArrayConverter GetByteConverter(Type type)
        {
            string key = type.ToString();
			if (mapTypeToByte.ContainsKey(key))
				return mapTypeToByte[key];
            
			// Null for any unlisted type, such as bool or decimal.
			return null;
        }

        /// <summary>
        /// Builds various conversion table delegates
        /// </summary>
        /// <returns>map of type names to converters from bytes</returns>
        private static IDictionary<string, ByteArrayToTypeConverter> BuildBytesToTypeConverters()
        {
            // Each delegate takes a buffer, a start index and a count. Only the string converter
            // uses count; the others read a fixed width starting at startIndex.
            IDictionary<string, ByteArrayToTypeConverter> mapping = new Dictionary<string, ByteArrayToTypeConverter>();
            mapping.Add(typeof(float).ToString(),   new ByteArrayToTypeConverter(SingleConverter));
			mapping.Add(typeof(double).ToString(),  new ByteArrayToTypeConverter(DoubleConverter));
			
			mapping.Add(typeof(UInt64).ToString(),   new ByteArrayToTypeConverter(UInt64Converter));
            mapping.Add(typeof(Int64).ToString(),   new ByteArrayToTypeConverter(Int64Converter));
            mapping.Add(typeof(UInt32).ToString(),    new ByteArrayToTypeConverter(UInt32Converter));
            mapping.Add(typeof(Int32).ToString(),     new ByteArrayToTypeConverter(Int32Converter));
            mapping.Add(typeof(UInt16).ToString(),  new ByteArrayToTypeConverter(UInt16Converter));
            mapping.Add(typeof(Int16).ToString(),   new ByteArrayToTypeConverter(Int16Converter));
			mapping.Add(typeof(char).ToString(), new ByteArrayToTypeConverter(CharConverter));
            mapping.Add(typeof(string).ToString(),  new ByteArrayToTypeConverter(StringConverter));
            return mapping;
        }

        #region Conversion Delegate Implementations
        /// <summary>
        /// BitConverter reads exactly the type's width from startIndex (8, 4 or 2 bytes here) and
        /// ignores count. It throws if fewer than that many bytes follow startIndex.
        /// </summary>
        private static object UInt64Converter(byte[] buffer, int startIndex, int count) { return BitConverter.ToUInt64(buffer, startIndex); }
        private static object UInt32Converter(byte[] buffer, int startIndex, int count) { return BitConverter.ToUInt32(buffer, startIndex); }
        private static object UInt16Converter(byte[] buffer, int startIndex, int count) { return BitConverter.ToUInt16(buffer, startIndex); }

        private static object Int64Converter(byte[] buffer, int startIndex, int count) { return BitConverter.ToInt64(buffer, startIndex); }
        private static object Int32Converter(byte[] buffer, int startIndex, int count) { return BitConverter.ToInt32(buffer, startIndex); }
        private static object Int16Converter(byte[] buffer, int startIndex, int count) { return BitConverter.ToInt16(buffer, startIndex); }
        
        /// <summary>
        /// Single reads 4 bytes and Double reads 8, matching what SingleToBytes and DoubleToBytes
        /// write.
        /// </summary>
        private static object SingleConverter(byte[] buffer, int startIndex, int count) { return BitConverter.ToSingle(buffer, startIndex); }
        private static object DoubleConverter(byte[] buffer, int startIndex, int count) { return BitConverter.ToDouble(buffer, startIndex); }
		
		/// <summary>
		/// A char is read as one 2-byte UTF-16 code unit, unlike strings, which use one byte per
		/// character.
		/// </summary>
		private static object CharConverter(byte[] buffer, int startIndex, int count) { return BitConverter.ToChar(buffer, startIndex); }
		
		/// <summary>
		/// Only this converter uses count, because a string's length is not implied by its type.
		/// The caller must pass the byte length that StrToBytes produced, for example 5 for
		/// "hello".
		/// </summary>
		private static object StringConverter(byte[] buffer, int startIndex, int count) { return encoding.GetString(buffer, startIndex, count); }
		#endregion

        /// <summary>
        /// Builds a map of optimized converters for storing basic datatypes in bytes
        /// </summary>
        /// <returns>map of type names to converters to bytes</returns>
        private static IDictionary<string, TypeToByteArrayConverter> BuildTypeToBytesConverters()
        {
            // Every key added here matches a key in BuildBytesToTypeConverters, so any type that
            // can be written can also be read back.
            IDictionary<string, TypeToByteArrayConverter> mapping = new Dictionary<string, TypeToByteArrayConverter>();

            mapping.Add(typeof(float).ToString(), new TypeToByteArrayConverter(SingleToBytes));
            mapping.Add(typeof(double).ToString(), new TypeToByteArrayConverter(DoubleToBytes));
            mapping.Add(typeof(UInt16).ToString(), new TypeToByteArrayConverter(UInt16ToBytes));
            mapping.Add(typeof(Int16).ToString(), new TypeToByteArrayConverter(Int16ToBytes));
            mapping.Add(typeof(UInt32).ToString(), new TypeToByteArrayConverter(UInt32ToBytes));
            mapping.Add(typeof(Int32).ToString(), new TypeToByteArrayConverter(Int32ToBytes));
            mapping.Add(typeof(UInt64).ToString(), new TypeToByteArrayConverter(UInt64ToBytes));
            mapping.Add(typeof(Int64).ToString(), new TypeToByteArrayConverter(Int64ToBytes));

            mapping.Add(typeof(string).ToString(), new TypeToByteArrayConverter(StrToBytes));
			mapping.Add(typeof(char).ToString(), new TypeToByteArrayConverter(CharToBytes));
            return mapping;
        }
        #region Type to byte Converter Delegate implementations
        /// <summary>
        /// Unboxing requires the exact boxed type. Passing a boxed int to UInt64ToBytes throws
        /// InvalidCastException instead of widening the value.
        /// </summary>
        private static byte[] UInt64ToBytes(object source) { return BitConverter.GetBytes((UInt64)source); }
        private static byte[] UInt32ToBytes(object source) { return BitConverter.GetBytes((UInt32)source); }
        private static byte[] UInt16ToBytes(object source) { return BitConverter.GetBytes((UInt16)source); }
        private static byte[] Int64ToBytes(object source) { return BitConverter.GetBytes((Int64)source); }
        private static byte[] Int32ToBytes(object source) { return BitConverter.GetBytes((Int32)source); }
        private static byte[] Int16ToBytes(object source) { return BitConverter.GetBytes((Int16)source); }
        private static byte[] SingleToBytes(object source) { return BitConverter.GetBytes((float)source); }
        private static byte[] DoubleToBytes(object source) { return BitConverter.GetBytes((Double)source); }
		/// <summary>
		/// GetBytes(char) yields two bytes, so 'A' is written as 2 bytes while the string "A" is
		/// written as 1.
		/// </summary>
		private static byte[] CharToBytes(object source) { return BitConverter.GetBytes((char)source); }
		/// <summary>
		/// ASCIIEncoding writes one byte per character and replaces any character above 0x7F with
		/// '?', so such characters do not survive the round trip through StringConverter.
		/// </summary>
		private static byte[] StrToBytes(object source) { return encoding.GetBytes((string)source); }
        #endregion
    }

}
