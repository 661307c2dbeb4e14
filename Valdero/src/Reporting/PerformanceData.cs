using System;

namespace Valdero.Reporting
{
    /// <summary>
    /// Defines the reporting data that is exchanged for capturing performance and dynamic node
    /// information
    /// </summary>
    [Serializable]
    public class PerformanceData : ReportingData
    {
        /// <summary>
        /// No range is enforced on usage or capacity values; they are stored exactly as reported,
        /// including negative values.
        /// </summary>
        private double cpuUsage;
        /// <summary>
        /// Get or set the CPU usage by the related node
        /// </summary>
        public double CpuUsage
        {
            get { return this.cpuUsage; }
            set { this.cpuUsage = value; }
        }

        private double cpuCapacity;
        /// <summary>
        /// Get or set the CPU capacity of the node.
        /// </summary>
        public double CpuCapacity
        {
            get { return this.cpuCapacity; }
            set { this.cpuCapacity = value; }
        }

        private double memoryCapacity;
        /// <summary>
        /// Get or set the memory capacity of the node.
        /// </summary>
        public double MemoryCapacity
        {
            get { return this.memoryCapacity; }
            set { this.memoryCapacity = value; }
        }

        private double storageCapacity;
        /// <summary>
        /// Get or set the storage capacity for the node.
        /// </summary>
        public double StorageCapacity
        {
            get { return this.storageCapacity; }
            set { this.storageCapacity = value; }
        }

        private double memoryUsage;
        /// <summary>
        /// Get or set the memory usage by the node.
        /// </summary>
        public double MemoryUsage
        {
            get { return this.memoryUsage; }
            set { this.memoryUsage = value; }
        }

        /// <summary>
        /// Only the timestamp is set; node and service identities must be assigned through the
        /// properties before the record is sent.
        /// </summary>
        public PerformanceData()
            : base()
        {

        }
    }
}
