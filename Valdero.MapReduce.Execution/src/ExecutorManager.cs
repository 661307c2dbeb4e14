using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Valdero.MapReduce.Protocol;

namespace Valdero.MapReduce.Execution
{
  #region ExecutorManager class
  /// \brief <b>ExecutorManager</b> is responsible for managing executors (tasks).
  ///          - It gets tasks from AddTask and adds them onto the waiting queue.
  ///          - A task is dispatched from waiting queue if there are free resources.
  ///          - It reports finished tasks to scheduler.
  ///          - It reports progress of running tasks to scheduler.
  [Serializable]
  public class ExecutorManager : MarshalByRefObject
  {
    #region Statistical members
    // Statistics
    private int acceptedMapTasks;
    private int completedMapTasks;
    private int failedMapTasks;
    private int killedMapTasks;
    private int acceptedReduceTasks;
    private int completedReduceTasks;
    private int failedReduceTasks;
    private int killedReduceTasks;
    #endregion

    #region Constants
    private const int DefaultReportInterval = 1000;         ///< default progress report interval (in millisec)
    #endregion

    #region Variables
    private Logger logger = new Logger();

    // Controlling members
    private int maxExecutors = 1;                           ///< The maximum number of executors it can create.
    private bool bStop = false;                             ///< A flag to stop.
    private StorageClientCfg storageCfg;                    ///< The storage client configuration

    // Task/job buffer
    private Dictionary<string, JobInExecution> jobDic;      ///< A set of jobs.
    private Dictionary<string, TaskInExecution> taskDic;    ///< A set of tasks.
    private IList<String> activeTasks;                      ///< ExecutionIDs of active tasks now.
    private Queue<String> pendingTasks;                     ///< A queue of pending tasks.

    // Report
    private Queue<TaskFinish> finishQueue = new Queue<TaskFinish>();    ///< a queue for finish reports
    private AutoResetEvent waitTaskFinish = new AutoResetEvent(false);  ///< signal of new finished task
    private Thread completeThread;                                      ///< A thread to report complete

    // Commands
    private Queue<SchedulerCommand> commandQueue = new Queue<SchedulerCommand>();
    private AutoResetEvent waitCommand = new AutoResetEvent(false);
    private Thread commandThread;

    // Report progress thread
    private Thread reportThread = null;

    /// <summary>
    /// Raised when a task has finished.
    /// </summary>
    public event EventHandler<ManagerTaskFinishEventArgs> TaskFinished;

    /// <summary>
    /// Raised periodically with the progress of the executing tasks.
    /// </summary>
    public event EventHandler<ManagerTaskProgressEventArgs> TaskProgress;
    #endregion

    #region The ExecutorManager constructor
    /// <summary>
    /// The constructor starts no threads. Nothing is processed until Start is called.
    /// </summary>
    public ExecutorManager (int maxExecutors, StorageClientCfg cfg)
    {
      // initialize statistical data members
      acceptedMapTasks = 0;
      completedMapTasks = 0;
      failedMapTasks = 0;
      killedMapTasks = 0;
      acceptedReduceTasks = 0;
      completedReduceTasks = 0;
      failedReduceTasks = 0;
      killedReduceTasks = 0;

      this.maxExecutors = maxExecutors;
      // keep the storage client configuration
      this.storageCfg = cfg;
      // initialize the collections
      this.jobDic = new Dictionary<string, JobInExecution> ();
      this.taskDic = new Dictionary<string, TaskInExecution> ();
      this.activeTasks = new List<string> ();
      this.pendingTasks = new Queue<string> ();

      // Reset ReportProgress thread
      reportThread = null;
    }
    #endregion

    #region Public interface
    /// <summary>
    /// Start threads.
    /// </summary>
    public void Start ()
    {
      // Clearing the flag here lets the manager start again after Stop.
      bStop = false;

      // Start command processing thread
      this.commandThread = new Thread (new ThreadStart (ProcessCommand));
      this.commandThread.Start ();

      // Start progress reporting thread
      this.reportThread = new Thread (new ThreadStart (this.ReportProgress));
      this.reportThread.Start ();

      // Start the complete reporting thread
      this.completeThread = new Thread (new ThreadStart (this.ReportFinish));
      this.completeThread.Start ();
    }

