/*
 * Submits one serializable task through a Valdero application and prints which host ran it. Main
 * sets up the configuration, wraps a Test in a ValderoTask, submits it and then blocks on an
 * AutoResetEvent. When the work unit finishes, its handler reads the host name and IPv4 address
 * the task recorded, then stops execution. The application-finished handler sets the event, so
 * Main can stop the logger and return.
 */
using System;
using System.Net;
using System.Threading;
using System.Net.Sockets;

using Valdero.Tasks;
using Valdero.Entity;

namespace ValderoTaskDemo
{
	/// <summary>
	/// Execute stores its findings in instance fields, and the finished handler reads them back
	/// through UserTask.
	/// </summary>
	[Serializable]
  public class Test : ITask
	{
		private int a=20;
		private int b=30;

    public string executor;
    public string result;

		public void Execute()
		{
      string strHostName = Dns.GetHostName();
      IPHostEntry ipEntry = Dns.GetHostEntry(strHostName);
      executor = strHostName;
      Console.WriteLine(" " + strHostName);
      IPAddress[] addr = Dns.GetHostAddresses(strHostName);
      // With several IPv4 addresses, result keeps the last one in AddressList order; with none, it
      // stays null.
      foreach (IPAddress ip in ipEntry.AddressList)
      {
        if (ip.AddressFamily == AddressFamily.InterNetwork)
        {
          result = ip.ToString();
        }
      }
			
		}

    public string GetExecutorNode()
    {
      return executor;
    }

    public string GetIPNode()
    {
      return result;
    }
	}

  
  class MyTaskDemo
  {
    /// <summary>
    /// Main's WaitOne returns only after OnApplicationFinished calls Set.
    /// </summary>
    static AutoResetEvent semaphore;


    static ValderoApplication<ValderoTask,TaskManager> app;

    public static void Main(string[] args)
    {

      Valdero.Logger.Start();
      // A first command-line argument, when given, names the configuration file; otherwise a fixed
      // default path is used.
      Configuration conf = Configuration.GetConfiguration(args.Length > 0 ? args[0] : "C:\\Users\\demo\\Desktop\\conf.xml");
      conf.SingleSubmission = false;
      conf.ResubmitMode = ResubmitMode.ResubmitSame;
      conf.UseFileTransfer = false; 

      app = new ValderoApplication<ValderoTask, TaskManager>("Test", conf);
      app.WorkUnitFinished += new EventHandler<WorkUnitEventArgs<ValderoTask>>(OnWorkUnitFinished);
      app.WorkUnitFailed += new EventHandler<WorkUnitEventArgs<ValderoTask>>(OnWorkUnitFailed);
      app.ApplicationFinished += new EventHandler<ApplicationEventArgs>(OnApplicationFinished);
      // Created before ExecuteWorkUnit, so the event already exists when any handler reaches Set.
      semaphore = new AutoResetEvent(false);
      Test test = new Test();
      ValderoTask task = new ValderoTask(test);
      app.ExecuteWorkUnit(task);
      Console.WriteLine("Submission Time " + task.SubmissionTime.ToString());
      semaphore.WaitOne();
      
      test= (Test) task.UserTask;



      Valdero.Logger.Stop(); 
    }

    public static void OnWorkUnitFailed(Object sender, WorkUnitEventArgs<ValderoTask> args)
    {
    }

    public static void OnWorkUnitFinished(Object sender, WorkUnitEventArgs<ValderoTask> args)
    {
      Console.WriteLine("WorkUnit Finished");
      
      // The as cast gives null if UserTask is not a Test.
      Test test = args.WorkUnit.UserTask as Test;
      Console.WriteLine("hostname : " + test.GetExecutorNode());
      Console.WriteLine("IP adress : " + test.GetIPNode());
      

      app.StopExecution();
    }

    public static void OnApplicationFinished(Object sender, ApplicationEventArgs args)
    {
      semaphore.Set();

      Console.WriteLine("Application Finished");
    }

  }
}
