using System;
using System.Collections.Generic;

namespace Valdero.Entity
{
    /// <summary>
    /// Asks a scheduler for QoS properties of an application.
    /// </summary>
    [Serializable]
    public class QoSQueryMessage : Message
    {
        private readonly List<string> properties;
        private readonly string applicationId;

        public QoSQueryMessage(List<string> properties, string applicationId, string targetService)
            : base(targetService)
        {
            this.properties = properties;
            this.applicationId = applicationId;
        }

        public List<string> Properties
        {
            get { return properties; }
        }

        public string Application
        {
            get { return applicationId; }
        }
    }

    /// <summary>
    /// Sets QoS properties of an application; a scheduler also answers a query with it.
    /// </summary>
    [Serializable]
    public class QoSUpdateMessage : Message
    {
        private readonly Dictionary<string, string> qosProperties;
        private readonly string applicationId;

        public QoSUpdateMessage(Dictionary<string, string> qosProperties, string applicationId)
            : this(qosProperties, applicationId, DEFAULT_TARGET_SERVICE)
        {
        }

        public QoSUpdateMessage(Dictionary<string, string> qosProperties, string applicationId, string targetService)
            : base(targetService)
        {
            this.qosProperties = qosProperties;
            this.applicationId = applicationId;
        }

        public Dictionary<string, string> QoSProperties
        {
            get { return qosProperties; }
        }

        public string Application
        {
            get { return applicationId; }
        }
    }

    /// <summary>
    /// Puts nodes in quarantine, or takes them out of it.
    /// </summary>
    [Serializable]
    public class QuarantineMessage : Message
    {
        private readonly string[] nodes;
        private readonly bool quarantine;

        public QuarantineMessage(string sourceService, string targetService, string[] nodes, bool quarantine)
            : base(sourceService, targetService)
        {
            this.nodes = nodes;
            this.quarantine = quarantine;
        }

        public string[] Nodes
        {
            get { return nodes; }
        }

        public bool Quarantine
        {
            get { return quarantine; }
        }
    }

    /// <summary>
    /// Asks whether nodes are in quarantine; the reply is the same message type with
    /// <see cref="Quarantined"/> set, one flag a node.
    /// </summary>
    [Serializable]
    public class QuarantineQueryMessage : Message
    {
        private readonly string[] nodes;
        private bool[] quarantined;

        public QuarantineQueryMessage(string sourceService, string targetService, string[] nodes)
            : base(sourceService, targetService)
        {
            this.nodes = nodes;
        }

        public string[] Nodes
        {
            get { return nodes; }
        }

        public bool[] Quarantined
        {
            get { return quarantined; }
            set { quarantined = value; }
        }
    }
}