    /// <summary>
    /// Stop all threads.
    /// </summary>
    public void Stop ()
    {
      // Setting the flag alone would leave the command and finish threads waiting until their
      // timeouts. Setting both events wakes them so they see bStop at once.
      this.bStop = true;

      if (this.waitTaskFinish != null) {
        this.waitTaskFinish.Set ();
      }

      if (this.waitCommand != null) {
        this.waitCommand.Set ();
      }
    }
    #endregion

    #region AddCommand: Adding a command from Manager to the command queue
    /// <summary>
    /// Enqueue a command from Manager
    /// </summary>
    /// <param name="command">the command to process</param>
    public void AddCommand (SchedulerCommand command)
    {
      lock (this.commandQueue) {
        this.commandQueue.Enqueue (command);
        // Set is called inside the lock, so a command is always in the queue before ProcessCommand
        // is woken.
        this.waitCommand.Set ();
      }
    }
    #endregion

    #region Event Listeners
    /// <summary>
    /// The finish event listener for received finish notification.
    /// </summary>
    private void OnTaskFinished (object sender, TaskFinishEventArgs args)
    {
      // This runs on the executor's thread. The report is only queued here, and the ReportFinish
      // thread does the bookkeeping and notifies the scheduler.
      logger.Info ("Manager received TaskFinish for {0}!", args.Task.ExecutionID);
      lock (finishQueue) {
        finishQueue.Enqueue (args.Task);
        waitTaskFinish.Set ();
      }
    }

    /// <summary>
    /// The progress event listener for received progress notification.
    /// </summary>
    private void OnTaskProgress (object sender, TaskProgressEventArgs args)
    {
      lock (taskDic) {
        if (taskDic.ContainsKey (args.TaskID)) {
          TaskInExecution taskInExec = taskDic [args.TaskID];
          // Progress for a task that is not in taskDic, for example after its job was removed, is
          // ignored.
          taskInExec.CurrentPos = args.Position;
          taskInExec.NumRecord = args.Record;
        }
      }
    }
    #endregion

    #region ProcessCommand (thread function) -- Processing messages in commands
    /// <summary>
    /// Thread function of processing command pushed from scheduler.
    /// </summary>
    private void ProcessCommand ()
    {
      while (!bStop) {
        // Check command queue
        SchedulerCommand command = null;
        lock (this.commandQueue) {
          if (this.commandQueue.Count > 0) {
            command = this.commandQueue.Dequeue ();
          }
        }

        if (command != null) {
          if (command is ExecTaskCommand) {
            ExecTaskCommand execCommand = (ExecTaskCommand) command;
            // Commands run one at a time on this thread in arrival order. An ExecTaskCommand
            // therefore always reaches AddTask before a later StopTaskCommand or RemoveJobCommand
            // for the same task.
            this.AddTask (execCommand.TaskInfo, execCommand.SchedulerUri, execCommand.Context);
          } else if (command is StopTaskCommand) {
            StopTaskCommand stopCommand = (StopTaskCommand) command;
            this.StopTask (stopCommand.ExecutionID);
          } else if (command is RemoveJobCommand) {
            RemoveJobCommand removeCommand = (RemoveJobCommand) command;
            this.RemoveJob (removeCommand.JobID);
          }
        } else {
          // This wait only happens when the queue was empty. The 3000 ms timeout makes the loop
          // re-check bStop without a signal. Several Set calls on the AutoResetEvent collapse into
          // one, but no command is lost because the loop dequeues until the queue is empty before
          // waiting again.
          this.waitCommand.WaitOne (3000, false);
        }
      }
    }
    #endregion

