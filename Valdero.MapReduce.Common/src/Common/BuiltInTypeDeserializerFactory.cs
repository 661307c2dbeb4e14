/*
 * Provides, by Type, a shared deserializer that turns bytes at a position back into a boxed
 * built-in value. It covers the same ten types that BuiltinTypeCache lists. The dictionary is
 * built once, on first use, and is keyed by Type.ToString(). Each numeric and char deserializer
 * reads a fixed width with BitConverter and ignores its length argument.
 */
using System;
using System.Collections.Generic;

namespace Valdero.MapReduce.Common
{
    public static class BuiltInTypeDeserializerFactory
    {
        private static IDictionary<string, IDeserializer> deserializerDict = InitializeBuitInDeserializers();

        private static IDictionary<string, IDeserializer> InitializeBuitInDeserializers()
        {
            IDictionary<string, IDeserializer> result = new Dictionary<string, IDeserializer>();
            result.Add(typeof(float).ToString(), new SingleDeserializer());
            result.Add(typeof(double).ToString(), new DoubleDeserializer());
            result.Add(typeof(UInt16).ToString(), new UInt16Deserializer());
            result.Add(typeof(Int16).ToString(), new Int16Deserializer());
            result.Add(typeof(UInt32).ToString(), new UInt32Deserializer());
            result.Add(typeof(Int32).ToString(), new Int32Deserializer());
            result.Add(typeof(UInt64).ToString(), new UInt64Deserializer());
            result.Add(typeof(Int64).ToString(), new Int64Deserializer());
            result.Add(typeof(string).ToString(), new StringDeserializer());
            result.Add(typeof(char).ToString(), new CharDeserializer());
            return result;
        }

        /// <summary>
        /// Returns the same instance on every call for a given type, and null for any type outside
        /// the table.
        /// </summary>
        public static IDeserializer GetBuiltInTypeDeserializer(Type type)
        {
            string key = type.ToString();
            if (deserializerDict.ContainsKey(key))
            {
                return deserializerDict[key];
            }
            return null;
        }
    }


	public class UInt64Deserializer : IDeserializer
	{
		/// <summary>
		/// Reads 8 bytes from pos in the machine's byte order. The width comes from the type, so
		/// length is unused.
		/// </summary>
		public object Deserialize(byte[] buffer, int pos, int length)
		{
			return BitConverter.ToUInt64(buffer, pos);
		}
	}


	public class UInt32Deserializer : IDeserializer
	{
		public object Deserialize(byte[] buffer, int pos, int length)
		{
			return BitConverter.ToUInt32(buffer, pos);
		}
	}

	/// <summary>
	/// Reads 2 bytes, mirroring what UInt16ToBytes in BuiltInTypeConverterFactory writes.
	/// </summary>
	public class UInt16Deserializer : IDeserializer
	{
		public object Deserialize(byte[] buffer, int pos, int length)
		{
			return BitConverter.ToUInt16(buffer, pos);
		}
	}


	public class Int64Deserializer : IDeserializer
	{
		public object Deserialize(byte[] buffer, int pos, int length)
		{
			return BitConverter.ToInt64(buffer, pos);
		}
	}


	public class Int32Deserializer : IDeserializer
	{
		public object Deserialize(byte[] buffer, int pos, int length)
		{
			return BitConverter.ToInt32(buffer, pos);
		}
	}

	public class Int16Deserializer : IDeserializer
	{
		public object Deserialize(byte[] buffer, int pos, int length)
		{
			return BitConverter.ToInt16(buffer, pos);
		}
	}


	/// <summary>
	/// Reads 4 bytes as an IEEE single-precision value; DoubleDeserializer below reads 8.
	/// </summary>
	public class SingleDeserializer : IDeserializer
	{
		public object Deserialize(byte[] buffer, int pos, int length)
		{
			return BitConverter.ToSingle(buffer, pos);
		}
	}

	public class DoubleDeserializer : IDeserializer
	{
		public object Deserialize(byte[] buffer, int pos, int length)
		{
			return BitConverter.ToDouble(buffer, pos);
		}
	}

	/// <summary>
	/// Reads the 2-byte code unit that CharToBytes writes.
	/// </summary>
	public class CharDeserializer : IDeserializer
	{
		public object Deserialize(byte[] buffer, int pos, int length)
		{
			return BitConverter.ToChar(buffer, pos);
		}
	}
}
