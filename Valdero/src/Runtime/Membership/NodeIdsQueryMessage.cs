using System;

namespace Valdero.Runtime.Membership
{
    /// <summary>
    /// Represents a specialization of the <see cref="Message"/> class which
    /// allows to ask a <see cref="ManagementContainer"/> for information regarding
    /// the instances of <see cref="ExecutionContainer"/>s that have been registered
    /// with it.
    /// </summary>
    [Serializable]
    public class NodeIdsQueryMessage : Message
    {
        private readonly string[] nodeIds;

        /// <summary>
        /// Create a new <see cref="NodeIdsQueryMessage"/> instance by specifying
        /// the service the information is to be retrieved from and the
        /// identifiers of the nodes being queried.
        /// </summary>
        /// <param name="targetService">
        /// A <see cref="string"/> containing the name of the service the information
        /// are being requested to.
        /// </param>
        /// <param name="nodeIds">
        /// An array of <see cref="string"/> containing the identifiers of the nodes.
        /// It cannot be null or empty.
        /// </param>
		public NodeIdsQueryMessage(string targetService, String[] nodeIds)
            : base(targetService)
        {
            if (nodeIds == null || nodeIds.Length == 0) throw new ArgumentException("nodeIds cannot be null or empty", "nodeIds");
            this.nodeIds = nodeIds;
        }

        public string[] NodeIds
        {
            get { return nodeIds; }
        }
    }
}
