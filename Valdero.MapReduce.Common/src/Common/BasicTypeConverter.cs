using System;
using System.Text;

namespace Valdero.MapReduce.Common
{
    /// <summary>
    /// This class converts basic types between and serialized bytes
    /// </summary>
    public static class BasicTypeConverter
    {

        /// <summary>
        /// Convert a string to bytes
        /// </summary>
        /// <param name="source">a basic type object</param>
        /// <returns>serialized bytes</returns>
        public static byte[] StrToByteArray(string source)
        {
            // The ASCII encoding maps every character above 0x7F to '?', so such strings do not
            // round-trip.
            return BasicTypeConverter.encoding.GetBytes(source);
        }

        /// <summary>
        /// Converts serialized bytes to string value
        /// </summary>
        /// <param name="source">bytes</param>
        /// <returns>string</returns>
        public static string ByteArrayToStr(byte[] source, int start, int count)
        {
            // count is in bytes, and one ASCII byte corresponds to one character.
            return encoding.GetString(source, start, count);
        }

        /// <summary>
        /// Converts a basic type to bytes
        /// </summary>
        /// <param name="source">A basic type value</param>
        /// <returns>serialized bytes</returns>
        public static byte[] ToByteArray(object source)
        {
            byte[] result = null;
            // A null source throws NullReferenceException here. Exact type matching means
            // unsigned, char and enum values are rejected.
            Type type = source.GetType();
            if (type == typeof(string))
            {
                result = StrToByteArray((string)source);
            }
            else if (type == typeof(int) || type == typeof(Int32))
            {
                // BitConverter uses the machine's byte order, so these bytes are little-endian on
                // x86. Their raw byte order does not match numeric order.
                result = BitConverter.GetBytes((int)source);
            }
            else if (type == typeof(Int16))
            {
                result = BitConverter.GetBytes((Int16)source);
            }
            else if (type == typeof(Int64))
            {
                result = BitConverter.GetBytes((Int64)source);
            }
            else if (type == typeof(float))
            {
                result = BitConverter.GetBytes((float)source);
            }
            else if (type == typeof(Double))
            {
                result = BitConverter.GetBytes((Double)source);
            }
            else
                throw new TypeException("Type does not support: " + type.ToString());



            return result;
        }

        /// <summary>
        /// Converts serialized byte to a basic type
        /// </summary>
        /// <param name="source">serialized bytes</param>
        /// <returns>the basic type value</returns>
        public static object ByteArrayToBasicType(byte[] source, int start, int count, Type type)
        {
            object result = null;
            if (type == typeof(int) || type == typeof(Int32))
            {
                // For numeric types, only start is used and count is ignored. The buffer must hold
                // the full width of the type from start onward.
                result = BitConverter.ToInt32(source, start);
            }
            else if (type == typeof(string))
            {
                result = ByteArrayToStr(source, start, count);
            }
            else if (type == typeof(Int16))
            {
                result = BitConverter.ToInt16(source, start);
            }
            else if (type == typeof(Int64))
            {
                result = BitConverter.ToInt64(source, start);
            }
            else if (type == typeof(float))
            {
                result = BitConverter.ToSingle(source, start);
            }
            else if (type == typeof(Double))
            {
                result = BitConverter.ToDouble(source, start);
            }
            else
                throw new TypeException("Type does not support: " + type.ToString());

            return result;
        }

        /// <summary>
        /// Encoding used to convert string to bytes
        /// </summary>
        private static ASCIIEncoding encoding = new ASCIIEncoding();
    }
}
