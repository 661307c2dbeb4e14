/*
 * Receives work unit submissions, status updates, queries, aborts and quarantine requests through
 * HandleMessageForScheduler, keeps work units and per-node counters in ApplicationStore, and feeds
 * queued units to a scheduling algorithm as tasks. The algorithm runs on its own thread, started
 * in DoStart. When it pairs a task with a resource it raises TaskAssigned; TaskAssignedCallback
 * then checks software and group permissions, and Dispatch sends the unit to an executor node on a
 * new thread. Status reports from executors move units through RemoteOutput, Complete, Finished or
 * Failed, update node counters and can quarantine a node after repeated runtime errors. Membership
 * events add resources, or fail and requeue the Assigned units of a node that reconnects or
 * disconnects, and several store updates are made under synchLock.
 */
using System;
using System.Collections.Generic;
using Valdero.Entity;
using Valdero.Runtime;
using Valdero.Scheduling.Event;
using Valdero.Scheduling.Utils;
using Valdero.Scheduling.Entity;
using Valdero.Scheduling.Runtime;
using Valdero.Scheduling.Algorithms.Independent;
using System.Collections;
using System.Threading;
using Valdero.Entity.Permission;
using Valdero.Monitoring;
using Valdero.Security.Permission;
using Valdero.Provisioning;
using Valdero.Reservation;
using Valdero.Data.Entity;
using Valdero.Runtime.Common;
using Valdero.Security;


namespace Valdero.Scheduling.Service
{
    /// <summary>
    /// Independent Scheduler Service
    /// </summary>
    /// <remarks>
    /// This scheduler service will process all the Independent Bag of Tasks.
    /// </remarks>
    public class IndependentSchedulingService : SchedulerService, IMonitorable
    {
        #region Variables

        /// <summary>
        /// Resources registered with the algorithm, filled by LoadResources at start and by
        /// ReceiveMembershipEvent afterwards; IsNewNode scans it to tell a first connection from a
        /// reconnection. Entries are added here and never removed.
        /// </summary>
        private List<Resource> resources = new List<Resource>();
        private IDictionary<string, List<NodeReservation>> tempReservations = new Dictionary<string, List<NodeReservation>>();
        /// <summary>
        /// Backing field of IsMonitorable; when true, HandleWorkUnitUpdate sends scheduling
        /// statistics for units that end in Failed, Finished or Done.
        /// </summary>
        private bool bMonitorable = false;
        /// <summary>
        /// Thread running SchedulerAlgorithm.Start; set in DoStart and cleared in DoStop.
        /// </summary>
        private Thread schedulerThread = null;
        /// <summary>
        /// Reservation client cached by the Client property after its first successful lookup.
        /// </summary>
        private IReservationClient client = null;

        #endregion

        #region Public Properties

        /// <summary>
        /// Defaults to false, so no monitoring data is sent until a caller turns it on.
        /// </summary>
        public bool IsMonitorable
        {
            get
            {
                return bMonitorable;
            }
            set
            {
                bMonitorable = value;
            }
        }

        /// <summary>
        /// Lazily builds a reservation client for the first node that the MembershipCatalogue lists
        /// under the ReservationService service. When no such node exists it returns null without
        /// caching anything, so the lookup is repeated on the next access; once a client is built
        /// it is kept for the life of the service.
        /// </summary>
        private IReservationClient Client
        {
            get
            {
                if (client == null)
                {
                    //first lookup for a valid reservation service
                    MembershipCatalogue members = (MembershipCatalogue)Container.GetService("MembershipCatalogue");
                    IList<NodeInfo> reservationServices = members.FindMembers(new string[] { "ReservationService" });
                    // With no reservation service the getter returns null; Dispatch reads it
                    // inside a try, so the resulting exception just leaves the work unit without
                    // reservations.
                    if (reservationServices.Count == 0) return null;
                    Valdero.Entity.Configuration connectionConfiguration = new Valdero.Entity.Configuration();
                    // Only the first listed reservation node is used; its address goes into
                    // SchedulerUri of the configuration passed to ReservationClient.GetClient.
                    connectionConfiguration.SchedulerUri = new Uri(reservationServices[0].Uri);
                    IReservationClient reservationClient = ReservationClient.GetClient(connectionConfiguration);

                    client = reservationClient;
                }

                return client;
            }
        }

        #endregion

        #region SchedulerService Overrides


        /// <summary>
        /// Start the Independent scheduler service
        /// </summary>
        /// <returns>true if the start method succeeds</returns>
        protected override bool DoStart()
        {
            // Start stops at once when no handler is set, because the handler supplies the
            // executor and scheduler service names and the unit conversions used throughout this
            // service.
            if (this.SchedulingHandler == null)
            {
                throw new InvalidProgramException("Independent Scheduling service must have a valid scheduling handler.");
            }

            // Shares this service's store with the handler before any work unit passes through it.
            this.SchedulingHandler.ApplicationStore = this.ApplicationStore;
            // The algorithm must be chosen before RegisterResources and the thread start below,
            // both of which call into SchedulerAlgorithm.
            SelectSchedulingAlgorithm();
            // Loads the connected executor nodes and subscribes to membership events, so nodes
            // joining later reach ReceiveMembershipEvent.
            RegisterResources();


            //start the scheduler algorithm
            schedulerThread = new Thread(SchedulerAlgorithm.Start);
            schedulerThread.Name = this.GetType().Name;
            // The algorithm's Start runs on this dedicated thread named after the service type;
            // DoStop ends it by calling Stop and then aborting the thread if it is still alive.
            schedulerThread.Start();
            // When this node becomes the active master, queued units saved in the store are handed
            // back to the algorithm; becoming passive calls FlushWorkUnits, which does nothing.
            Container.OnActiveMaster += this.RestoreQueuedWorkUnits;
            Container.OnPassiveMaster += this.FlushWorkUnits;
            logger.Info("{0} Service with {1} handler has been started.", this.GetType().Name,
                this.SchedulingHandler.GetType().Name);

            return true;
        }

        /// <summary>
        /// Stop the Indenpendent scheduler service
        /// </summary>
        /// <returns>true, this method never fails</returns>
        protected override bool DoStop()
        {
            // Nothing is stopped when the service was never started, since schedulerThread is only
            // set in DoStart.
            if (schedulerThread != null)
            {
                if (SchedulerAlgorithm != null)
                {
                    // Stop is requested first so the algorithm can leave its loop; Abort is used
                    // only if the thread is still running right after that.
                    SchedulerAlgorithm.Stop();
                }
                if (schedulerThread.IsAlive)
                {
                    schedulerThread.Abort();
                }

                schedulerThread = null;
            }
            logger.Info("{0} Service with {1} handler has been stopped.", this.GetType().Name,
                this.SchedulingHandler.GetType().Name);
            return true;
        }


        /// <summary>
        /// Handler for the switch to active master. Reads every queued unit from the store and adds
        /// a task for each unit the handler accepts, leaving units of other types alone. Unlike
        /// QueueWorkUnit it does not reset the state or QueuedTime, so the stored queue times are
        /// kept.
        /// </summary>
        public void RestoreQueuedWorkUnits(object sender, EventArgs e)
        {
            IList<WorkUnit> units = ApplicationStore.GetQueuedWorkUnits();
            if (units != null)
            {
                foreach (WorkUnit unit in units)
                {
                    //only put in the right scheduler
                    if (this.SchedulingHandler.IsTypeCompatible(unit))
                    {
                        SchedulerAlgorithm.AddTasks(ToSchedulingTask(unit));
                    }
                }
            }
            else
            {
                logger.Debug("No queued work units found to restore.");
            }
        }

        /// <summary>
        /// Passive-master handler with an empty body: giving up the master role leaves the store
        /// and the algorithm's queue unchanged.
        /// </summary>
        private void FlushWorkUnits(object sender, EventArgs e)
        {
            //nothing to do here!
        }

        /// <summary>
        /// Sets or clears the quarantine flag on each listed node's dynamic info and tells the
        /// algorithm. Ids with no dynamic info are skipped, and so is the id of the node this
        /// service runs on, compared ignoring case. Quarantining raises a disconnect for the node.
        /// Lifting it raises a reconnect only when NodeStore shows the node as connected, so a node
        /// that went offline in the meantime stays out of scheduling. A null array changes nothing.
        /// </summary>
        private void QuaratineNodes(string[] ids, bool quarantine)
        {
            logger.Debug("Enter QuarantineNodes." + Thread.CurrentThread.Name);

            if (ids != null)
            {
                for (int i = 0; i < ids.Length; i++)
                {
                    string nodeId = ids[i];

                    // This updates quarantine value of dynamic node object in the store.
                    DynamicNodeInfo dnInfo = ApplicationStore.GetDynamicNodeInfo(nodeId);

                    if (dnInfo != null && !nodeId.Equals(Container.NodeInfo.Id, StringComparison.InvariantCultureIgnoreCase))
                    {
                        dnInfo.Quarantine = quarantine;
                        ApplicationStore.UpdateDynamicNodeInfo(dnInfo);

                        if (quarantine)
                        {
                            FireResourceDisconnected(nodeId);
                        }
                        else
                        {
                            NodeInfo node = NodeStore.GetMemberById(nodeId);
                            if (node != null && node.Connected)
                            {
                                FireResourceReConnected(nodeId);
                            }
                        }
                    }
                }
            }
            logger.Debug("Exit QuarantineNodes." + Thread.CurrentThread.Name);
        }

        /// <summary>
        /// Register the nodes with resource scheduler.
        /// </summary>
        private void RegisterResources()
        {
            // Without a node store nothing is loaded or subscribed, so the algorithm starts with
            // no resources and never hears of membership changes.
            if (NodeStore != null)
            {
                LoadResources();

                //register in the scheduler
                if (resources.Count > 0)
                {
                    // All loaded resources reach the algorithm in one call; an empty list is not
                    // passed at all.
                    SchedulerAlgorithm.AddResources(resources.ToArray());
                }

                RegisterEventSink();
            }
        }

        /// <summary>
        /// Registers this service as a node store listener, which routes membership changes to
        /// ReceiveMembershipEvent; it is virtual so a subclass can subscribe differently.
        /// </summary>
        protected virtual void RegisterEventSink()
        {
            NodeStore.RegisterEventSink(this);
        }

