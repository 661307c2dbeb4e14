using System;

using Valdero.Entity;
using Valdero.Scheduling.Entity;

namespace Valdero.Scheduling.Algorithms.Independent
{
    /// <summary>
    /// This algorithm maintains a constant overhead and a average completion time for all the tasks in the system.
    /// </summary>
    public class EnhancedDeadlineAwareProvisioningAlgorithm : ApplicationAwareProvisionAlgorithmBase
    {

        /// <summary>
        /// Provides a custome logic for provisioning.
        /// </summary>
        /// <param name="task"></param>
        protected override void PostProcessTask(Task task)
        {
            lock (synchLock)
            {
                int tag = DebugUtil.EnterLock();
                // Only queued and completed tasks are acted on. Failed, aborted and requeued tasks
                // leave QoS and resources untouched.
                if (task.Status == TaskStatus.Queued 
                    || task.Status == TaskStatus.Completed)
                {
                    QoS qos = this.GetQoS(task.ApplicationId);
                    base.UpdateQos(task, qos);
                     
                    int localResources = GetResourceCount(task.ApplicationId);

                    // Grow is checked first, and shrink is considered only when no growth is
                    // needed.
                    if (GrowRequired(task, qos))
                    {
                        int extra = CalculateExtraResources(task, qos, localResources);
                        for (int i = 0; i < extra; i++)
                        {
                            base.DoProvisionResource(task);
                        }
                    }
                    else if (ShrinkRequired(task, qos))
                    {
                        base.DoReleaseResource(task);
                    }
                }
            }
        }

        /// <summary>
        /// The enhanced deadline driven provisioning
        /// </summary>
        /// <param name="task"></param>
        /// <param name="qos"></param>
        /// <returns></returns>
        protected override bool GrowRequired(Task task, QoS qos)
        {
            if (qos == null)
                return false;

            int remainingWork = qos.WorkRemaining;
            int nbResources = GetResourceCount(task.ApplicationId);

            if (nbResources == 0)
                return true;
                
            // The work is rounded up per resource. For example, 10 tasks on 3 resources gives 4
            // tasks, which at 30s each is 120s.
            int numberPerResource = (int)Math.Ceiling((double)remainingWork / nbResources); 
            double executionTimeNeeded = numberPerResource * qos.AverageTaskExecutionTime.TotalSeconds;
            
            // Both sides are floored to whole seconds, so growth needs at least a full second of
            // overrun.
            return Math.Floor(executionTimeNeeded) > Math.Floor(qos.TimeRemaining.TotalSeconds);

        }

        /// <summary>
        /// The enhaced deadline driven provisioning
        /// </summary>
        /// <param name="task"></param>
        /// <param name="qos"></param>
        /// <returns></returns>
        protected override bool ShrinkRequired(Task task, QoS qos)
        {
            if (qos == null || task.Status != TaskStatus.Completed)
                return false;
            
            int remainingWork = qos.WorkRemaining;
            //nb of resources, not counting the one the task is leaving
            int nbResources = GetResourceCount(task.ApplicationId) - 1;
            // a lone resource is kept while work remains
            if (nbResources < 1)
                return remainingWork == 0;
            
            int numberPerResource = (int)Math.Ceiling((double)remainingWork / nbResources);
            //add one task for the time the task is being processed
            double executionTimeNeeded = (numberPerResource + 1) * qos.AverageTaskExecutionTime.TotalSeconds;
            return executionTimeNeeded < qos.TimeRemaining.TotalSeconds;
        }

        /// <summary>
        /// Counts the provisioned, outstanding and requested resources of the
        /// application together with all the shared resources.
        /// </summary>
        /// <param name="applicationId"></param>
        /// <returns></returns>
        protected override int GetResourceCount(string applicationId)
        {
            int count = 0;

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

            // Every shared resource counts toward each application, unlike the base count.
            count += this.sharedResourceIds.Count;

            return count;
        }
        
        /// <summary>
        /// Calculate the number of extra resources which should be meaningfully applied.
        /// This calculation specify a two phase model:
        /// 1.Initial Phase:
        /// If there is no any knowledge about this application, then this phase will provisioned points
        /// of resource for sampling.
        /// 2.Sampling Phase
        /// According to information sampled, this phase calculate an appropriate number of resouces which
        /// should be applied for the application to finish all tasks in the backlog.      
        /// </summary>
        /// <param name="task"></param>
        /// <param name="qos"></param>
        /// <param name="localResources"></param>
        /// <returns>extra resources should be applied from a pool</returns>
        private int CalculateExtraResources(Task task, QoS qos, int localResources)
        {
            double totalExecTime = qos.AverageTaskExecutionTime.TotalSeconds;
            // This is how many tasks one resource can still finish before the deadline. A zero
            // average gives an infinite quotient that the int cast does not handle.
            int originalTaskNb = (int)Math.Floor(qos.TimeRemaining.TotalSeconds / totalExecTime);
            
            // This is how many task slots are lost while a new resource starts up. For example,
            // 240s of startup at 60s per task gives 4.
            int startupTaskNb = (int)Math.Floor(startupTime / totalExecTime);
            
            int waitingTaskNb = qos.WorkRemaining - localResources;

            int extraResources;
            
            // If a new resource can still do useful work after its startup, the shortfall is
            // spread over its remaining slots. Otherwise the count falls back to the tasks that
            // local resources cannot reach.
            if (originalTaskNb - startupTaskNb > 0)
            {
                //from local evaluation
                extraResources = (int)Math.Ceiling((
                    ((1d - originalTaskNb) * localResources + waitingTaskNb) / (originalTaskNb - startupTaskNb)));
            }
            else
            {
                extraResources = waitingTaskNb - localResources * (startupTaskNb + 1);
            }

            // The result is clamped to between 0 and the number of waiting tasks, so a negative
            // waiting count also yields 0.
            if (extraResources < 0)
                extraResources = 0;

            if (extraResources > waitingTaskNb)
                extraResources = waitingTaskNb;

            AlgorithmBase._logger.Debug("Estimation:<true> [AppId:{3}, remaining:{0}, waiting tasks:{1}/{2}, av.res.: {4}, runtime:{5}, extra:{6}]"
                   , new object[] { qos.TimeRemaining.TotalSeconds, waitingTaskNb, qos.TotalWork, task.ApplicationId, localResources, totalExecTime, extraResources });
            return extraResources;
        }

        /// <summary>
        /// In seconds
        /// </summary>
        private double startupTime = 240;
    }
}
