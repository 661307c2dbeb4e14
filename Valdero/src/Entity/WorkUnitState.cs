using System;

namespace Valdero.Entity
{
    /// <summary>
    /// A comprehensive list of Worker States. This would then be converted into Thread/Task Status.
    /// </summary>
    public enum WorkUnitState
    {
        /**
         * WorkUnit Initial State.
         */
        [Text("UNSTARTED", "not yet started; still waiting for a worker node")]
        Unstarted,

        /**
         * WorkUnit Running.
         */
        [Text("RUNNING", "executing on a worker node")]
        Running,

        /**
         * WorkUnit stopped by user.
         */
        [Text("STOPPED", "interrupted by user")]
        Stopped,

        /**
         * WorkUnit suspended by user.
         */
        [Text("SUSPENDED", "interrupted by the scheduler")]
        Suspended,

        /**
         * Unsubmitted.
         */
        [Text("UNSUBMIITTED")]
        Started,

        /**
         * In Global Schedulder queue.
         */
        [Text("QUEUED", "waiting for being dispatched to a worker node")]
        Queued,

        /**
         * WorkUnit failed.
         */
        [Text("FAILED", "exiting with an error after a number of resubmissions")]
        Failed,

        /**
         * WorkUnit rejected by user.
         */
        [Obsolete("Use ABORTED which is more explicit and matches the external states")]
        [Text("REJECTED", "*")]
        Rejected,

        /**
         * Input files are being staged in.
         */
        [Text("STAGING_IN", "uploading input files to execution nodes")]
        StagingIn,

        /**
         * Output files are being staged out.
         */
        [Text("STAGING_OUT", "downloading output files from execution nodes")]
        StagingOut,

        /**
         * WorkUnit aborted by user.
         */
        [Text("ABORTED", "aborted by user")]
        Aborted,

        /**
         * WorkUnit is completed sucessfully.
         */
        [Text("COMPLETED", "terminated successfully")]
        Completed,

        /**
         * WorkUnit is re-scheduled.
         */
        [Text("RESCHEDULED", "waiting for being re-scheduled")]
        ReScheduled,

        // Other names of the states above, as the models and services use them.
        None = Unstarted,
        Unknown = Unstarted,
        Submitted = Started,
        Assigned = Running,
        Executed = Stopped,
        RemoteOutput = Stopped,
        Finished = Completed,
        Done = Aborted,
        Canceled = Aborted,
        Cancelled = Aborted,
        ReSchedulable = ReScheduled,
        RemoteInput = StagingIn,
        // States of the scheduler's own.
        Complete = 100,
        Paused,
        Unassigned,
        ForwardFailed,
        DispatchedWaitingForFiles,
        FailedWaitingForFiles,
        ReadyForDispatch,
        Scheduled
    }
}
