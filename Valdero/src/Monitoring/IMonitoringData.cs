using System;

namespace Valdero.Monitoring
{
    /// <summary>
    /// Represent monitoring data.
    /// </summary>
    public interface IMonitoringData
    {
        /// <summary>
        /// gets the time when data was collected.
        /// </summary>
        DateTime TimeStamp { get; set; }

        /// <summary>
        /// gets the owner node uri.
        /// </summary>
        string NodeUri { get; set; }

        /// <summary>
        /// gets the name of monitored service.
        /// </summary>
        string ServiceName { get; set; }
    }
}
