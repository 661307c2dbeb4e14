/*
 * Collects every Write and WriteLine message sent to it in one in-memory buffer, which TraceOutput
 * returns as a single string.
 */
using System.Text;

using System.Diagnostics;

namespace Valdero.Tasks
{
    internal class TaskTraceListener : TraceListener
    {
        private StringBuilder traceBuilder;

        public string TraceOutput
        {
            get
            {
                return traceBuilder.ToString();
            }
        }

        internal TaskTraceListener()
        {
            traceBuilder = new StringBuilder();
        }

        public override void Write(string message)
        {
            traceBuilder.Append(message);
        }

        /// <summary>
        /// AppendLine adds Environment.NewLine after each message, while Write adds no separator.
        /// </summary>
        public override void WriteLine(string message)
        {
            traceBuilder.AppendLine(message);
        }
    }
}
