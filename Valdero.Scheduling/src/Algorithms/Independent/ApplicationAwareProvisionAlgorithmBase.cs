using System;
using System.Collections.Generic;
using System.Threading;

using Valdero.Entity;
using Valdero.Provisioning;
using Valdero.Scheduling.Entity;

namespace Valdero.Scheduling.Algorithms.Independent
{
    /// <summary>
    /// This scheduling algorithm is perform application granularity scheduling together with 
    /// resource provisioning functionalities.
    /// 
    /// Please override this class to provide your own provisioning policy.
    /// </summary>
    public abstract class ApplicationAwareProvisionAlgorithmBase : AlgorithmBase
    {
        #region Data member
        /// <summary>
        /// Ids of the resources shared among all applications
        /// </summary>
        protected List<string> sharedResourceIds = new List<string>();

        /// <summary>
        /// key:value <~~~>  provision request Id:application Id
        /// </summary>
        protected Dictionary<string, string> outstandingRequests = new Dictionary<string, string>();

        /// <summary>
        /// Store newly provisioned resource(id) which haven't
        /// arrive yet
        /// </summary>
        protected Dictionary<string, List<string>> outstandingProvisionedIDs = new Dictionary<string, List<string>>();

        /// <summary>
        /// Store all newly provisioned resource
        /// </summary>
        protected List<Resource> sharedResources = new List<Resource>();

        /// <summary>
        /// key:value <~~~>  application Id:private resource
        /// </summary>
        protected Dictionary<string, List<Resource>> privateResources = new Dictionary<string, List<Resource>>();

        /// <summary>
        /// key:value <~~~>  application Id:provisioned resource Ids
        /// </summary>
        protected Dictionary<string, List<string>> provisionedResources = new Dictionary<string, List<string>>();

        /// <summary>
        /// Check the application that has been completed
        /// </summary>
        private Thread applicationChecker = null;

        /// <summary>
        /// determine the Checker object exit or not.
        /// </summary>
        private Boolean bRunning = false;

        /// <summary>
        /// 30 mins default
        /// </summary>
        private int checkerTimeOut = 30 * 60 * 1000;

        /// <summary>
        /// This algorithm supports resource provisioning.
        /// </summary>
        public override bool SupportsProvisioning
        {
            get { return true; }
        }

        /// <summary>
        /// Gets or sets the Application checking thread frequency time
        /// </summary>
        public int ApplicationCheckerTimeOut
        {
            set { checkerTimeOut = value; }
            get { return checkerTimeOut; }
        }

        /// <summary>
        /// Holds mapping between Application Id and QoS for the QoS aware policy
        /// </summary>
        protected Dictionary<string,Valdero.Entity.QoS> applicationQoS =
            new Dictionary<string, Valdero.Entity.QoS>();
        #endregion

        #region Constructor
        /// <summary>
        /// Default constructor
        /// </summary>
        public ApplicationAwareProvisionAlgorithmBase()
            : base()
        {
            // The checker thread starts as soon as the object is built, so it can run before a
            // derived constructor has finished or an ApplicationStore is set; it skips its work
            // while the store is null.
            bRunning = true;
            applicationChecker = new Thread(DoCheckApplication);
            applicationChecker.Name = "ApplicationAwareProvisioningAlgorithm.Checker.Thread";
            applicationChecker.Start();
        }

        /// <summary>
        /// The finalizer aborts the checker thread if Stop was never called. Any exception is
        /// ignored because the process may already be shutting down.
        /// </summary>
        ~ApplicationAwareProvisionAlgorithmBase()
        {
            if (applicationChecker != null)
            {
                try
                {
                    applicationChecker.Abort();
                }
                catch (Exception ex)
                {
                    //do nothing here as exiting the application
                }
                finally
                {
                    applicationChecker = null;
                }
            }
        }
        #endregion
        
        /// <summary>
        /// Stop the algorithm and all services involved 
        /// </summary>
        public override void Stop()
        {
            base.Stop();
            // The flag is cleared before the interrupt, so the checker loop exits whether it is
            // sleeping or between checks.
            bRunning = false;
            if (applicationChecker != null)
            {
                // Interrupt wakes a thread blocked in Sleep. A busy thread finishes its pass and
                // is interrupted as soon as it sleeps again.
                applicationChecker.Interrupt();
            }
        }

