using System;
using Valdero.Monitoring;

namespace Valdero.Reporting
{
    /// <summary>
    /// Defines the base class for reporting data.
    /// </summary>
    [Serializable]
    public abstract class ReportingData : IMonitoringData 
    {
        private DateTime timeStamp;
        /// <summary>
        /// Get or set the reporting timestamp
        /// </summary>
        public DateTime TimeStamp
        {
            get { return this.timeStamp; }
            set { this.timeStamp = value; }
        }

        private String nodeUri;
        /// <summary>
        /// Get or Set the URI of the node that is sending the reporting data.
        /// </summary>
        public String NodeUri
        {
            get { return this.nodeUri; }
            set { this.nodeUri = value; }
        }

        private String serviceName;
        /// <summary>
        /// Get or set the name of the service that is sending the reporting data
        /// </summary>
        public String ServiceName
        {
            get { return this.serviceName; }
            set { this.serviceName = value; }
        }

        /// <summary>
        /// Initialize the object setting the timestamp to the current datetime.
        /// </summary>
        public ReportingData()
        {
            // Local time is used, not UTC, so timestamps from nodes in different time zones are
            // not directly comparable.
            this.TimeStamp = DateTime.Now;
        }

        /// <summary>
        /// Initialize the object with the specified node and service identities.
        /// </summary>
        /// <param name="nodeUri">node identity</param>
        /// <param name="serviceName">service identity</param>
        public ReportingData(String nodeUri, string serviceName)
            : this()
        {
            // The timestamp is already set by the chained parameterless constructor before the
            // identities are assigned.
            this.NodeUri = nodeUri;
            this.ServiceName = serviceName;
        }
    }
}
