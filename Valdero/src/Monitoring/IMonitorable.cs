namespace Valdero.Monitoring
{
    /// <summary>
    /// Marking interface indicating whether a particular node is monitorable or not
    /// </summary>
    public interface IMonitorable
    {
        /// <summary>
        /// Flag that lets monitoring be switched on or off for this node.
        /// </summary>
        bool IsMonitorable
        {
            get;
            set;
        }
    }
}
