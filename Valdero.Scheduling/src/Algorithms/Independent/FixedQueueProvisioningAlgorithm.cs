using System;

namespace Valdero.Scheduling.Algorithms.Independent
{
    /// <summary>
    /// The FixedQueueProvisioningAlgorithm can work only in provisioning mode. Given
    /// the provisioning setting (minimum and maximum number of resources), it requests
    /// one ore more resources when there are tasks waiting in the queue, and the number
    /// of tasks in the queue exceeds the allocated resources of some thresholds.
    /// </summary>
    public class FixedQueueProvisioningAlgorithm : ProvisionAlgorithmBase
    {
        private int growthThreshold = 5;
        private int shrinkThreshold = 5;
        public int GrowthThreshold
        {
            get { return growthThreshold; }
            set { growthThreshold = value; }
        }
        public int ShrinkThreshold
        {
            get { return shrinkThreshold; }
            set { shrinkThreshold = value; }
        }
        /// <summary>
        /// Returns <code>true</code> if the number of tasks managed by the algorithm is
        /// lower than the shrink threshold.
        /// </summary>
        /// <returns><code>true</code> if the managed tasks are fewer than the
        /// shrink threshold, <code>false</code> otherwise</returns>
        protected override bool ShrinkRequired()
        {
            // This counts every task the algorithm tracks, not only queued ones. For example, 4
            // tasks against the default threshold of 5 means shrink.
            return allTasks.Count < ShrinkThreshold;
        }
        /// <summary>
        /// Returns <code>true</code> if the number of tasks waiting in queue is higher
        /// than the sum of the growth threshold and the current number of resources
        /// allocated.
        /// </summary>
        /// <param name="currentResources">The current allocated resources</param>
        /// <returns></returns>
        protected override bool GrowRequired(int currentResources)
        {
            // Grow only when the queue exceeds the current resources plus the threshold. For
            // example, 3 resources with the default threshold of 5 needs at least 9 queued tasks.
            return TasksInQueue > GrowthThreshold + currentResources;
        }
    }
}