        #region Implementation of the scheduling algorithm
        /// <summary>
        /// If there are waiting tasks in the queue and there are free resources
        /// then it schedules one or more tasks for execution.
        /// </summary>
        protected override void Schedule()
        {
            lock (synchLock)
            {
                if (TasksInQueue > 0)
                {
                    List<string> blockedAppId = new List<string>();
                    try
                    {
                        // The loop ends only through InvalidOperationException, which GetNextTask
                        // is expected to raise once no task is left outside the blocked
                        // applications. Any other exception escapes the lock.
                        while (true)
                        {
                            // This call only peeks, so the owner is known before a task is taken.
                            // The later GetNextTask call removes the same task.
                            Task nextTask = GetNextTask(false, blockedAppId);
                            string owner = nextTask.ApplicationId;
                            if (HaveFreePrivateResources(owner))
                            {
                                Task task = GetNextTask(blockedAppId);
                                IList<Resource> free = privateResources[owner].AsReadOnly();
                                this.StartScheduleTask(free, task);
                            }
                            else
                            {
                                // An owner with no private resources gets one task on a shared
                                // resource, if one is free, and is then blocked for the rest of
                                // this pass. So each application takes at most one shared slot per
                                // pass.
                                if (HaveFreeResources())
                                {
                                    Task task = GetNextTask(blockedAppId);
                                    IList<Resource> free = sharedResources.AsReadOnly();
                                    this.StartScheduleTask(free, task);

                                }
                                blockedAppId.Add(owner);
                            }
                        }
                    }
                    catch (InvalidOperationException ex)
                    {
                        _logger.Debug("Block Scheduling process, as " + ex.Message);
                        // Scheduling waits until something calls canSchedule.Set again.
                        canSchedule.Reset();
                    }
                }
            }
        }

        /// <summary>
        /// Runs under synchLock. The QoS counters are updated first, so the grow and shrink checks
        /// below see this task's effect.
        /// </summary>
        protected override void PostProcessTask(Task task)
        {
            lock (synchLock)
            {
                int tag = DebugUtil.EnterLock();
                QoS qos = this.GetQoS(task.ApplicationId);
                UpdateQos(task, qos);

                switch (task.Status)
                {
                    case TaskStatus.Queued:
                        // A queued task can only cause growth. A finished, failed or requeued task
                        // first tries to shrink and tries to grow only if no shrink is needed.
                        bool grow = GrowRequired(task, qos);
                        if (grow)
                        {
                            DoProvisionResource(task);
                        }
                        else
                        {
                            _logger.Info("Task " + task.Id + " does not require extra resources to process, and will utilise current available resources.");
                        }
                        break;
                    case TaskStatus.Completed:
                    case TaskStatus.Aborted:
                    case TaskStatus.Failed:
                    case TaskStatus.Requeued:
                        bool shrink = ShrinkRequired(task, qos);
                        if (shrink)
                        {
                            DoReleaseResource(task);
                        }
                        else
                        {
                            grow = GrowRequired(task, qos);
                            if (grow)
                            {
                                DoProvisionResource(task);
                            }
                        }
                        break;
                }
                // ExitLock is skipped if anything above throws. The Monitor lock is still
                // released.
                DebugUtil.ExitLock(tag);
            }
        }
        /// <summary>
        /// Counts the resources held, provisioned or requested for the given application.
        /// </summary>
        /// <param name="applicationId">The application identity</param>
        /// <returns>the number of resources of the application</returns>
        protected virtual int GetResourceCount(string applicationId)
        {
            int count = 0;
            // The free private resources are not counted: they are among the provisioned ones.

            // increase resource from provisioned resoruces
            if (provisionedResources.ContainsKey(applicationId))
            {
                count += provisionedResources[applicationId].Count;
            }

            // increase resources from outstanding provisioned resources
            if (outstandingProvisionedIDs.ContainsKey(applicationId))
            {
                count += outstandingProvisionedIDs[applicationId].Count;
            }

            // increase resources from outstanding request
            foreach (string appId in this.outstandingRequests.Values)
            {
                if (appId == applicationId)
                {
                    count++;
                }
            }
            return count;
        }
        /// <summary>
        /// Whether a policy require release a resource, 
        /// e.g. this task is the last task of the application.
        /// </summary>
        protected abstract bool ShrinkRequired(Task task, QoS qos);