        /// <summary>
        /// Select the Scheduling algorithm
        /// </summary>
        private void SelectSchedulingAlgorithm()
        {
            // A default FIFO algorithm is created only when none was configured.
            if (SchedulerAlgorithm == null)
            {
                logger.Info("User did not choose a scheduling algorithm, use the default FIFO algorithm instead...");
                SchedulerAlgorithm = new FIFOSchedulingAlgorithm();
            }

            //add the task assigned event handler to it
            TaskAssigned += new EventHandler<SchedulingEventArgs>(TaskAssignedCallback);
            // Provision requests are later sent from a thread pool thread, and release requests
            // are sent directly to this node's own address.
            ResourceProvisionRequested += new EventHandler<ProvisionResourcesArgs>(ResourceProvisionRequestedCallback);
            ResourceReleaseRequested += new EventHandler<ReleaseResourcesArgs>(ResourceReleaseRequestedCallback);
        }

        /// <summary>
        /// Checks whether the node is registered or not.
        /// </summary>
        /// <param name="nodeId">Consider a node. </param>
        /// <returns>True if not registered, false otherwise.</returns>
        private Boolean IsNewNode(string nodeId)
        {
            // Linear scan of the registered resources using a case-sensitive id comparison; an
            // empty list gives true, so the first event for any node registers it.
            bool isNew = true;
            foreach (Resource curResource in resources)
            {
                if (curResource.Id.Equals(nodeId))
                {
                    isNew = false;
                    break;
                }
            }
            return isNew;
        }

        /// <summary>
        /// Load the existing resources from node pool
        /// </summary>
        private void LoadResources()
        {
            try
            {
                // Only nodes offering the handler's executor service are considered, and of those
                // only the connected ones become resources.
                string[] services = { SchedulingHandler.ExecutorServiceName };
                IList<NodeInfo> exeNodes = NodeStore.FindMembers(services);

                if (exeNodes.Count > 0)
                {
                    foreach (NodeInfo node in exeNodes)
                    {
                        if (node.Connected)
                        {
                            Resource resource = SchedulingHelper.CreateResource(node);
                            // Each resource's groups are logged one per line for diagnosis before
                            // the resource is kept for RegisterResources.
                            logger.Debug("====> Number of groups from resource {0}: {1}", resource.Id, resource.Groups.Length);
                            for (int i = 0; i < resource.Groups.Length; i++)
                            {
                                logger.Debug("====> Groups from resource {0}: {1}", resource.Id, resource.Groups[i]);
                            }
                            resources.Add(resource);
                        }

                    }
                }
            }
            catch (Exception e)
            {
                // Any failure is logged and swallowed: resources added before the failure stay in
                // the list, and start continues.
                logger.Warn("Failed to load existing resources!", e);
            }
        }

        /// <summary>
        /// Creates the submit message.
        /// </summary>
        /// <param name="workUnits">Work units.</param>
        /// <returns>returns the created submit message.</returns>
        private WorkUnitSubmitMessage CreateSubmitMessage(IList<WorkUnit> workUnits)
        {
            // Builds one submission message for all units, taking the application, credentials and
            // storage server from the first unit's application. Returns null if that application
            // is not in the store; Dispatch then sends nothing and leaves the units as they were.
            // Dispatch only calls it with at least one unit; an empty list would give a message
            // with no entries and a null token.
            int k = DebugUtil.Track();
            ApplicationData app = null;
            byte[] securityToken = null;

            List<WorkUnitSubmissionInfo> workUnitInfos = new List<WorkUnitSubmissionInfo>();
            String storageServer = null;

            foreach (WorkUnit unit in workUnits)
            {
                // The application is looked up once and later units reuse it, since all units of
                // one dispatch are taken to share that application.
                if (app == null)
                {
                    DebugUtil.Debug(k, "AppId: " + unit.ApplicationId, k);
                    app = ApplicationStore.GetApplication(unit.ApplicationId);
                    if (app != null && app.UseFileTransfer)
                    {
                        // storageServer stays null when the application does not use file
                        // transfer.
                        storageServer = app.MainStorageServer.Uri;
                    }
                    else if (app == null)
                    {
                        logger.Error("AppData (AppId: " + unit.ApplicationId + ") Not Found!", null);
                        return null;
                    }
                }
                WorkUnitSubmissionInfo info = SchedulingHandler.ToSubmissionInfo(unit);
                // Every entry carries the application's metadata, whichever unit it came from.
                info.Metadata = app.Metadata;

                workUnitInfos.Add(info);

                //all work units are coming from the application
                if (securityToken == null)
                {
                    securityToken = app.UserCredential;
                }

                if (app.UseFileTransfer)
                {
                    DebugUtil.Debug(k, "WU:" + unit.Id + " - Checking Shared Files.");
                    bool hasSharedFiles = ApplicationStore.ContainsFiles(unit.ApplicationId, FileDataType.Shared);
                    //this data will require twilight to retrieve the shared data
                    info.RequireShareFiles = hasSharedFiles;
                    // The storage server is attached when the unit has any input or output files
                    // or the application has shared files; for example, a unit with no files of
                    // its own still gets it if shared files exist. The single | always evaluates
                    // both sides.
                    if ((unit.InputFiles.Count > 0 || unit.OutputFiles.Count > 0) | hasSharedFiles)
                    {
                        info.StorageServerUri = storageServer;
                    }
                }
            }
            // The handler's scheduler and executor service names identify the sending and
            // receiving services of the message.
            WorkUnitSubmitMessage msg =
                new WorkUnitSubmitMessage(SchedulingHandler.SchedulerServiceName, SchedulingHandler.ExecutorServiceName,
                workUnitInfos.ToArray());

            // set the message's security credentials
            // NOTE: we use the credentials from all application
            // because all work units comes from one application
            msg.SecurityToken = securityToken;
            DebugUtil.Debug(k, "Completed - WUs: " + workUnits.Count);
            return msg;
        }

        /// <summary>
        /// Saves the work units.
        /// </summary>
        /// <param name="node">Node.</param>
        /// <param name="workUnits">Work units.</param>
        /// <param name="state">State.</param>
        private void SaveWorkUnits(NodeInfo node, IList<WorkUnit> workUnits, WorkUnitState state)
        {
            // Marks the units as belonging to the node with the given state and updates the node's
            // counters. A missing dynamic info record is first created with zero counters.
            // Assigned adds the unit count to the active counter and Queued adds it to the queued
            // counter; any other state changes no counter. For example, active 2 plus three
            // assigned units gives 5. A quarantined node's counters are left alone, though its
            // units are still updated.
            int l = DebugUtil.EnterLock();

            DynamicNodeInfo dnInfo = ApplicationStore.GetDynamicNodeInfo(node.Id);

            long actived = 0;
            long queued = 0;
            long finished = 0;
            long failed = 0;

            if (dnInfo != null)
            {
                actived = dnInfo.ActiveWorkUnits;
                queued = dnInfo.QueuedWorkUnits;
                finished = dnInfo.FinishedWorkUnits;
                failed = dnInfo.FailedWorkUnits;
            }
            else
            {
                dnInfo = new DynamicNodeInfo(node.Id, node.Name, actived, queued, finished, failed);
                ApplicationStore.AddDynamicNodeInfo(dnInfo);
            }

            // Each unit is written back to the store whether or not the node is quarantined.
            foreach (WorkUnit unit in workUnits)
            {
                //update the workunit states
                unit.NodeId = node.Id;
                unit.State = state;
                ApplicationStore.UpdateWorkUnit(unit);
            }

            if (!dnInfo.Quarantine)
            {
                // A new DynamicNodeInfo replaces the record instead of the fetched one being
                // changed; finished and failed counts are carried over unchanged.
                DynamicNodeInfo newDnInfo = null;
                switch (state)
                {
                    case WorkUnitState.Assigned:
                        newDnInfo = new DynamicNodeInfo(node.Id, node.Name, actived + workUnits.Count, queued, finished,
                            failed);
                        break;
                    case WorkUnitState.Queued:
                        newDnInfo = new DynamicNodeInfo(node.Id, node.Name, actived, queued + workUnits.Count, finished,
                            failed);
                        break;
                }
                if (newDnInfo != null)
                {
                    ApplicationStore.UpdateDynamicNodeInfo(newDnInfo);
                }
            }
            else
            {
                logger.Warn("Updating an invalid node statistics because it has been quarantined.");
            }

            DebugUtil.ExitLock(l);
        }

