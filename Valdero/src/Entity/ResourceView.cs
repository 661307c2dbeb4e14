/*
 * Accounting record for one resource's work on an application: its cost, the time consumed, and
 * counts of completed, failed, aborted and rejected tasks. Each count is set independently, and
 * TotalTasks is derived from them on every read rather than stored.
 */
using System;

using Valdero.Accounting;

namespace Valdero.Entity
{
    [Serializable]
    public class ResourceView : IAccountable
    {
        private string resourceId;
        private decimal cost;
        private double duration = 0;

        protected int total;
        protected int completed;
        protected int failed;
        protected int aborted;
        protected int rejected;
        private string appId;

        public string Resource
        {
            get { return resourceId; }
            set { resourceId = value; }
        }

        public decimal ResourceCost
        {
            get { return cost; }
            set { cost = value; }
        }

        public double Consumption
        {
            get { return duration; }
            set { duration = value; }
        }

        /// <summary>
        /// Example: 5 completed, 1 failed, 0 aborted and 2 rejected give 8.
        /// </summary>
        public int TotalTasks
        {
            get { return completed + failed + aborted + rejected; }
        }

        public int CompletedTasks
        {
            get { return completed; }
            set { completed = value; }
        }

        public int FailedTasks
        {
            get { return failed; }
            set { failed = value; }
        }

        public int AbortedTasks
        {
            get { return aborted; }
            set { aborted = value; }
        }

        public int RejectedTasks
        {
            get { return rejected; }
            set { rejected = value; }
        }


        public string Application
        {
            get { return appId; }
            set { appId = value; }
        }
    }
}