        /// <summary>
        /// Whether a policy require add extra resource, 
        /// e.g. this task is the last task of the application.
        /// </summary>
        protected abstract bool GrowRequired(Task task, QoS qos);

        /// <summary>
        /// Should provision resources for this task
        /// </summary>
        protected virtual void DoProvisionResource(Task task)
        {
            string appId = task.ApplicationId;
            ProvisionRequest request = new ProvisionRequest();
            // Each call asks for exactly one resource. Callers that need more call this
            // repeatedly.
            request.Resources = 1;
            this.outstandingRequests.Add(request.RequestId, appId);
            // An empty private list is created before the response arrives, so the application is
            // already tracked by the checker thread and by GetResourceCount.
            if (!this.privateResources.ContainsKey(appId))
            {
                this.privateResources.Add(appId, new List<Resource>());
            }
            FireProvisionResources(request);
        }

        /// <summary>
        /// Should release resources for this task
        /// </summary>
        protected virtual void DoReleaseResource(Task task)
        {
            string releaseResourceId = task.AllocatedResource;

            // Shared resources are never released here, nor a task that ran nowhere. Only a
            // resource outside sharedResourceIds is released and disconnected.
            if (!String.IsNullOrEmpty(releaseResourceId) && !sharedResourceIds.Contains(releaseResourceId))
            {

                List<string> resources = new List<string>();
                resources.Add(task.AllocatedResource);
                FireReleaseResources(resources);
                foreach (string resId in resources)
                {
                    this.DoDisconnectResource(resId);
                }
            }
        }
        #endregion

        /// <summary>
        /// check whether there have free resources which is applicable to the owner application
        /// This thread is not synchnized
        /// </summary>
        /// <param name="owner">IN the owner of private resources</param>
        /// <returns></returns>
        protected bool HaveFreePrivateResources(String owner)
        {
            bool flag = privateResources.ContainsKey(owner) && privateResources[owner].Count > 0;
            return flag;
        }

