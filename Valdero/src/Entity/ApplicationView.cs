/*
 * Holds one application's status for display: identity and owner, work unit counts per state,
 * start and finish times, averaged timings and cost. Every value is a plain settable property, and
 * ElapsedTime is the only derived one, worked out from StartTime, FinishTime and the current
 * clock. The System.ComponentModel attributes sort the properties into Basic, Job and DateTime
 * categories and mark them read-only for property-grid style display. Equality and hashing go by
 * Id alone, so two views of the same application compare equal even when their counts differ.
 */
using System;

namespace Valdero.Entity 
{
    /// <summary>
    /// Valdero application data
    /// </summary>
    [Serializable]
    public class ApplicationView : IApplicationStats,
        Accounting.IAccountable
    {
        /// <summary>
        /// Count of resources used. It starts at 0 and changes only through Resources.
        /// </summary>
        private int resourceNumber = 0;
        private string applicationService;
        private string applicationId;
        private string applicationName;

        /// <summary>
        /// Work unit counts, one per state. Each is stored exactly as set, and nothing in this
        /// class makes the per-state counts add up to total. They are protected, so derived classes
        /// can write them directly without going through the setters.
        /// </summary>
        protected int total;
        protected int completed;
        protected int failed;
        protected int rejected;
        protected int unknown;
        protected int running;
        protected int stagingOut;
        protected int unsubmitted;
        protected int stagingIn;
        protected int queued;
        protected int aborted;

        /// <summary>
        /// Stays false until IsActive is set.
        /// </summary>
        protected bool bActive = false;
        /// <summary>
        /// Starts at DateTime.MaxValue. Until StartTime is set, finishTime is therefore earlier
        /// than startTime, and ElapsedTime takes its clock-based branch.
        /// </summary>
        protected DateTime startTime = DateTime.MaxValue;
        /// <summary>
        /// Takes the clock reading when the object is constructed, not when the application
        /// finishes.
        /// </summary>
        protected DateTime finishTime = System.DateTime.Now;
        protected string userName;

        /// <summary>
        /// The averages start at zero. estimatedCompletionTime starts at TimeSpan.MaxValue, so an
        /// unset estimate reads as the largest possible span rather than as zero.
        /// </summary>
        protected TimeSpan avgCompletionTime = TimeSpan.Zero;
        protected TimeSpan avgWaitingTime = TimeSpan.Zero;
        protected TimeSpan avgStageOutTime = TimeSpan.Zero;
        protected TimeSpan estimatedCompletionTime = TimeSpan.MaxValue;

        /// <summary>
        /// Kept as decimal so the total cost is held exactly in base ten.
        /// </summary>
        protected decimal cost = 0;

        /// <summary>
        /// Category groups the property in a property grid, and ReadOnly(true) stops only editing
        /// in that grid. Code can still assign the value through the setter, as every property here
        /// allows.
        /// </summary>
        [System.ComponentModel.Category("Basic")]
        [System.ComponentModel.ReadOnly(true)]
        [System.ComponentModel.Description("The scheduling service of the application")]
        public string MasterService {
            get { return this.applicationService; }
            set { this.applicationService = value; }
        }

        [System.ComponentModel.Category("Basic")]
        [System.ComponentModel.ReadOnly(true)]
        [System.ComponentModel.Description("The id of the application")]
        public string Id {
            get { return this.applicationId; }
            set { this.applicationId = value; }
        }

        /// <summary>
        /// Shown under the label "Name", although the property is called Description. It is backed
        /// by applicationName.
        /// </summary>
        [System.ComponentModel.Category("Basic")]
        [System.ComponentModel.DisplayName("Name")]
        [System.ComponentModel.ReadOnly(true)]
        [System.ComponentModel.Description("The name of the application")]
        public string Description {
            get { return this.applicationName; }
            set { this.applicationName = value; }
        }

        /// <summary>
        /// The property grid labels this "No. Allocated".
        /// </summary>
        [System.ComponentModel.Category("Basic")]
        [System.ComponentModel.DisplayName("No. Allocated")]
        [System.ComponentModel.ReadOnly(true)]
        [System.ComponentModel.Description("The number of resources that have been used")]
        public int Resources {
            get { return this.resourceNumber; }
            set { this.resourceNumber = value;}
        }

        [System.ComponentModel.Category("Job")]
        [System.ComponentModel.DisplayName("Total")]
        [System.ComponentModel.ReadOnly(true)]
        [System.ComponentModel.Description("The total number of work units")]
        public int Total {
            get { return total; }
            set { total = value; }
        }

        [System.ComponentModel.Category("Job")]
        [System.ComponentModel.DisplayName("Completed")]
        [System.ComponentModel.ReadOnly(true)]
        [System.ComponentModel.Description("The number of work units completed")]
        public int Completed {
            get { return completed; }
            set { completed = value; }
        }

        [System.ComponentModel.Category("Job")]
        [System.ComponentModel.DisplayName("Failed")]
        [System.ComponentModel.ReadOnly(true)]
        [System.ComponentModel.Description("The number of work units failed")]
        public int Failed {
            get { return failed; }
            set { failed = value; }
        }

        [System.ComponentModel.Category("Job")]
        [System.ComponentModel.DisplayName("Rejected")]
        [System.ComponentModel.ReadOnly(true)]
        [System.ComponentModel.Description("The number of work units rejected because of lack of reservation")]
        public int Rejected {
            get { return rejected; }
            set { rejected = value; }
        }

        [System.ComponentModel.Category("Job")]
        [System.ComponentModel.DisplayName("Unknown")]
        [System.ComponentModel.ReadOnly(true)]
        [System.ComponentModel.Description("The number of work units that are unknown")]
        public int Unknown {
            get { return unknown; }
            set { unknown = value; }
        }

        [System.ComponentModel.Category("Job")]
        [System.ComponentModel.DisplayName("Running")]
        [System.ComponentModel.ReadOnly(true)]
        [System.ComponentModel.Description("The number of work units running")]
        public int Running {
            get { return running; }
            set { running = value; }
        }

        [System.ComponentModel.Category("Job")]
        [System.ComponentModel.DisplayName("StagingOut")]
        [System.ComponentModel.ReadOnly(true)]
        [System.ComponentModel.Description("The number of work units staging out")]
        public int StagingOut {
            get { return stagingOut; }
            set { stagingOut = value; }
        }

        [System.ComponentModel.Category("Job")]
        [System.ComponentModel.DisplayName("Unsubmitted")]
        [System.ComponentModel.ReadOnly(true)]
        [System.ComponentModel.Description("The number of work units unsubmitted")]
        public int Unsubmitted {
            get { return unsubmitted; }
            set { unsubmitted = value; }
        }

        [System.ComponentModel.Category("Job")]
        [System.ComponentModel.DisplayName("StagingIn")]
        [System.ComponentModel.ReadOnly(true)]
        [System.ComponentModel.Description("The number of work units stage in")]
        public int StagingIn {
            get { return stagingIn; }
            set { stagingIn = value; }
        }

        [System.ComponentModel.Category("Job")]
        [System.ComponentModel.DisplayName("Queued")]
        [System.ComponentModel.ReadOnly(true)]
        [System.ComponentModel.Description("The number of work units queued")]
        public int Queued {
            get { return queued; }
            set { queued = value; }
        }

        [System.ComponentModel.Category("Job")]
        [System.ComponentModel.DisplayName("Aborted")]
        [System.ComponentModel.ReadOnly(true)]
        [System.ComponentModel.Description("The number of work units aborted")]
        public int Aborted {
            get { return aborted; }
            set { aborted = value; }
        }

        [System.ComponentModel.Category("Basic")]
        [System.ComponentModel.DisplayName("Active")]
        [System.ComponentModel.ReadOnly(true)]
        [System.ComponentModel.Description("Whether the applicaiton is active or not")]
        public bool IsActive {
            get { return this.bActive; }
            set { this.bActive = value; }
        }

        [System.ComponentModel.Category("DateTime")]
        [System.ComponentModel.DisplayName("Start DateTime")]
        [System.ComponentModel.ReadOnly(true)]
        [System.ComponentModel.Description("The datetime that the application starts")]
        public DateTime StartTime {
            get { return this.startTime; }
            set { this.startTime = value; }
        }

        [System.ComponentModel.Category("DateTime")]
        [System.ComponentModel.DisplayName("Finish DateTime")]
        [System.ComponentModel.ReadOnly(true)]
        [System.ComponentModel.Description("The datetime that the application finishes")]
        public DateTime FinishTime {
            get { return this.finishTime; }
            set { this.finishTime = value; }
        }

        [System.ComponentModel.Category("DateTime")]
        [System.ComponentModel.DisplayName("Elapsed Time")]
        [System.ComponentModel.ReadOnly(true)]
        [System.ComponentModel.Description("The total time that the application actually runs")]
        public TimeSpan ElapsedTime {
            // The result is the stored span when the application has a finish time at or after its
            // start. For example, a start at 10:00 and a finish at 10:30 give 30 minutes.
            get {
                if (this.finishTime.Ticks >= this.startTime.Ticks) {
                    return this.finishTime.Subtract(this.startTime);
                }
                // Reached when finishTime is earlier than startTime, for example when finishTime
                // still holds the construction time and StartTime was set later. The span is then
                // measured from the start up to the current clock, so it grows on each read.
                return DateTime.Now.Subtract(this.startTime);
            }
        }

        [System.ComponentModel.Category("Job")]
        [System.ComponentModel.DisplayName("Average Completion Time")]
        [System.ComponentModel.ReadOnly(true)]
        [System.ComponentModel.Description("The average completion time for the work units")]
        public TimeSpan AvgCompletionTime {
            get { return this.avgCompletionTime; }
            set { this.avgCompletionTime = value; }
        }

        [System.ComponentModel.Category("Job")]
        [System.ComponentModel.DisplayName("Average Waiting Time")]
        [System.ComponentModel.ReadOnly(true)]
        [System.ComponentModel.Description("The average waiting time for the work units")]
        public TimeSpan AvgWaitingTime {
            get { return this.avgWaitingTime; }
            set { this.avgWaitingTime = value; }
        }

        [System.ComponentModel.Category("Job")]
        [System.ComponentModel.DisplayName("Average StageOut Time")]
        [System.ComponentModel.ReadOnly(true)]
        [System.ComponentModel.Description("The average stageOut time for the work units")]
        public TimeSpan AvgStageOutTime {
            get { return this.avgStageOutTime; }
            set { this.avgStageOutTime = value; }
        }

        /// <summary>
        /// Browsable(false) hides this property from a property grid. It is still public and
        /// settable from code.
        /// </summary>
        [System.ComponentModel.Category("DateTime")]
        [System.ComponentModel.DisplayName("Estimated Completion Time")]
        [System.ComponentModel.ReadOnly(true)]
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.Description("The estimated completion time for the application")]
        public TimeSpan EstimatedCompletionTime {
            get { return this.estimatedCompletionTime; }
            set { this.estimatedCompletionTime = value; }
        }

