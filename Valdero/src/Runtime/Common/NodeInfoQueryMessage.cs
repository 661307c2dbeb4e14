/*
 * Payload-free request to the MembershipCatalogue service, answered by NodeInfoReplyMessage.
 */
using System;

namespace Valdero.Runtime.Common
{
    [Serializable]
	public class NodeInfoQueryMessage : Message
	{
		public NodeInfoQueryMessage()
            : base("MembershipCatalogue")
		{
		}
	}
}