        /// <summary>
        /// Dispatch the workunits
        /// </summary>
        /// <param name="param">callback parameters</param>
        private void Dispatch(object param)
        {
            // Runs on its own thread, started by TaskAssignedCallback with an object array of node
            // and work units; any other argument shape is ignored. The units are stored as
            // Assigned to the node before sending. On any exception they are saved back as Queued,
            // which adds to the node's queued counter, and each one is reported failed to the
            // algorithm; communication failures also report the node as disconnected.
            int t = DebugUtil.Track();
            DebugUtil.Debug(t, "Started!");
            object[] args = (object[])param;
            if (args != null && args.Length == 2)
            {
                DebugUtil.Debug(t, "Param not null!");
                NodeInfo node = (NodeInfo)args[0];
                IList<WorkUnit> workUnits = (IList<WorkUnit>)args[1];

                try
                {
                    if (workUnits.Count > 0)
                    {
                        DebugUtil.Debug(t, "Dispatching " + workUnits.Count + "WUs..");
                        WorkUnitSubmitMessage message = CreateSubmitMessage(workUnits);
                        if (message != null)
                        {
                            // The sender is this node's address and the receiver is the assigned
                            // node's address.
                            string senderUri = Container.NodeInfo.Uri;
                            string receiverUri = node.Uri.ToString();
                            DebugUtil.Debug(t, "Dispatching {0} WUs to node {1} ",
                                workUnits.Count, node.Host);
                            foreach (WorkUnit unit in workUnits)
                            {
                                // Schedule time is set before SaveWorkUnits so the stored units
                                // carry it; MonitorData later uses it to split queue time from
                                // execution time.
                                unit.ScheduleTime = DateTime.Now;
                            }
                            // Because of this save, the active counter already includes these
                            // units while the message is in flight; the reject branch below lowers
                            // it again per unit.
                            SaveWorkUnits(node, workUnits, WorkUnitState.Assigned);

                            Message output = MessageDispatcher.SendMessage(senderUri, receiverUri, message);
                            Type responseType = output.GetType();
                            // Response types are compared exactly, so only ErrorMessage itself
                            // counts as an error; its cause is rethrown into the catch blocks
                            // below.
                            if (responseType.Equals(typeof(ErrorMessage)))
                            {
                                ErrorMessage error = (ErrorMessage)output;
                                throw error.Cause;
                            }
                            else if (responseType.Equals(typeof(EmptyMessage)))
                            {
                                //do nothing
                            }
                            else if (output is JobRejectMessage)
                            {
                                    // The executor refused the job. For each unit, a reservation
                                    // id makes it a candidate for rescheduling; a unit without one
                                    // is failed at once.
                                    JobRejectMessage jobRejectMessage = (JobRejectMessage)output;
                                    logger.Info("Judging whether a task is re-schedulable");

                                    foreach (WorkUnit requestedWorkunit in workUnits)
                                    {
                                        bool isRescheduable = false;

                                        if (requestedWorkunit.ReservationId != null)
                                        {
                                            IList<NodeReservation> nodeReservations = null;
                                            try
                                            {
                                                // Lookup failures, including a null Client when no
                                                // reservation service exists, are swallowed and
                                                // leave nodeReservations null, which makes the unit
                                                // fail below.
                                                nodeReservations = Client.GetReservations(requestedWorkunit.ReservationId);
                                            }
                                            catch (Exception)
                                            {
                                                //do nothing
                                            }

                                            if (nodeReservations != null)
                                            {
                                                // Finds the earliest start and latest end over all
                                                // slots of the reservation. For example, slots 10:00
                                                // to 11:00 and 11:30 to 12:00 give 10:00 to 12:00,
                                                // so a rejection at 11:15 still counts as inside the
                                                // window even though it falls between slots. An
                                                // empty list keeps MaxValue and MinValue, which no
                                                // current time lies between, so the unit fails.
                                                DateTime minStartime = DateTime.MaxValue;
                                                DateTime maxEndTime = DateTime.MinValue;
                                                foreach (NodeReservation nodeReservation in nodeReservations)
                                                {
                                                    if (nodeReservation.Slot.StartTime <= minStartime)
                                                    {
                                                        minStartime = nodeReservation.Slot.StartTime;
                                                    }

                                                    if (nodeReservation.Slot.EndTime >= maxEndTime)
                                                    {
                                                        maxEndTime = nodeReservation.Slot.EndTime;
                                                    }
                                                }

                                                DateTime currentDateTime = DateTime.Now;
                                                if (minStartime <= currentDateTime && maxEndTime >= currentDateTime)
                                                {
                                                    isRescheduable = true;
                                                }
                                            }

                                            if (isRescheduable)
                                            {
                                                // A reschedulable unit only gives back one active
                                                // slot, clamped at zero, is marked ReSchedulable and
                                                // is requeued in the algorithm; TaskAssignedCallback
                                                // accepts that state for dispatch.
                                                DynamicNodeInfo node_dnInfo = ApplicationStore.GetDynamicNodeInfo(node.Id);
                                                node_dnInfo.ActiveWorkUnits = node_dnInfo.ActiveWorkUnits <= 0 ? 0 : node_dnInfo.ActiveWorkUnits - 1;
                                                ApplicationStore.UpdateDynamicNodeInfo(node_dnInfo);

                                                logger.Debug("Rescheduling work unit {0} ", requestedWorkunit.Id);
                                                requestedWorkunit.State = WorkUnitState.ReSchedulable;
                                                ApplicationStore.UpdateWorkUnitState(requestedWorkunit.Id, requestedWorkunit.State);
                                                FireTaskRequeued(node.Id, requestedWorkunit.Id);
                                            }
                                            else
                                            {
                                                // A unit outside its reservation window is counted
                                                // as failed, its active and queued counters are each
                                                // lowered by one with a floor of zero, and it is
                                                // marked Done.
                                                DynamicNodeInfo node_dnInfo = ApplicationStore.GetDynamicNodeInfo(node.Id);

                                                node_dnInfo.ActiveWorkUnits = node_dnInfo.ActiveWorkUnits <= 0 ? 0 : node_dnInfo.ActiveWorkUnits - 1;
                                                node_dnInfo.FailedWorkUnits++;
                                                node_dnInfo.QueuedWorkUnits = node_dnInfo.QueuedWorkUnits <= 0 ? 0 : node_dnInfo.QueuedWorkUnits - 1;
                                                ApplicationStore.UpdateDynamicNodeInfo(node_dnInfo);

                                                ApplicationStore.UpdateWorkUnitState(requestedWorkunit.Id, WorkUnitState.Done);
                                                logger.Info("Task not reserved, simply failed");
                                                FireTaskFailed(node.Id, requestedWorkunit.Id);
                                            }
                                        }
                                        else
                                        {
                                            // The same failure handling applies to rejected units
                                            // that have no reservation id.
                                            DynamicNodeInfo node_dnInfo = ApplicationStore.GetDynamicNodeInfo(node.Id);

                                            node_dnInfo.ActiveWorkUnits = node_dnInfo.ActiveWorkUnits <= 0 ? 0 : node_dnInfo.ActiveWorkUnits - 1;
                                            node_dnInfo.FailedWorkUnits++;
                                            node_dnInfo.QueuedWorkUnits = node_dnInfo.QueuedWorkUnits <= 0 ? 0 : node_dnInfo.QueuedWorkUnits - 1;
                                            ApplicationStore.UpdateDynamicNodeInfo(node_dnInfo);

                                            ApplicationStore.UpdateWorkUnitState(requestedWorkunit.Id, WorkUnitState.Done);
                                            logger.Info("Task not reserved, simply failed");
                                            FireTaskFailed(node.Id, requestedWorkunit.Id);
                                        }
                                    }
                            }
                            else
                            {
                                // Reached for any response other than an error, an empty message
                                // or a job rejection; the units stay Assigned.
                                logger.Warn("IndependentSchedulingService: Application not found, aborted?");
                            }
                        }
                    }
                }
                catch (CommunicationException x)
                {
                    //save the result
                    logger.Info("Failed to submit {0} tasks to node {1} because of {2}",
                        workUnits.Count, node.Name, x.Message);
                    // The units go back to Queued in the store and the algorithm is told that each
                    // task failed; only this communication case also reports the node as
                    // disconnected.
                    SaveWorkUnits(node, workUnits, WorkUnitState.Queued);
                    foreach (WorkUnit unit in workUnits)
                    {
                        FireTaskFailed(node.Id, unit.Id);
                    }
                    FireResourceDisconnected(node.Id);
                }

                catch (FrameworkException x)
                {
                    //save the result
                    logger.Info("Failed to submit {0} tasks to node {1} because of {2}",
                        workUnits.Count, node.Name, x.Message);
                    SaveWorkUnits(node, workUnits, WorkUnitState.Queued);
                    foreach (WorkUnit unit in workUnits)
                    {
                        FireTaskFailed(node.Id, unit.Id);
                    }
                }
                catch (Exception x)
                {
                    //save the result

                    logger.Info("Failed to submit {0} tasks to node {1} because of {2}",
                        workUnits.Count, node.Name, x.Message);
                    SaveWorkUnits(node, workUnits, WorkUnitState.Queued);
                    foreach (WorkUnit unit in workUnits)
                    {
                        FireTaskFailed(node.Id, unit.Id);
                    }
                }
            }
        }


        /// <summary>
        /// Called when a known node reconnects or disconnects, for every unit the store still shows
        /// as Assigned to that node. An application found Aborted is recorded in appIDList, so its
        /// later units skip the state lookup, and none of its units is touched. For units of any
        /// other application, the algorithm is told the task failed, and only when that call
        /// returns true is the unit set back to Queued. isAborted ends true exactly for the units
        /// that are failed and requeued.
        /// </summary>
        private void HandleWorkUnitsOnResource(string nodeId)
        {
            logger.Debug("Enter HandleWorkUnitsOnResources." + Thread.CurrentThread.Name);

            List<string> appIDList = new List<string>();

            IList<WorkUnit> workUnitsOnnode = ApplicationStore.GetWorkUnitsOnNode(nodeId, WorkUnitState.Assigned);

            foreach (WorkUnit workUnitOnnode in workUnitsOnnode)
            {
                bool isAborted = !appIDList.Contains(workUnitOnnode.ApplicationId);

                // The id of an aborted application is recorded with its first unit, so its later
                // units are skipped without asking for its state again.
                if (isAborted)
                {
                    ApplicationState appState = GetApplicationStateFromCache(workUnitOnnode.ApplicationId);

                    //all units in the application is in aborted state
                    if (appState == ApplicationState.Aborted)
                    {
                        appIDList.Add(workUnitOnnode.ApplicationId);
                        isAborted = false;

                    }
                }
                if (isAborted)
                {
                    // Fail first, then requeue: when FireTaskFailed returns false, the store keeps
                    // the unit as Assigned.
                    bool isFleateSucceeded = FireTaskFailed(workUnitOnnode.NodeId, workUnitOnnode.Id);

                    if (isFleateSucceeded)
                    {
                        lock (synchLock)
                        {
                            int l = DebugUtil.EnterLock();
                            // Another thread can take action on removed work unit between query and update call.
                            workUnitOnnode.State = WorkUnitState.Queued;
                            ApplicationStore.UpdateWorkUnitState(workUnitOnnode.Id, WorkUnitState.Queued);
                            DebugUtil.ExitLock(l);
                        }

                    }

                }
            }
        }

        /// <summary>
        /// Builds the algorithm's task from a work unit, copying id, application, preemption flag,
        /// priority and maximum run time, and taking groups from the application's stored user
        /// credentials, which are deserialized on every call. It is virtual so a subclass can fill
        /// in more of the task.
        /// </summary>
        protected virtual Task ToSchedulingTask(WorkUnit workUnit)
        {
            logger.Info("IndependentSchedullingService:ToSchedulingTask:" + workUnit.Id);

            Task task = new Task(workUnit.Id);
            task.ApplicationId = workUnit.ApplicationId;
            task.Preemptable = workUnit.Preemptable;
            task.Priority = workUnit.Priority;
            task.MaximumExecutionTime = workUnit.MaximumExecutionTime;

            byte[] serializedSecurityToken = ApplicationStore.GetUserCredentials(workUnit.ApplicationId);
            UserCredentials user_credentials = (UserCredentials)IOUtil.Deserialize(serializedSecurityToken);
            String[] groups = new String[user_credentials.Groups.Count];
            int index = 0;
            foreach (String group in user_credentials.Groups)

            {

                // Copies at most as many groups as were counted when the array was sized; with
                // zero groups the loop body never runs and the task gets an empty array.
                groups[index++] = group;
                if (index == groups.Length)
                {
                    break;
                }
            }
            task.Groups = groups;

            return task;
        }

