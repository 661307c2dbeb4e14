using System;
using System.Collections.Generic;

namespace Valdero.Runtime.Membership
{
	/// <summary>
	/// Represents a specialization of the <see cref="Message"/> class
	/// which allows to return information regarding the execution containers
	/// available on a particular management network. 
	/// </summary>
	/// <remarks>
	/// For any level of availability and reliability, each Valdero cloud must have 
	/// at least one <see cref="ManagementContainer"/> instance actively running.
	/// Any other node of an Valdero <see cref="Cloud"/> registers itself with one of the
	/// reachable management containers. <see cref="MemberInfoMessage"/> is the message that is sent over
	/// the network to advertise the presence of the new container along with the services
	/// it offers, and any additional information containers thought for public access. 
	/// </remarks>
	[Serializable]
	public class MemberInfoMessage : Message
    {
        private readonly IList<NodeInfo> members;

        public IList<NodeInfo> Members
        {
            get { return members; }
        }

        public MemberInfoMessage(string targetService, NodeInfo[] members)
            : base(targetService)
        {
            if (members != null)
            {
                this.members = new List<NodeInfo>(members);
            }

            this.InternalMessage = true;
        }

        public MemberInfoMessage(string targetService, IList<NodeInfo> members)
            : base(targetService)
        {
            this.members = members;
            this.InternalMessage = true;
        }
    }
}
