using System;

namespace Valdero.Runtime.Membership
{
    /// <summary>
    /// Represents a specialization of the <see cref="Message"/> class which
    /// allows to ask discovery service container (any container containing
    /// and instance of the <see cref="DiscoveryService"/>) for information
    /// about all the containers that have registered with them
    /// </summary>
    [Serializable]
    public class MemberQueryMessage : Message
    {
        private readonly MemberFilterCriteria filter;
        private readonly string[] names;

        public MemberFilterCriteria Filter
        {
            get { return filter; }
        }

        public string[] Names
        {
            get { return names; }
        }

        /// <summary>
        /// Create a new <see cref="MemberQueryMessage"/> instance by specifying
        /// the service the request is addressed to, the queried names and the
        /// filter to apply to them.
        /// </summary>
        /// <param name="targetService">
        /// A <see cref="string"/> containing the name of the service the request
        /// is addressed to.
        /// </param>
        /// <param name="names">The queried names.</param>
        /// <param name="filter">The filter applied to the names.</param>
        public MemberQueryMessage(string targetService, string[] names, MemberFilterCriteria filter)
            : base(targetService)
        {
            this.names = names;
            this.filter = filter;
        }
    }
}
