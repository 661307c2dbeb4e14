using System;
using System.Net.Sockets;

namespace Valdero.Runtime
{
    /// <summary>
    /// Provides performance information about a node instance.
    /// </summary>
    /// <remarks>
    /// <para>
    /// 	The <see cref="PerformanceInfo"/> instances hold those information
    ///     that are periodically updated by the container that wants to
    ///     communicate to any party interested in the status of the instance.
    /// </para>
    /// </remarks>
    /// <threadsafety static="true" instance="true"/>
    /// <seealso cref="Valdero.Runtime.Message" />
    /// <seealso cref="Valdero.Runtime.PerformanceMonitor" />
    /// <seealso cref="Valdero.Runtime.ExecutionContainer" />
    /// <seealso cref="Valdero.Runtime.ManagementContainer" />
    /// <seealso cref="Valdero.Runtime.Container" />
    [Serializable]
    public class PerformanceInfo : ICloneable
    {
        #region Fields
        private readonly string nodeId = null;
        private readonly NodeType nodeType;
        private readonly string host = null;
        private readonly double cpuUsage;
        private readonly double cpuAvailable;
        private readonly double diskAvailable;
        private readonly double memoryUsage;
        private readonly double memoryAvailable;
        private readonly bool userLogOn;
        private readonly bool userLock;
        private readonly long updateInterval;
        #endregion

        #region Properties
        /// <summary>
        /// Get the unique identifier of the node representing
        /// this instance.
        /// </summary>
        public virtual string NodeId
        { get { return nodeId; } }
        /// <summary>
        /// The node type responsible for hosting the execution container.
        /// </summary>
        public virtual NodeType NodeType
        { get { return nodeType; } }
        /// <summary>
        /// The node name where the execution container is hosted.
        /// </summary>
        public virtual string Host
        { get { return host; } }
        /// <summary>
        /// Get the CPU currently in use, this value is non-linear normalized
        /// with the formula currentLoad = currentLoad / (1 + currentLoad).
        /// </summary>
        public virtual double CpuUsage
        { get { return cpuUsage; } }
        /// <summary>
        /// Get the Cpu that can be used by the Grid, this value is calculated by a formula
        /// (100% - CpuUsage) * (1 - currentLoad) where the currentLoad is the CPU load in the
        /// last minute normalized by number of processors.
        /// </summary>
        public virtual double CpuAvailable
        { get { return cpuAvailable; } }
        /// <summary>
        /// Get the available hard disk space on the node.
        /// </summary>
        public virtual double DiskAvailable
        { get { return diskAvailable; } }
        /// <summary>
        /// Get the memory currently in use.
        /// </summary>
        public virtual double MemoryUsage
        { get { return memoryUsage; } }
        /// <summary>
        /// Get Memory that is Free.
        /// </summary>
        public virtual double MemoryAvailable
        { get { return memoryAvailable; } }
        /// <summary>
        /// Get if the user currently log on the node.
        /// </summary>
        public virtual bool UserLogOn
        { get { return userLogOn; } }
        /// <summary>
        /// Get if the user currently lock the node.
        /// </summary>
        public virtual bool UserLock
        { get { return userLock; } }
        /// <summary>
        /// Get the time at which the subsequent updates on the container
        /// status are going to be performed. This value is expressed in seconds.
        /// </summary>
        public virtual long UpdateInterval
        { get { return updateInterval / 1000; } }
        #endregion

