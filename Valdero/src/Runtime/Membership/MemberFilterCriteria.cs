namespace Valdero.Runtime.Membership
{
    /// <summary>
    /// Specifies the filter criteria in the GetInfos method.
    /// </summary>
    public enum MemberFilterCriteria
    {
        /// <summary>
        /// Specifies the service name as the filter criteria.
        /// </summary>
        ServiceName,
        /// <summary>
        /// Specifies the node id as the filter criteria.
        /// </summary>
        NodeId,
        /// <summary>
        /// Specifies the resource pool name as the filter criteria.
        /// </summary>
        PoolName,
        /// <summary>
        /// Specifies the group name as the filter criteria.
        /// </summary>
        GroupName,
        /// <summary>
        /// Specifies that no filter is used. Returns all infos.
        /// </summary>
        None
    }
}
