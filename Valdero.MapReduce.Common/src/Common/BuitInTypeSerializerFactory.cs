/*
 * Maps the full type name of ten built-in types (Single, Double, the signed and unsigned
 * 16/32/64-bit integers, String and Char) to one shared serializer instance each, and returns that
 * instance when asked for a type. The table is built once, during static initialization, and is
 * only read afterwards. A type outside the table yields null rather than an exception.
 */
using System;
using System.Collections.Generic;

namespace Valdero.MapReduce.Common
{
    public static class BuitInTypeSerializerFactory
    {
        #region private members
        /// <summary>
        /// Dictionary.Add throws on a duplicate key, so each type can be registered only once.
        /// </summary>
        private static IDictionary<string, ISerializer> InitializeBuitInSerializers()
        {
            IDictionary<string, ISerializer> serializers = new Dictionary<string, ISerializer>();

            serializers.Add(typeof(System.Single).ToString(), new SingleSerializer());
            serializers.Add(typeof(System.Double).ToString(), new DoubleSerializer());
            serializers.Add(typeof(System.UInt16).ToString(), new UInt16Serializer());
            serializers.Add(typeof(System.Int16).ToString(), new Int16Serializer());
            serializers.Add(typeof(System.UInt32).ToString(), new UInt32Serializer());
            serializers.Add(typeof(System.Int32).ToString(), new Int32Serializer());
            serializers.Add(typeof(System.UInt64).ToString(), new UInt64Serializer());
            serializers.Add(typeof(System.Int64).ToString(), new Int64Serializer());
            serializers.Add(typeof(System.String).ToString(), new StringSerializer());
            serializers.Add(typeof(System.Char).ToString(), new CharSerializer());

            return serializers;
        }
        #endregion
        #region public mehods
        public static ISerializer GetBuitInTypeSerializer(Type type)
        {
            ISerializer serializer = null;
            // Keys are exact names such as "System.Int32", so only that exact type matches; a null
            // type throws here.
            string typeName = type.ToString();

            if (serializers.ContainsKey(typeName))
            {
                serializer = serializers[typeName];
            }

            // Null means no built-in serializer exists, so callers must check before use.
            return serializer;
        }
        #endregion

        #region private properties
        /// <summary>
        /// Every caller gets the same serializer objects from this one table.
        /// </summary>
        private static IDictionary<string, ISerializer> serializers = InitializeBuitInSerializers();
        #endregion
    }
}