    #region TaskFinishAndTryExecutePendingTask: Notified for a task completion
    /// <summary>
    /// When a certain task finihsed, it is notified to ExecutorManager. ExecutorManager
    /// will stop this task and check any pending tasks to run. 
    /// </summary>
    /// <param name="finishedTask">the task finished</param>
    private void TaskFinishAndTryExecutePendingTask (String finishedTask)
    {
      // FIRST: if any pending tasks, we run pending tasks firstly
      IList<String> newActiveTasks = new List<String> ();
      // The finished task's slot is freed and pending tasks are promoted under one activeTasks
      // lock. Because of this, the active count never exceeds maxExecutors.
      lock (activeTasks) {
        // remove finished task
        if (activeTasks.Contains (finishedTask)) {
          activeTasks.Remove (finishedTask);
        }

        // fetch some pending tasks to active tasks
        while (activeTasks.Count < maxExecutors) {
          if (pendingTasks.Count > 0) {
            string executionID = pendingTasks.Dequeue ();

            lock (taskDic) {
              // A pending ID whose task is no longer in taskDic is dequeued and dropped, so it
              // never takes a slot.
              if (taskDic.ContainsKey (executionID)) {
                // create a new active task
                newActiveTasks.Add (executionID);
                activeTasks.Add (executionID);
              }
            }
          } else {
            break;
          }
        } // Now, we finished to check if any pending task to run
      }
      
      // Run new created active tasks
      foreach (String newActiveTask in newActiveTasks) {
        // Get the TaskInExecution object to run
        TaskInExecution newTask = null;
        lock (taskDic) {
          if (taskDic.ContainsKey (newActiveTask)) {
            newTask = taskDic [newActiveTask];
          }
        }

        if (newTask != null) {
          // get the property group
          PropertyGroup pg = null;
          lock (jobDic) {
            JobInExecution jobInExec = jobDic [newTask.JobID];
            pg = jobInExec.Context;
          }

          // Pending tasks run with the context stored for their job, not a context of their own.
          this.ExecuteTask (newTask, pg);
        } else {
          logger.Info ("Serious Error: Cannot find task to execute!");
        }
      }
    } 
    #endregion

    #region AddTask: Queueing a task
    /// <summary>
    /// Given a task instance, put it into the watiting queue and try to run it!
    /// </summary>
    /// <param name="info">information of the task to run.</param>
    private void AddTask (Valdero.MapReduce.Protocol.TaskInfo info, string schedulerUri, PropertyGroup context)
    {
      // check if the taskID has already existed.
      if (taskDic.ContainsKey (info.ExecutionID) == true) {
        // A repeated ExecutionID is logged and ignored. The task is not counted or queued again.
        logger.Info ("Impossible Errors! Task {0} resubmitted!", info.ExecutionID);
        return;
      }

      logger.Info ("Prepare to execute task {0}", info.ExecutionID);

      TaskInExecution task = new TaskInExecution (info);
      task.Status = TaskStatus.TaskCreated;

      // add this task into the task list.
      lock (taskDic) {
        taskDic.Add (info.ExecutionID, task);
      }

      // add this task to a job list.
      lock (jobDic) {
        JobInExecution job = null;
        if (jobDic.ContainsKey (info.JobID)) {
          job = jobDic [info.JobID];
        } else {
          // create a new Job
          job = new JobInExecution (info.JobID, schedulerUri, context);
          // The first task of a job creates the JobInExecution, fixing its scheduler URI and
          // context. Later tasks of the same job reuse them.
          jobDic.Add (info.JobID, job);
        }

        // add the task
        job.AddNewTask (task);
      }

      // Indicator
      if (info is MapTaskInfo)
        acceptedMapTasks++;
      else if (info is ReduceTaskInfo)
        acceptedReduceTasks++;

      // go through the standard process
      // put this task into pending list and check whether it can be
      // raised to active task.
      bool bExecTask = false;
      lock (activeTasks) {
        // The count check and the enqueue or add happen under the same lock, which keeps the
        // number of active tasks at or below maxExecutors.
        if (activeTasks.Count >= maxExecutors) {
          pendingTasks.Enqueue (task.ExecutionID);
        } else {
          // assign a new executor to this task
          activeTasks.Add (task.ExecutionID);
          bExecTask = true;
        }
      } // end of locking activeTasks

      // run this task, depending on the status of active task
      if (bExecTask == true) {
        // The task already holds a slot in activeTasks at this point. It starts outside the lock.
        ExecuteTask (task,context);
      }
    } 
    #endregion

