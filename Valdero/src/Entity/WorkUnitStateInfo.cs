/*
 * Read-only record of one state change of a work unit: which unit, on which node, the new state
 * and when, optionally with a byte array and the exception involved. The two shorter constructors
 * chain to the six-argument one and pass null for what they omit.
 */
using System;

namespace Valdero.Entity
{
    [Serializable]
    public class WorkUnitStateInfo
    {
        private readonly string workUnitId;

        private readonly byte[] objectInstance;

        private readonly string nodeId;

        /// <summary>
        /// Every constructor overwrites this and the time below, so Unstarted and MaxValue never
        /// survive construction.
        /// </summary>
        private readonly WorkUnitState state = WorkUnitState.Unstarted;

        private readonly DateTime timeInfo = DateTime.MaxValue;

        private readonly Exception exception;

        public string WorkUnitId
        {
            get { return workUnitId; }
        }

        /// <summary>
        /// Returns the stored array itself, so a caller that changes its bytes changes this record
        /// despite the readonly field.
        /// </summary>
        public byte[] ObjectInstance
        {
            get { return objectInstance; }
        }

        public WorkUnitState State
        {
            get { return state; }
        }

        public string NodeId
        {
            get { return nodeId; }
        }

        public Exception Exception
        {
            get { return exception; }
        }

        public DateTime Time
        {
            get { return timeInfo; }
        }
          
        public WorkUnitStateInfo(string workUnitId, string nodeId, WorkUnitState state, DateTime timeInfo)
            : this(workUnitId, nodeId, state, timeInfo, null, null) { }

        public WorkUnitStateInfo(string workUnitId, string nodeId, WorkUnitState state, DateTime timeInfo, byte[] objectInstance)
            : this(workUnitId, nodeId, state, timeInfo, objectInstance, null) { }

        public WorkUnitStateInfo(string workUnitId, string nodeId, WorkUnitState state, DateTime timeInfo, byte[] objectInstance, Exception exception)
        {
            this.workUnitId = workUnitId;
            this.nodeId = nodeId;
            this.state = state;
            this.timeInfo = timeInfo;
            this.objectInstance = objectInstance;
            this.exception = exception;
        }
    }
}
