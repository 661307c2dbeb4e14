/*
 * Base for resolvers that find an address: Resolve stores whatever the subclass's Locate returns
 * as the node's host.
 */
using Valdero.Runtime;
namespace Valdero.Runtime.Common
{
    public abstract class InternetAddressResolver : INodePropertiesResolver
    {
        protected abstract string Locate();

        public void Resolve(NodeInfo nodeInfo)
        {
            nodeInfo.Host = Locate();
        }
    }
}