    #region ExecuteTask: Executing
    private void ExecuteTask (TaskInExecution task, PropertyGroup context)
    {
      // Create a sandbox
      SandboxFactory factory = SandboxFactory.Instance;
      MapReduceExecutor executor = factory.CreateSandbox (task.ExecutionID, typeof (MapReduceExecutor));

      // Check whethter the sandbox has been created successfully
      if (executor == null) {
        logger.Info ("Cannot create SandboxFactory for task {0}", task.ExecutionID);
        task.Status = TaskStatus.TaskFailed;
        TaskFinishAndTryExecutePendingTask (task.ExecutionID);
        if (task.TaskInfo is MapTaskInfo) {
          MapTaskFinish finish = new MapTaskFinish (task.JobID, task.ExecutionID,
            0, TaskStatus.TaskFailed);
          finish.Failure = "Cannot create SandboxFactory!";
          this.FireTaskFinishedEvent (finish);
        } else if (task.TaskInfo is ReduceTaskInfo) {
          ReduceTaskFinish finish = new ReduceTaskFinish (task.JobID, task.ExecutionID,
            null, TaskStatus.TaskFailed);
          finish.Failure = "Cannot create SandboxFactory!";
          this.FireTaskFinishedEvent (finish);
        }
        return;
      }
      task.WorkingDir = factory.GetWorkingDirectory (task.ExecutionID);
      task.SandboxID = task.ExecutionID;
      task.Executor = executor;
      task.StorageClientCfg = this.storageCfg;
      logger.Info ("Sandbox for task {0} created!", task.ExecutionID);

      // Add listeners to TaskFinished and TaskProgress events
      executor.Initialize (task.TaskInfo, this.storageCfg,context);
      // Handlers are attached after Initialize and before Start, so progress and finish events
      // raised once the executor runs reach this manager.
      executor.TaskFinished += new EventHandler<TaskFinishEventArgs> (this.OnTaskFinished);
      executor.TaskProgress += new EventHandler<TaskProgressEventArgs> (this.OnTaskProgress);

      // run a thread to execute this task in sandbox
      executor.Start ();
      // The status changes only after Start returns. ReportProgress reports only tasks in
      // TaskExecuting, so a task does not appear in progress reports before this line.
      task.Status = TaskStatus.TaskExecuting;
    } 
    #endregion

    #region StopTask: Stop a task
    /// <summary>
    /// Stop an active TaskInExecution instance.
    /// </summary>
    /// <param name="executionID">execution id of the task to stop.</param>
    private void StopTask (String executionID)
    {
      logger.Info ("-=<>=- Stopping task {0}", executionID);
      if (taskDic.ContainsKey (executionID)) {
        TaskInExecution task = taskDic [executionID];
        task.Stop ();
        logger.Info ("-=<>=- Task {0} stopped!");
      }
    } 
    #endregion

    #region RemoveJob: Removes a job from the execution manager
    private void RemoveJob (String jobID)
    {
      logger.Info ("ExecutorManager: Removing Job: {0}", jobID);
      lock (jobDic) {
        if (jobDic.ContainsKey (jobID)) {
          JobInExecution job = jobDic [jobID];
          // Takes a snapshot of the job's task IDs before Clear empties the job. The removal loops
          // below work from this array.
          string[] outstandingTasks = job.AllTasks ();
          job.Clear ();

          // We gather a list of the aborted tasks
          IList<string> abortedActiveTasks = new List<String> ();

          logger.Info ("ExecutorManager: [JobID: {0}] Tasks to remove: {1}", jobID, ((outstandingTasks != null) ? outstandingTasks.Length : 0));
          lock (taskDic) {
            // remove all tasks this job includes.
            if (outstandingTasks != null && outstandingTasks.Length > 0) {
              foreach (string executionId in outstandingTasks) {
                logger.Info ("ExecutorManager: [JobID: {0}] Tasks to remove: {1}", jobID, executionId);

                // get task and stop it
                TaskInExecution task = taskDic [executionId];
                
                
                logger.Info("ExecutorManager: [JobID: {0}, TaskID: {1}] Status: {2}", jobID, executionId, task.Status);
                
                // check if the task is finished for any reason
                if (task.Status != TaskStatus.TaskCompleted && task.Status != TaskStatus.TaskFailed) {
                  // abort the task
                  task.Abort ();
                  
                  // add the task to the list of aborted that are not in the list of
                  // active tasks
                  abortedActiveTasks.Add (executionId);
                }
                
                task.Remove ();
                taskDic.Remove (executionId);
              }
            } // End of the tasks removal
          }

          // let's remove the task from the active ones
          lock (activeTasks) {
            // Removes every active entry that belongs to the removed job. Entries that match no
            // outstanding task stay in the list and are still logged below.
            for (int i = 0; i < activeTasks.Count; i++) {
              string activeTask = activeTasks [i];

              for (int j = 0; j < outstandingTasks.Length; ++j) {
                if (outstandingTasks [j] == activeTask) {
                  // remove the active task
                  activeTasks.RemoveAt (i);
                  // After RemoveAt, the next entry shifts into index i. Stepping i back makes the
                  // outer loop visit that entry instead of skipping it.
                  --i; // we need to decrease the index to let the for loop run correctly
                }
              } // End of the tasks outstanding check

              // we double check if the task is in the list of the aborted tasks
              if (!abortedActiveTasks.Contains (activeTask)) {
                logger.Warn (string.Format ("ExecutorManager: [JobID: {0}, TaskID:{1}] - Could not find the task in the active task list.", jobID, activeTask), null);
              } else {
                abortedActiveTasks.Remove (activeTask);
              }
            }
          } // End of the remove task from active tasks

          // The job entry is dropped last, after its tasks have left taskDic and activeTasks.
          // Until then, GetSchedulerUri can still resolve the job.
          jobDic.Remove (jobID);
          logger.Info ("ExecutorManager: [JobID: {0}] Removed.", jobID);
        } // End of the job clean up
      } // End of lock (jobDic)

      // The slots of the removed tasks go to pending tasks of other jobs.
      TaskFinishAndTryExecutePendingTask (null);
    }
    #endregion