        #region Provisioning event handler
        /// <summary>
        /// This method handles the result of a resource provisioning request
        /// </summary>
        /// 
        /// This sets up the resourec synchronisation and communication bindings
        /// <param name="sender">The sender of the event</param>
        /// <param name="e">Provisioning arguments</param>
        protected override void ResourceProvisioningProcessed(object sender,
                                                              Valdero.Provisioning.ProvisionEventArgs e)
        {
            lock (synchLock)
            {
                int tag = DebugUtil.EnterLock();
                ProvisionResponse response = e.Response;


                String tempAppId = null;
                // A response for an unknown request id leaves every collection unchanged.
                foreach (string reqId in outstandingRequests.Keys)
                {
                    if (reqId == response.RequestId)
                    {
                        tempAppId = outstandingRequests[reqId];
                        break;
                    }
                }

                if (!String.IsNullOrEmpty(tempAppId))
                {
                    if (response.Status == ProvisionRequestStatus.Processed)
                    {
                        if (!outstandingProvisionedIDs.ContainsKey(tempAppId))
                        {
                            outstandingProvisionedIDs[tempAppId] = new List<string>();
                        }

                        if (response.Status == ProvisionRequestStatus.Processed)
                        {
                            foreach (string resId in response.Resources)
                            {
                                this.outstandingProvisionedIDs[tempAppId].Add(resId);
                            }
                        }
                    }
                    else
                    {
                        // On a failed request, the placeholder list made in DoProvisionResource is
                        // dropped only if nothing has arrived in it yet.
                        if (privateResources.ContainsKey(tempAppId) && privateResources[tempAppId].Count == 0)
                        {
                            privateResources.Remove(tempAppId);
                        }
                    }

                    // The request is removed whatever the outcome, so GetResourceCount stops
                    // counting it as pending.
                    outstandingRequests.Remove(response.RequestId);
                }

                DebugUtil.ExitLock(tag);
            }
        }
        #endregion
        #region Resource Context Management
        /// <summary>
        /// Check if there are available resources 
        /// </summary>
        /// <returns></returns>
        protected override bool HaveFreeResources()
        {
            return sharedResources.Count > 0;
        }
        /// <summary>
        /// Add a new free resource to the pool.
        /// 
        /// If this given resourse is a newly provisioned resource, then 
        /// it will be save in private resource queue;
        /// Otherwise it will be treated as share resource for all applications.
        /// </summary>
        /// <param name="resource">Newly available free resource</param>
        protected override void AddFreeResource(Resource resource)
        {
            lock (synchLock)
            {
                string resourceId = resource.Id;
                bool forPrivate = false;
                string appId = null;
                // A resource found among an application's pending ids or its provisioned ids is
                // private to that application. Anything else becomes shared.
                foreach (string owner in outstandingProvisionedIDs.Keys)
                {
                    if (outstandingProvisionedIDs[owner].Contains(resourceId))
                    {
                        appId = owner;
                        forPrivate = true;
                        break;
                    }
                }
                foreach (string owner in provisionedResources.Keys)
                {
                    if (provisionedResources[owner].Contains(resourceId))
                    {
                        appId = owner;
                        forPrivate = true;
                        break;
                    }
                }

                if (forPrivate)
                {
                    if (!this.privateResources.ContainsKey(appId))
                    {
                        this.privateResources[appId] = new List<Resource>();
                    }

                    if (!this.provisionedResources.ContainsKey(appId))
                    {
                        this.provisionedResources[appId] = new List<string>();
                    }
                    // Remove then Add keeps a resource from being listed twice when it is reported
                    // free again.
                    this.privateResources[appId].Remove(resource);
                    this.privateResources[appId].Add(resource);

                    if (!this.provisionedResources[appId].Contains(resource.Id))
                    {
                        this.provisionedResources[appId].Add(resource.Id);
                    }
                    // Once the resource has arrived it moves from pending to provisioned, so
                    // GetResourceCount still counts it only once.
                    outstandingProvisionedIDs[appId].Remove(resourceId);
                }
                else
                {
                    sharedResources.Remove(resource);
                    sharedResources.Add(resource);

                    if (!sharedResourceIds.Contains(resource.Id))
                    {
                        sharedResourceIds.Add(resource.Id);
                    }
                }                
            }
        }
        /// <summary>
        /// Remove a temporary unavailable resource from the pool.
        /// 
        /// This method will get owner of a lost resource, and remove it from its resource queue.
        /// </summary>
        /// <param name="resource">a unavailable resource</param>
        protected override void RemoveFreeResource(Resource resource)
        {
            lock (synchLock)
            {
                if (sharedResources.Contains(resource))
                    sharedResources.Remove(resource);
                else
                {
                    // Only the first owner found loses the resource. The provisionedResources
                    // entry is kept.
                    foreach (string owner in privateResources.Keys)
                    {
                        if (privateResources[owner].Contains(resource))
                        {
                            privateResources[owner].Remove(resource);
                            break;
                        }
                    }
                }
            }
        }


        #endregion

        /// <summary>
        /// This method retrieves the QoS properties for a given identity, unless there is no
        /// value available from the cache, it checks the database to retrieve the value. This
        /// method is thread safe
        /// </summary>
        /// <param name="applicationId">The application identity to retrieve the QoS for</param>
        /// <returns>The QoS or null if none are available</returns>
        protected Valdero.Entity.QoS GetQoS(string applicationId)
        {
            Valdero.Entity.QoS qos = null;
            // check if we already have  a cached version of it
            if (!applicationQoS.ContainsKey(applicationId))
            {
                qos = ApplicationStore.GetQoS(applicationId);
                // add it to the cache, if it is available
                if (qos != null)
                    applicationQoS[applicationId] = qos;
            }
            else
            {
                qos = applicationQoS[applicationId];
            }
            return qos;
        }

