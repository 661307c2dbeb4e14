namespace Valdero
{
    /// <summary>
    /// Interface cache manager
    /// </summary>
    public interface ICacheManager
    {
        /// <summary>
        /// Puts a value into cache
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        bool Put(string key, object value);

        /// <summary>
        /// Gets the value of a specified key from cache
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        object Get(string key);

        /// <summary>
        /// Flush a cache manager
        /// </summary>
        void Flush();
        /// <summary>
        /// Flush limited to a directory. What it removes is defined by each implementation, not by
        /// this interface.
        /// </summary>
        void Flush(string directory);

        /// <summary>
        /// Refreshes a cache manager
        /// </summary>
        void Refresh();
    }
}
