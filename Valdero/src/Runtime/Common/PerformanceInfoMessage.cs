/*
 * Reply to PerformanceQueryMessage; MembershipCatalogueHelper.GetNodePerformanceInfos returns the
 * whole array, while GetNodePerformanceInfo reads only element 0.
 */
using System;

namespace Valdero.Runtime.Common
{
    [Serializable]
    public class PerformanceInfoMessage : Message
    {
        private PerformanceInfo[] performance;
        public PerformanceInfoMessage(
            string sourceService, string targetService, PerformanceInfo[] performance)
            : base(sourceService, targetService)
        {
            this.performance = performance;
        }

        public PerformanceInfo[] Performance
        {
            get { return this.performance; }
        }
    }
}