        /// <summary>
        /// This method is intended to perform the update of the QoS with information about the
        /// task processing. The update information is application specific.
        /// </summary>
        /// <param name="task">The task processed</param>
        /// <param name="qos">The QoS for the task to be updated</param>
        protected virtual void UpdateQos(Task task, Valdero.Entity.QoS qos)
        {
            if (qos != null)
            {                
                if (task.Status == TaskStatus.Queued)
                {
                    qos.ScheduledTasks++;
                    // ScheduledTasks is clamped to TotalWork, so requeued tasks cannot push it
                    // past the total.
                    if (qos.ScheduledTasks > qos.TotalWork)
                    {
                        qos.ScheduledTasks = qos.TotalWork;
                    }
                }
                if (task.Status == TaskStatus.Completed)
                {
                   
                    // update the time taken for each processing
                    TimeSpan executionTime = task.CompletionTime.Subtract(task.ScheduleTime);
                    
                    // This is an incremental mean. For example, an average of 10s over 4 tasks and
                    // a new task of 20s gives (40+20)/5 = 12s.
                    long newAvg = (qos.AverageTaskExecutionTime.Ticks * qos
                            .WorkCompleted + executionTime.Ticks) / (qos
                            .WorkCompleted + 1);
                    qos.AverageTaskExecutionTime = new TimeSpan(newAvg);
                    
                    qos.WorkCompleted++;
                    if (qos.WorkCompleted > qos.TotalWork)
                    {
                        qos.WorkCompleted = qos.TotalWork;
                    }
                }
                
                // Cost is charged for every finished state, including failed and aborted runs, at
                // cost per hour times hours run.
                if (task.Status != TaskStatus.Queued 
                    && task.Status != TaskStatus.Scheduled)
                {
                    Resource worker = this.GetResourceByID(task.AllocatedResource);
                    if (worker != null)
                    {
                        double cost = worker.CostPerHour * task.CompletionTime.Subtract(task.ScheduleTime).TotalHours;
                        qos.BudgetSpent += cost;
                    }
                }

                // If the application has been completed then we will
                // cache the updated state of the application information
                if (qos.WorkCompleted == qos.TotalWork)
                {
                    ApplicationStore.UpdateQoS(task.ApplicationId, qos);
                    applicationQoS.Remove(task.ApplicationId);
                }
                else
                {
                    applicationQoS[task.ApplicationId] = qos;
                }
            }
        }
        #region Context Helper
        private void DoCheckApplication()
        {
            while (bRunning)
            {
                try
                {
                    if (this.ApplicationStore != null)
                    {
                        // Ids are copied under the lock so that the store can be queried without
                        // holding synchLock.
                        List<string> appIds = new List<string>();
                        lock (synchLock)
                        {
                            foreach (string appId in privateResources.Keys)
                            {
                                appIds.Add(appId);
                            }
                        }

                        List<string> removeResources = new List<string>();
                        foreach (string applicationId in appIds)
                        {
                            Valdero.Entity.ApplicationState state = ApplicationStore.GetApplicationState(applicationId);
                            if (state == Valdero.Entity.ApplicationState.Completed)
                            {
                                lock (synchLock)
                                {
                                    // The entry may already be gone if a failed provisioning
                                    // response removed it after the ids were copied. The resulting
                                    // exception is swallowed by the catch below.
                                    foreach (Resource r in this.privateResources[applicationId])
                                    {
                                        if (!removeResources.Contains(r.Id))
                                        {
                                            removeResources.Add(r.Id);
                                        }
                                    }

                                    this.privateResources.Remove(applicationId);
                                    this.provisionedResources.Remove(applicationId);
                                }
                            }
                        }
                        if (removeResources.Count > 0)
                        {
                            // Completed applications have their private resources released in one
                            // batch, outside the lock.
                            FireReleaseResources(removeResources);
                        }
                    }
                }
                catch (Exception)
                {
                }
                try
                {
                    Thread.Sleep(this.ApplicationCheckerTimeOut);
                }
                catch (ThreadInterruptedException ex)
                {
                    // An interrupt always ends the thread, even if Stop did not cause it.
                    bRunning = false;
                }
            }
        }
        #endregion
    }
}
