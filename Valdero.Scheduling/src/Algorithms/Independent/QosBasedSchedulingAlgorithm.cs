namespace Valdero.Scheduling.Algorithms.Independent {

  #region 

  using System;
  using System.Collections.Generic;
  using System.Threading;
  using Valdero.Entity;
  using Valdero.Scheduling.Entity;

  #endregion

  /// <summary>
  /// Places each task on the cheapest free resource that the application's QoS budget and deadline
  /// allow. It keeps per-application execution metrics per resource and a running budget per
  /// application.
  /// </summary>
  public class QoSBasedSchedulingAlgorithm : AlgorithmBase {
    #region implement methods of SchedulingAlgorithm
    /// <summary>
    /// Kept sorted by ascending CostPerHour by AddFreeResource, so index 0 is the cheapest free
    /// resource.
    /// </summary>
    private List<Resource> freeResources = new  List<Resource>();

    //tracks the execution time for the current work units in the application 
    private Dictionary<string, List<ResourceMetric>> resourceMetrics = 
      new Dictionary<string, List<ResourceMetric>>();

    //tracks the global budget for each application
    private Dictionary<string, double> budgetCache = new Dictionary<string, double>();

    protected List<Resource> Resources {
      get {
        return this.freeResources;
      }
    }

    /// <summary>
    /// Ascending order by hourly cost. Equal costs compare as 0, and List.Sort is not stable, so
    /// ties may swap.
    /// </summary>
    private int ResourceCompare(Resource x, Resource y) {
      //order the items by price... we always schedule to the cheapest availabe
      if(x.CostPerHour < y.CostPerHour) {
        return -1;
      } else if(x.CostPerHour > y.CostPerHour) {
        return 1;
      } else {
        return 0;
      }
    }

    protected override void AddFreeResource(Resource r) {

      lock(this.synchLock) {
        int lockID = DebugUtil.EnterLock();
        if(r.IsConnected && r.FreeSlots > 0) {
          this.freeResources.Remove(r);
          this.freeResources.Add(r);
        }
        // The sort runs on every add, even when the resource was not listed, so freeResources[0]
        // stays the cheapest.
        this.freeResources.Sort(this.ResourceCompare);
        DebugUtil.ExitLock(lockID);
      }

    }

    protected override void RemoveFreeResource(Resource r) {
      lock(this.synchLock) {
        int lockID = DebugUtil.EnterLock();
        this.freeResources.Remove(r);
        DebugUtil.ExitLock(lockID);
      }
    }

    protected override bool HaveFreeResources() {
      //just do the real count here... it is the best way right now
      return this.freeResources.Count > 0;
    }


    protected override void Schedule() {
      lock(this.synchLock) {
        int lockID = DebugUtil.EnterLock();

        if(this.HaveFreeResources() && this.TasksInQueue > 0) {
          //get a task to be scheduled... make sure not to keep locks here...
          Task task = this.GetNextTask(false);
          //do not alter the actual queued tasks... make sure to delegate...
          QoS qos = ApplicationStore.GetQoS(task.ApplicationId);

          //this is a simple strategy... if qos is null schedule normal...
          if(qos == null) {            
            this.StartScheduleTask(this.freeResources, this.GetNextTask());          
          } else {

            if(!this.CheckFeasibility(qos)) {
              //if the application is not feasible... clear the resource usage metrics... 
              this.resourceMetrics.Remove(task.ApplicationId);
              this.budgetCache.Remove(task.ApplicationId);
            }

            //if there is no list of resource metrics.. 
            if(!this.resourceMetrics.ContainsKey(task.ApplicationId)) {
              //handle the scheduling of the task to milk out valuable execution time data...
              this.budgetCache[task.ApplicationId] = qos.BudgetRemaining - freeResources[0].CostPerHour;
              this.resourceMetrics[task.ApplicationId] = new List<ResourceMetric>();
              this.StartScheduleTask(this.freeResources, this.GetNextTask());
            } else {
              //only proceed if we know the task execution time on at least one resource            
              if(this.resourceMetrics[task.ApplicationId].Count > 0) {
                if(qos.OptimizationStrategy == OptimizationStrategy.OptimizeCost) {
                  //this is an optimal cost scheduling; we try to bring the execution time as 
                  //close to the deadline but still within it.
                  this.CostOptimizationSchedule(task, qos);
                } else if(qos.OptimizationStrategy == OptimizationStrategy.OptimizeTime) {
                  //this is an optimal time scheduling; we try to bring the execution time 
                  //as close to the deadline but still within it;
                  this.TimeOptimizationSchedule(task.ApplicationId, qos);
                } else {
                  //for now we do not consider strict deadlines and costs... just schedule to whatever is free
                  this.StartScheduleTask(this.freeResources, this.GetNextTask());
                }
              } else {
                // we dont know the execution time... cant do anything... wait for post process
                // may fail if optimization cannot be performed because we dont know execution time!!!
              }
            }
          }
        } else {
          this.canSchedule.Reset();
        }

        DebugUtil.ExitLock(lockID);

      }
    }

    private bool CheckFeasibility(QoS qos) {
      return true;
    }

    protected virtual	void CostOptimizationSchedule(Task task, QoS qos) {

      //this must be something like budget remaining over number of work units remaing*average execution time on a resource
      double averageBudget = this.GetAverageBudget(task.ApplicationId, qos);

      List<Resource> connectedResources = this.GetConnectedResources();
      //sort the resources...
      connectedResources.Sort(this.ResourceCompare);
      List<Resource> availableResources = new List<Resource>();

      foreach(Resource r in connectedResources) {
        if(r.CostPerHour <= averageBudget) {
          availableResources.Add(r);
        }
      }

      //perform the actual scheduling... we still perform this op with locks so as not to lose consistency      
      this.DoCostSchedule(task, qos, availableResources);

    }

    private void DoCostSchedule(Task task, QoS qos, List<Resource> availableResources) {
      //check if there are resources that can comply... if not you will simply have to wait as timeout
      //was not explicitly specified. Either the budget has not yeat been allocated or it is wrong

      TimeSpan yardstick = qos.TimeRemaining;
      double budget = qos.BudgetRemaining;
      int remainingWork = qos.WorkRemaining;
      //count > 0 ensures that low budget will cause us to wait for more
      if(availableResources.Count > 0) {
        // Integer division: 10 tasks over 3 resources gives 3 × the average task time.
        TimeSpan timePerResource = new TimeSpan((remainingWork / availableResources.Count) * qos.AverageTaskExecutionTime.Ticks);
        //we need to keep the Main thread asleep for some period of time then go wake up...  
        //The value of the asleep time will depend on the work granularity... e.g. number of 
        //tasks in the workload and the execution time...
        TimeSpan sleepTime = new TimeSpan(0, 0, 1);

        Resource resource = null;
        //starting at the cheapest resource...
        foreach(Resource r in availableResources) {
          //get the execution time to exploit this resource...

          ResourceMetric metric = this.GetResourceMetric(task.ApplicationId, r.Id);
          // A resource with no metric for this application is taken at once, in cost order, to
          // learn its speed.
          if(metric != null) {

            //we use the resource if it has work but the expiration time till when it last applies
            //is sooner than when we would have finished running all tasks from the application
            if(r.AssignedTasks.Count > 0) {
              //then it is possible the resource will take up more tasks...
              //get the time the resource will be free after executing all the currently assigned tasks
              //partly the time right now, partly the expiration time it has
              //think of the work consigned to it by other jobs and if we push in some tasks this will also 
              //greatly affect the overall execution time, cost and the deadline for our own application.
              DateTime freeAt = DateTime.MaxValue;
              //let us loop through starting from the first... *assumption*: they are sorted by expiration time...
              foreach(Task t in r.AssignedTasks) {
                // freeAt only ever moves earlier. It ends as the earliest expected finish among
                // the assigned tasks with known metrics, not the latest.
                if(t.ApplicationId == task.ApplicationId) {
                  //this is the same application
                  if(freeAt >= t.ScheduleTime.Add(metric.AverageExecutionTime)) {
                    //the originally schedule task expires before starting our task...
                    //so this is when it will be done...
                    freeAt = t.ScheduleTime.Add(metric.AverageExecutionTime);
                  } else {
                    //the task expires after our task can start execution. This is eqv. to 
                    //our finish time... since we have to wait and then finish execution...
                    //so nothing changes vs the initial assumption
                  }
                } else {
                  //this is a task from a different application... we have to delay for the remaining execution time
                  //of this task change our metric for this application
                  ResourceMetric m = GetResourceMetric(t.ApplicationId, r.Id);
                  if(m != null) {
                    //we know execution time... so similar discussion as above
                    if(freeAt >= t.ScheduleTime.Add(m.AverageExecutionTime)) {
                      freeAt = t.ScheduleTime.Add(m.AverageExecutionTime);
                    }
                  } else {
                    //we dont know this applications metric either;
                    //assume it will take as much time as our own application
                  }
                }
              }//for..

              //check whether we can use the resource
              if(freeAt != DateTime.MaxValue) {
                //we know something...
                //time from now when resource will have mean value + execution value of our tasks
                TimeSpan freeIn = freeAt.Subtract(DateTime.Now);
                //there is really nothing to subtract here
                TimeSpan deadline = yardstick;
                //if there are more than one work units remaining... we have to do further consideration
                //we at least have to reserve to run ONE task... or else we will never finish
                if(remainingWork > 1) {
                  //subtract the average consumption time
                  deadline = yardstick.Subtract(metric.AverageExecutionTime);
                }
                // The resource is usable if waiting for it plus one average task still finishes
                // before the adjusted deadline.
                bool isFree = freeIn.Add(qos.AverageTaskExecutionTime) < deadline;

                if(isFree) {
                  resource = r;
                  // After picking a busy resource, a later wait lasts half the QoS average task
                  // time.
                  sleepTime = qos.AverageTaskExecutionTime;
                  break;
                }
              }
            } else {
              //the resource is all free..
              //if we can finish a task in the given deadline... 
              if(metric.AverageExecutionTime <= yardstick) {
                resource = r;
                break;
              }
            }
          } else {
            //we do not have any more knowledge for this resource... so this resource is suited for 
            //us to exploit its execution time... later when we finish we can track some information
            //about it and cache as needed...
            resource = r;
            break;

          }//if-else check whether we have any record for the resource

        }//foreach

        if(resource != null) {

          //check if this is really free...
          bool isAllocatable = true;
          // The chosen resource may be busy. The first free resource at or below its rate replaces
          // it; otherwise nothing is scheduled.
          if(resource.FreeSlots == 0) {
            //if it is not free right now...
            //then skip scheduling this task and chose the next cheapest free one...
            //yes... you read it correctly... you DONT WAIT... but schedule if you can

            isAllocatable = false;
            double currentRate = resource.CostPerHour;

            foreach(Resource r in this.freeResources) {
              if(r.CostPerHour <= currentRate) {
                //a cheap alternative
                resource = r;
                //set the flag
                isAllocatable = true;
                break;
              }
            }
          }

          if(isAllocatable) {
            //start schedle in case we found a resource to allocate...
            List<Resource> list = new List<Resource>();
            list.Add(resource);
            // One hour at the chosen rate is reserved from the remaining budget. Completion
            // deducts the real cost, and failure gives the hour back.
            this.budgetCache[task.ApplicationId] = qos.BudgetRemaining - resource.CostPerHour;
            this.StartScheduleTask(list, this.GetNextTask());
          } else {
            //hang around waiting for free resources on which to schedule the task...
            //but at the same time release the lock... This can cause race conditions 
            //around whether another job was scheduled or not... but we are not too worried
            //since the scheduling is done on the quantitative deadline 
            //regardless of which jobs come in.

            //we only wait for half the time-slice
            Monitor.Wait(this.synchLock, (int)sleepTime.TotalMilliseconds / 2);
          }
        }
      } else {
        // reduced budget... no resource available... should just wait...
        // budget constraints not enough and we cant just increase it without explicitly agreeing on it initially...
      }
    }

    protected virtual void TimeOptimizationSchedule(string applicationId, QoS qos) {
      //this is the time optimization optimal algorithm
      //the budget remaining is allotted per work unit remaining
      //where each work unit represents the time it took us to complete the last task
      //on the last allocated resource.
      double budget = this.GetAverageBudget(applicationId, qos);
      //take fastest.. and if you can afford then use it... 
      //if we cannot afford... then do nothing
      //this is quantized resource pools... so maybe the cheapest is not the fastest... can lead to infeasible situations
      //if we dont have any threshold for waiting period before deadline;
      //where deadline will be always enforced with execution time
      Resource r = this.freeResources[0];
      if(r.CostPerHour <= budget) {
        // The whole free list is passed, so the task may land on a resource other than r, but r's
        // rate is what gets reserved.
        this.StartScheduleTask(this.freeResources, this.GetNextTask());
        this.budgetCache[applicationId] = qos.BudgetRemaining - r.CostPerHour;
      } else {
        //dont wait; should skip and schedule whenever possible...
      }
    }

    /// <summary>
    /// Per-unit budget: 100 left over 20 units is 5. With an average task of 2.5 h this becomes 2
    /// per hour. Averages of an hour or less are not scaled. WorkRemaining of 0 divides by zero
    /// here.
    /// </summary>
    private double GetAverageBudget(string applicationId, QoS qos) {
      //this must be something like budget remaining over number of work units remaing*average execution time on a resource
      //in case it is there get from the budget tracker

      double globalBudget = qos.BudgetRemaining;
      if(this.budgetCache.ContainsKey(applicationId)) {
        globalBudget = this.budgetCache[applicationId];
      }
      // This reads the cached budget when one is held, else qos.BudgetRemaining.
      double averageBudget = globalBudget / qos.WorkRemaining;
      //normalize over hour...
      if(qos.AverageTaskExecutionTime.TotalHours > 1) {
        averageBudget /= qos.AverageTaskExecutionTime.TotalHours;
      }
      return averageBudget;
    }

    private ResourceMetric GetResourceMetric(string applicationId, string resourceId) {
      ResourceMetric metric = null;
      if(this.resourceMetrics.ContainsKey(applicationId)) {
        metric = this.resourceMetrics[applicationId].Find(delegate(ResourceMetric resource) {
          return resourceId == resource.ResourceId;
        });
      }
      return metric;
    }

    protected override void PostProcessTask(Task task) {
      //this is doing checks before the lock is acquired... 
      //however in case this thing needs to wait for the lock... the time will be lost...
      System.Threading.ParameterizedThreadStart startProcess = new System.Threading.ParameterizedThreadStart(this.DoProcessTask);
      // Processing runs on its own thread, so the caller returns before synchLock is taken.
      Thread processThread = new Thread(startProcess);
      processThread.Name="PostProcessTask-Thread";
      processThread.Start(task);
    }

    protected void DoProcessTask(Object oTask) {
      if(oTask != null) {
        Task task = (Task)oTask;
        lock(this.synchLock) {
          int lockID = DebugUtil.EnterLock();

          try {
            if(task.Status == TaskStatus.Completed || task.Status == TaskStatus.Aborted) {
              //task completed or aborted is also appearing (from Scheduling Status Change of Application)
              QoS qos = ApplicationStore.GetQoS(task.ApplicationId);
              if(qos != null) {
                string applicationId = task.ApplicationId;
                //if the task schedule time is DateTime.MaxValue the task has been aborted
                if(task.ScheduleTime == DateTime.MaxValue) {
                  //we increment the work completed and update
                  qos.WorkCompleted++;
                } else {
                  // Completions without a valid schedule and completion time are skipped for
                  // metrics, cost and count.
                  if(task.CompletionTime > task.ScheduleTime && task.CompletionTime < DateTime.MaxValue) {
                    //calculate the time the task tool to execute
                    TimeSpan elapsed = task.CompletionTime.Subtract(task.ScheduleTime);
                    string resourceId = task.AllocatedResource;
                    ResourceMetric metric = this.GetResourceMetric(applicationId, resourceId);
                    if(metric == null) {
                      //this is the first one from the resource; so far nothing is known about it
                      //simply create a new one from the execution time and update our knowledge-base
                      metric = new ResourceMetric(resourceId);
                      // Equals compares by ResourceId only. This throws if the application has no
                      // metric list, for example after its entry was removed; the catch below logs
                      // it.
                      if(!this.resourceMetrics[applicationId].Contains(metric)) {
                        this.resourceMetrics[applicationId].Add(metric);
                      }
                    }
                    Resource ownerResource = this.GetConnectedResources().Find(delegate(Resource newResource) {
                      return resourceId == newResource.Id;
                    });
                    double rate = ownerResource != null ? ownerResource.CostPerHour : 0;
                    //proportional cost    
                    double cost = rate * elapsed.TotalHours;
                    metric.ReMeasure(elapsed);
                    qos.BudgetSpent += cost;

                    //update average execution time... this is a running mean
                    qos.AverageTaskExecutionTime = new TimeSpan(((qos.AverageTaskExecutionTime.Ticks *
                                                                  qos.WorkCompleted) + elapsed.Ticks) / (qos.WorkCompleted + 1));
                    qos.WorkCompleted++;

                    _logger.Info("The average execution time for the work unit in the application is " +
                          qos.AverageTaskExecutionTime.TotalHours + " hour");
                    //deduct from budget
                    budgetCache[applicationId] = budgetCache[applicationId] - cost;
                  }
                }
                // MOVED: TO PREVENT DOUBLE COUNT OF TASKS
                ApplicationStore.UpdateQoS(task.ApplicationId, qos);
              }
            } else if(task.Status == TaskStatus.Failed) {
              //return back the remaining task time for the application... its lost... 

              Resource ownerResource = this.GetResourceByID(task.AllocatedResource);
              // A failed task returns the hour reserved when it was scheduled.
              this.budgetCache[task.ApplicationId] += ownerResource.CostPerHour;
            }
          } catch(Exception ex) {
            _logger.Warn(String.Format("Failed to post process task [Id:{0}] [Msg:{1}, Type:{2}]", task.Id, ex.Message,ex.GetType().FullName), ex);
          }

          DebugUtil.ExitLock(lockID);

        }

      } //if ends..

    }
    #endregion
  }

  /// <summary>
  /// Running mean of execution times for one application on one resource. Identity is the resource
  /// id.
  /// </summary>
  internal class ResourceMetric {

    private string id;
    private TimeSpan avgExecutionTime = new TimeSpan(0, 0, 0);
    private int unitsOfWork = 0;

    public string ResourceId {
      get {
        return this.id;
      }
    }

    public ResourceMetric(string id) {
      if(string.IsNullOrEmpty(id)) {
        throw new ArgumentException("Resource Id");
      }

      this.id = id;
    }

    public TimeSpan AverageExecutionTime {
      get {
        return avgExecutionTime;
      }
    }

    public int TotalWorkUnits {
      get {
        return unitsOfWork;
      }
    }

    public void ReMeasure(TimeSpan executionTime) {
      if(executionTime.Ticks > 0) {
        // Interlocked guards the counter only; the mean update below is not atomic.
        Interlocked.Increment(ref this.unitsOfWork);

        //compute the new mean value
        long ticks = ((avgExecutionTime.Ticks * (unitsOfWork - 1)) + executionTime.Ticks) / unitsOfWork;
        avgExecutionTime = new TimeSpan(ticks);
      }

    }

    public TimeSpan GetTimeConsumption() {
      TimeSpan totTimeConsumed = new TimeSpan(0);
      if(unitsOfWork > 0) {
        // The total is the average times the count, in ticks: 3 units at 5 s give 15 s.
        totTimeConsumed = new TimeSpan(unitsOfWork * avgExecutionTime.Ticks);
      }
      return totTimeConsumed;
    }

    public double GetCostConsumption(double hourlyRate) {
      if(hourlyRate < 0) {
        throw new ArgumentException("Hourly rate cannot be less than zero.");
      }

      double totalCost = 0.0;
      // This returns the cost of one average execution, not of all units. A 0.5 h average at 4 per
      // hour gives 2.
      if(unitsOfWork != 0) {//don't bother to compute without any work units
        double totalHours = this.AverageExecutionTime.TotalHours;
        if(totalHours > 0) {
          totalCost = totalHours * hourlyRate;
        }
      }

      return totalCost;
    }

    public override bool Equals(object obj) {
      bool com = false;
      if(obj != null && obj is ResourceMetric) {
        ResourceMetric met = (ResourceMetric)obj;
        // Resource id is never null after construction, so equality comes down to matching ids.
        com = (met.ResourceId != null && met.ResourceId.Equals(this.ResourceId));
      }

      return com;
    }

    public override int GetHashCode() {
      return this.ResourceId.GetHashCode();
    }
  }
}
