namespace Valdero.Provisioning
{
    /// <summary>
    /// ProvisionSatus--define the statuses of provisioning.
    /// </summary>
    public enum ProvisionRequestStatus
    {
        /// <summary>
        /// Outcome of a provision request, where Pending means the result is not yet known.
        /// </summary>
        Succeeded = 0,
        Failed = 1,
        Pending = 2,
        Fulfilled = Succeeded,
        Success = Succeeded,
        Processed = Succeeded
    }
}
