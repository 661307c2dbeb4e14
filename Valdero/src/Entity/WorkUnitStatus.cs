using System;

namespace Valdero.Entity
{
    /// <summary>
    /// An enumeration over the possible states of WorkUnit. Client perspective.
    /// </summary>
    public enum WorkUnitStatus
    {
        /// <summary>
        /// WorkUnit not submitted yet.
        /// </summary>
        [Text("UNSUBMITTED")]
        Unsubmitted,

        /// <summary>
        /// WorkUnit files are being staged in.
        /// </summary>
        [Text("STAGING_IN", "uploading input files to execution nodes")]
        StagingIn,

        /// <summary>
        /// WorkUnit is queued for executing.
        /// </summary>
        [Text("QUEUED", "waiting for being dispatched to a worker node")]
        Queued,

        /// <summary>
        /// WorkUnit is running (currently executing).
        /// </summary>
        [Text("RUNNING", "executing on a worker node")]
        Running,

        /// <summary>
        /// WorkUnit files being staged out.
        /// </summary>
        [Text("STAGING_OUT", "downloading output files from execution nodes")]
        StagingOut,

        /// <summary>
        /// WorkUnit failed. Could not complete sucessfully.
        /// </summary>
        [Text("FAILED", "exiting with an error after a number of resubmissions")]
        Failed,

        /// <summary>
        /// WorkUnit is aborted/cancelled.
        /// </summary>
        [Text("ABORTED", "aborted by user")]
        Aborted,

        /// <summary>
        /// WorkUnit is initially rejected.
        /// </summary>
        [Obsolete("Use ABORTED which is more explicit and matches the external states")]
        [Text("REJECTED", "*")]
        Rejected,

        /// <summary>
        /// WorkUnit is completed sucessfully.
        /// </summary>
        [Text("COMPLETED", "terminated successfully")]
        Done
    }
}
