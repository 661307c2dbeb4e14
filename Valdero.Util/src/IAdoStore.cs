namespace Valdero
{
    /// <summary>
    /// Interface for ado store
    /// </summary>
    public interface IAdoStore
    {
        /// <summary>
        /// Provider and connection strings are exposed separately, each readable and writable.
        /// </summary>
        string DbProviderString { get; set; }
        string DbConnectionString { get; set; }
    }
}
