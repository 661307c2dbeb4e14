/*
 * Orders serialized keys of built-in types by decoding both sides and comparing the values, not
 * the raw bytes. ValueTypeComparator decodes through a converter delegate looked up by type and
 * compares the boxed results. The per-type comparators read their fixed width with BitConverter
 * and call the typed CompareTo, which avoids boxing. Decoding matters because on a little-endian
 * machine 256 is stored as 00 01 00 00 and 1 as 01 00 00 00, so a byte-wise order would put 256
 * first.
 */
using System;

namespace Valdero.MapReduce.Common
{
	public class ValueTypeComparator : ITypeComparator
	{
		BuiltInTypeConverterFactory.ByteArrayToTypeConverter converter = null;
		public ValueTypeComparator(Type type)
		{
			// Null for types outside the ten registered types. BuiltInTypeComparator builds this
			// class only for types that pass BuiltinTypeCache, and it sends strings to
			// StringTypeComparator instead.
			converter = BuiltInTypeConverterFactory.GetTypeConverter(type);
		}
	
		
		/// <summary>
		///  Assumes the sequence of bytes for both left-key and right-key constitute the same
		///  boxed type
		/// </summary>
		/// <param name="leftData">left sequence</param>
		/// <param name="leftOffset">left sequence offset</param>
		/// <param name="leftKeyLength">the length of the left sequence</param>
		/// <param name="rightData">right sequence</param>
		/// <param name="rightOffset">right sequence offset</param>
		/// <param name="rightKeyLength">the length of the right sequence</param>
		/// <returns>result of comparison</returns>
		public int Compare(byte[] leftData, int leftOffset, int leftKeyLength, byte[] rightData, int rightOffset, int rightKeyLength)
		{
			// Each call boxes two values. The key lengths matter only to the string converter.
			object leftObject = converter(leftData, leftOffset, leftKeyLength);
			object rightObject = converter(rightData, rightOffset, rightKeyLength);
			
			// CompareTo(object) throws ArgumentException unless both sides are the same boxed
			// type. That holds here because one converter decodes both sides.
			return ((IComparable) leftObject).CompareTo((IComparable) rightObject);
			
		}
		
		
	
	}


	public class Int16Comparator : ITypeComparator
	{
		public int Compare(byte[] leftData, int leftOffset, int leftKeyLength, byte[] rightData, int rightOffset, int rightKeyLength)
		{
			// Both keys are taken as two bytes at their offsets; the key length arguments are
			// unused.
			short left = BitConverter.ToInt16(leftData, leftOffset );
            short right = BitConverter.ToInt16(rightData, rightOffset);

            int result = left.CompareTo(right);
            return result;
		}
		
	}


	public class Int32Comparator : ITypeComparator
	{
		public int Compare(byte[] leftData, int leftOffset, int leftKeyLength, byte[] rightData, int rightOffset, int rightKeyLength)
        {
            int left = BitConverter.ToInt32(leftData, leftOffset);
            int right = BitConverter.ToInt32(rightData, rightOffset);

            int result = left.CompareTo(right);
            return result;
        }
	}


		
	public class Int64Comparator : ITypeComparator
	{
		public int Compare(byte[] leftData, int leftOffset, int leftKeyLength, byte[] rightData, int rightOffset, int rightKeyLength)
		{
			long left = BitConverter.ToInt64(leftData, leftOffset );
            long right = BitConverter.ToInt64(rightData, rightOffset);

            int result = left.CompareTo(right);
            return result;
		}
		
	}

	public class UInt16Comparator : ITypeComparator
	{
		public int Compare(byte[] leftData, int leftOffset, int leftKeyLength, byte[] rightData, int rightOffset, int rightKeyLength)
		{
			UInt16 left = BitConverter.ToUInt16(leftData, leftOffset );
            UInt16 right = BitConverter.ToUInt16(rightData, rightOffset);

            int result = left.CompareTo(right);
            return result;
		}
		
	}


	public class UInt32Comparator : ITypeComparator
	{
		public int Compare(byte[] leftData, int leftOffset, int leftKeyLength, byte[] rightData, int rightOffset, int rightKeyLength)
		{
			// The unsigned read keeps 0xFFFFFFFF as the largest value, where Int32Comparator would
			// read it as -1 and sort it first.
			UInt32 left = BitConverter.ToUInt32(leftData, leftOffset );
            UInt32 right = BitConverter.ToUInt32(rightData, rightOffset);

            int result = left.CompareTo(right);
            return result;
		}
	}

	public class UInt64Comparator : ITypeComparator
	{
		public int Compare(byte[] leftData, int leftOffset, int leftKeyLength, byte[] rightData, int rightOffset, int rightKeyLength)
		{
			UInt64 left = BitConverter.ToUInt64(leftData, leftOffset );
            UInt64 right = BitConverter.ToUInt64(rightData, rightOffset);

            int result = left.CompareTo(right);
            return result;
		}
	}

	
	public class SingleComparator : ITypeComparator
	{
		public int Compare(byte[] leftData, int leftOffset, int leftKeyLength, byte[] rightData, int rightOffset, int rightKeyLength)
		{
			// Single.CompareTo places NaN below every other value, including negative infinity,
			// and treats two NaNs as equal, so NaN keys sort first.
			float left = BitConverter.ToSingle(leftData, leftOffset );
            float right = BitConverter.ToSingle(rightData, rightOffset);

            int result = left.CompareTo(right);
            return result;
		}
	}


	public class DoubleComparator : ITypeComparator
	{
		public int Compare(byte[] leftData, int leftOffset, int leftKeyLength, byte[] rightData, int rightOffset, int rightKeyLength)
		{

			double left = BitConverter.ToDouble(leftData, leftOffset );
            double right = BitConverter.ToDouble(rightData, rightOffset);

            int result = left.CompareTo(right);
            return result;
		}
	}

	public class CharComparator : ITypeComparator
	{
		public int Compare(byte[] leftData, int leftOffset, int leftKeyLength, byte[] rightData, int rightOffset, int rightKeyLength)
		{
			// Compares UTF-16 code units ordinally, so 'Z' (0x5A) sorts before 'a' (0x61).
			char left  = BitConverter.ToChar(leftData, leftOffset);
			char right = BitConverter.ToChar(rightData, rightOffset);
			
			int result = left.CompareTo(right);
			return result;
		}
	}
	

	public class BooleanComparator : ITypeComparator
	{
		public int Compare(byte[] leftData, int leftOffset, int leftKeyLength, byte[] rightData, int rightOffset, int rightKeyLength)
		{
			// ToBoolean treats any nonzero byte as true, and false sorts before true.
			bool left  = BitConverter.ToBoolean(leftData, leftOffset);
			bool right = BitConverter.ToBoolean(rightData, rightOffset);
			
			int result = left.CompareTo(right);
			return result;
		}
	}
}
