/*
 * Sets the node's host to the first address DNS returns for the local host name. It sets the
 * node's Id to the first network interface's physical address, written as hex digits without
 * separators.
 */
using System.Net.NetworkInformation;
using System.Net;
namespace Valdero.Runtime.Common {
    public sealed class XenPropertiesResolver: INodePropertiesResolver {
        public void Resolve(NodeInfo node) 
        {
            IPHostEntry entry = Dns.GetHostEntry(Dns.GetHostName());
            node.Host = entry.AddressList[0].ToString();
            node.Id = NetworkInterface.GetAllNetworkInterfaces()[0].GetPhysicalAddress().ToString();
        }
	}
}
