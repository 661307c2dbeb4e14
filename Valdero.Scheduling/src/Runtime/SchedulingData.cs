/*
 * Serializable reporting record for one work unit. It extends ReportingData with the work unit and
 * application ids, the final WorkUnitState and two long timings. The parameterless constructor
 * leaves the base fields to ReportingData's own defaults, while the second constructor passes the
 * node URI and service name to the base constructor. The properties store values without checks.
 */
using System;
using Valdero.Entity;
using Valdero.Reporting;

namespace Valdero.Scheduling.Runtime
{
    [Serializable]
    public class SchedulingData : ReportingData
    {
        #region Protected Fields

        protected string workUnitId;
        protected string applicationId;
        /// <summary>
        /// Exposed as FinalState; until it is set, it holds the enum's default value.
        /// </summary>
        protected WorkUnitState state;
        /// <summary>
        /// Both timings stay 0 until they are assigned through QueueTime and ExecutionTime.
        /// </summary>
        protected long queueTime = 0;
        protected long executionTime = 0;

        #endregion

        #region Public Constructors

        public SchedulingData()
        {
        }

        public SchedulingData(string nodeUri, string serviceName) : base(nodeUri, serviceName)
        {
        }

        #endregion

        #region Public Properties

        public string WorkUnitId
        {
            get { return workUnitId; }
            set { workUnitId = value; }
        }

        public string ApplicationId
        {
            get { return applicationId; }
            set { applicationId = value; }
        }

        public long QueueTime
        {
            get { return queueTime; }
            set { queueTime = value; }
        }

        public long ExecutionTime
        {
            get { return executionTime; }
            set { executionTime = value; }
        }

        public WorkUnitState FinalState
        {
            get { return state; }
            set { state = value; }
        }

        #endregion
    }
}
