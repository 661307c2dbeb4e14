/*
 * Display view of one work unit, built from a WorkUnit by GetWorkUnitView, with its times, node,
 * application and status. DateTime.MaxValue in any of the three times means that stage has not
 * happened, and the derived durations turn that into either the time elapsed so far or
 * TimeSpan.MaxValue for unknown. SetStatus maps WorkUnitState onto the coarser WorkUnitStatus and
 * refreshes the time tied to that state. The Category, Description, DisplayName, ReadOnly and
 * Browsable attributes arrange the properties in a property grid.
 */
using System;
using System.ComponentModel;

using Valdero.Accounting;
using Valdero.Data.Entity;

namespace Valdero.Entity
{
    [Serializable]
    public class WorkUnitView : IAccountable
    {
        private string app;

        /// <summary>
        /// MaxValue marks a stage not reached yet; the duration properties test against it.
        /// </summary>
        private DateTime submitTime = DateTime.MaxValue;
        private DateTime scheduleTime = DateTime.MaxValue;
        private DateTime completionTime = DateTime.MaxValue;

        private WorkUnitStatus status;

        private string id;
        protected string name;
        private string node;
        private string description;

        public string Application
        {
            get { return app; }
            set { app = value; }
        }

        [Category("Runtime"), Description("The status of the task")]
        public WorkUnitStatus Status
        {
            get { return status; }
            set { status = value; }
        }

        [Browsable(false)]
        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        [Category("Runtime"), Description("The name of the task")]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        [Category("Runtime"), Description("The time of task submission"), DisplayName("Submission Time")]
        public DateTime SubmitTime
        {
            get { return submitTime; }
            set { submitTime = value; }
        }

        [Category("Runtime"), Description("The time of task scheduling"), DisplayName("Schedule Time"), ReadOnly(true)]
        public DateTime ScheduleTime
        {
            get { return scheduleTime; }
            set { scheduleTime = value; }
        }

        [Category("Runtime"), Description("The time of task competion"), DisplayName("Completion Time"), ReadOnly(true)]
        public DateTime CompletionTime
        {
            get { return completionTime; }
            set { completionTime = value; }
        }

        [Category("Statistics"), Description("The time spent for task execution"), DisplayName("Total execution time")]
        public TimeSpan TotalExecutionTime
        {
            get
            {
                // Completion not recorded: a scheduled unit is still running, so time is measured
                // from scheduling up to now, and an unscheduled one gives MaxValue.
                if (completionTime == DateTime.MaxValue)
                {
                    if (scheduleTime != DateTime.MaxValue)
                    {
                        // Example: scheduled at 10:05 and read at 10:20 gives 15 minutes, and the
                        // value grows with each read.
                        return DateTime.Now.Subtract(scheduleTime);
                    }
                    else
                        return TimeSpan.MaxValue;
                }
                else
                {
                    // Example: scheduled at 10:05 and completed at 10:35 gives 30 minutes.
                    return completionTime.Subtract(scheduleTime);
                }
            }
        }

        /// <summary>
        /// Example: submitted at 10:00 and scheduled at 10:05 gives 5 minutes. The second branch
        /// runs when the schedule time is not yet set or is earlier than the submit time.
        /// </summary>
        [Category("Statistics"), Description("The time spent for waiting to schedule"), DisplayName("Total waiting time")]
        public TimeSpan TotalWaitingTime
        {
            get
            {
                if (scheduleTime != DateTime.MaxValue && scheduleTime >= submitTime)
                {
                    return scheduleTime.Subtract(submitTime);
                }
                else
                {
                    DateTime now = DateTime.Now;

                    // Waiting time so far counts from submission; a submit time still at MaxValue,
                    // or one in the future, gives MaxValue.
                    if (submitTime < now)
                    {
                        return now.Subtract(submitTime);
                    }
                    else
                    return TimeSpan.MaxValue;
                }
            }
        }

