/*
 * Sets a node's host to an address supplied through the IP property instead of looking one up; the
 * host becomes null if IP was never set.
 */
namespace Valdero.Runtime.Common
{
    public sealed class FixedIPPropertiesResolver : INodePropertiesResolver
    {
        private string ip;

        public string IP
        {
            get { return ip; }
            set { ip = value; }
        }

        public void Resolve(NodeInfo node)
        {
            node.Host = ip;
        }
    }
}
