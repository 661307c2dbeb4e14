namespace Valdero.Scheduling.Algorithms.Independent {
  #region

  using System;
  using System.Collections.Generic;

  using Valdero.Scheduling.Entity;
  using Valdero.Provisioning;

  #endregion

  /// <summary>
  /// Base for schedulers that grow and shrink a pool of provisioned resources. Subclasses decide
  /// when to grow or shrink; this class tracks requests, arrivals and the free list, all under
  /// synchLock.
  /// </summary>
  public abstract class ProvisionAlgorithmBase : AlgorithmBase {

    #region Internal members

    /// <summary>
    /// Maps a provision request id to the number of resources it asked for. An entry is dropped
    /// when the provisioning response arrives, whatever its status.
    /// </summary>
    protected Dictionary<string, int> outstandingRequests = new Dictionary<string, int>();
    /// <summary>
    /// Ids reported as provisioned whose join event has not yet reached AddFreeResource. They still
    /// count toward the pool size, so a grow check does not ask twice.
    /// </summary>
    protected List<string> outstandingProvisionedIDs = new List<string>();
    protected Dictionary<string,Resource> provisionedResourses = new Dictionary<string,Resource>();
    protected List<Resource> freeList = new List<Resource>();
    private double averageTaskExecutionTime = 0;
    private int tasksCompleted = 0;

    protected double AverageTaskExecutionTime {
      get { return averageTaskExecutionTime; }
    }

    protected int TaskCompleted {
      get { return tasksCompleted; }
    }
    #endregion

    protected abstract bool ShrinkRequired();

    protected abstract bool GrowRequired(int existingNumberOfResources);

    #region implement methods of SchedulingAlgorithm

    protected override bool HaveFreeResources() {
      return freeList.Count > 0;
    }

    protected override void AddFreeResource(Resource r) {

      lock (synchLock) {

        int lockID = DebugUtil.EnterLock();

        // A resource is only offered for scheduling when connected with a free slot. The remove
        // before the add keeps it listed once and moves it to the end.
        if (r.IsConnected && r.FreeSlots > 0) {
          r.JoinedDateTime = DateTime.Now;

          freeList.Remove(r);
          freeList.Add(r);
        }

        // The id leaves the pending-provisioned list for the provisioned ones once the resource
        // has actually joined.
        if (outstandingProvisionedIDs.Remove(r.Id)) {
          provisionedResourses[r.Id] = r;
        }

        // maybe an existing provisioned resource coming back from idle
        if (provisionedResourses.ContainsKey(r.Id)) {

          // A known provisioned resource that frees up while nothing is queued is released right
          // away and kept off the free list.
          if (TasksInQueue == 0) {
            List<string> idsForRelease = new List<string>(1);
            idsForRelease.Add(r.Id);
            FireReleaseResources(idsForRelease);
            freeList.Remove(r);
          }
        }

        DebugUtil.ExitLock(lockID);

      }

    }

    protected override void RemoveFreeResource(Resource r) {
      lock (synchLock) {

        int lockID = DebugUtil.EnterLock();
        freeList.Remove(r);
        DebugUtil.ExitLock(lockID);
      }
    }

    protected override void Schedule() {

      lock (synchLock) {
        int lockID = DebugUtil.EnterLock();

        // When there is nothing to pair, the event is reset so the scheduling loop blocks until a
        // resource or task arrives.
        if (freeList.Count > 0 && TasksInQueue > 0) {
          Task task = GetNextTask();
          StartScheduleTask(freeList.AsReadOnly(), task);        	
        }
        else {
          canSchedule.Reset();
        }

        DebugUtil.ExitLock(lockID);

      }

    }

    protected override void PostProcessTask(Task task) {
      lock (synchLock) {
        int lockID = DebugUtil.EnterLock();

        if (task.Status == TaskStatus.Queued) {

          // This counts each outstanding request as one resource, whatever size it asked for.
          // GetResourceCount sums the requested sizes instead.
          int existingResources = outstandingRequests.Count + freeList.Count + provisionedResourses.Count + outstandingProvisionedIDs.Count;
          
          bool bGrow = GrowRequired(existingResources);
          _logger.Info("ProvisioningAlgorithmBase:PostProcessTask:bGrow:" + bGrow.ToString() + ":existingResources:" + existingResources);                    
          if (bGrow) {
        	_logger.Info("bGrow2:" + bGrow.ToString());  
            // Each queued task can trigger at most one extra resource.
            DoProvisionResource(1);
          }
        }
        else if (task.Status != TaskStatus.Scheduled) {
          if (task.Status == TaskStatus.Completed) {
            // Running mean: a 10 s average over 4 tasks plus a 20 s task gives (40 + 20) / 5 = 12
            // s.
            double result = averageTaskExecutionTime * tasksCompleted;
            tasksCompleted++;
            averageTaskExecutionTime = (result + task.CompletionTime.Subtract(task.ScheduleTime).TotalSeconds) / tasksCompleted;
          }

          bool bShrink = ShrinkRequired();
          // Only resources in provisionedResourses are released on shrink; other resources stay.
          if (bShrink && !String.IsNullOrEmpty(task.AllocatedResource) && provisionedResourses.ContainsKey(task.AllocatedResource)) {
            List<string> ids = new List<string>();
            ids.Add(task.AllocatedResource);
            DoReleaseResources(ids);
          }
        }

        DebugUtil.ExitLock(lockID);

      }        	
    }

    /// <param name="sender">the object who fires OnResourceProvisioned event</param>
    /// <param name="e">holds the response of the provision request: its id, its status and the ids of the provisioned resources</param>
    protected override void ResourceProvisioningProcessed(object sender, ProvisionEventArgs e) {

      lock (synchLock) {
        int lockID = DebugUtil.EnterLock();
        try {
          ProvisionResponse resp = e.Response;
          if (resp.Status == ProvisionRequestStatus.Success) {
            // after a complete provisioning cycle of the provisioning service, 
            // the cycle fires an event to the PSA that the request has completed and the participant is provisioned & registered, 
            // the PSA then adds the participant to the free resource list

            foreach (string rId in resp.Resources) {

              // If the resource has already joined, it goes straight onto the free list. Otherwise
              // it waits in outstandingProvisionedIDs until AddFreeResource sees it.
              if (provisionedResourses.ContainsKey(rId)) {
                // NOTE: if the resource has been registered in the service, then put event notification ahead, it can help user tracking..
                if (!freeList.Contains(provisionedResourses[rId])) {
                  freeList.Add(provisionedResourses[rId]);
                }
              } else {
                // NOTE: put ids to this collection as the event that ResourceJoinEvent is not fired yet
                //       such registration is asynchronized
                outstandingProvisionedIDs.Add(rId);
              }

            }
          }

          // finally, remove the provision request from the tracking list, failed or missed requests will be added to the list for next scheduling.
          outstandingRequests.Remove(resp.RequestId);
        } catch (Exception ex) {
          // Errors are logged and swallowed, so the lock is still exited and canSchedule is still
          // set.
          _logger.Error(ex.Message, ex);
        }
        DebugUtil.ExitLock(lockID);
      }
      // schedule tasks is our goal. by the way, if we didn't find any resource, the shutdown ops will not be scheduled anymore.
      canSchedule.Set();
    }

    #endregion

    /// <summary>
    /// Same total as the grow check, except outstanding requests add their requested sizes. Two
    /// requests for 3 and 2 add 5, not 2.
    /// </summary>
    protected int GetResourceCount() {
      int requestNumber = 0;
      foreach (int remaing in outstandingRequests.Values) {
        requestNumber += remaing;
      }

      return requestNumber + freeList.Count + provisionedResourses.Count + outstandingProvisionedIDs.Count;
    }

    /// <summary>
    /// Release is fired first, then each id goes through the shared disconnect path so it also
    /// leaves the local bookkeeping.
    /// </summary>
    protected virtual void DoReleaseResources(List<string> resourceIds) {
      FireReleaseResources(resourceIds);

      // share the logic code to remove resource from our Provision Cycle
      foreach (string id in resourceIds) {
        DoDisconnectResource(id);        
      }
    }

    protected virtual void DoProvisionResource(int numberOfResources) {
      _logger.Info("ProvisioningAlgorithmBase:DoProvisionResource:numberOfResources:" + numberOfResources);		     
      ProvisionRequest req = new ProvisionRequest();
      req.Resources = numberOfResources;
      // Recorded before it is fired, so a response that comes at once finds it.
      outstandingRequests.Add(req.RequestId, numberOfResources);
      FireProvisionResources(req);
    }
  }
}