    #region ReportFinish (thread function) -- Notify finish of a task
    /// <summary>
    /// Thread function: to handle finish a task
    /// </summary>
    private void ReportFinish ()
    {
      TaskFinish finish = null;

      while (!bStop) {
        // Check if there is a new finished task
        finish = null;
        lock (finishQueue) {
          if (finishQueue.Count > 0) {
            finish = finishQueue.Dequeue ();
          }
        }

        if (finish != null) {
          // Get task and update its status
          TaskInExecution task = null;

          lock (taskDic) {
            if (taskDic.ContainsKey (finish.ExecutionID)) {
              task = taskDic [finish.ExecutionID];
            }
          } // End lock (taskDic)

          if (task != null) {
            // Check what is returned
            if (finish is MapTaskFinish) {
              logger.Info ("Notify scheduler MapTaskFinish!");
              MapTaskFinish mtfReport = (MapTaskFinish) finish;
              // Only the chunk values are kept, copied into an array in the order the collection
              // returns them.
              ICollection<string> chunks = mtfReport.GetChunks ().Values;
              string [] resultsHashes = new string [chunks.Count];
              chunks.CopyTo (resultsHashes, 0);
              task.Results = resultsHashes;

              MapTaskInfo taskInfo = (MapTaskInfo) task.TaskInfo;
              taskInfo.SetCompleted ();
            } else if (finish is ReduceTaskFinish) {
              // Notify scheduler ReduceTaskFinish!
              logger.Info ("Notify scheduler ReduceTaskFinish!");
              ReduceTaskFinish rtReport = (ReduceTaskFinish) finish;
              // A reduce task always yields exactly one result entry, which may be null.
              task.Results = new String[1];
              task.Results [0] = rtReport.Result;

              // update the task info
              ReduceTaskInfo theInfo = (ReduceTaskInfo) task.TaskInfo;
              theInfo.SetFinish (rtReport.Result, null);

              // process the local files
              if (rtReport.LocalFiles != null && rtReport.LocalFiles.Count > 0) {
                foreach (string localFile in rtReport.LocalFiles) {
                  theInfo.AddLocalFile (localFile, null);
                }
              }
            }

            // Update task execution status. This will be also included in task progress!
            task.Status = finish.FinalStatus;

            // 1. Check if there is any task existed to run.
            // 2. Stop this task and remove it from active task queue.
            // 3. Fire a TaskFinish event.
            TaskFinishAndTryExecutePendingTask (task.ExecutionID);
            // The event fires after pending tasks have been promoted. GetCurrentStatus therefore
            // reflects the slots those new tasks now occupy.
            FireTaskFinishedEvent (finish);
          }
          else {
            logger.Info ("Cannot find task for TaskFinish {0}!", finish.ExecutionID);
          }
        } else {
          // Wakes on a new finish signal or after DefaultReportInterval (1000 ms), whichever comes
          // first. The timeout lets the loop re-check bStop even if no signal arrives.
          waitTaskFinish.WaitOne (ExecutorManager.DefaultReportInterval, false);
        } // End if (There is a completed task)
      } // End while
    } 
    #endregion

