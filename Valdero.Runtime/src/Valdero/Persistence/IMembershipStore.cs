/*
 * Storage contract for cluster members and their performance data. It offers member lookups by id
 * or ids, or by one or several service names, optionally filtered by an active flag. It also
 * covers member counts, saving nodes, and reading or updating performance records.
 */
using System.Collections.Generic;
using Valdero.Runtime;
namespace Valdero.Persistence {
	public interface IMembershipStore {
		void Initialise();
		void Shutdown();
		int GetMemberCount(bool active);
		IList<NodeInfo> GetMembers(string serviceName, bool active);
		IList<NodeInfo> GetMembers(string[] serviceNames, bool active);
		IList<NodeInfo> GetMembers();
		IList<NodeInfo> GetMembers(bool active);
		IList<NodeInfo> GetMembers(string serviceName);
		IList<NodeInfo> GetMembers(string[] serviceNames);
		NodeInfo GetMemberById(string id);
		NodeInfo[] GetMembersByIds(string[] ids);
		void Save(NodeInfo node);
		PerformanceInfo GetNodePerformance(string nodeId);
		void UpdateNodePerformance(PerformanceInfo info);
		PerformanceInfo[] GetNodePerformance();
		PerformanceInfo[] GetNodePerformance(string[] nodeIds);		
	}
}
