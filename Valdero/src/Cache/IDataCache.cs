namespace Valdero.Cache
{
    /// <summary>
    /// This interface provides the caching capability. It is the only entry point for
    /// the caching layer to the upper layers i.e. Storage Layer. It provides methods to read,
    /// write and delete data from the underlying cache.
    /// </summary>
    public interface IDataCache
    {
        /// <summary>
        /// Writing to an existing key replaces its value.
        /// </summary>
        void Put(string key, object entry);
        object Get(string key);
        void Delete(string key);

    }
}
