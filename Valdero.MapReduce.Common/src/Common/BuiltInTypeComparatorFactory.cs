/*
 * Maps each of ten built-in key types to one shared comparator, so that a sorter can get a
 * comparator for serialized keys from a Type alone. The table is built once, when the class is
 * first used, and is only read afterwards. Lookup uses Type.ToString(), so int and Int32 both
 * resolve to the entry "System.Int32".
 */
using System;
using System.Collections.Generic;

namespace Valdero.MapReduce.Common
{
    /// <summary>
    /// A Factory class for returning a builtin comparator
    /// </summary>
    public class BuiltInTypeComparatorFactory
    {

        /// <summary>
        /// internal table for holding builtin type mapping to comparators
        /// </summary>
        private static IDictionary<string, ITypeComparator> comparators = InitializeComparators();

        private static IDictionary<string, ITypeComparator> InitializeComparators()
        {
            IDictionary<string, ITypeComparator> result = new Dictionary<string, ITypeComparator>();
            result.Add(typeof(float).ToString(), new SingleComparator());
            result.Add(typeof(double).ToString(), new DoubleComparator());
            result.Add(typeof(UInt16).ToString(), new UInt16Comparator());
            result.Add(typeof(Int16).ToString(), new Int16Comparator());
            result.Add(typeof(UInt32).ToString(), new UInt32Comparator());
            result.Add(typeof(Int32).ToString(), new Int32Comparator());
            result.Add(typeof(UInt64).ToString(), new UInt64Comparator());
            result.Add(typeof(Int64).ToString(), new Int64Comparator());
            // One instance per type is handed to every caller. The comparators shown keep no
            // fields, so sharing them carries no state from one call to the next.
            result.Add(typeof(string).ToString(), new StringTypeComparator());
            result.Add(typeof(char).ToString(), new CharComparator());
            return result;
        }

        /// <summary>
        /// Returns the comparator for builtin type
        /// </summary>
        /// <param name="type">the builtin type</param>
        /// <returns>ITypeComparator</returns>
        public static ITypeComparator GetBuitInTypeComparator(Type type)
        {
            string key = type.ToString();
            if (comparators.ContainsKey(key))
            {
                return comparators[key];
            }
            // Null means the type is not among the ten registered types, and the caller has to
            // handle it before comparing.
            return null;
        }
    }
}
