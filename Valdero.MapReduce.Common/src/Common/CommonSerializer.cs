/*
 * Serializers that turn a boxed built-in value into bytes, one class per type. The numeric and
 * char classes use BitConverter, so output is fixed-size and in the machine's byte order. Strings
 * become ASCII with no length prefix. Each cast is an unboxing, so the object must hold exactly
 * the named type: a boxed Int32 given to Int64Serializer throws InvalidCastException instead of
 * widening, and null throws too.
 */
using System;
using System.Text;

namespace Valdero.MapReduce.Common
{
    public  class UInt64Serializer : ISerializer
    {
        #region ISerializer Members

        /// <summary>
        /// Yields 8 bytes.
        /// </summary>
        public byte[] Serialize(object value)
        {
            return BitConverter.GetBytes((System.UInt64)value);
        }

        #endregion ISerializer Members

    }

    public class UInt32Serializer : ISerializer
    {
        #region ISerializer Members

        /// <summary>
        /// Yields 4 bytes.
        /// </summary>
        public byte[] Serialize(object value)
        {
            return BitConverter.GetBytes((System.UInt32)value);
        }

        #endregion ISerializer Members

    }

    public class UInt16Serializer : ISerializer
    {
        #region ISerializer Members

        /// <summary>
        /// Yields 2 bytes.
        /// </summary>
        public byte[] Serialize(object value)
        {
            return BitConverter.GetBytes((System.UInt16)value);
        }

        #endregion ISerializer Members

    }

    public class Int64Serializer : ISerializer
    {
        #region ISerializer Members

        /// <summary>
        /// Yields 8 bytes.
        /// </summary>
        public byte[] Serialize(object value)
        {
            return BitConverter.GetBytes((System.Int64)value);
        }

        #endregion ISerializer Members

    }

    public class Int32Serializer : ISerializer
    {
        #region ISerializer Members

        /// <summary>
        /// Yields 4 bytes.
        /// </summary>
        public byte[] Serialize(object value)
        {
            return BitConverter.GetBytes((System.Int32)value);
        }
        #endregion ISerializer Members
    }

    public class Int16Serializer : ISerializer
    {
        #region ISerializer Members

        /// <summary>
        /// Yields 2 bytes.
        /// </summary>
        public byte[] Serialize(object value)
        {
            return BitConverter.GetBytes((System.Int16)value);
        }

        #endregion ISerializer Members

    }

    public class SingleSerializer : ISerializer
    {
        #region ISerializer Members

        /// <summary>
        /// Yields the 4-byte IEEE single-precision form.
        /// </summary>
        public byte[] Serialize(object value)
        {
            return BitConverter.GetBytes((System.Single)value);
        }

        #endregion ISerializer Members

    }

    public class DoubleSerializer : ISerializer
    {

        #region ISerializer Members

        /// <summary>
        /// Yields the 8-byte IEEE double-precision form.
        /// </summary>
        public byte[] Serialize(object value)
        {
            return BitConverter.GetBytes((System.Double)value);
        }

        #endregion ISerializer Members

    }

    public class CharSerializer : ISerializer
    {
        #region ISerializer Members

        /// <summary>
        /// Yields 2 bytes, a single UTF-16 code unit.
        /// </summary>
        public byte[] Serialize(object value)
        {
            return BitConverter.GetBytes((System.Char)value);
        }

        #endregion ISerializer Members

    }

    public class StringSerializer : ISerializer
    {
        #region ISerializer Members

        /// <summary>
        /// One byte per char with no terminator or length, so the reader must know the length;
        /// chars above 127 become '?' and do not round-trip.
        /// </summary>
        public byte[] Serialize(object value)
        {
            return encoding.GetBytes((string)value);
        }

        #endregion ISerializer Members

        #region private memers
        /// <summary>
        /// One static encoder shared by every StringSerializer instance.
        /// </summary>
        static ASCIIEncoding encoding = new ASCIIEncoding();

        #endregion private members
    }
}
