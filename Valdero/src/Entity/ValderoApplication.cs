/*
 * Gives typed access to an application whose work units are of type W: adding, deleting, looking
 * up, submitting and stopping them through the application data and the manager held by the base
 * class. It also turns the manager's untyped work unit state changes into three typed events. Bind
 * attaches to an existing application by id through a newly created M and copies that manager's
 * application data. The event wiring is done in AfterApplicationManagerInit, once the manager
 * exists.
 */
using System;

namespace Valdero.Entity
{
    /// <summary>
    /// W must derive from WorkUnit. M needs a public parameterless constructor so Bind can create
    /// it with new M().
    /// </summary>
    public class ValderoApplication<W,M> : ApplicationBase<M>
        where W : WorkUnit
        where M : IManualApplicationManager, new()
    {

        #region events
        /// <summary>
        /// WorkUnitFinished is raised for Completed, WorkUnitFailed for both Failed and Rejected,
        /// and WorkUnitAborted for Aborted. Other states raise none of these.
        /// </summary>
        public event EventHandler<WorkUnitEventArgs<W>> WorkUnitFinished;
        public event EventHandler<WorkUnitEventArgs<W>> WorkUnitFailed;
        public event EventHandler<WorkUnitEventArgs<W>> WorkUnitAborted;
        #endregion

        /// <summary>
        /// Used by Bind, which then assigns configuration and applicationData directly instead of
        /// passing them to a base constructor.
        /// </summary>
        protected ValderoApplication() : base()
        {
        }
        /// <summary>
        /// Uses "NoName" as the display name.
        /// </summary>
        public ValderoApplication(Configuration configuration)
            : this("NoName", configuration)
        {
        }

        public ValderoApplication(string displayName, Configuration configuration)
            : base(displayName, configuration)
        {
        }


        /// <summary>
        /// Binds the specified application id to an existing
        /// application in a grid... if the application is already
        /// running, the work units can be resumed.
        /// Failures will most likely indicate that the application 
        /// ID is wrong.
        /// </summary>
        /// <param name="appId">Application Id to be bound.</param>
        public static ValderoApplication<W,M> Bind(string appId, Configuration configuration)
        {
            ValderoApplication<W,M> app = new ValderoApplication<W,M>();
            app.configuration = configuration;

            // The manager must receive the configuration before BindApplication is called. The
            // application then takes its data object from the manager.
            M appManager = new M();
            appManager.Configuration = configuration;
            appManager.BindApplication(appId);

            app.applicationData = appManager.ApplicationData;
            return app;
        }

        /// <summary>
        /// Adds single work units or multiple work units. 
        /// </summary>
        public void AddWorkUnit(W workUnit)
        {
            // Locking on the data object makes add and delete calls on the same application run
            // one at a time.
            lock (this.applicationData)
            {
                if (this.applicationData != null)
                {
                    this.applicationData.AddWorkUnit(workUnit);
                }
            }
        }

        public void DeleteWorkUnit(W workUnit)
        {
            lock (this.applicationData)
            {
                if (this.applicationData != null)
                {
                    this.applicationData.DeleteWorkUnit(workUnit);
                }
            }
        }

        public W this[string index]
        {
            get
            {
                W workUnit = default(W);
                // Linear search by Id that returns the first match, or default(W), which is null,
                // when no work unit has that Id. The cast throws InvalidCastException if the list
                // holds a work unit that is not a W.
                foreach (WorkUnit wu in this.applicationData.WorkUnits)
                {
                    W rwu = (W)wu;
                    if (rwu.Id.Equals(index))
                    {
                        workUnit = rwu;
                        break;
                    }
                }    
                return workUnit;
            }
        }

        /// <summary>
        /// As a synonym for Execute() except provides a strongly typed work unit as argument
        /// </summary>
        public void ExecuteWorkUnit(W workUnit)
        {
            // Allowed only when SingleSubmission is false, and the Configuration default is true.
            // The work unit is added to the data before it is submitted, and the state is marked
            // Running only after submission returns.
            if (this.configuration.SingleSubmission)
            {
                throw new InvalidOperationException("Cannot execute single work units when SingleSubmission is set to true");
            }
            this.AddWorkUnit(workUnit);
            this.manager.SubmitWorkUnit(workUnit);
            this.state = ApplicationState.Running;
        }

        /// <summary>
        /// Stop a workunit.
        /// </summary>
        /// <param name="workUnitId"></param>
        public void StopWorkUnit(string workUnitId)
        {
            // Does nothing while no manager has been set.
            if (this.manager != null)
            {
                this.manager.StopWorkUnit(workUnitId);
            }
        }

        protected override void AfterApplicationManagerInit()
        {
            this.ApplicationManager.WorkUnitStateChanged += this.OnWorkUnitStatusChanged;
        }

        private void OnWorkUnitStatusChanged(object sender, WorkUnitStateEventArgs<WorkUnit> e)
        {
            // The cast assumes every work unit the manager reports is a W.
            W wu = (W)e.WorkUnit;
            WorkUnitEventArgs<W> args = new WorkUnitEventArgs<W>(wu);
            if (e.State == WorkUnitState.Completed)
            {
                if (this.WorkUnitFinished != null)
                {
                    this.WorkUnitFinished(this, args);
                }
            }
            else if (e.State == WorkUnitState.Failed || e.State == WorkUnitState.Rejected)
            {
                if (this.WorkUnitFailed != null)
                {
                    this.WorkUnitFailed(this, args);
                }
            }
            else if (e.State == WorkUnitState.Aborted)
            {
                if (this.WorkUnitAborted != null)
                {
                    this.WorkUnitAborted(this, args);
                }
            }
        }
    }
}