        [Category("Statistics"), Description("The time spent for task finishing"), DisplayName("Total time spent")]
        public TimeSpan TotalTimeSpent
        {
            get
            {
                // MaxValue from either part means unknown and is passed on; checking first also
                // avoids adding to TimeSpan.MaxValue, which throws OverflowException. Example: 5
                // minutes waiting and 30 executing give 35.
                if (this.TotalExecutionTime == TimeSpan.MaxValue || this.TotalWaitingTime == TimeSpan.MaxValue)
                {
                    return TimeSpan.MaxValue;
                }
                else
                return this.TotalWaitingTime + this.TotalExecutionTime;
            }
        }

        [Category("Runtime"), Description("the node which the task is submitted"), DisplayName("Node"), ReadOnly(true)]
        public string SubmittedNode
        {
            get { return node; }
            set { node = value; }
        }

        [Browsable(false)]
        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        public WorkUnitView()
        {
        }

        public static WorkUnitView GetWorkUnitView(WorkUnit unit)
        {
            // Uses an empty description.
            return GetWorkUnitView(string.Empty, unit);
        }

        public static WorkUnitView GetWorkUnitView(string description, WorkUnit unit)
        {
            // The unit must be non-null. Times are copied first, then SetStatus re-reads the time
            // that matches the unit's state from the same unit.
            WorkUnitView view = new WorkUnitView();
            view.description = description;
            view.id = unit.Id;
            view.name = unit.Name;
            view.submitTime = unit.SubmissionTime;
            view.scheduleTime = unit.ScheduleTime;
            view.completionTime = unit.CompletionTime;
            view.node = unit.NodeId;
            view.SetStatus(unit);
            view.Application = unit.ApplicationId;
            return view;
        }

        private void SetStatus(WorkUnit workUnit)
        {
            SetStatus(workUnit.State, workUnit);
        }

        /// <summary>
        /// A caller may pass a state other than workUnit.State; the unit is read only for the time
        /// tied to that state, and not at all for Unstarted, StagingIn and StagingOut.
        /// </summary>
        public void SetStatus(WorkUnitState state, WorkUnit workUnit)
        {
            // A state with no case here leaves the status and the times unchanged.
            switch (state)
            {
                // Unstarted is shown as Unsubmitted.
                case WorkUnitState.Unstarted:
                    this.status = WorkUnitStatus.Unsubmitted;
                    break;
                case WorkUnitState.StagingIn:
                    this.status = WorkUnitStatus.StagingIn;
                    break;
                // Queued is the state that refreshes the submission time.
                case WorkUnitState.Queued:
                    this.status = WorkUnitStatus.Queued;
                    this.submitTime = workUnit.SubmissionTime;
                    break;
                // These four states all show as Running and refresh the schedule time.
                case WorkUnitState.Running:
                case WorkUnitState.Suspended:
                case WorkUnitState.Started:
                case WorkUnitState.ReScheduled:
                    this.status = WorkUnitStatus.Running;
                    this.scheduleTime = workUnit.ScheduleTime;
                    break;
                case WorkUnitState.Aborted:
                    this.status = WorkUnitStatus.Aborted;
                    this.completionTime = workUnit.CompletionTime;
                    break;
                // Rejected is shown as Failed, so the view does not tell the two apart; both
                // refresh the completion time.
                case WorkUnitState.Failed:
                case WorkUnitState.Rejected:
                    this.status = WorkUnitStatus.Failed;
                    this.completionTime = workUnit.CompletionTime;
                    break;
                // Times stay as they are, so TotalExecutionTime keeps growing from the schedule
                // time until Completed sets the completion time.
                case WorkUnitState.StagingOut:
                    this.status = WorkUnitStatus.StagingOut;
                    break;
                // Completed shows as Done and records the completion time, which stops
                // TotalExecutionTime from growing.
                case WorkUnitState.Completed:
                    this.completionTime = workUnit.CompletionTime;
                    this.status = WorkUnitStatus.Done;
                    break;
            }
        }
    }
}