        /// <summary>
        /// Sends an abort for a unit to its assigned node on a new thread, so the caller does not
        /// wait on the network. The Assigned test is made before the thread starts because
        /// AbortWorkUnit changes the unit's state right after this call. Units in any other state
        /// get no message. The thread is not tracked and its send result is ignored.
        /// </summary>
        private void KillWorkUnit(WorkUnit workUnit, byte[] securityToken)
        {
            bool assigned = workUnit.State == WorkUnitState.Assigned;
            new Thread(
                delegate()
                {
                    if (assigned)
                    {
                        NodeInfo assignee = NodeStore.GetMemberById(workUnit.NodeId);
                        WorkUnitAbortMessage message =
                            new WorkUnitAbortMessage(SchedulingHandler.SchedulerServiceName,
                            SchedulingHandler.ExecutorServiceName, workUnit.ApplicationId, workUnit.Id);
                        message.SecurityToken = securityToken;
                        string sender = Container.NodeInfo.Uri;
                        string receiver = assignee.Uri.ToString();
                        MessageDispatcher.SendMessage(sender, receiver, message);
                    }
                }).Start();
        }

        /// <summary>
        /// Kills the unit chosen for preemption and tells the algorithm the task failed, passing
        /// true as the third argument; a null or empty id does nothing.
        /// </summary>
        private void PreemptTask(String taskId)
        {
            if (!String.IsNullOrEmpty(taskId))
            {
                WorkUnit currentWorkUnit = ApplicationStore.GetWorkUnit(taskId);

                byte[] serializedSecurityToken = ApplicationStore.GetUserCredentials(currentWorkUnit.ApplicationId);
                KillWorkUnit(currentWorkUnit, serializedSecurityToken);
                FireTaskFailed(currentWorkUnit.NodeId, taskId, true);
            }
        }

        #region Security Checks

        /// <summary>
        /// Throws PermissionViolationException when the application has a software requirement and
        /// none of the node's software names occurs in it, compared ignoring case. The test is
        /// substring containment: a requirement of "solver-runtime" is met by a node with software
        /// named "solver". A null or empty requirement passes every node.
        /// </summary>
        private void CheckSoftwareRequirement(NodeInfo node, string applicationId)
        {
            String swRequirement = GetRequirement(applicationId);

            if (!String.IsNullOrEmpty(swRequirement))
            {
                bool matchFound = false;
                foreach (Software node_sw in node.SoftwareAppliances)
                {
                    if (swRequirement.ToLower().Contains(node_sw.Name.ToLower()))
                    {
                        matchFound = true;
                        break;
                    }
                }

                if (!matchFound)
                {
                    throw new Valdero.Security.Permission.PermissionViolationException("Required Software is not installed.");
                }
            }
        }
        /// <summary>
        /// Group access permission checking 
        /// </summary>
        /// <param name="node"></param>
        /// <param name="applicationId"></param>
        private void CheckGroupAccessPermission(NodeInfo node, String applicationId)
        {

            // Group permissions are checked only when the authorisation provider requires it. The
            // user's groups from the stored credentials are sent to the SecurityService through
            // its HandleMessage call, and the returned permission chain is applied to the node for
            // GroupResourceAccessPermission. TaskAssignedCallback treats any exception from here
            // as a refusal of the node.
            if (Container.AuthorisationProvider.IsPermissionRequired())
            {
                byte[] serializedSecurityToken = ApplicationStore.GetUserCredentials(applicationId);
                UserCredentials user_credentials = IOUtil.Deserialize(serializedSecurityToken) as UserCredentials;

                QueryGroupPermissionsMessage message = new QueryGroupPermissionsMessage(user_credentials.Groups);
                message.SecurityToken = serializedSecurityToken;

                IService securityService = Container.GetService("SecurityService");
                if (securityService != null)
                {
                    Message output = securityService.HandleMessage(message);
                    if (output is QueryGroupPermissionsResponseMessage)
                    {
                        PermissionChain permissionChain = (output as QueryGroupPermissionsResponseMessage).PermissionChain;
                        permissionChain.Apply(node, typeof(GroupResourceAccessPermission));
                    }
                }

            }
        }
        #endregion

        #region Reservation

        /// <summary>
        /// True when any reservation in the list names the node's URI; an empty list gives false.
        /// </summary>
        private bool IsReservedNode(NodeInfo node, IList<NodeReservation> list)
        {
            bool isReservedNode = false;
            foreach (NodeReservation reservation in list)
            {
                if (reservation.NodeUri == node.Uri)
                {
                    isReservedNode = true;
                    break;
                }
            }

            return isReservedNode;
        }

        /// <summary>
        /// For each unit with a reservation id, asks the reservation service which nodes are
        /// reserved and fails the unit if the given node is not among them; with no reservation
        /// service, every reserved unit fails. A reply of another type keeps the unit. Failed units
        /// are removed from the list in place, marked ForwardFailed and reported failed; units
        /// without a reservation id are kept. Returns the reservation service node, or null.
        /// </summary>
        private NodeInfo CheckReservation(NodeInfo node, IList<WorkUnit> workUnits)
        {
            NodeInfo reservedNode = GetService("ReservationService");
            List<WorkUnit> removedWorkUnits = new List<WorkUnit>();

            for (int i = 0; i < workUnits.Count; ++i)
            {
                WorkUnit workUnit = workUnits[i];
                if (!String.IsNullOrEmpty(workUnit.ReservationId))
                {
                    bool bNonReservedNode = false;
                    if (reservedNode != null)
                    {
                        // This is a work unit which should run on a reserved node
                        string senderUri = SchedulingHandler.SchedulerServiceName;
                        ReservationResultQueryMessage message =
                            new ReservationResultQueryMessage(senderUri, ResultQueryType.Reservation, workUnit.ReservationId);

                        Message output =
                            MessageDispatcher.SendMessage(Container.NodeInfo.Uri, reservedNode.Uri, message);
                        if (output is ReservationResultQueryResponseMessage)
                        {
                            ReservationResultQueryResponseMessage msg = (ReservationResultQueryResponseMessage)output;
                            bNonReservedNode = !IsReservedNode(node, msg.Result);
                        }

                        //If the node is the reserved node, do nothing
                    }
                    else
                    {
                        //This is a work unit which should be on a reserved node, while we
                        //cannot find a reserved node for it, mark the workunit to failed
                        bNonReservedNode = true;
                    }

                    if (bNonReservedNode)
                    {
                        //This is a work unit which should run on a reserved node, but the node
                        //assigned to it is not a reserved node, we need to mark it failed
                        workUnits.RemoveAt(i--);
                        // RemoveAt(i--) above keeps the index on the next unit: removing index 1
                        // of three units leaves i at 0, and the loop's ++i then reads the former
                        // third unit at index 1.
                        workUnit.State = WorkUnitState.ForwardFailed;
                        ApplicationStore.UpdateWorkUnitState(workUnit.Id, WorkUnitState.ForwardFailed);
                        FireTaskFailed(node.Id, workUnit.Id);

                    }
                }
            }

            return reservedNode;
        }

        #endregion

        #endregion


        #region Scheduler Algorithm Event Handle


        /// <summary>
        /// when a task is assigned by the scheduler launch a new thread to dispatch the task to a execution node
        /// </summary>
        /// <param name="sender">who throws the event</param>
        /// <param name="e">the args</param>
        private void TaskAssignedCallback(object sender, SchedulingEventArgs e)
        {
            //first Update the store
            try
            {
                // Runs on whatever thread raises TaskAssigned. First preempts the task the
                // algorithm chose to displace, then reloads the unit and checks that it may run on
                // the node. A unit that passes is handed to Dispatch on a new thread, so the
                // caller does not wait for the send. Any exception is logged and swallowed.
                int k = DebugUtil.Track();
                NodeInfo node = NodeStore.GetMemberById(e.Resource.Id);
                IList<WorkUnit> workUnits = new List<WorkUnit>();

                if (e.ScheduledTask != null)
                {
                    Task task = e.ScheduledTask;
                    // Preemption happens before the new unit is loaded, whether or not that unit
                    // is dispatched afterwards.
                    PreemptTask(e.PreemptableTask);

                    WorkUnit finalUnit = ApplicationStore.GetWorkUnit(task.Id, true, true);

                    if (finalUnit != null)
                    {
                        // Only units still Queued, or refused and waiting to be rescheduled, are
                        // dispatched; any other state means the unit was changed meanwhile and the
                        // task is aborted in the algorithm.
                        if (finalUnit.State == WorkUnitState.Queued || finalUnit.State == WorkUnitState.ReSchedulable)
                        {
                            bool addRequest = true;
                            try
                            {
                                // The software check runs before the group check; either one
                                // failing stops dispatch and reports the task failed to the
                                // algorithm.
                                CheckSoftwareRequirement(node, finalUnit.ApplicationId);
                                CheckGroupAccessPermission(node, finalUnit.ApplicationId);
                            }
                            catch (PermissionViolationException)
                            {
                                DebugUtil.Debug(k, "cannot assign task '" + finalUnit.Id + "' to resource '" + node.Name + "', permission denied.");
                                addRequest = false;

                                FireTaskFailed(e.Resource.Id, task.Id);
                            }
                            catch (Exception ex)
                            {
                                DebugUtil.Debug(k, "cannot assign task '" + finalUnit.Id + "' to resource '" + node.Name + "', requirement check failed.");
                                logger.Warn(string.Format("Cannot verify requirements of [WU:{0}] on resource '{1}': {2}", finalUnit.Id, node.Name, ex.Message), ex);
                                addRequest = false;

                                FireTaskFailed(e.Resource.Id, task.Id);
                            }


                            if (addRequest)
                            {
                                // The schedule time is set here and again in Dispatch right before
                                // sending.
                                finalUnit.ScheduleTime = DateTime.Now;
                                DebugUtil.Debug(k, "added WU " + finalUnit.Id);
                                workUnits.Add(finalUnit);
                            }
                        }
                        else
                        {
                            logger.Warn(String.Format("Illegal state for WorkUnit [WU:{0}, State:{1}, Expected: Queued] aborting unit.", finalUnit.Id, finalUnit.State));
                            FireTaskAborted(e.Resource.Id, task.Id);
                        }
                    }
                    else
                    {
                        DebugUtil.Debug(k, "Failed to find WU " + task.Id);
                        logger.Debug("Failed to find WU " + task.Id);
                        FireTaskAborted(e.Resource.Id, task.Id);
                    }
                }

                //we create a new thread to dispatch the task to execution node
                DebugUtil.Debug(k, "Ready to Dispatch task '" + e.ScheduledTask.Id + "'.");
                // At most one unit is collected here; it is kept in a list because Dispatch and
                // CreateSubmitMessage take lists.
                if (workUnits.Count > 0)
                {
                    Thread dispatcher = new Thread(new ParameterizedThreadStart(Dispatch));
                    dispatcher.Name = string.Format("DispatcherThread-{0}", workUnits[0].Id);
                    // Dispatch unpacks exactly this two-element array, node first.
                    dispatcher.Start(new object[] { node, workUnits });
                    DebugUtil.Debug(k, "Dispatcher Thread Started for task '" + e.ScheduledTask.Id + "'");
                }
                DebugUtil.Debug(k, "Completed");
            }
            catch (Exception ex)
            {
                logger.Error(ex.Message, ex);
            }
        }


