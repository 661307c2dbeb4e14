/*
 * Answers whether a Type is one of ten built-in types, matched by its full name.
 * BuiltInTypeComparator uses this to decide whether it can pick a comparator. The list names the
 * same ten types that the converter, comparator and deserializer factories register.
 */
using System;
using System.Collections.Generic;

namespace Valdero.MapReduce.Common
{
    public static class BuiltinTypeCache
    {
        private static IList<string> typeList = BuildTypeCache();
        
        private static IList<string> BuildTypeCache()
        {
            IList<string> cache = new List<string>();

            cache.Add(typeof(char).ToString());
            cache.Add(typeof(string).ToString());
            cache.Add(typeof(short).ToString());
            cache.Add(typeof(int).ToString());
            cache.Add(typeof(long).ToString());
            cache.Add(typeof(ushort).ToString());
            cache.Add(typeof(uint).ToString());
            cache.Add(typeof(ulong).ToString());
            cache.Add(typeof(float).ToString());
            cache.Add(typeof(double).ToString());

            return cache;
        }

        public static bool IsBuiltinType(Type type)
        {
            string key = type.ToString();
            // A linear search over ten strings.
            if (typeList.Contains(key))
            {
                return true;
            }
            return false;
        }
    }
}
