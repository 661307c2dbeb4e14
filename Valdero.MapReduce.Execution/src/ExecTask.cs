#region Using directives
using System;
using System.Collections.Generic;

using Valdero.MapReduce.Common;
using Valdero.MapReduce.Protocol;
#endregion

namespace Valdero.MapReduce.Execution
{
    /// <summary>
    /// Base for runnable map and reduce tasks; the worker sets the context, reporter and input
    /// files before calling Execute.
    /// </summary>
    public abstract class ExecTask
    {
        #region Private Data Members
        private long streamLength;
        #endregion

        #region Protected Data Members
        /// <summary>
        /// Stop flag. Executed Task should look up this flag
        /// and quit execution.
        /// </summary>
        protected bool bStop;
        /// <summary>
        /// Collect partial results. Should only be set in Reducer
        /// </summary>
        protected bool bCollectPartialResults;

        /// <summary>
        /// Local FileName of Intermediate File. Only For Reducer.
        /// </summary>
        private IList<string> intermediateFiles;
        /// <summary>
        /// Configuration in Real Context
        /// Should be a direct mapping from ValderoApplicationContext
        /// </summary>
        protected PropertyGroup context;
        /// <summary>
        /// Progress Reporter 
        /// </summary>
        protected ProgressReporter reporter;
        /// <summary>
        /// Task Status
        /// </summary>
        protected TaskStatus status = Protocol.TaskStatus.Unknown;
        #endregion

        #region ExecTask Constructor
        /// <summary>
        /// A new task starts neither stopped nor collecting partial results, and has no reporter
        /// until SetReporter is called.
        /// </summary>
        public ExecTask()
        {
            streamLength = 0;
            bCollectPartialResults = false;
            bStop = false;
            reporter = null;
        }
        /// <summary>
        /// Setup Progress Reporter in ExecTask
        /// </summary>
        /// <param name="reporter"></param>
        public void SetReporter(ProgressReporter reporter)
        {
            this.reporter = reporter;
        }
        public long StreamLength
        {
            get
            {
                return streamLength;
            }
            set
            {
                streamLength = value;
            }
        }
        public bool CollectPartialResults
        {
            get { return bCollectPartialResults; }
        }
        public IList<string> IntemediateFiles
        {
            get { return this.intermediateFiles; }
            set { this.intermediateFiles = value; }
        }
        public PropertyGroup Context {
            get { return context; }
            set { context = value; }
        }
        #endregion

        #region Public Methods
        public abstract bool InputIsValid(out string failure);
        public abstract void Execute();
        public TaskStatus Status
        {
            get { return status; }
        }
        /// <summary>
        /// Only raises the flags; the running Execute has to poll bStop and end on its own.
        /// bPartial asks a reducer to keep the results it has so far.
        /// </summary>
        public void SetStop(bool bPartial)
        {
            bCollectPartialResults = bPartial;
            bStop = true;
        }
        #endregion
    }
}