        [System.ComponentModel.Category("Basic")]
        [System.ComponentModel.DisplayName("User")]
        [System.ComponentModel.ReadOnly(true)]
        [System.ComponentModel.Description("The owner of the application")]
        public string User {
            get { return this.userName; }
            set { this.userName = value; }
        }

        [System.ComponentModel.Category("Basic")]
        [System.ComponentModel.DisplayName("Cost")]
        [System.ComponentModel.ReadOnly(true)]
        [System.ComponentModel.Description("The total cost incurred for executing the application")]
        public decimal Cost {
            get { return this.cost;}
            set { this.cost = value;}
        }
        #region IAccountable Members
        /// <summary>
        /// Gets the QoS.
        /// </summary>
        public QoS GetQoS() 
        {
            return null;
        }
    
        #endregion
        /// <summary>
        /// Determines whether the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>.
        /// </summary>
        /// <returns>
        /// true if the specified object  is equal to the current object; otherwise, false.
        /// </returns>
        /// <param name="obj">The object to compare with the current object. </param><filterpriority>2</filterpriority>
        public override bool Equals(object obj)
        {
            // A null argument is never equal, and the same reference is always equal. Both cases
            // return before any Id comparison.
            if (null == obj) {
                return false;
            }
            if (Object.ReferenceEquals(this, obj)) {
                return true;
            }

            // The as-cast yields null for any type that is not ApplicationView or derived from it.
            // Such objects are unequal.
            var o = obj as ApplicationView;
            if (null == o) {
                return false;
            }

            // Only Id is compared, using ordinal string equality, and all counts, times and cost
            // are ignored. Id must be set on this instance before comparing.
            return this.Id.Equals(o.Id);
        }

        /// <summary>
        /// Serves as a hash function for a particular type. 
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="T:System.Object"/>.
        /// </returns>
        /// <filterpriority>2</filterpriority>
        public override int GetHashCode()
        {
            // Hashes Id, the same field Equals uses, so views with the same Id land in the same
            // bucket of a hash set or dictionary. Id must be non-null here too.
            return this.Id.GetHashCode();
        }
    }
}
