/*
 * Describes one container node for a membership catalogue: its identity and network address, its
 * hardware and operating-system figures, scheduling settings such as queue size, cost, resource
 * pool and node type, and its groups, installed software and index servers. The hardware figures
 * and the service list are readonly and are set only by the constructors, while the remaining
 * settings can change through properties. Identity rests on Id alone: Equals and the == and !=
 * operators compare Ids without regard to case. The serialization constructor and GetObjectData
 * read and write the same set of named keys, and Clone rebuilds a copy through the full
 * constructor, then copies the changeable settings and the metadata across.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;

using Valdero.Provisioning;
using Valdero.Entity;

namespace Valdero.Runtime
{
    /// <summary>
    ///     Contains information regarding an instance of an Valdero container.
    /// </summary>
    /// <remarks>
    ///     <para>
    ///         This class identifies an instance of Valdero container that can be registered
    ///         to a discovery catalogue with the purpose of being used as part of the Valdero
    ///         Grid.
    ///     </para>
    ///     <para>
    ///         Instances of this class are also used to request Grid members
    ///         and to obtain information regarding instances of the container registered
    ///         to a specific catalogue.
    ///     </para>
    /// </remarks>
    /// <threadsafety static="true" instance="true"/>
    /// <seealso cref="IGroupAwareResource" />
    /// <seealso cref="Container" />
    /// <seealso cref="Container.Uuid" />
    /// <seealso cref="Container.Uri" />
    /// <seealso cref="Node.Uuid" />
    /// <seealso cref="Node.Uri" />
    [Serializable]
    public class NodeInfo : MetadataContainer, ICloneable, IGroupAwareResource
    {
        #region Fields
        /// <summary>
        /// Names of the services the node runs; only the full and serialization constructors assign
        /// it, so it stays null after the parameterless or id-only constructor, and GetServices
        /// then returns null.
        /// </summary>
        private readonly string[] services;
        /// <summary>
        /// The full constructor sets this to the current time and sets connected to true; Clone
        /// then overwrites both with the source's values.
        /// </summary>
        private DateTime lastPingTime;
        private bool connected;
        private string indexServerUri;
        private string id;
        /// <summary>
        /// Stored, serialized and passed along by Clone, but the Uri property builds its value from
        /// Host and Port and does not read this field.
        /// </summary>
        private string uri;
        private string host;
        private int port;
        private string resourcePoolName;
        /// <summary>
        /// Nodes that never set a pool report ResourcePool.Default.
        /// </summary>
        private ResourcePool resourcePool = ResourcePool.Default;
        private double cost = 0;
        /// <summary>
        /// Nodes that never set a type report Worker.
        /// </summary>
        private NodeType type = NodeType.Worker;
        /// <summary>
        /// Processor count, which is also the upper bound the Queue setter clamps to.
        /// </summary>
        private readonly int numProcessors;
        private readonly string osVersion;
        private readonly string os;
        private readonly ProcessorArchitecture architecture;
        private readonly double maxCpuSpeed;
        private readonly double totalMemory;
        private readonly long totalDiskCapacity;
        /// <summary>
        /// Starts at 1; afterwards only the Queue setter, with its clamping, or deserialization
        /// changes it.
        /// </summary>
        private int queueSize = 1;
        /// <summary>
        /// The SoftwareAppliances setter ignores null, so assigning null keeps the current array.
        /// </summary>
        private Software[] installedSoftware = new Software[0];
        private string[] indexServers;
        string homeDirectory;
        /// <summary>
        /// The Groups setter ignores null, so assigning null keeps the current array.
        /// </summary>
        private string[] groups = new string[0];
        /// <summary>
        /// Optional display name; when null or empty, the Name property reports Host instead.
        /// </summary>
        private string name;
        #endregion

        #region Properties
        /// <summary>
        /// Get the last time at which the node has been successfully reached.
        /// </summary>
        public virtual DateTime LastPingTime
        {
            get { return lastPingTime; }
            set { lastPingTime = value; }
        }

        /// <summary>
        /// Get if the node is actually connected.
        /// </summary>
        public virtual bool Connected
        {
            get { return connected; }
            set { connected = value; }
        }

        /// <summary>
        /// Get and set the URI of the Index Server this node contacted
        /// to register itself.
        /// </summary>
        public virtual string IndexServerUri
        {
            get { return indexServerUri; }
            set { indexServerUri = value; }
        }

        /// <summary>
        /// Get the identifier of the node the container is running on.
        /// </summary>
        public virtual string Id
        {
            get { return id; }
            // Equality and the == operator use only this value, so changing it changes which
            // records this instance matches.
            set { id = value; }
        }

        public virtual string Uri
        {
            get { return string.Format("tcp://{0}:{1}/Valdero", Host, Port); }
        }

        /// <summary>
        /// Get the name of the host the container is running on.
        /// </summary>
        public virtual string Host
        {
            get { return host; }
            // Both Uri and, when no name is set, Name derive from this value.
            set { host = value; }
        }

        /// <summary>
        /// Get the port the container is listening for new messages.
        /// </summary>
        public virtual int Port
        {
            get { return port; }
            set { port = value; }
        }

        public string ResourcePoolName
        {
            get { return resourcePoolName; }
            set { resourcePoolName = value; }
        }

        public ResourcePool ResourcePool
        {
            get { return resourcePool; }
            set { resourcePool = value; }
        }

        public double Cost
        {
            get { return cost; }
            set { cost = value; }
        }


        /// <summary>
        /// Get and set the <see cref="Runtime.NodeType" /> of this node.
        /// </summary>
        public NodeType NodeType
        {
            get { return type; }
            set { type = value; }
        }

        /// <summary>
        /// Get the number of processor that actually compose the node.
        /// </summary>
        public virtual int NumberOfProcessors
        {
            // This property and the hardware properties below have no setter; their values come
            // only from the constructors.
            get { return numProcessors; }
        }

        /// <summary>
        /// Get the operating system version string.
        /// </summary>
        public virtual string OSVersion
        {
            get { return osVersion; }
        }

        /// <summary>
        /// Get the operating system name.
        /// </summary>
        public virtual string OperatingSystem
        {
            get { return os; }
        }

        /// <summary>
        /// Get the processor architecture of the node.
        /// </summary>
        public virtual ProcessorArchitecture Architecture
        {
            get { return architecture; }
        }

        public virtual double MaxCpuSpeed
        {
            get { return maxCpuSpeed; }
        }

        public virtual double TotalMemory
        {
            get { return totalMemory; }
        }

        public virtual long TotalDiskCapacity
        {
            get { return totalDiskCapacity; }
        }

        public int Queue
        {
            get { return queueSize; }
            set
            {
                // Values outside 1 to numProcessors fall back to numProcessors: with 4 processors,
                // 2 stays 2, while 0 or 6 become 4. With 0 processors every value fails the test
                // and the queue becomes 0.
                if (value < 1 || value > numProcessors)
                {
                    queueSize = numProcessors;
                }
                else
                {
                    queueSize = value;
                }
            }
        }

        public Software[] SoftwareAppliances
        {
            get { return installedSoftware; }
            // Null is ignored and the current array is kept.
            set { if (value != null) installedSoftware = value; }
        }

        /// <summary>
        /// Get and set the node URIs of all the index server this node has been
        /// able to connect to.
        /// </summary>
        public string[] IndexServers
        {
            get { return indexServers; }
            set { indexServers = value; }
        }

        public string Home
        {
            get { return homeDirectory; }
            set { homeDirectory = value; }
        }

        public string[] Groups
        {
            get { return groups; }
            set { if (value != null) groups = value; }
        }

        public string Name
        {
            get
            {
                // Falls back to Host, so an unnamed node with Host "h1" reports the name "h1".
                if (String.IsNullOrEmpty(name))
                {
                    return Host;
                }
                else
                {
                    return name;
                }
            }
            // Null or empty values are ignored, so a name once set cannot be cleared through this
            // property.
            set { if (!String.IsNullOrEmpty(value)) name = value; }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Leaves every field at its default: no id, host or services, zero processors, not
        /// connected, and the list defaults declared on the fields.
        /// </summary>
        public NodeInfo() : base(null) { }
        /// <summary>
        /// Sets only the Id; since equality looks only at Id, this instance compares equal to any
        /// full record with the same Id, ignoring case.
        /// </summary>
        public NodeInfo(string id)
            : base(null)
        {
            this.id = id;
        }

        /// <summary>
        /// Splits the URI into its string form, host and port, and takes the operating system's
        /// ToString text and VersionString, then delegates to the full constructor.
        /// </summary>
        public NodeInfo(string id, Uri uri, string[] services, double maxCpuSpeed, double totalMemory,
            long totalDiskCapacity, ProcessorArchitecture architecture, OperatingSystem operatingSystem,
            int numberOfProcessors)
            : this(id, uri.ToString(), uri.Host, uri.Port, services, maxCpuSpeed, totalMemory, totalDiskCapacity,
            architecture, operatingSystem.ToString(), operatingSystem.VersionString, numberOfProcessors) { }

        public NodeInfo(string id, string uri, string host, int port, string[] services, double maxCpuSpeed,
            double totalMemory, long totalDiskCapacity, ProcessorArchitecture architecture, string os,
            string osVersion, int numberOfProcessors
            )
            : base(null)
        {
            this.id = id;
            this.uri = uri;
            this.host = host;
            this.port = port;
            this.services = services;
            this.maxCpuSpeed = maxCpuSpeed;
            this.totalMemory = totalMemory;
            this.totalDiskCapacity = totalDiskCapacity;
            this.architecture = architecture;
            this.os = os;
            this.osVersion = osVersion;
            this.numProcessors = numberOfProcessors;
            // A record built from full details counts as connected and as reached at the moment of
            // creation.
            this.connected = true;
            this.lastPingTime = DateTime.Now;
        }

        /// <summary>
        /// Reads back exactly the keys that GetObjectData writes; renaming or adding a field needs
        /// a matching change in both places, or deserialization fails on the missing key.
        /// </summary>
        public NodeInfo(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            this.id = info.GetString("id");
            this.uri = info.GetString("uri");
            this.host = info.GetString("host");
            this.port = info.GetInt32("port");
            // The "as" casts yield null when the stored value was null.
            this.services = info.GetValue("services", typeof(string[])) as string[];
            this.groups = info.GetValue("groups", typeof(string[])) as string[];
            this.maxCpuSpeed = info.GetDouble("maxCpuSpeed");
            this.totalDiskCapacity = info.GetInt64("totalDiskCapacity");
            this.totalMemory = info.GetDouble("totalMemory");
            this.numProcessors = info.GetInt32("numProcessors");
            this.connected = info.GetBoolean("connected");
            this.lastPingTime = info.GetDateTime("lastPingTime");
            this.os = info.GetString("os");
            this.osVersion = info.GetString("osVersion");
            // Enum values are read with an explicit type and cast back, matching how GetObjectData
            // stores them.
            this.architecture = (ProcessorArchitecture)info.GetValue("architecture", typeof(ProcessorArchitecture));
            this.name = info.GetString("name");
            this.resourcePoolName = info.GetString("resourcePoolName");
            this.resourcePool = (ResourcePool)info.GetValue("resourcePool", typeof(ResourcePool));
            this.type = (NodeType)info.GetValue("type", typeof(NodeType));
            this.queueSize = info.GetInt32("queueSize");
            this.cost = info.GetDouble("cost");
            this.homeDirectory = info.GetString("homeDirectory");
            this.indexServerUri = info.GetString("indexServerUri");
            this.indexServers = info.GetValue("indexServers", typeof(string[])) as string[];
            this.installedSoftware = info.GetValue("installedSoftware", typeof(Software[])) as Software[];
        }
        #endregion

        #region Common Methods
        /// <summary>
        /// Arrays are concatenated directly, so they appear as their type name, for example
        /// services prints as "System.String[]" rather than its contents.
        /// </summary>
        public string ToStringTest()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("id:" + this.id);
            sb.Append(":uri:" + this.uri);
            sb.Append(":host:" + this.host);
            sb.Append(":port:" + this.port);
            sb.Append(":services:" + this.services);
            sb.Append(":groups:" + this.groups);
            sb.Append(":maxCpuSpeed:" + this.maxCpuSpeed);
            sb.Append(":totalDiskCapacity:" + this.totalDiskCapacity);
            sb.Append(":totalMemory:" + this.totalMemory);
            sb.Append(":numProcessors:" + this.numProcessors);
            sb.Append(":connected:" + this.connected.ToString());
            sb.Append("lastPingTime:" + this.lastPingTime);
            sb.Append(":os:" + this.os);
            sb.Append(":osVersion:" + this.osVersion);
            sb.Append(":architecture:" + this.architecture);
            sb.Append(":name:" + this.name);
            sb.Append(":resourcePoolName:" + this.resourcePoolName);
            sb.Append(":resourcePool:" + this.resourcePool);
            sb.Append(":type:" + this.type);
            sb.Append(":queueSize:" + this.queueSize);
            sb.Append(":cost:" + this.cost);
            sb.Append(":homeDirectory:" + this.homeDirectory);
            sb.Append(":indexServerUri:" + this.indexServerUri);
            sb.Append(":indexServers:" + this.indexServers);
            sb.Append(":installedSoftware:" + this.installedSoftware);
            return sb.ToString();
        }

        /// <summary>
        /// Get all the service with which this container has been registered.
        /// </summary>
        /// <returns>
        /// An array of String, or a null reference if the container is not
        /// running any service.
        /// </returns>
        public virtual string[] GetServices()
        {
            // Returns the stored array itself, so changes a caller makes to its elements show in
            // this instance.
            return services;
        }

        /// <summary>
        /// True only for another NodeInfo whose Id matches under invariant-culture,
        /// case-insensitive comparison, for example "Node-A" equals "node-a"; two null Ids also
        /// count as equal. Null or other types give false.
        /// </summary>
        public override bool Equals(object obj)
        {
            bool result = false;

            NodeInfo other = obj as NodeInfo;

            if (other != null)
            {
                result = String.Equals(other.Id, this.Id, StringComparison.InvariantCultureIgnoreCase);
            }

            return result;
        }

        /// <summary>
        /// Defined as the negation of == so the two operators always agree.
        /// </summary>
        public static bool operator !=(NodeInfo node1, NodeInfo node2)
        {
            return !(node1 == node2);
        }

        public static bool operator ==(NodeInfo node1, NodeInfo node2)
        {
            // Covers both the same instance and the case where both sides are null.
            if (object.ReferenceEquals(node1, node2))
            {
                return true;
            }

            // Casting to object makes these null tests plain reference checks instead of recursive
            // calls to this operator.
            if (((object)node1 == null) || ((object)node2 == null))
            {
                return false;
            }

            // Case-insensitive comparison under the current culture, whereas Equals uses the
            // invariant culture.
            return (String.Compare(node1.Id, node2.Id, true) == 0);
        }
        #endregion

        #region Serialization
        /// <summary>
        /// Writes the base container data first, then one key per field; each key name must match
        /// what the serialization constructor reads.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("id", this.id);
            info.AddValue("uri", this.uri);
            info.AddValue("host", this.host);
            info.AddValue("port", this.port);
            info.AddValue("services", this.services, typeof(string[]));
            info.AddValue("groups", this.groups, typeof(string[]));
            info.AddValue("maxCpuSpeed", this.maxCpuSpeed);
            info.AddValue("totalDiskCapacity", this.totalDiskCapacity);
            info.AddValue("totalMemory", this.totalMemory);
            info.AddValue("numProcessors", this.numProcessors);
            info.AddValue("connected", this.connected);
            info.AddValue("lastPingTime", this.lastPingTime);
            info.AddValue("os", this.os);
            info.AddValue("osVersion", this.osVersion);
            info.AddValue("architecture", this.architecture);
            info.AddValue("name", this.name);
            info.AddValue("resourcePoolName", this.resourcePoolName);
            // Enum fields are stored with their type given explicitly, so the serialization
            // constructor can read them with GetValue and cast back.
            info.AddValue("resourcePool", this.resourcePool, typeof(ResourcePool));
            info.AddValue("type", this.type, typeof(NodeType));
            info.AddValue("queueSize", this.queueSize);
            info.AddValue("cost", this.cost);
            info.AddValue("homeDirectory", this.homeDirectory);
            info.AddValue("indexServerUri", this.indexServerUri);
            info.AddValue("indexServers", this.indexServers, typeof(string[]));
            info.AddValue("installedSoftware", this.installedSoftware, typeof(Software[]));
        }
        #endregion

        #region ICloneable Members
        public object Clone()
        {
            // The full constructor sets the readonly fields, which cannot be assigned later, but
            // also marks the copy connected with the current time.
            NodeInfo info = new NodeInfo(this.id, this.uri, this.host, this.port, this.services,
                this.maxCpuSpeed, this.totalMemory, this.totalDiskCapacity, this.architecture,
                this.os, this.osVersion, this.numProcessors);
            // Overwrites the connected flag and ping time the constructor just set, so the copy
            // reflects the source rather than the moment of cloning.
            info.LastPingTime = this.lastPingTime;
            info.Connected = this.connected;
            info.IndexServerUri = this.indexServerUri;
            // The copy shares the same groups array reference rather than a new array.
            info.Groups = this.Groups;
            // Goes through the Name getter, so an unnamed source with Host "h1" gives a copy whose
            // own name field is "h1".
            info.Name = this.Name;
            info.ResourcePoolName = this.ResourcePoolName;
            info.ResourcePool = this.ResourcePool;
            // The copy shares the same software array reference.
            info.SoftwareAppliances = this.SoftwareAppliances;
            info.Home = this.Home;
            info.Cost = this.Cost;
            // Passes through the clamping setter using the copy's processor count, which equals
            // the source's; a source with 0 processors and queue 1 yields a copy with queue 0.
            info.Queue = this.Queue;
            info.NodeType = this.NodeType;

            // Copies each metadata pair into the copy's Metadata; String.Clone returns the same
            // string instance, so the key and value strings themselves are shared.
            if (this.Metadata.Count > 0)
            {
                foreach (KeyValuePair<string, string> k in this.Metadata)
                {
                    info.Metadata.Add((string)k.Key.Clone(), (string)k.Value.Clone());
                }
            }

            return info;
        }
        #endregion
    }
}
