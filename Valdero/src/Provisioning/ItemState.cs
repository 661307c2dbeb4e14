namespace Valdero.Provisioning
{
    /// <summary>
    /// Item State in Amazon World.
    /// </summary>
    public enum ItemState
    {

        /// <summary>
        /// Numeric values step by 16 and are kept as explicit numbers, so the order of the members
        /// does not change them.
        /// </summary>
        Pending = 0,
        Running = 16,
        ShuttingDown = 32,
        Terminated = 48,
        Unknown = 64,
        Suspended = 80

    }
}
