/*
 * Keeps one job queue of work unit IDs and, on each Schedule call, tries to place the unit at its
 * head on a node. PostProcessTask fills the queue: units whose reservation ID is found on the
 * reservation index server are inserted ahead of the others, in order of when their reservations
 * end, and the rest are appended. AddFreeResource and RemoveFreeResource keep _freeList keyed by
 * node URI. Schedule asks candidate nodes whether they can run the task and picks a random node
 * that both confirms and is in _freeList, or requeues or fails the unit. The queue, the free list
 * and both reservation dictionaries are changed only under synchLock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

using Valdero.Entity;
using Valdero.Reservation;
using Valdero.Runtime;
using Valdero.Scheduling.Entity;

using Logger = Valdero.Logger;

namespace Valdero.Scheduling.Algorithms.Independent
{
    /// <summary>
    /// A scheduling algorithm with Reservation mechanism
    /// This is an experiment version implementing some ideas being discussed.
    /// </summary>
    public class ReservationAwareSchedulingAlgorithm : AlgorithmBase
    {
        #region private members
        /// <summary>
        /// The node reservations information from Index Server
        /// </summary>
        private Dictionary<string, NodeReservationsWrapper>
            reservationAcceptances = new Dictionary<string, NodeReservationsWrapper>();

        /// <summary>
        /// The reservation ID group by workunit
        /// </summary>
        private IDictionary<string, string> workUnitReservationIds = new Dictionary<string, string>();

        /// <summary>
        /// Used to manage the task for which with reservation as a Queue
        /// </summary>
        private IList<Task> reservedTaskQueue = new List<Task>();

        /// <summary>
        /// Used to manage the task without reservation
        /// </summary>
        private IList<Task> notReservedTaskQueue = new List<Task>();

        /// <summary>
        /// Used to manage the all tasks from grid and rescheduled in desc.
        /// </summary>
        private IList<string> jobQueue = new List<string>();

        /// <summary>
        /// THe dict for setting free resource information
        /// </summary>
        private Dictionary<string, Resource> _freeList = new Dictionary<string, Resource>();

        /// <summary>
        /// The client which contact with Reservation INdexingServer
        /// </summary>
        private IReservationClient client = null;

        /// <summary>
        /// The list to store all rescheduled workunitid
        /// </summary>
        private IList<String> rescheduledWorkUnitIds = new List<String>();
        #endregion

        #region settings
        /// <summary>
        /// The duration of the nodes kept for jobs without reservation
        /// </summary>
        private int notReservedJobDuration = 10; // seconds

        /// <summary>
        /// Used only in Schedule's backfilling branch, where the value becomes the seconds part of
        /// new TimeSpan(0, 0, value), so 10 asks each executor node for a slot from now to ten
        /// seconds ahead; the setter does no range check.
        /// </summary>
        public int NotReservedJobDuration
        {
            get
            {
                return notReservedJobDuration;
            }
            set
            {
                notReservedJobDuration = value;
            }
        }

        /// <summary>
        /// Records the Queued and Scheduled state changes in Schedule and ReQueueTheTask;
        /// FailTheTask logs through a different member, _logger.
        /// </summary>
        private Logger logger = new Logger();
        /// <summary>
        /// The possibilities of scheduling tasks with reservation
        /// </summary>
        private int reservedJobNumber = 3; // default nr 3
        /// <summary>
        /// Limit for ReservedJobScheduleNum: when that counter reaches this value it goes back to 0
        /// and bReservedJobs becomes false.
        /// </summary>
        public int ReservedJobNumber
        {
            get
            {
                return reservedJobNumber;
            }
            set
            {
                reservedJobNumber = value;
            }
        }
        /// <summary>
        /// The possibilities of scheduling tasks without reservation
        /// </summary>
        private int notReservedJobNumber = 2; // default nr 2
        /// <summary>
        /// Limit for NotReservedJobScheduledNum: when that counter reaches this value it goes back
        /// to 0 and bReservedJobs becomes true again.
        /// </summary>
        public int NotReservedJobNumber
        {
            get
            {
                return notReservedJobNumber;
            }
            set
            {
                notReservedJobNumber = value;
            }
        }

        /// <summary>
        /// How to manage the rate of scheduling the tasks with reservation
        /// </summary>
        private bool bReservedJobs = true;
        /// <summary>
        /// Wrapping counter paired with NotReservedJobScheduledNum to switch bReservedJobs. With
        /// ReservedJobNumber 3, setting 1 or 2 stores the value, while setting 3 or more stores 0
        /// and clears the flag. With the defaults the flag would alternate between three reserved
        /// and two non-reserved assignments.
        /// </summary>
        private int ReservedJobScheduleNum
        {

            get
            {
                return reservedJobScheduledNum;
            }
            set
            {
                reservedJobScheduledNum = value;
                if (reservedJobScheduledNum >= ReservedJobNumber)
                {
                    reservedJobScheduledNum = 0;
                    bReservedJobs = false;
                }

            }
        }
        /// <summary>
        /// Changes only through ReservedJobScheduleNum; if ReservedJobNumber is 0 or less, every
        /// assignment resets it to 0 and clears bReservedJobs at once.
        /// </summary>
        private int reservedJobScheduledNum = 0;

        /// <summary>
        /// How to manage the rate of scheduling the tasks without reservation
        /// </summary>
        private int notReservedJobScheduledNum = 0;
        /// <summary>
        /// Mirror of ReservedJobScheduleNum: with NotReservedJobNumber 2, setting 1 is kept and
        /// setting 2 stores 0 and sets bReservedJobs back to true.
        /// </summary>
        private int NotReservedJobScheduledNum
        {
            get
            {
                return notReservedJobScheduledNum;
            }
            set
            {
                notReservedJobScheduledNum = value;
                if (notReservedJobScheduledNum >= NotReservedJobNumber)
                {
                    notReservedJobScheduledNum = 0;
                    bReservedJobs = true;
                }
            }
        }

        /// <summary>
        /// Creates the reservation client lazily. The client is configured with the URI of a member
        /// that advertises "ReservationService", and its Host is this scheduler's service name.
        /// </summary>
        private void GetReservationClient()
        {
            MembershipCatalogue mc = (MembershipCatalogue)Container.GetService("MembershipCatalogue");
            IList<NodeInfo> infos = mc.FindMembers(new String[] { "ReservationService" });
            // With no such member, client stays null, so GetReservationFromIndexServer returns
            // null and tries the lookup again on its next call.
            if (infos.Count == 0) return;

            Valdero.Entity.Configuration conf = new Valdero.Entity.Configuration();
            // If several members advertise the service, only the first one returned is used.
            conf.SchedulerUri = new Uri(infos[0].Uri);

            client = ReservationClient.GetClient(conf);
            client.Host = Scheduler.SchedulingHandler.SchedulerServiceName;
        }
        #endregion

        #region Protected Members
        /// <summary>
        /// Check whether we need to schedule
        /// </summary>
        /// <returns>Whether or not sending the message</returns>
        /// 
        protected override bool HaveFreeResources()
        {

            // Reports true as soon as any node URI is in _freeList; it reads the list under
            // synchLock because the add, remove and schedule paths change it under the same lock.
            lock (synchLock)
            {
                int lockdebugevent = DebugUtil.EnterLock();
                bool haveFreeResourcesAvailable = this._freeList.Count > 0;


                return haveFreeResourcesAvailable;
            }
        }

        protected override void AddFreeResource(Valdero.Scheduling.Entity.Resource r)
        {
            lock (synchLock)
            {
                int lockdebugevent = DebugUtil.EnterLock();
                // Only a connected resource with at least one free slot is recorded; any other
                // resource leaves an earlier entry for its node as it is.
                if (r.IsConnected && r.FreeSlots > 0)
                {
                    MembershipCatalogue catalog = (MembershipCatalogue)Container.GetService("MembershipCatalogue");
                    NodeInfo info = catalog.GetMemberById(r.Id);

                    // The key is the node URI from the catalogue, not the resource ID, because
                    // Schedule matches nodes by NodeReservation.NodeUri and NodeInfo.Uri. Remove
                    // before Add replaces an existing entry, since Dictionary.Add throws on a
                    // duplicate key.
                    this._freeList.Remove(info.Uri);
                    this._freeList.Add(info.Uri, r);
                }
                DebugUtil.ExitLock(lockdebugevent);
            }
        }

        protected override void RemoveFreeResource(Valdero.Scheduling.Entity.Resource r)
        {
            lock (synchLock)
            {
                int lockdebugevent = DebugUtil.EnterLock();
                // The resource ID is turned into the same URI key AddFreeResource used;
                // Dictionary.Remove does nothing when that URI is absent.
                MembershipCatalogue catalog = (MembershipCatalogue)Container.GetService("MembershipCatalogue");
                NodeInfo info = catalog.GetMemberById(r.Id);
                string uri = info.Uri;
                this._freeList.Remove(uri);
                DebugUtil.ExitLock(lockdebugevent);
            }
        }

        /// <summary>
        /// The main reservation scheduling code is put together
        /// Make sure the present granularity of scheduling is One-by-One Task Assignment
        /// </summary>
        protected override void Schedule()
        {
            // Each call handles only the work unit at the head of jobQueue. The whole step, from
            // the node queries through ScheduleTask, holds synchLock, so _freeList and the queue
            // can't change between a node confirming and the task being assigned to it.
            lock (synchLock)
            {
                int lockdebugevent = DebugUtil.EnterLock();

                #region One-By-One Task Assignment For Scheduling
                // Get the top job from the job queue; with none, wait for a change
                if (jobQueue.Count == 0) { canSchedule.Reset(); return; }
                // The head is only read here; it leaves the queue below only if its stored state
                // is not Scheduled.
                string sWorkunitid = jobQueue[0];
                //We check workunit state at first and sychronized with database
                WorkUnit work3 = ApplicationStore.GetWorkUnit(sWorkunitid);
                // A unit stored as Scheduled stays at the head and is only switched to Queued. The
                // next call finds it Queued and tries nodes, so a requeued unit needs two Schedule
                // passes.
                if (work3.State != WorkUnitState.Scheduled)
                {
                    //removing it from queue
                    jobQueue.RemoveAt(0);
                    //get the task
                    Valdero.Scheduling.Entity.Task task = GetTaskByID(sWorkunitid);
                    //getting reservation by reservation id
                    NodeReservationsWrapper nodeReses = null;
                    #region Scheduling
                    //here we implement two policies:
                    //1. Reservation-aware scheduling algorithm or Reservation-SAMOS algorithm
                    //2. Backfilling Reservation algorithm
                    if (workUnitReservationIds.ContainsKey(sWorkunitid))
                    {
                        //get node reservations
                        nodeReses = reservationAcceptances[workUnitReservationIds[sWorkunitid]];

                    }
                    // Collects URIs of nodes that both confirmed the query and are in _freeList.
                    // Every value in workUnitReservationIds is added in PostProcessTask only when
                    // its reservation ID is cached, which the reservationAcceptances lookup above
                    // depends on.
                    IList<string> ids = new List<string>();

                    if (nodeReses != null)
                    {
                        // Only node reservations whose slot has already started are queried. A
                        // unit whose reservations all begin later gets no candidates and is
                        // requeued while nodeReses.EndTime is still ahead.
                        foreach (NodeReservation n in nodeReses.Reservations)
                        {
                            //it should send the execute message with indexing server itself.
                            //the indexing server return whether or not it can be executed.
                            //----------1.Reservation-aware scheduling algorithm-----
                            if (n.Slot.StartTime <= DateTime.Now)
                            {
                                DateTime time = DateTime.Now;
                                TimeSpan _timespan = n.Slot.EndTime - time;
                                // The query carries the node's own reservation ID and a
                                // zero-length slot starting now, so the node confirms whether that
                                // reservation can run at this moment.
                                TimeSlot ts = new TimeSlot(time, new TimeSpan(0));
                                Message mg = new ExecutionQueryMessage(Scheduler.SchedulingHandler.SchedulerServiceName,
                                                                             "AllocationService",
                                                                             task.Id,
                                                                             n.ReservationId,
                                                                             Scheduler.SchedulingHandler.Model,
                                                                             ts);
                                // Sent synchronously while synchLock is held, so the nodes are
                                // asked one after another; any reply that is not an
                                // ExecutionReplyMessage counts as a refusal.
                                Message response = MessageDispatcher.SendMessage(Container.NodeInfo.Uri, n.NodeUri, mg);

                                if (response is ExecutionReplyMessage)
                                {
                                    ExecutionReplyMessage answer = (ExecutionReplyMessage)(response);
                                    //can be executed 
                                    if (answer.IsConfirmed && this._freeList.ContainsKey(n.NodeUri))
                                    {
                                        // A confirmation from a node that is not in _freeList is
                                        // ignored, so a node counts only if it accepts and has a
                                        // free slot recorded.
                                        ids.Add(n.NodeUri);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // ----2. Backfilling Resarvation------
                        // when there is no reservation available for scheduling,
                        // sending the query message to backfill reservation node.
                        MembershipCatalogue mc = (MembershipCatalogue)Container.GetService("MembershipCatalogue");
                        // Backfilling covers units with no reservation ID, a temporary ID, or an
                        // ID the index server couldn't supply. Every executor node is asked, with
                        // the unit's own ReservationId and a slot of notReservedJobDuration
                        // seconds from now.
                        IList<NodeInfo> infos = mc.FindMembers(new String[] { Scheduler.SchedulingHandler.ExecutorServiceName });
                        // With no executor nodes, ids stays empty and the unit fails below.
                        if (infos != null && infos.Count > 0)
                        {
                            foreach (NodeInfo info in infos)
                            {
                                Message mg = new ExecutionQueryMessage(Scheduler.SchedulingHandler.SchedulerServiceName,
                                                                               "AllocationService",
                                                                               task.Id,
                                                                               work3.ReservationId,
                                                                               Scheduler.SchedulingHandler.Model,
                                                                               new TimeSlot(DateTime.Now,
                                                                                      new TimeSpan(0, 0, notReservedJobDuration)));
                                // Same synchronous query as in the reserved branch, and only
                                // ExecutionReplyMessage answers are examined.
                                Message response = MessageDispatcher.SendMessage(Container.NodeInfo.Uri, info.Uri, mg);
                                if (response is ExecutionReplyMessage)
                                {
                                    ExecutionReplyMessage answer = (ExecutionReplyMessage)(response);
                                    //can be executed test the condition for testing
                                    if (answer.IsConfirmed && this._freeList.ContainsKey(info.Uri))
                                    {
                                        ids.Add(info.Uri);
                                    }
                                }

                            }

                        }
                    }
                    #endregion
                    // We now remove reservation of reservation IDs for work units because we're going to schedule the work unit now
                    if (workUnitReservationIds.ContainsKey(sWorkunitid))
                    {
                        // Only the unit-to-reservation mapping is dropped; the cached wrapper
                        // stays in reservationAcceptances, so a requeued unit is mapped again in
                        // PostProcessTask without asking the index server.
                        workUnitReservationIds.Remove(sWorkunitid);
                    }

                    #region move into nodes after getting test messages
                    if (ids.Count > 0)
                    {
                        Random r = new Random();
                        // r.Next(n) returns 0 to n-1, so with three confirmed URIs one of them is
                        // chosen with equal chance, and its Resource from _freeList goes to
                        // ScheduleTask.
                        int a = r.Next(ids.Count);
                        ScheduleTask(this._freeList[ids[a]], task);
                    }
                    else
                    {
                        // no suitable node for scheduling
                        if (nodeReses != null)
                        {
                            // EndTime is the latest end over all of the unit's node reservations.
                            // For example, with reservations ending at 10:05 and 10:20, at 10:10
                            // the unit is requeued and at 10:25 it fails. An empty reservation
                            // list leaves EndTime at DateTime.MinValue, so that unit fails.
                            if (nodeReses.EndTime > DateTime.Now)
                            {
                                ReQueueTheTask(task);
                            }
                            else
                            {
                                FailTheTask(work3);
                            }
                        }
                        else
                        {
                            // A unit without a reservation that no node accepted fails at once;
                            // there is no retry.
                            FailTheTask(work3);
                        }
                    }
                    #endregion
                }
                else
                {
                    // The head entry is left in place, so the following call processes the same
                    // unit again, now in Queued state.
                    ApplicationStore.UpdateWorkUnitState(sWorkunitid, WorkUnitState.Queued);
                    logger.Info("{0} from Reschedule to Queued", sWorkunitid);
                    canSchedule.Reset();
                }
                #endregion

                DebugUtil.ExitLock(lockdebugevent);
            }
        }

        /// <summary>
        /// Re stage the task on the Database and update queue
        /// </summary>
        private void ReQueueTheTask(Task t)
        {
            // The store state becomes Scheduled before the task is requeued. That is why
            // Schedule's next look at the unit only switches it to Queued. PostProcessTask takes
            // synchLock again, which C#'s lock allows on the thread that already holds it.
            ApplicationStore.UpdateWorkUnitState(t.Id, WorkUnitState.Scheduled);
            logger.Info("{0} from Queued to Scheduled", t.Id);
            EnqueTask(t);
            PostProcessTask(t);
        }
        /// <summary>
        /// Processing the step when task scheduling is failed
        /// </summary>
        private void FailTheTask(WorkUnit unit)
        {
            // Builds a Failed state with an exception and sends it as a WorkUnitStatusMessage from
            // the scheduler service to itself. The send runs on a new thread, so Schedule returns
            // without waiting for it while holding synchLock.
            _logger.Debug("***Task Scheduling Failed, Sending back its information***");
            WorkUnitStateInfo info = new WorkUnitStateInfo(unit.Id, null, WorkUnitState.Failed,
                DateTime.Now, null, new Exception("Task Scheduling Failed"));
            WorkUnitStatusMessage WorkUnitMessage = new WorkUnitStatusMessage(Scheduler.SchedulingHandler.SchedulerServiceName,
                                                       Scheduler.SchedulingHandler.SchedulerServiceName,
                                                       info);
            ParameterizedThreadStart sendThread = new ParameterizedThreadStart(DispatchTaskFailedMessage);
            Thread thread = new Thread(sendThread);
            thread.Start(WorkUnitMessage);
        }

        /// <summary>
        /// Thread entry point for FailTheTask; its parameter is object because of
        /// ParameterizedThreadStart. Anything that is not a WorkUnitStatusMessage is ignored, and
        /// the message goes from this node's URI to the same URI.
        /// </summary>
        private void DispatchTaskFailedMessage(Object msg)
        {
            if (msg is WorkUnitStatusMessage)
            {
                WorkUnitStatusMessage wusMsg = msg as WorkUnitStatusMessage;
                MessageDispatcher.SendMessage(
                    Container.NodeInfo.Uri, Container.NodeInfo.Uri, wusMsg);
            }
        }


        protected override void PostProcessTask(Valdero.Scheduling.Entity.Task task)
        {
            // Queued, Rescheduled and Requeued tasks enter jobQueue; Completed, Aborted and Failed
            // tasks only release their reservation entries. Other statuses leave everything
            // unchanged.
            lock (synchLock)
            {
                int lockdebugevent = DebugUtil.EnterLock();
                // New, rescheduled and requeued tasks are placed into jobQueue. Finished tasks only
                // release their reservation bookkeeping.
                if (task.Status == TaskStatus.Queued || task.Status == TaskStatus.Rescheduled || task.Status == TaskStatus.Requeued)
                {
                    WorkUnit unit = ApplicationStore.GetWorkUnit(task.Id);
                    string resID = unit.ReservationId;

                    // Null and temporary reservation IDs skip the index server and go straight to
                    // the end of the queue.
                    if (resID != null && !ReservationUtil.IsTemporaryReservation(resID))
                    {
                        if (!reservationAcceptances.ContainsKey(resID))
                        {
                            // Each reservation ID is fetched once and cached, so units sharing an
                            // ID share one wrapper. A null result caches nothing, so the unit is
                            // appended as non-reserved and the next unit with that ID asks again.
                            IList<NodeReservation> reservations = GetReservationFromIndexServer(resID);
                            if (reservations != null)
                            {
                                reservationAcceptances[resID] = new NodeReservationsWrapper(resID, reservations);
                                workUnitReservationIds[task.Id] = resID;
                            }
                        }
                        else
                        {
                            workUnitReservationIds[task.Id] = resID;
                        }

                        if (reservationAcceptances.ContainsKey(resID) && reservationAcceptances[resID] != null)
                        {
                            // AddReservedTask orders the unit by the wrapper's EndTime and needs
                            // the workUnitReservationIds entry set just above.
                            AddReservedTask(task.Id);
                        }
                        else
                        {
                            AddNonReservedTask(task.Id);
                        }

                    }
                    else
                    {
                        AddNonReservedTask(task.Id);
                    }
                } // (task.Status == TaskStatus.Rescheduled || task.Status == TaskStatus.Requeued)
                else if (task.Status == TaskStatus.Completed || task.Status == TaskStatus.Aborted ||
                      task.Status == TaskStatus.Failed)
                {
                    // The mapping goes away for the finished unit, but the cached wrapper is
                    // dropped only when no other unit still maps to the same reservation ID.
                    string wuid = task.Id;
                    if (workUnitReservationIds.ContainsKey(wuid))
                    {
                        string resIdToRemove = this.workUnitReservationIds[wuid];
                        workUnitReservationIds.Remove(wuid);
                        if (!this.workUnitReservationIds.Values.Contains(resIdToRemove))
                            if (reservationAcceptances.ContainsKey(resIdToRemove))
                            {
                                reservationAcceptances.Remove(resIdToRemove);

                            }
                    }
                }
                DebugUtil.ExitLock(lockdebugevent);
            }
        }

        private void AddReservedTask(string workUnitID)
        {
            // Called from PostProcessTask while synchLock is already held, so taking it again here
            // does not block.
            lock (synchLock)
            {
                // An empty queue simply takes the unit with no ordering work.
                if (jobQueue.Count == 0)
                {
                    jobQueue.Add(workUnitID);
                    return;
                }
                if (workUnitReservationIds.ContainsKey(workUnitID))
                {
                    int index = 0;

                    string resID = workUnitReservationIds[workUnitID];
                    NodeReservationsWrapper res1 = reservationAcceptances[resID];

                    // Walks from the front past reserved units whose reservation ends no later
                    // than this one, and stops at the first unreserved unit or one ending later.
                    // For example, queue [A ends 10:05, B ends 10:20, C unreserved] and new D
                    // ending 10:10 gives index 1, so the queue becomes [A, D, B, C]. Equal end
                    // times keep arrival order.
                    foreach (string id in jobQueue)
                    {
                        if (workUnitReservationIds.ContainsKey(id))
                        {
                            string resID2 = workUnitReservationIds[id];
                            NodeReservationsWrapper res2 = reservationAcceptances[resID2];

                            if (res1.EndTime >= res2.EndTime)
                            {
                                index++;
                            }
                            else
                            {
                                break;
                            }
                        }
                        else
                        {
                            break;
                        }
                    }
                    jobQueue.Insert(index, workUnitID);
                }
                else
                {
                    // No mapping means nothing to order by, so the unit is appended.
                    jobQueue.Add(workUnitID);
                }
            }
        }

        private void AddNonReservedTask(string workUnitID)
        {
            lock (synchLock)
            {
                // Units without a reservation keep first-in first-out order behind every reserved
                // unit already queued.
                jobQueue.Add(workUnitID);
            }
        }

        private IList<NodeReservation> GetReservationFromIndexServer(string resID)
        {
            // The client is created on first use, and again on any later call while it is still
            // null.
            if (client == null)
            {
                GetReservationClient();
            }

            if (client == null)
            {
                return null;
            }

            IList<NodeReservation> reservations = client.GetReservations(resID);

            return reservations;
        }

        private void RemoveJobFromReservedJobQueue(Valdero.Scheduling.Entity.Task t)
        {
            lock (synchLock)
            {
                int lockdebugevent = DebugUtil.EnterLock();

                // Removes at most one entry: the first whose Id compares equal under
                // string.CompareTo, which uses the current culture.
                for (int i = 0; i < reservedTaskQueue.Count; i++)
                {
                    if (reservedTaskQueue[i].Id.CompareTo(t.Id) == 0)
                    {
                        reservedTaskQueue.RemoveAt(i);
                        break;
                    }
                }
                DebugUtil.ExitLock(lockdebugevent);
            }
        }

        private void RemoveJobFromNotReservedJobQueue(Valdero.Scheduling.Entity.Task t)
        {
            lock (synchLock)
            {
                int lockdebugevent = DebugUtil.EnterLock();
                // Same single-entry removal as RemoveJobFromReservedJobQueue, applied to
                // notReservedTaskQueue.
                for (int i = 0; i < notReservedTaskQueue.Count; i++)
                {
                    if (notReservedTaskQueue[i].Id.CompareTo(t.Id) == 0)
                    {
                        notReservedTaskQueue.RemoveAt(i);
                        break;
                    }
                }
                DebugUtil.ExitLock(lockdebugevent);
            }
        }
        #endregion

        #region Wrapper class
        /// <summary>
        /// Holds the node reservations fetched for one reservation ID together with their overall
        /// window. StartTime is the earliest start and EndTime the latest end; Schedule and
        /// AddReservedTask read only EndTime.
        /// </summary>
        private class NodeReservationsWrapper
        {
            private string reservationId;

            public string ReservationId
            {
                get { return reservationId; }
                set { reservationId = value; }
            }

            private IList<NodeReservation> reservations;

            public IList<NodeReservation> Reservations
            {
                get { return reservations; }
                set
                {
                    // A null list is ignored, leaving the earlier list and times as they were.
                    if (value == null)
                        return;


                    // Starting from the opposite extremes lets the first reservation set both
                    // bounds. Slots 10:00–10:30 and 09:50–10:10 give StartTime 09:50 and EndTime
                    // 10:30, while an empty list leaves StartTime at MaxValue and EndTime at
                    // MinValue.
                    DateTime start = DateTime.MaxValue;
                    DateTime end = DateTime.MinValue;

                    foreach (NodeReservation res in value)
                    {
                        if (res.Slot.StartTime <= start)
                        {
                            start = res.Slot.StartTime;
                        }
                        if (res.Slot.EndTime >= end)
                        {
                            end = res.Slot.EndTime;
                        }
                    }

                    StartTime = start;
                    EndTime = end;
                    reservations = value;
                }
            }

            private DateTime startTime;
            public DateTime StartTime
            {
                get { return startTime; }
                set { startTime = value; }
            }

            private DateTime endTime;
            public DateTime EndTime
            {
                get { return endTime; }
                set { endTime = value; }
            }

            /// <summary>
            /// Leaves the list null and both times at default(DateTime).
            /// </summary>
            public NodeReservationsWrapper()
            { }

            /// <summary>
            /// Goes through the Reservations setter, so StartTime and EndTime are computed from the
            /// list here.
            /// </summary>
            public NodeReservationsWrapper(string resId, IList<NodeReservation> nodeReses)
            {
                ReservationId = resId;
                Reservations = nodeReses;
            }
        }
        #endregion
    }
}
