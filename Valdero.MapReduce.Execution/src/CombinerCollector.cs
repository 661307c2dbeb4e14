/*
 * Writes combiner output to a sequence writer. SetKey fixes the key for later Emit calls, so a
 * reducer that only emits values still produces key–value records.
 */
#region Using directives

using System;
using Valdero.MapReduce.IO;

using Valdero.MapReduce.Common;
using Valdero.MapReduce.Utility;
using Valdero.MapReduce.Internal;

#endregion

namespace Valdero.MapReduce.Execution
{

    public class CombinerCollector : ICollector
    {

        private SeqWriterBase seqWriter;
        private object key;

        public CombinerCollector(SeqWriterBase writer)
        {
            seqWriter = writer;
        }

        public void SetKey(object key)
        {
            this.key = key;
        }

        public void Emit(object value)
        {
            this.Collect(key, value);
        }

        /// <summary>
        /// Echoes each pair to the console, then appends it to the writer given at construction.
        /// </summary>
        public void Collect(object key, object value) {
            Console.WriteLine("[Key:{0}, Value:{1}]", key, value);
            seqWriter.Append(key, value);
        }
    }
}
