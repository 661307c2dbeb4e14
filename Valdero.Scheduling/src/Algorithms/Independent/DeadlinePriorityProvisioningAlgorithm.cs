using System;
using Valdero.Scheduling.Entity;

namespace Valdero.Scheduling.Algorithms.Independent
{
    public class DeadlinePriorityProvisioningAlgorithm : ApplicationAwareProvisionAlgorithmBase
    {
        /// <summary>
        /// The deadline driven provisioning algorithm implementation
        /// for shrink
        /// </summary>
        /// <param name="task"></param>
        /// <param name="qos"></param>
        /// <returns></returns>
        protected override bool ShrinkRequired(Task task, Valdero.Entity.QoS qos)
        {
            bool flag = false;
            if (qos != null)
            {
                int currentResources = this.GetResourceCount(task.ApplicationId);

                // Shrink when there are more resources than remaining tasks or the work is done.
                // Otherwise shrink only if the deadline would still be met, and never below one
                // resource.
                if (qos.WorkRemaining < currentResources
                    || qos.WorkCompleted == qos.TotalWork)
                {
                    flag = true;
                }
                else
                {
                    flag = !ExceedResourceCapacity(qos, task.ApplicationId, false)
                         && (currentResources > 1);
                }
            }

            return flag;
        }

        /// <summary>
        /// The deadline driven provisioning algorithm implementation 
        /// for grow
        /// </summary>
        /// <param name="task"></param>
        /// <param name="qos"></param>
        /// <returns></returns>
        protected override bool GrowRequired(Task task, Valdero.Entity.QoS qos)
        {
            AlgorithmBase._logger.Info("DeadlinePriorityProvisioningAlgorithm:GrowRequired:" + (qos != null ? qos.Budget.ToString() : string.Empty));
            bool flag = false;
            string applicationId = task.ApplicationId;
            if (qos != null)
            {
                // Growth is judged on unscheduled work, so tasks already handed out do not trigger
                // more provisioning.
                flag = ExceedResourceCapacity(qos, applicationId, true);
            }
            return flag;
        }

        /// <summary>
        /// To determine whether the resource allocated for this application is overload(performance evaluation)
        /// based on required resource, i.e. whether the needed time is exceed the dead line
        /// </summary>
        /// <param name="qos"></param>
        /// <param name="applicationId"></param>
        /// <param name="toGrow"></param>
        /// <returns></returns>
        private bool ExceedResourceCapacity(Valdero.Entity.QoS qos, string applicationId, bool toGrow)
        {
            bool flag = false;
            int curResource = GetResourceCount(applicationId);

            if (curResource > 0)
            {
                int workRemained = 0;
                if (toGrow)
                {
                    // The integral division can be followed by a remaining number
                    workRemained = qos.TotalWork - qos.ScheduledTasks;
                }
                else
                {
                    workRemained = qos.TotalWork - qos.WorkCompleted;
                }
                // Round up so a remainder counts as a full task. For example, 10 tasks on 3 resources
                // counts as 4 per resource.
                int workPerRes = (workRemained + curResource - 1) / curResource;
                TimeSpan unitTime = qos.AverageTaskExecutionTime;
                TimeSpan notCostTime = qos.TimeRemaining;

                var costTimeSecs = unitTime.TotalSeconds * workPerRes;

                if (costTimeSecs > notCostTime.TotalSeconds)
                {
                    flag = true;
                }
                AlgorithmBase._logger.Debug("Estimation:<{5}> [AppId:{4}, TR:{0}, TN:{1}, WR:{2}, WT:{3}, CR: {6}, AVG:{7}]"
                    , new object[] { notCostTime.TotalSeconds, costTimeSecs, qos.WorkRemaining, qos.TotalWork, applicationId, flag, curResource,unitTime.TotalSeconds});
            }
            else
            {
                // With no resources at all, growth is always required.
                flag = true;
                AlgorithmBase._logger.Debug("Estimation:<{1}> [AppId:{0}, No Resources Available]", new object[] { applicationId, flag });
            }

            return flag;
        }
    }
}
