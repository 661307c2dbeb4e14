using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Valdero
{

    /// <summary>
    /// Utility class for debugging.  Primarily used for debugging MT apps.
    /// </summary>
    public class DebugUtil
    {
        private static Logger logger = new Logger();            
        private static bool bDebugOn = false;

        /// <summary>
        /// Turns on/off debugging messages.
        /// </summary>
        public static bool DebugOn
        {
            get
            {
                return bDebugOn;
            }
            set
            {
                bDebugOn = value;
            }
        }

        /// <summary>
        /// Produces a "track" that can be used to tie together a group of logging dump messages as being associated with
        /// a logical operation.  Logging messages produced with this track will have that track printed next to the
        /// thread id, method name, and class name in the produced output.
        /// </summary>
        public static int Track()
        {            
            return DateTime.Now.Millisecond;
        }

        /// <summary>
        /// Logs a message indicating one is about to enter a lock (from the current thread)
        /// </summary>
        public static int EnterLock()
        {
            int callTrack = Track();
            if (bDebugOn)
            {
                string preamble = Preamble(callTrack, 2);                
                Dump(preamble, "### ENTER LOCK ###");
            }
            return callTrack;
        }

        /// <summary>
        /// Logs a message indicating one is about to exit a lock (from the current thread)
        /// </summary>
        public static void ExitLock(int callTrack)
        {
            if (bDebugOn)
            {
                string preamble = Preamble(callTrack, 2);
                Dump(preamble, "### EXIT LOCK ###");
            }
        }

        /// <summary>
        /// Logs a message (representing a trace) including format-arguments
        /// </summary>     
        public static void Debug(int callTrack, string msg, params object[] args)
        {
            if( bDebugOn )
            {
                string preamble = Preamble(callTrack, 2);
                Dump(preamble, string.Format(msg, args));
            }
        }


        /// <summary>
        /// Logs a message (representing a trace)
        /// </summary>       
        public static void Debug(int callTrack, string msg)
        {
            if (bDebugOn)
            {
                string preamble = Preamble(callTrack, 2);
                Dump(preamble, msg);
            }
        }

        private static string Preamble(int callTrack, int skipFrames) 
        {
            StackFrame frame = new StackFrame(skipFrames);

            Thread currThread = Thread.CurrentThread;
            string threadId = string.Format("[{0}]", currThread.ManagedThreadId);
            if (!string.IsNullOrEmpty(currThread.Name))
            {
                threadId = threadId.Insert(threadId.Length - 1,"::" + currThread.Name);
            }

            MethodBase method = frame.GetMethod();
            string preamble = string.Format("{0} == {1}::{2}[{3}] - ",
                    threadId, method.ReflectedType.Name, method.Name, callTrack
                );
            return preamble;
        }

        private static void Dump(string preamble, string msg)
        {
            logger.Info("{0}{1}", preamble, msg);
        }
    }
}
