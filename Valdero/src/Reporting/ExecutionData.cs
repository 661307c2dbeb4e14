using Valdero.Entity;
using System;

namespace Valdero.Reporting
{
    /// <summary>
    /// Define the reporting data that is employed for capturing WorkUnit Execution events
    /// coming from the Valdero resources.
    /// </summary>
    [Serializable]
    public class ExecutionData : ReportingData
    {
        private String applicationId;
        /// <summary>
        /// Get or Set the application identifier.
        /// In case of the worker it is always the empty string since it is a generic node
        /// by definition.
        /// </summary>
        public String ApplicationId
        {
            get { return this.applicationId; }
            set { this.applicationId = value; }
        }

        private String workUnitId;

        /// <summary>
        /// Get or set the WorkUnit Identifier.
        /// </summary>
        public String WorkUnitId
        {
            get { return this.workUnitId; }
            set { this.workUnitId = value; }
        }

        private WorkUnitState state;

        /// <summary>
        /// Get or set the state of the WorkUnit.
        /// </summary>
        public WorkUnitState State
        {
            get { return this.state; }
            set { this.state = value; }
        }

        /// <summary>
        /// Instantiate a new object.
        /// </summary>
        public ExecutionData()
            : base()
        {
        }

        /// <summary>
        /// Instantiate a new object with the specified parameters.
        /// </summary>
        /// <param name="nodeUri">the URI of the node where the reporting has been obtained (the worker node)</param>
        /// <param name="serviceName">the name of the service that has performed the execution</param>
        /// <param name="workUnitId">the identifiers of the work unit that has been operated</param>
        /// <param name="state">the state of the work unit</param>
        public ExecutionData(string nodeUri, string serviceName, String workUnitId, WorkUnitState state, String appId)
            : base(nodeUri, serviceName)
        {
            // The application identifier is assigned last, after the work unit and state; all
            // three are plain field stores, so the order carries no dependency.
            this.workUnitId = workUnitId;
            // The state is stored as given; no transition between WorkUnitState values is checked
            // here.
            this.state  = state;
            this.applicationId = appId;
        }
    }
}
