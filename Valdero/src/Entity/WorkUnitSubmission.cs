using System;
using System.Collections.Generic;

namespace Valdero.Entity
{
    /// <summary>
    /// Submits one or more work units to a scheduler.
    /// </summary>
    [Serializable]
    public class WorkUnitSubmitMessage : Message
    {
        private readonly WorkUnitSubmissionInfo[] submissionInfos;

        public WorkUnitSubmitMessage(string sourceService, string targetService, WorkUnitSubmissionInfo[] submissionInfos)
            : base(sourceService, targetService)
        {
            this.submissionInfos = submissionInfos;
        }

        /// <summary>
        /// Gets the work units submitted, with their dependencies.
        /// </summary>
        public WorkUnitSubmissionInfo[] SubmissionInfos
        {
            get { return submissionInfos; }
        }
    }

    /// <summary>
    /// The outcome of the submission of one work unit.
    /// </summary>
    [Serializable]
    public class WorkUnitSubmissionReply
    {
        private WorkUnitState state;
        private DateTime submissionTime;
        private DateTime time;

        /// <summary>
        /// Gets or sets the state of the work unit after its submission.
        /// </summary>
        public WorkUnitState State
        {
            get { return state; }
            set { state = value; }
        }

        /// <summary>
        /// Gets or sets the time the scheduler received the work unit.
        /// </summary>
        public DateTime SubmissionTime
        {
            get { return submissionTime; }
            set { submissionTime = value; }
        }

        /// <summary>
        /// Gets or sets the time of the state.
        /// </summary>
        public DateTime Time
        {
            get { return time; }
            set { time = value; }
        }
    }

    /// <summary>
    /// Reply to a <see cref="WorkUnitSubmitMessage"/>: the outcome for each work unit, by its identifier.
    /// </summary>
    [Serializable]
    public class WorkUnitSubmissionReplyMessage : Message
    {
        private readonly Dictionary<string, WorkUnitSubmissionReply> states = new Dictionary<string, WorkUnitSubmissionReply>();

        public WorkUnitSubmissionReplyMessage()
        {
        }

        /// <summary>
        /// Records the outcome of the submission of a work unit.
        /// </summary>
        public void AddState(string workUnitId, WorkUnitSubmissionReply reply)
        {
            states[workUnitId] = reply;
        }

        /// <summary>
        /// Gets the outcome of the submission of a work unit, or null if the reply does not hold it.
        /// </summary>
        public WorkUnitSubmissionReply GetState(string workUnitId)
        {
            WorkUnitSubmissionReply reply;
            return states.TryGetValue(workUnitId, out reply) ? reply : null;
        }
    }

    /// <summary>
    /// Asks for the abort of a work unit.
    /// </summary>
    [Serializable]
    public class WorkUnitAbortMessage : Message
    {
        private readonly string applicationId;
        private readonly string workUnitId;

        public WorkUnitAbortMessage(string sourceService, string targetService, string applicationId, string workUnitId)
            : base(sourceService, targetService)
        {
            this.applicationId = applicationId;
            this.workUnitId = workUnitId;
        }

        public string ApplicationId
        {
            get { return applicationId; }
        }

        public string WorkUnitId
        {
            get { return workUnitId; }
        }
    }

    /// <summary>
    /// Asks a scheduler for the states of work units of an application.
    /// </summary>
    [Serializable]
    public class WorkUnitQueryMessage : Message
    {
        private readonly string applicationId;
        private readonly IList<string> workUnitIds;

        public WorkUnitQueryMessage(string sourceService, string targetService, string applicationId, IList<string> workUnitIds)
            : base(sourceService, targetService)
        {
            this.applicationId = applicationId;
            this.workUnitIds = workUnitIds;
        }

        /// <summary>
        /// Gets the identifier of the application.
        /// </summary>
        public string Application
        {
            get { return applicationId; }
        }

        public IList<string> WorkUnitIds
        {
            get { return workUnitIds; }
        }
    }

    /// <summary>
    /// Reply to a <see cref="WorkUnitQueryMessage"/>.
    /// </summary>
    [Serializable]
    public class WorkUnitQueryResponseMessage : Message
    {
        private readonly ApplicationState applicationState;
        private readonly IList<WorkUnitStateInfo> status;

        public WorkUnitQueryResponseMessage(string sourceService, string targetService, ApplicationState applicationState, IList<WorkUnitStateInfo> status)
            : base(sourceService, targetService)
        {
            this.applicationState = applicationState;
            this.status = status;
        }

        public ApplicationState ApplicationState
        {
            get { return applicationState; }
        }

        public IList<WorkUnitStateInfo> Status
        {
            get { return status; }
        }
    }

    /// <summary>
    /// Reports the state of a work unit.
    /// </summary>
    [Serializable]
    public class WorkUnitStatusMessage : Message
    {
        private readonly WorkUnitStateInfo status;

        public WorkUnitStatusMessage(string sourceService, string targetService, WorkUnitStateInfo status)
            : base(sourceService, targetService)
        {
            this.status = status;
        }

        public WorkUnitStateInfo Status
        {
            get { return status; }
        }
    }
}
