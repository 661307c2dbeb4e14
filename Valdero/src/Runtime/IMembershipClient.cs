using System.Collections.Generic;

using Valdero.Runtime.Membership;

namespace Valdero.Runtime
{
    /// <summary>
    /// A client that is capable of retrieving service details and performance related info.
    /// </summary>
    public interface IMembershipClient : IServiceClient
    {
        /// <summary>
        /// Gets information associated with the current node on which the service is hosted.
        /// </summary>
        /// <returns></returns>
        NodeInfo GetInfo();

        /// <summary>
        /// Gets information associated with the specified node on which the service is hosted.
        /// </summary>
        /// <param name="nodeId"></param>
        /// <returns></returns>
        NodeInfo GetInfo(string nodeId);

        /// <summary>
        /// Gets information associated with the all nodes.
        /// </summary>
        /// <returns></returns>
        IList<NodeInfo> GetInfos();

        /// <summary>
        /// Gets information associated with the all nodes based on filtered criteria.
        /// </summary>
        /// <param name="elements"></param>
        /// <param name="filter"></param>
        /// <returns></returns>
        IList<NodeInfo> GetInfos(string[] elements, MemberFilterCriteria filter);

        /// <summary>
        /// Gets performance information associated with the current node on which the service is hosted.
        /// </summary>
        /// <returns></returns>
        PerformanceInfo GetPerformanceInfo();

        /// <summary>
        /// Gets performance information associated with the specified node.
        /// </summary>
        /// <param name="nodeId"></param>
        /// <returns></returns>
        PerformanceInfo GetPerformanceInfo(string nodeId);

        /// <summary>
        /// Gets performance information associated with the all nodes.
        /// </summary>
        /// <returns></returns>
        IList<PerformanceInfo> GetPerformanceInfos();

        /// <summary>
        /// Gets performance information associated with the all nodes based on filtered criteria.
        /// </summary>
        /// <param name="elements"></param>
        /// <param name="filter"></param>
        /// <returns></returns>
        IList<PerformanceInfo> GetPerformanceInfos(string[] elements, MemberFilterCriteria filter);
    }
}