        /// <summary>
        /// Sends a release request naming the resources to this node's own address; any failure is
        /// only logged.
        /// </summary>
        private void ResourceReleaseRequestedCallback(object sender, ReleaseResourcesArgs e)
        {
            try
            {
                logger.Info("ResourceReleaseRequestedCallback", "");
                ReleaseRequestMessage message = new ReleaseRequestMessage(e.Resources);
                String constructedResources = "";
                foreach (String resource in e.Resources)
                {
                    // Builds a log string such as " : a : b" for resources a and b.
                    constructedResources = constructedResources + " : " + resource;
                }
                logger.Info("ResourceReleaseRequestedCallback msg{0}", constructedResources);
                MessageDispatcher.SendMessage(Container.NodeInfo.Uri, Container.NodeInfo.Uri, message);
            }
            catch (Exception ex)
            {
                logger.Error("failed to send the resource release request to the provisioning service :" + ex.Message, ex);
            }

        }

        private void ResourceProvisionRequestedCallback(object sender, ProvisionResourcesArgs e)
        {
            // Sent from its own thread: the caller may hold the locks the response takes.
            ThreadPool.QueueUserWorkItem(delegate { SendProvisionRequest(e.ProvisionRequest); });
        }

        #endregion

        #region Message Handler

        /// <summary>
        /// Routes by exact runtime type, so subclasses of these messages get the error reply.
        /// Submissions, status updates, queries, aborts, quarantine changes and quarantine queries
        /// each have their own handler.
        /// </summary>
        protected override Message HandleMessageForScheduler(Message input)
        {
            Message output;
            /* Filter the input */
            Type inputType = input.GetType();
            /* WorkUnit Submission */
            if (inputType.Equals(typeof(WorkUnitSubmitMessage)))
            {
                output = HandleWorkUnitSubmission(input as WorkUnitSubmitMessage);
            }
            /* WorkUnit Update */
            else if (inputType.Equals(typeof(WorkUnitStatusMessage)))
            {
                output = HandleWorkUnitUpdate(input as WorkUnitStatusMessage);
            }
            /* WorkUnit Query */
            else if (inputType.Equals(typeof(WorkUnitQueryMessage)))
            {
                output = HandleWorkUnitQuery(input as WorkUnitQueryMessage);
            }
            else if (inputType.Equals(typeof(WorkUnitAbortMessage)))
            {
                output = HandleWorkUnitAbort(input as WorkUnitAbortMessage);
            }
            else if (inputType.Equals(typeof(QuarantineMessage)))
            {
                output = HandleQuarantine(input as QuarantineMessage);
            }
            else if (inputType.Equals(typeof(QuarantineQueryMessage)))
            {
                output = HandleQuarantineQuery(input as QuarantineQueryMessage);
            }
            else
            {
                output = ErrorMessage.CreateErrorMessage("Argument invalid for {0}", GetType().Name);
            }

            return output;
        }

        private Message HandleQuarantineQuery(QuarantineQueryMessage quarantineQueryMessage)
        {
            QuarantineQueryMessage quarantineQueryResponseMessage = null;

            if (quarantineQueryMessage != null)
            {
                // The reply is a QuarantineQueryMessage from the scheduler service back to the
                // asking service, filled by index so that quarantineStates[i] answers nodes[i].
                // Nodes with no dynamic info read as not quarantined. A null request returns null,
                // and a null node list leaves Quarantined unset.
                quarantineQueryResponseMessage =
                    new QuarantineQueryMessage(SchedulingHandler.SchedulerServiceName,
                    quarantineQueryMessage.SourceService, null);

                string[] nodes = quarantineQueryMessage.Nodes;

                if (nodes != null)
                {
                    bool[] quarantineStates = new bool[nodes.Length];
                    for (int i = 0; i < nodes.Length; i++)
                    {
                        DynamicNodeInfo dnInfo;

                        dnInfo = ApplicationStore.GetDynamicNodeInfo(nodes[i]);

                        if (dnInfo != null)
                        {
                            quarantineStates[i] = dnInfo.Quarantine;
                        }
                        else
                        {
                            quarantineStates[i] = false;
                        }
                    }
                    quarantineQueryResponseMessage.Quarantined = quarantineStates;
                }
            }

            return quarantineQueryResponseMessage;
        }

        private Message HandleQuarantine(QuarantineMessage quarantineMessage)
        {
            if (quarantineMessage != null)
            {
                string[] nodes = quarantineMessage.Nodes;
                bool quarantine = quarantineMessage.Quarantine;

                QuaratineNodes(nodes, quarantine);

            }
            // Always answers with an empty message, even for a null request.
            return new EmptyMessage();
        }


        /// <summary>
        /// handle the work unit abortion requested by front end
        /// </summary>
        /// <param name="workUnitAbortMessage">the workunit abort message</param>
        /// <returns>the result message</returns>
        protected virtual Message HandleWorkUnitAbort(WorkUnitAbortMessage workUnitAbortMessage)
        {
            // Aborts the unit and records it in the store, since record is true, then answers with
            // its resulting state and completion time. A unit that is not found gives an error
            // message, and so does any exception from the abort.
            String workUnitId = workUnitAbortMessage.WorkUnitId;
            Message output = null;

            try
            {
                WorkUnit workUnitAborted = AbortWorkUnit(workUnitId, workUnitAbortMessage.SecurityToken, true);

                if (workUnitAborted != null)
                {
                    WorkUnitStateInfo stateInfo =
                        new WorkUnitStateInfo(workUnitAborted.Id, workUnitAborted.NodeId, workUnitAborted.State,
                                              workUnitAborted.CompletionTime);
                    output =
                        new WorkUnitStatusMessage(SchedulingHandler.SchedulerServiceName,
                        workUnitAbortMessage.SourceService, stateInfo);
                }
                else
                {
                    output =
                        ErrorMessage.CreateErrorMessage("Can not find work unit {0}",
                                                        workUnitAbortMessage.WorkUnitId);
                }
            }
            catch (Exception e)
            {
                output = ErrorMessage.CreateErrorMessage("Can not abort work unit {0} {1}",
                                                         workUnitId, e.Message);
            }

            return output;
        }

        /// <summary>
        /// Process the workunit query message from client
        /// </summary>
        /// <param name="workUnitQueryMessage">the workunit query message</param>
        /// <returns>the result</returns>
        protected virtual Message HandleWorkUnitQuery(WorkUnitQueryMessage workUnitQueryMessage)
        {
            // Answers a client's status query for units of one application; an unknown application
            // gets an ApplicationNotExistException error. Unknown unit ids are dropped silently.
            // Finished units include the serialized unit, and other units get a single time chosen
            // by state. Unless keep-alive mode is on, each unit in a final state is persisted
            // after being reported. The application's cached state is read and then removed from
            // the cache, so the next query reads it again.
            Message output = null;
            string applicationId = workUnitQueryMessage.Application;

            bool appExists = ApplicationStore.ContainsApplication(applicationId);

            if (appExists)
            {
                //---Begin check if in the keep alive mode---
                bool keepAlive = CheckKeepAlive(applicationId);
                //---End check if in the keep alive mode---

                IList<WorkUnitStateInfo> workUnitInfos = new List<WorkUnitStateInfo>();

                IList<WorkUnit> queryWorkUnits = new List<WorkUnit>();

                foreach (String workUnitId in workUnitQueryMessage.WorkUnitIds)
                {
                    // Units are loaded with both flags false here; finished units are loaded again
                    // below with the second flag true before serialization.
                    WorkUnit queryWorkUnit = ApplicationStore.GetWorkUnit(workUnitId, false, false);

                    if (queryWorkUnit != null)
                    {
                        queryWorkUnits.Add(queryWorkUnit);
                    }
                }

                foreach (WorkUnit queryWorkUnit in queryWorkUnits)
                {
                    WorkUnitStateInfo workUnitInfo = null;

                    if (queryWorkUnit.State == WorkUnitState.Finished)
                    {
                        //if the task is finished, we serialize it with the workunit info

                        WorkUnit fullUnit = ApplicationStore.GetWorkUnit(queryWorkUnit.Id, false, true);
                        byte[] serializedUnit = null;
                        try
                        {
                            // If wrapping fails, the unit is still reported as Finished, with no
                            // serialized instance.
                            serializedUnit = SchedulingHandler.WrapUnitInstance(fullUnit);
                        }
                        catch (Exception)
                        {
                            // Eat it for now
                        }

                        workUnitInfo =
                            new WorkUnitStateInfo(queryWorkUnit.Id, queryWorkUnit.NodeId, queryWorkUnit.State,
                            queryWorkUnit.CompletionTime, serializedUnit, queryWorkUnit.Exception);
                    }
                    else
                    {
                        // Time by state: completion time for Failed and Done, queue time for
                        // Queued, schedule time for Assigned and Paused; RemoteOutput, Unassigned
                        // and any other state report DateTime.MaxValue.
                        DateTime time = DateTime.MaxValue;
                        switch (queryWorkUnit.State)
                        {
                            case WorkUnitState.Failed:
                            case WorkUnitState.Done:
                                {
                                    time = queryWorkUnit.CompletionTime;
                                    break;
                                }
                            case WorkUnitState.Queued:
                                {
                                    time = queryWorkUnit.QueuedTime;
                                    break;
                                }
                            case WorkUnitState.Assigned:
                            case WorkUnitState.Paused:
                                {
                                    time = queryWorkUnit.ScheduleTime;
                                    break;
                                }
                            case WorkUnitState.RemoteOutput:
                                {
                                    break;
                                }
                            case WorkUnitState.Unassigned:
                                {
                                    break;
                                }
                        }
                        workUnitInfo = new WorkUnitStateInfo(queryWorkUnit.Id, queryWorkUnit.NodeId,
                            queryWorkUnit.State, time, null, queryWorkUnit.Exception);
                    }
                    workUnitInfos.Add(workUnitInfo);

                    if (!keepAlive)
                    {
                        // Persisting happens after the state has been copied into the reply;
                        // PersistWorkUnit acts only on Finished, Done and ForwardFailed units.
                        PersistWorkUnit(queryWorkUnit);
                    }
                }
                ApplicationState appState = GetApplicationStateFromCache(applicationId);

                RemoveApplicationStateCache(applicationId);
                output = new WorkUnitQueryResponseMessage(SchedulingHandler.SchedulerServiceName,
                    workUnitQueryMessage.SourceNode, appState, workUnitInfos);
            }
            else
            {
                output = ErrorMessage.CreateErrorMessage(new ApplicationNotExistException());
            }

            return output;
        }