        #region Constructors
        /// <summary>
        /// Initialize the object with default parameters.
        /// </summary>
        /// <remarks>
        /// <para>
        /// 	Use this constructor to indicate that the <see cref="Valdero.Runtime.PerformanceInfo"/>
        ///     object must not initialize any parameter.
        /// </para>
        /// </remarks>
        public PerformanceInfo() { }
        /// <summary>
        /// Initialize an instance by specifing its settings.
        /// </summary>
        /// <remarks>
        /// <para>
        /// 	Use this constructor to initialize an instance of this class.
        /// </para>
        /// </remarks>
        /// <param name="nodeId">
        ///     An <see cref="System.String" /> that represent the unique identifier of this node.
        /// </param>
        /// <param name="nodeType">
        ///     The type of the node.
        /// </param>
        /// <param name="host">
        ///     The name of the host.
        /// </param>
        /// <param name="cpuUsage">
        ///     The value of cpu usage.
        /// </param>
        /// <param name="cpuAvailable">
        ///     The available cpu.
        /// </param>
        /// <param name="diskAvailable">
        ///     The available disk, in bytes.
        /// </param>
        /// <param name="memoryUsage">
        ///     The amount of memory used.
        /// </param>
        /// <param name="memoryAvailable">
        ///     The amount of memory available.
        /// </param>
        /// <param name="updateInterval">
        ///     An <see cref="System.Int64" /> that tells when the underlying receipt
        ///     is going to be updated again. The value of this parameter must be
        ///     greater than zero.
        /// </param>
        /// <seealso cref="NodeId" />
        /// <seealso cref="CpuUsage" />
        /// <seealso cref="CpuAvailable" />
        /// <seealso cref="DiskAvailable" />
        /// <seealso cref="MemoryUsage" />
        /// <seealso cref="MemoryAvailable" />
        /// <seealso cref="UpdateInterval" />
        public PerformanceInfo(string nodeId, NodeType nodeType, string host,
            double cpuUsage, double cpuAvailable, double diskAvailable, double memoryUsage,
            double memoryAvailable, long updateInterval) : this(nodeId, nodeType, host, cpuUsage,
            cpuAvailable, diskAvailable, memoryUsage, memoryAvailable, false, false, updateInterval) { }

        public PerformanceInfo(string nodeId, NodeType nodeType, string host,
            double cpuUsage, double cpuAvailable, double diskAvailable, double memoryUsage,
            double memoryAvailable, bool userLogOn, bool userLock, long updateInterval)
        {
            this.nodeId = nodeId;
            this.nodeType = nodeType;
            this.host = host;
            this.cpuAvailable = cpuAvailable;
            this.cpuUsage = cpuUsage;
            this.diskAvailable = diskAvailable;
            this.memoryAvailable = memoryAvailable;
            this.memoryUsage = memoryUsage;
            this.userLogOn = userLogOn;
            this.userLock = userLock;
            this.updateInterval = updateInterval;
        }
        #endregion

        #region Common Methods
        /// <summary>
        /// Overrided to identify uniquely the instances of this class.
        /// </summary>
        /// <remarks>
        /// <para>
        /// 	Two instances of this class are considered equal only if they
        ///     have the same <see cref="NodeId" />.
        /// </para>
        /// </remarks>
        /// <param name="obj">
        ///     A <see cref="System.Object" /> that represent the object this instance
        ///     has to be compared with.
        /// </param>
        /// <returns>
        ///     Value is <b>true</b> if the specified object is equal to this instance,
        ///     otherwise value is <b>false</b>.
        /// </returns>
        public override bool Equals(object obj)
        {
            bool result = false;

            PerformanceInfo other = obj as PerformanceInfo;

            if (other != null)
            {
                result = other.NodeId.Equals(this.NodeId);
            }

            return result;
        }

        public override int GetHashCode()
        {
			return this.NodeId.GetHashCode();
        }


        public static bool operator !=(PerformanceInfo info1, PerformanceInfo info2)
        {
            return !(info1 == info2);
        }

        public static bool operator ==(PerformanceInfo info1, PerformanceInfo info2)
        {
            if (object.ReferenceEquals(info1, info2))
            {
                return true;
            }

            if (((object)info1 == null) || ((object)info2 == null))
            {
                return false;
            }

            return info1.NodeId == info2.NodeId;
        }
        #endregion

        #region ICloneable Members
        /// <summary>
        /// Clone the contents of this container identity.
        /// </summary>
        /// <returns>
        /// A new, detached <see cref="PerformanceInfo"/> object containing the
        /// same information of this instance.
        /// </returns>
        public object Clone()
        {
            // shallow clone is enough since there's no structure that can be modified
            // across the comtainers
            PerformanceInfo clone = new PerformanceInfo(nodeId, nodeType, host,
                cpuUsage, 
				cpuAvailable, diskAvailable, memoryUsage, memoryAvailable,
                userLogOn, userLock, updateInterval);

            return clone;
        }
        #endregion
    }
}
