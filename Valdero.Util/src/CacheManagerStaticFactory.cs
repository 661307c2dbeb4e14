using System;

namespace Valdero
{
    /// <summary>
    /// Accesses cache-manager implementations.
    /// </summary>
    public sealed class CacheManagerStaticFactory
    {
        /// <summary>
        /// Create a cache manager according to the given type and name
        /// </summary>
        /// <param name="cacheType">the cache type</param>
        /// <param name="cacheName">the cache name</param>
        /// <returns>the initialized cache manager</returns>
        public static ICacheManager GetCacheManager(CacheType cacheType, string cacheName)
        {
            if (cacheType == CacheType.File)
            {
                return new FileCacheManager(cacheName);
            }
            else
            {
                throw new ArgumentException("Unsupported cache type: " + cacheType);
            }
        }
    }
}