        /// <summary>
        /// Check if the Application is in Keep alive mode or not
        /// </summary>
        /// <param name="appId">Application ID</param>
        /// <returns>true if in the keep alive mode, false otherwise</returns>
        private bool CheckKeepAlive(string appId)
        {
            // The service-wide KeepAliveMode flag, read under a lock on Metadata, is the gate:
            // when it is false, the result is false whatever the application says. When it is
            // true, the application's General.KeepAlive property overrides it, so service true and
            // application false give false; a missing property or a read error keeps true.
            bool keepAlive = false;
            lock (Metadata)
            {
                keepAlive = Metadata.GetBoolean("KeepAliveMode", false);
            }

            if (keepAlive)
            {
                ApplicationData app = ApplicationStore.GetApplication(appId);
                if (app.Metadata != null)
                {
                    try
                    {
                        // retrieving metadata from app object.
                        Property prop = app.Metadata.GetProperty("General.KeepAlive");

                        if (prop != null)
                        {
                            keepAlive = prop.ToBoolean();
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.Warn(string.Format("Cannot retrieve property 'General.KeepAlive' for [AppId: {0}] [Msg:{1}, Type:{2}].",
                                                    appId, ex.Message, ex.GetType().FullName), ex);
                    }
                }
            }

            return keepAlive;
        }

        private void PersistWorkUnit(WorkUnit unit)
        {
            // Only Finished, Done and ForwardFailed units are persisted; other states are ignored.
            if (unit.State == WorkUnitState.Finished || unit.State == WorkUnitState.Done || unit.State == WorkUnitState.ForwardFailed)
            {
                ApplicationStore.PersistWorkUnit(unit);
            }
        }

        /// <summary>
        /// Process the workunit update status message from execution node
        /// </summary>
        /// <param name="workUnitStatusMessage">the message</param>
        /// <returns>the result</returns>
        protected virtual Message HandleWorkUnitUpdate(WorkUnitStatusMessage workUnitStatusMessage)
        {
            // Applies an executor's status report to a unit. A report for a unit that is not in
            // the store aborts the task in the algorithm when the report names a node. Units
            // already Done ignore reports. A RemoteOutput report first updates node counters and
            // tells the algorithm whether the task finished or failed; then, under synchLock, the
            // reported state is applied and refined. Every exception is logged, and an empty
            // message is returned in every case.
            try
            {
                WorkUnitStateInfo info = workUnitStatusMessage.Status;

                WorkUnit workUnit = ApplicationStore.GetWorkUnit(info.WorkUnitId, true, true);

                if (workUnit == null && info.NodeId != null)
                {
                    logger.Warn("Cannot update work unit. The work unit does not exist in the system.");
                    FireTaskAborted(info.NodeId, info.WorkUnitId);
                }
                if (workUnit != null)
                {
                    if (workUnit.State != WorkUnitState.Done)
                    {
                        // RemoteOutput is the reported state on which node counters change and
                        // finish or failure events are raised.
                        if (info.State == WorkUnitState.RemoteOutput)
                        {
                            bool quarantineChanged = false;
                            // Counters are read and replaced under synchLock; the disconnect event
                            // is raised only after the lock is released.
                            lock (synchLock)
                            {
                                int k = DebugUtil.EnterLock();

                                DynamicNodeInfo dnInfo = ApplicationStore.GetDynamicNodeInfo(info.NodeId);
                                if (dnInfo != null)
                                {
                                    //update the node statistics if it is not under the quarantine mode
                                    if (!dnInfo.Quarantine)
                                    {
                                        bool runtimeError = false;
                                        // Active is lowered by one with a floor of zero; a report
                                        // without an exception adds one finished, and one with an
                                        // exception adds one failed.
                                        long active = dnInfo.ActiveWorkUnits - 1 < 0 ? 0 : dnInfo.ActiveWorkUnits - 1;
                                        long finished = dnInfo.FinishedWorkUnits;
                                        long failed = dnInfo.FailedWorkUnits;
                                        if (info.Exception == null)
                                        {
                                            finished++;
                                            logger.Debug("Work Unit {0}, completed on node {1} Before FireTaskFinished", info.WorkUnitId, info.NodeId);
                                            FireTaskFinished(info.NodeId, workUnit.Id);
                                        }
                                        else
                                        {
                                            runtimeError = true;
                                            failed++;
                                            logger.Debug("Work Unit {0}, terminated on node {1}, with error: {2}", info.WorkUnitId, info.NodeId, info.Exception.Message);
                                            FireTaskFailed(info.NodeId, workUnit.Id);
                                        }

                                        DynamicNodeInfo newDnInfo = new DynamicNodeInfo(dnInfo.NodeId, dnInfo.Name, active,
                                                                                dnInfo.QueuedWorkUnits, finished, failed);

                                        bool requireQuarantine = RequireQuarantine(info);
                                        if (requireQuarantine)
                                        {
                                            // Quarantine is set when the failed count after this
                                            // error is a non-zero multiple of three, for example 5
                                            // failed before and 6 after, since 6 % 3 == 0. The
                                            // check runs only for errors that RequireQuarantine
                                            // accepts, so Valdero exceptions, thread aborts and
                                            // errors from this service's own node never
                                            // quarantine.
                                            if ((newDnInfo.FailedWorkUnits != 0 && newDnInfo.FailedWorkUnits % 3 == 0) && runtimeError)
                                            {
                                                newDnInfo.Quarantine = true;
                                                logger.Debug(info.NodeId + " generates runtime error, the system will quarantine the Valdero on this node. Please contact the admin to solve the node problem!");
                                                quarantineChanged = true;
                                            }
                                        }

                                        ApplicationStore.UpdateDynamicNodeInfo(newDnInfo);
                                        logger.Debug(newDnInfo.ToString());
                                    }
                                    else
                                    {
                                        logger.Warn(string.Format("Skip updating dynamic node info [id: {0}] related to work statistics as the node has been quarantined previously.", info.NodeId));
                                    }
                                }

                                DebugUtil.ExitLock(k);
                            }

                            // Advertise resourceDisconnected only when new runtime error occured.
                            // We don't want to keep triggering disconnect if previously disconnected, e.g violation
                            if (quarantineChanged)
                            {
                                FireResourceDisconnected(info.NodeId);
                            }
                        }
                        lock (synchLock)
                        {
                            int k = DebugUtil.EnterLock();

                            // The reported state and exception are copied first; oldState keeps
                            // the previous state for the transition checks below.
                            WorkUnitState oldState = workUnit.State;

                            workUnit.State = info.State;

                            workUnit.Exception = info.Exception;

                            // A unit reported as Queued joins the algorithm's queue only when its
                            // input files and the application's shared files are ready; otherwise
                            // the store is not updated here.
                            if (workUnit.State == WorkUnitState.Queued)
                            {
                                if (IsStageInComplete(workUnit.ApplicationId, workUnit.Id))
                                {
                                    QueueWorkUnit(workUnit);
                                }
                            }
                            else if (oldState != WorkUnitState.Finished)
                            {

                                // Any state other than Queued is accepted only when the unit was
                                // not already Finished; the executor's object instance, when sent,
                                // is merged into the unit by the handler.
                                if (info.ObjectInstance != null)
                                {
                                    workUnit = SchedulingHandler.UnWrapUnitInstance(workUnit, info.ObjectInstance);
                                }

                                // A RemoteOutput report is resolved here. An exception makes the
                                // unit Failed. Otherwise it becomes Finished when the store has no
                                // output file records, stays RemoteOutput when it has some, and
                                // becomes Complete when every output file is remote, meaning none
                                // has the LocalStorage attribute. For example, two remote output
                                // files give Complete, while one local and one remote keep
                                // RemoteOutput.
                                if (workUnit.State == WorkUnitState.RemoteOutput)
                                {
                                    workUnit.CompletionTime = DateTime.Now;
                                    if (workUnit.Exception != null)
                                    {
                                        workUnit.State = WorkUnitState.Failed; //this should give us a complete state
                                    }
                                    else
                                    {
                                        bool hasFiles = ApplicationStore.HasFiles(workUnit.Id, FileDataType.Output);

                                        workUnit.State = hasFiles ? WorkUnitState.RemoteOutput : WorkUnitState.Finished;

                                        if (hasFiles)
                                        {
                                            List<FileData> fileData = GetRemoteFiles(workUnit.OutputFiles);
                                            if (fileData != null && fileData.Count == workUnit.OutputFiles.Count)
                                            {
                                                workUnit.State = WorkUnitState.Complete;
                                            }
                                        }
                                    }
                                }


                                if (workUnit.State == WorkUnitState.Complete)
                                {
                                    // Complete units have their remote output files exported to
                                    // the application's main storage server using its
                                    // StorageBuckets group; missing metadata or buckets is logged
                                    // and no export is sent. The send's reply is not used.
                                    List<FileData> fileData = GetRemoteFiles(workUnit.OutputFiles);
                                    if (fileData.Count > 0)
                                    {
                                        ApplicationData appdata = ApplicationStore.GetApplication(workUnit.ApplicationId);

                                        if (appdata.Metadata != null)
                                        {
                                            PropertyGroup bucket = appdata.Metadata.GetGroup("StorageBuckets");

                                            if (bucket != null)
                                            {
                                                ExportRemoteFilesMessage exportRemoteFilesMessage = new ExportRemoteFilesMessage(SchedulingHandler.SchedulerServiceName,
                                                                                                             workUnit.ApplicationId, workUnit.Id, fileData, bucket);
                                                Message outMessage = MessageDispatcher.SendMessage(Container.NodeInfo.Uri, appdata.MainStorageServer.Uri, exportRemoteFilesMessage);
                                            }
                                            else
                                            {
                                                logger.Error(string.Format("SchedulerService: Cannot export remote output files. No storage buckets for [AppId:{0}].",
                                                                          appdata.Id), null);
                                            }
                                        }
                                        else
                                        {
                                            logger.Error(string.Format("SchedulerService: Cannot export remote output files. No metadata stored for [AppId:{0}].",
                                                                      appdata.Id), null);
                                        }
                                    }
                                }


                                if (workUnit.State == WorkUnitState.Finished)
                                {
                                    // A Finished unit is written to the store only once its output
                                    // files are ready; until then the store keeps its previous
                                    // record. If the completion time is earlier than the
                                    // submission time, the submission time is set equal to the
                                    // completion time, as logged.
                                    bool isStageOutComplete = IsStageOutComplete(workUnit.Id);

                                    if (isStageOutComplete)
                                    {
                                        workUnit.CompletionTime = DateTime.Now;

                                        if (workUnit.SubmissionTime > workUnit.CompletionTime)
                                        {
                                            logger.Warn(string.Format("WU: {0} <<STRANGE>> [SubmissionTime ({1}) > CompletionTime ({2})] - Updating submission time.", workUnit.Id, workUnit.SubmissionTime, workUnit.CompletionTime));
                                            workUnit.SubmissionTime = workUnit.CompletionTime;
                                        }

                                        logger.Info("WU {0}: [{1} ==> {2}*].", new object[] { workUnit.Id, oldState, workUnit.State });
                                        ApplicationStore.UpdateWorkUnit(workUnit);
                                    }
                                }
                                else
                                {
                                    logger.Info("WU {0}: [{1} ==> {2}**].", new object[] { workUnit.Id, oldState, workUnit.State });
                                    // Every other accepted state, including Failed, RemoteOutput
                                    // and Complete, is written to the store at once.
                                    ApplicationStore.UpdateWorkUnit(workUnit);
                                }
                            }
                            else
                            {
                                // A report arriving after the unit was Finished is refused: the
                                // store is not updated, though the unit object already carries the
                                // reported state.
                                logger.Warn(string.Format("SchedulerService: [WU:{2}, Node:{3}] Illegal state transition: [{0}=>{1}].",
                                oldState, workUnit.State, workUnit.Id, workUnit.NodeId));
                            }

                            DebugUtil.ExitLock(k);
                        }
                    }

                    // Monitoring data is sent for units ending in Failed, Finished or Done, and
                    // only when IsMonitorable is true.
                    if (workUnit.State == WorkUnitState.Failed || workUnit.State == WorkUnitState.Finished || workUnit.State == WorkUnitState.Done)
                    {
                        if (IsMonitorable)
                        {
                            MonitorData(workUnit);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Warn(ex.Message, ex);
            }

            return new EmptyMessage();
        }

        private void MonitorData(WorkUnit workUnit)
        {
            // Queue time is schedule time minus queued time, and execution time is completion time
            // minus schedule time, each rounded to whole seconds and left unset when not positive.
            // For example, queued at 10:00:00, scheduled at 10:00:42.6 and completed at 10:05:00
            // give 43 and 257 seconds. The data goes to this node's own address only when a
            // MonitoringService is available, and send failures are logged.
            SchedulingData schedulingData = new SchedulingData();
            schedulingData.NodeUri = Container.NodeInfo.Uri;
            schedulingData.ServiceName = Name;

            schedulingData.ApplicationId = workUnit.ApplicationId;
            schedulingData.WorkUnitId = workUnit.Id;
            schedulingData.FinalState = workUnit.State;

            TimeSpan span = TimeSpan.Zero;

            if (workUnit.QueuedTime < workUnit.ScheduleTime)
            {
                span = workUnit.ScheduleTime - workUnit.QueuedTime;
                schedulingData.QueueTime = (long)Math.Round(span.TotalSeconds, 0);
            }

            if (workUnit.ScheduleTime < workUnit.CompletionTime)
            {
                span = workUnit.CompletionTime - workUnit.ScheduleTime;
                schedulingData.ExecutionTime = (long)Math.Round(span.TotalSeconds, 0);
            }

            if (Container.IsServiceAvailable("MonitoringService"))
            {
                try
                {
                    MonitoringDataMessage message = new MonitoringDataMessage(schedulingData);
                    Message retMessage = MessageDispatcher.SendMessage(Container.NodeInfo.Uri, Container.NodeInfo.Uri, message);
                }
                catch (Exception ex)
                {
                    logger.Warn(string.Format("Cannot update scheduling statistics for: [AppId:{0}, WkId:{1}] - Error: {2}", schedulingData.ApplicationId,
                                                schedulingData.WorkUnitId, ex.Message), ex);
                }
            }
        }

        /// <summary>
        /// Check if the worker node should be quarantied from the system
        /// </summary>
        /// <param name="stateInfo"></param>
        /// <returns></returns>
        /// <remarks>
        /// In original implementation, this checking mechanism means if the node has 
        /// failed three times in a row, then the node is bad, or as penalty, the node
        /// should be retired.
        /// <para>
        /// In this updated version, We will not issue quarantine for violation exception
        /// as we consider this node is healthy though the user's job failed on it.
        /// </para>
        /// </remarks>
        private bool RequireQuarantine(WorkUnitStateInfo stateInfo)
        {
            // Quarantine is considered only for non-Valdero exceptions that are not thread aborts,
            // and never for the node this service runs on.
            return stateInfo.Exception != null && !(stateInfo.Exception is ValderoException)
                && !(stateInfo.Exception is ThreadAbortException) && string.Compare(stateInfo.NodeId, Container.NodeInfo.Id) != 0;
        }

        /// <summary>
        /// Processes the work unit submission messages. This is the incoming interface for a user client to
        /// submit work units to the grid. Once work units have been
        /// created it adds them to the queue of the the service to start the scheduling algorithm which will ensure
        /// that the work units are scheduled on the available execution nodes
        /// </summary>
        /// <param name="workUnitSubmitMessage">
        /// contains the work units that are to the submitted by the client. This object may
        /// include as well as identification informatino about the client's identity, such as a user idenity or a
        /// session token. 
        /// </param>
        /// <returns>
        /// the current Work Unit status of the submitted job to the user client
        /// </returns>
        protected virtual Message HandleWorkUnitSubmission(WorkUnitSubmitMessage workUnitSubmitMessage)
        {
            /* Prepare the output  */
            WorkUnitSubmissionReplyMessage output = new WorkUnitSubmissionReplyMessage();
            /* Get the work unit submission information from the request message */
            WorkUnitSubmissionInfo[] workUnitSubmissionInfos = workUnitSubmitMessage.SubmissionInfos;

            // The whole batch is converted and stored under synchLock, the same lock taken by
            // status updates. Units whose converted id is null or empty are skipped and get no
            // reply entry.
            lock (synchLock)
            {
                int k = DebugUtil.EnterLock();

                /* iterate over each work unit */
                for (int i = 0; i < workUnitSubmissionInfos.Length; i++)
                {
                    WorkUnitSubmissionInfo info = workUnitSubmissionInfos[i];
                    /* Convert to WorkUnit */
                    WorkUnit workUnit = SchedulingHandler.ToWorkUnit(info);

                    if (!string.IsNullOrEmpty(workUnit.Id))
                    {
                        /* Create the Work Unit Status */
                        WorkUnitSubmissionReply unitReply = new WorkUnitSubmissionReply();

                        // Fields that the handler's conversion does not carry over are copied from
                        // the submitted unit, and SubmissionTime is stamped with the current time.
                        workUnit.ResubmitMode = info.SubmitWorkUnit.ResubmitMode;
            
                        workUnit.InputFiles = info.SubmitWorkUnit.InputFiles;    
                        workUnit.OutputFiles = info.SubmitWorkUnit.OutputFiles;
                        
                        workUnit.ApplicationId = info.SubmitWorkUnit.ApplicationId;
                        workUnit.ReservationId = info.ReservationId;
                        workUnit.SubmissionTime = DateTime.Now; //the time that the work was submitted
                        workUnit.Name = info.SubmitWorkUnit.Name;
                        workUnit.Priority = info.SubmitWorkUnit.Priority;
                        workUnit.Preemptable = info.SubmitWorkUnit.Preemptable;
                        workUnit.MaximumExecutionTime = info.SubmitWorkUnit.MaximumExecutionTime;
                        logger.Info("IndependentSchedullingService:HandleWorkUnitSubmission:Added [WU: {0}, {1}] into the store.", workUnit.Id, workUnit.ApplicationId);

                        ApplicationData appData = ApplicationStore.GetApplication(workUnit.ApplicationId);

                        //Ensure WorkUnit always have output files
                        if (appData.Metadata != null)
                        {
                            // When the application names a non-empty instance bucket id, the unit
                            // gets a required output file named after the unit id in that bucket,
                            // unless an output file with that name already exists; an empty id is
                            // only logged.
                            Property bucketId = appData.Metadata.GetProperty("General.InstanceBucketId");

                            if (bucketId != null)
                            {
                                if (string.IsNullOrEmpty(bucketId.Value))
                                {
                                    logger.Error(string.Format("SchedulerService: Invalid InstanceBucketId. [AppId:{0}].",
                                                  appData.Id), null);
                                }
                                else
                                {
                                    bool dataFound = false;
                                    foreach (FileData file in workUnit.OutputFiles)
                                    {
                                        if (file.FileName.Equals(workUnit.Id))
                                        {
                                            dataFound = true;
                                            break;
                                        }
                                    }
                                    if (!dataFound)
                                    {
                                        //No output.. set a default output: instance PATH.
                                        FileData outFile = new FileData(workUnit.Id, workUnit.Id, FileDataType.Output, FileDataAttributes.Required);
                                        outFile.StorgeBucketId = bucketId.Value;
                                        workUnit.OutputFiles.Add(outFile);
                                    }
                                }
                            }
                        }

                        // ---End StorageBucket Checking---
                        //if the work doesn't contain any input files it can be added to the queue, otherwise
                        //we just update its state while we finish the staging in process. If after the staging
                        //is completed the state is changed to Queued, we call the QueueWorkUnit
                        //method that will ensured that the work unit is added to the internal double queue.

                        ApplicationStore.AddWorkUnit(workUnit);

                        // The unit is stored before staging begins, so the import and later status
                        // updates can find it. A unit with input files is set to RemoteInput even
                        // when all of them are local and no import is sent; it is queued later,
                        // when a Queued report arrives and stage-in is complete.
                        if (workUnit.InputFiles.Count > 0)
                        {
                            logger.Info("IndependentSchedullingService:HandleWorkUnitSubmission:Staging Input Files for [WU: {0}, {1}]", workUnit.Id, workUnit.ApplicationId);
                            workUnit.State = WorkUnitState.RemoteInput;
                            List<FileData> fileData = GetRemoteFiles(workUnit.InputFiles);
                            if (fileData.Count > 0)
                            {
                                PropertyGroup bucket = null;

                                if (appData.Metadata != null)
                                {
                                    // retrieving storage buckets from metadata in appdata object.
                                    bucket = appData.Metadata.GetGroup("StorageBuckets");

                                    if (bucket != null)
                                    {
                                        ImportRemoteFilesMessage importRemoteFilesMessage = new ImportRemoteFilesMessage(SchedulingHandler.SchedulerServiceName,
                                                                                                        workUnit.ApplicationId, workUnit.Id, fileData, bucket);
                                        // The import request goes to the application's main
                                        // storage server with its StorageBuckets group; its reply
                                        // is not used.
                                        Message outMessage = MessageDispatcher.SendMessage(Container.NodeInfo.Uri, appData.MainStorageServer.Uri, importRemoteFilesMessage);
                                    }
                                    else
                                    {
                                        logger.Error(string.Format("IndependentSchedullingService:HandleWorkUnitSubmission:SchedulerService: Cannot import remote input files. No storage buckets for [AppId:{0}].",
                                                                    appData.Id), null);
                                    }
                                }
                                else
                                {
                                    logger.Error(string.Format("IndependentSchedullingService:HandleWorkUnitSubmission:SchedulerService: Cannot import remote input files. No metadata for [AppId:{0}].",
                                                                appData.Id), null);
                                }
                            }

                            ApplicationStore.UpdateWorkUnitState(workUnit.Id, WorkUnitState.RemoteInput);

                        }
                        else
                        {
                            QueueWorkUnit(workUnit);
                        }

                        /* Update the Status to the client */
                        unitReply.SubmissionTime = workUnit.SubmissionTime;
                        // The reply carries the state reached now: Queued with its queue time, or
                        // RemoteInput with no time set.
                        unitReply.State = workUnit.State;

                        if (unitReply.State == WorkUnitState.Queued)
                        {
                            unitReply.Time = workUnit.QueuedTime;
                        }

                        output.AddState(workUnit.Id, unitReply);

                        ApplicationState appState = ApplicationStore.GetApplicationState(workUnit.ApplicationId);
                        // The application becomes Submitted unless it is already Submitted or
                        // ExternPending; this is checked again for every unit of the batch.
                        if (appState != ApplicationState.Submitted &&
                            appState != ApplicationState.ExternPending)
                        {
                            ApplicationStore.UpdateApplicationState(workUnit.ApplicationId, ApplicationState.Submitted);
                        }
                    } // ends if id != null
                } // end foreach

                DebugUtil.ExitLock(k);
            }
            /* return status */
            return output;
        }


        /// <summary>
        /// Returns the files that lack the LocalStorage attribute, in their original order; an
        /// empty input gives an empty list, never null.
        /// </summary>
        private List<FileData> GetRemoteFiles(IList<FileData> inputFiles)
        {
            List<FileData> files = new List<FileData>();

            foreach (FileData file in inputFiles)
            {
                if (!file.HasAttributes(FileDataAttributes.LocalStorage))
                {
                    files.Add(file);
                }
            }

            return files;
        }

        /// <summary>
        /// Stage-in is complete only when the unit's input files and the application's shared files
        /// are both ready.
        /// </summary>
        private bool IsStageInComplete(string appId, string workUnitId)
        {
            return ApplicationStore.AreFilesReady(workUnitId, FileDataType.Input)
                && ApplicationStore.AreFilesReady(appId, FileDataType.Shared);
        }

        private bool IsStageOutComplete(string workUnitId)
        {
            return ApplicationStore.AreFilesReady(workUnitId, FileDataType.Output);
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            Stop();
        }

        #endregion

        /// <summary>
        /// Marks the unit Queued with the current time and persists both before adding its task to
        /// the algorithm, so a quick assignment already finds the unit Queued, as
        /// TaskAssignedCallback requires.
        /// </summary>
        protected override void QueueWorkUnit(WorkUnit workUnit)
        {
            logger.Debug("Queueing work unit {0} ", workUnit.Id);

            // Set the state of the workunit to queue
            workUnit.State = WorkUnitState.Queued;
            workUnit.QueuedTime = DateTime.Now;
            
            //Persist the queue time
            ApplicationStore.UpdateWorkUnit(workUnit.Id, WorkUnitState.Queued, workUnit.QueuedTime);

            //sending scheduling task to scheduler service.
            SchedulerAlgorithm.AddTasks(ToSchedulingTask(workUnit));
        }

        /// <summary>
        /// For diffenrent services, they may have some own way to abort the certain workunit, so the 
        /// implementaion should be finished by the subclass.
        /// </summary>
        /// <param name="workUnitId">Workunit Id</param>
        /// <param name="securityToken">Security token</param>
        /// <returns></returns>
        protected override WorkUnit AbortWorkUnit(string workUnitId, byte[] securityToken, bool record)
        {
            // A missing unit gives null. Units already Finished or Done are returned unchanged and
            // not recorded. A Failed unit keeps its state but is still persisted when record is
            // true. Any other unit is aborted in the algorithm and sent an abort if it was
            // Assigned. It then gets the current completion time and ends as Finished if it was
            // RemoteOutput with no output files, or Done otherwise.
            WorkUnit workUnit = null;

            workUnit = ApplicationStore.GetWorkUnit(workUnitId);
            if (workUnit != null)
            {
                if (workUnit.State != WorkUnitState.Finished &&
                    workUnit.State != WorkUnitState.Done)
                {
                    if (workUnit.State != WorkUnitState.Failed)
                    {

                        FireTaskAborted(workUnit.NodeId, workUnit.Id);
                        KillWorkUnit(workUnit, securityToken);
                        workUnit.CompletionTime = DateTime.Now;
                        if (workUnit.State == WorkUnitState.RemoteOutput && workUnit.OutputFiles.Count == 0)
                        {
                            workUnit.State = WorkUnitState.Finished; 
                        }
                        else
                        {
                            workUnit.State = WorkUnitState.Done;
                        }
                    }

                    if (record)
                    {
                        ApplicationStore.PersistWorkUnit(workUnit);
                    }
                }
            }
            
            return workUnit;
        }

        /// <summary>
        /// Handles membership changes for nodes offering the handler's executor service; other
        /// nodes and null are ignored. A node seen for the first time gets a zeroed dynamic info
        /// record, and quarantined nodes are ignored entirely. A connected new node is added to the
        /// algorithm and to resources. A connected known node is reported reconnected with its
        /// fresh resource, and its Assigned units are failed and requeued.
        /// </summary>
        public override void ReceiveMembershipEvent(NodeInfo node)
        {
            if (node != null)
            {
                bool isInterested = false;
                string[] services = node.GetServices();
                foreach (string service in services)
                {
                    if (service.Equals(SchedulingHandler.ExecutorServiceName))
                    {
                        isInterested = true;
                        break;
                    }
                }

                if (isInterested)
                {
                    //A scheduling service should take no action if the node has been quarantined/disabled
                    bool quarantine = false;
                    DynamicNodeInfo dnInfo = ApplicationStore.GetDynamicNodeInfo(node.Id);
                    if (dnInfo != null)
                    {
                        quarantine = dnInfo.Quarantine;
                    }
                    else
                    {
                        dnInfo = new DynamicNodeInfo(node.Id, node.Name, 0, 0, 0, 0);
                        ApplicationStore.AddDynamicNodeInfo(dnInfo);
                    }

                    if (!quarantine)
                    {
                        if (node.Connected && isInterested)
                        {
                            Resource resource = SchedulingHelper.CreateResource(node);
                            logger.Debug("====> Number of groups from resource {0}: {1}", resource.Id, resource.Groups.Length);
                            for (int i = 0; i < resource.Groups.Length; i++)
                            {
                                logger.Debug("====> Groups from resource {0}: {1}", resource.Id, resource.Groups[i]);
                            }
                            // IsNewNode decides between adding and reconnecting, so a node seen
                            // before is never added to the algorithm twice.
                            if (IsNewNode(node.Id))
                            {
                                SchedulerAlgorithm.AddResources(resource);
                                resources.Add(resource);
                            }
                            else
                            {
                                FireResourceReConnected(node.Id, resource);

                                HandleWorkUnitsOnResource(node.Id);
                            }
                        }
                        else
                        {
                            // A disconnected node's Assigned units are failed and requeued before
                            // the disconnect event is raised.
                            HandleWorkUnitsOnResource(node.Id);
                            FireResourceDisconnected(node.Id);
                        }
                    }
                }
            }
        }
    }
}
