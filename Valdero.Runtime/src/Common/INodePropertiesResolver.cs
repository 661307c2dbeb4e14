/*
 * Contract for filling in a node's properties, such as its host, in place on a given NodeInfo.
 */
using Valdero.Runtime;
namespace Valdero.Runtime.Common
{
    public interface INodePropertiesResolver
    {
        void Resolve(NodeInfo node);
    }
}