    #region ReportProgress (thread function) -- Periodically reporting progress
    /// <summary>
    /// Thread function: to report progress on active tasks and manager's status
    /// </summary>
    private void ReportProgress ()
    {
      ArrayList reportList = new ArrayList ();

      while (!bStop) {
        // Reports are built only while someone is subscribed. Otherwise the thread just sleeps for
        // DefaultReportInterval.
        if (this.TaskProgress != null) {
          // go through all active tasks to generate progress
          reportList.Clear ();
          string schedulerUri = null;
          // jobDic before taskDic, the order RemoveJob takes them in (GetSchedulerUri takes jobDic).
          lock (jobDic) lock (taskDic) {
            IDictionaryEnumerator ie = taskDic.GetEnumerator ();
            while (ie.MoveNext ()) {
              TaskInExecution task = (TaskInExecution) ie.Value;
              if (task.Status == TaskStatus.TaskExecuting) {
                // generate report
                TaskProgressReport taskReport = new TaskProgressReport (task.JobID, task.ExecutionID);
                taskReport.NumRecord = task.NumRecord;
                taskReport.Progress = task.Progress;
                reportList.Add (taskReport);

                // get Scheduler uri
                if (schedulerUri == null) {
                  // One scheduler URI is sent per report, taken from the job of the first
                  // executing task found. It stays null when no task is executing.
                  schedulerUri = GetSchedulerUri (task.JobID);
                }
              }
            }
          }

          // get current status
          ExecManagerStatus theStatus = this.GetCurrentStatus ();

          // Copy taskReports
          TaskProgressReport [] taskReports = null;
          // taskReports stays null when no task is executing, but the status event still fires.
          if (reportList.Count > 0) {
            taskReports = new TaskProgressReport [reportList.Count];
            reportList.CopyTo (taskReports, 0);
          }

          // fire event
          if (this.TaskProgress != null) {
            ManagerTaskProgressEventArgs argus =
              new ManagerTaskProgressEventArgs (theStatus, taskReports, schedulerUri);
            this.TaskProgress (this, argus);
          }
        }

        // Unlike the other threads, this one sleeps and does not wait on an event, so Stop can
        // take up to DefaultReportInterval to end it.
        Thread.Sleep (ExecutorManager.DefaultReportInterval);

      } // End of while
    } 
    #endregion

    #region Helpers

    #region FireTaskFinishedEvent: Firing the event of task finished
    /// <summary>
    /// Fire a Manager finish task event which notifies a task has finished to Scheduler.
    /// </summary>
    /// <param name="finish">An finish report generated by TaskExecutor.</param>
    private void FireTaskFinishedEvent (TaskFinish finish)
    {
      // The URI is looked up before the event is raised. If the job has been removed, the
      // scheduler URI in the event args is null.
      string schedulerUri = GetSchedulerUri (finish.JobID);
      if (TaskFinished != null) {
        ManagerTaskFinishEventArgs argus =
          new ManagerTaskFinishEventArgs (this.GetCurrentStatus (), finish, schedulerUri);

        // Invoke
        TaskFinished (this, argus);
      }
    } 
    #endregion

    #region GetCurrentStatus: Get the current status of execution manager
    /// <summary>
    /// Get the current ExecManagerStatus of this node.
    /// </summary>
    private ExecManagerStatus GetCurrentStatus ()
    {
      ExecManagerStatus status = new ExecManagerStatus (Valdero.Runtime.Container.NodeInfo.Uri);
      status.CanAcceptNewTask = false;

      lock (activeTasks) {
        // A node can accept work while at least one slot is free. For example, with maxExecutors 2
        // and 1 active task, CanAcceptNewTask is true.
        if (activeTasks.Count < maxExecutors) {
          status.CanAcceptNewTask = true;
        }
      }

      return status;
    } 
    #endregion

    #region GetSchedulerUri: Get Scheduler Uri from its JobID
    /// <summary>
    /// Get scheduler uri from JobID
    /// </summary>
    private string GetSchedulerUri (String jobID)
    {
      string schedulerUri = null;
      lock (jobDic) {
        if (jobDic.ContainsKey (jobID) == true) {
          schedulerUri = jobDic [jobID].SchedulerUri;
        }
      }

      // Returns null when the job is unknown, for example after RemoveJob has run.
      return schedulerUri;
    } 
    #endregion
    #endregion
  } 
  #endregion
}
