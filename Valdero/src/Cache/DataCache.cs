using System.Collections.Generic;
using System.IO;

namespace Valdero.Cache
{
    /// <summary>
    /// This class provides the caching capability. It is the only entry point for
    /// the caching layer to the upper layers i.e. Storag Layer. It provides methods to read,
    /// write and delete data from the underlying cache.
    /// </summary>
    public class DataCache : IDataCache
    {
        private string cacheName;
        /// <summary>
        /// All reads, writes and deletes delegate to this manager, scoped by cacheName, so caches
        /// with different names sharing one manager do not collide.
        /// </summary>
        private ICacheManager cacheManager;

        /// <summary>
        /// The cache name.
        /// </summary>
        public string CacheName
        {
            get
            {
                return cacheName;
            }
        }

        internal ICacheManager CacheManager
        {
            get
            {
                return cacheManager;
            }
        }

        /// <summary>
        /// Constructs the cache with a specific name.
        /// </summary>
        /// <param name="cacheName">The name of the cache.</param>
        /// <param name="dataManager">The manager storing the cached data.</param>

        public DataCache(string cacheName, ICacheManager dataManager)
        {
            this.cacheName = cacheName;
            this.cacheManager = dataManager;
        }

        /// <summary>
        /// Puts an entry in the cache.
        /// </summary>
        /// <param name="key">The reference of the data in cache.</param>
        /// <param name="entry">The object in cache.</param>
         public void Put(string key, object entry)
         {
            cacheManager.Write(cacheName, key, entry);
         }

        /// <summary>
        /// Gets the object from the cache.
        /// </summary>
        /// <param name="key">The reference of the data in cache.</param>
        /// <returns>The cached object.</returns>
        public object Get(string key)
        {
            return cacheManager.Read(cacheName, key);
        }

        /// <summary>
        /// Deletes an object from the cache.
        /// </summary>
        /// <param name="key">The reference of the data in cache.</param>
        public void Delete(string key)
        {
            cacheManager.Delete(cacheName, key);
        }

    }

    public abstract class DataCacheFactory
    {
        /// <summary>
        /// Shared static instance, created lazily without locking.
        /// </summary>
        private static DataCacheFactory cacheFactory;

        public abstract IDataCache GetDataCache(string cacheName);

        /// <summary>
        /// Whatever factory instance this is called on, the first call always creates a
        /// SimpleDataCacheFactory backed by DiskCacheManager. Later calls return that same object.
        /// </summary>
        public DataCacheFactory CreateDataCacheFactory()
        {
            if (cacheFactory == null)
            {
                SimpleDataCacheFactory sdcf = new SimpleDataCacheFactory();
                sdcf.CacheManager = new DiskCacheManager();
                cacheFactory = sdcf;
            }
            return cacheFactory;
        }

    }

    internal class SimpleDataCacheFactory : DataCacheFactory
    {
        private ICacheManager cacheManager = null;

        public ICacheManager CacheManager
        {
            get
            {
                return cacheManager;
            }
            set
            {
                cacheManager = value;
            }
        }

        /// <summary>
        /// Every call returns a new DataCache. Caches with the same name share data only through
        /// the shared manager.
        /// </summary>
        public override IDataCache GetDataCache(string cacheName)
        {
            DataCache dc = new DataCache(cacheName, cacheManager);
            return dc;
        }
    }

    class DiskCacheManager : ICacheManager
    {
        /// <summary>
        /// This is resolved on first use from the working directory at that moment. Changing
        /// CacheRoot or the working directory afterwards has no effect.
        /// </summary>
        private string cacheRootPath = null;
        private string cacheRoot = "Cache";

        public string CacheRoot
        {
            get { return cacheRoot; }
            set { cacheRoot = value; }
        }

        #region ICacheManager Members

        public void Write(string cacheName, string key, object value)
        {
            // The key is used directly as a file name under the cache directory. For example, with
            // working directory C:\app, cache "jobs" and key "a1", the file is
            // C:\app\Cache\jobs\a1.
            string filePath = Path.Combine(GetCachePath(cacheName), key);
          
            byte[] data = IOUtil.Serialize(value);
            IOUtil.WriteByteArrayToFile(filePath, data);
        }

        public object Read(string cacheName, string key)
        {
            string filePath = Path.Combine(GetCachePath(cacheName), key);
            byte[] data = IOUtil.ReadByteArrayFromFile(filePath);
            return IOUtil.Deserialize(data);
        }

        public void Delete(string cacheName, string key)
        {
            string filePath = Path.Combine(GetCachePath(cacheName), key);
            // Deleting a key that is not on disk is a no-op.
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
        }

        #endregion

        //Returns the directory storing the objects of the given cache.
        private string GetCachePath(string cacheName)
        {
            if (cacheRootPath == null)
            {
                cacheRootPath = Path.Combine(Directory.GetCurrentDirectory(), cacheRoot);  //Get current working directory.
            }

            return Path.Combine(cacheRootPath, cacheName);
        }

    }

    class InMemoryCacheManager : ICacheManager
    {
        /// <summary>
        /// Two-level map from cache name to key to object. It is per-instance and unsynchronised.
        /// </summary>
        private IDictionary<string, IDictionary<string, object>> globalCache = new Dictionary<string, IDictionary<string, object>>();

        #region ICacheManager Members

        public void Write(string cacheName, string key, object value)
        {
            IDictionary<string, object> specificCache;
            // TryGetValue leaves specificCache null when the name is new, and that null is what
            // triggers the lazy creation below.
            globalCache.TryGetValue(cacheName, out specificCache);
            if (specificCache == null)
            {
                specificCache = new Dictionary<string, object>();
                globalCache[cacheName] = specificCache;
            }

            // Writing to an existing key overwrites the old value.
            specificCache[key] = value;

        }

        public object Read(string cacheName, string key)
        {
            IDictionary<string, object> specificCache;
            globalCache.TryGetValue(cacheName, out specificCache);
            if (specificCache == null)
            {
                // Reading from an unknown cache name gives null instead of throwing.
                return null;
            }

            object value;
            specificCache.TryGetValue(key, out value);
            return value;
        }

        public void Delete(string cacheName, string key)
        {
            IDictionary<string, object> specificCache;
            globalCache.TryGetValue(cacheName, out specificCache);
            if (specificCache != null)
            {
                specificCache.Remove(key);
            }
        }

        #endregion
    }
}
