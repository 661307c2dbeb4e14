/*
 * Wraps a monitoring data object in an internal message whose source is the data's service name
 * and whose target is the monitoring service.
 */
using System;

using Valdero.Entity;

namespace Valdero.Monitoring
{
    /// <summary>
    /// An Valdero Message containing an object implementing a monitoring data.
    /// </summary>
    [Serializable]
    public class MonitoringDataMessage : Message
    {
        private IMonitoringData monitoringData;
        public IMonitoringData MonitoringData
        {
            get { return this.monitoringData; }
            set { this.monitoringData = value; }
        }

        /// <summary>
        /// A null argument fails in the base call, which reads its ServiceName first.
        /// </summary>
        public MonitoringDataMessage(IMonitoringData monitoringData)
            :base(monitoringData.ServiceName, "MonitoringService")
        {
            this.InternalMessage = true;
            this.monitoringData = monitoringData;
        }
    }
}
