/*
 * Tracks one job on this node: the scheduler URI it came from, its context properties and the
 * tasks running for it, keyed by each task's execution ID. Tasks are registered once per ID, and
 * removing one both calls its own Remove and drops it from the map.
 */
namespace Valdero.MapReduce.Execution
{
    using System;
    using System.Net.Sockets;
    using System.Collections.Generic;

    using Valdero;
    using Valdero.MapReduce.SimFTP;
    using Valdero.MapReduce.Protocol;
 
  class JobInExecution
  {
    private string jobID;
    private string schedulerUri;
    private PropertyGroup context;
    private Dictionary<string, TaskInExecution> taskDic;

    public string JobID {
      get
      {
        return jobID;
      }
    }
    public string SchedulerUri {
      get
      {
        return schedulerUri;
      }
    }

    public PropertyGroup Context {
      get
      {
        return context;
      }
    }

    public JobInExecution(string jobID, string schedulerUri, PropertyGroup context)
    {
      this.jobID = jobID;
      this.schedulerUri = schedulerUri;
      this.context = context;
      this.taskDic = new Dictionary<string, TaskInExecution>();
    }

    public void Clear()
    {
      if (taskDic != null)
      {
        taskDic.Clear();
      }
    }

    public void AddNewTask(TaskInExecution task)
    {
      // A second task with an execution ID already present is silently ignored, so the first
      // registered instance stays in the map.
      if (!taskDic.ContainsKey(task.ExecutionID))
      {
        taskDic.Add(task.ExecutionID, task);
      }
    }

    public string[] AllTasks()
    {
      if (taskDic != null && taskDic.Count > 0)
      {
        String[] tmp = new String[taskDic.Count];
        taskDic.Keys.CopyTo(tmp, 0);
        return tmp;
      }
      // Returns null rather than an empty array when no tasks are held, so callers must check for
      // null before iterating.
      return null;
    }

    public void RemoveTask(string taskID)
    {
      if (taskDic.ContainsKey(taskID))
      {
        TaskInExecution task = taskDic[taskID];
        // The task's Remove runs before the map entry is dropped, so the task is still reachable
        // here if Remove throws.
        task.Remove();
        taskDic.Remove(taskID);
      }
    }
  }
}
