/*
 * Keeps a key-to-object cache in memory as serialized byte arrays and persists the whole
 * dictionary to a single file through IOUtil. Put serializes each value immediately and Get
 * deserializes it on every call. Refresh replaces the in-memory dictionary with the file's
 * contents, and Flush writes the dictionary back. Refresh runs in the constructor and on every
 * Cache assignment, so entries that have not been flushed are discarded at those points.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Valdero
{
    public sealed class FileCacheManager : ICacheManager
    {
        public const string CACHE_FILE = "ManagementStudio.config";
        public const string CACHE_FILE_NAME="ManagementStudio";
        public const string CACHE_FILE_EXT = "config";

        private static Logger logger = new Logger();

        public String Cache
        {
            get
            {
                // Resolves a relative path against the current directory at the first read and
                // stores the result, so later changes to the current directory do not move the
                // file.
                if (!Path.IsPathRooted(cacheStore))
                {
                    cacheStore = Path.Combine(Directory.GetCurrentDirectory(), cacheStore);
                }

                return cacheStore;
            }            
            set
            {
                // A null or empty value keeps the current path but still reloads from it.
                if (!string.IsNullOrEmpty(value))
                {
                    if (!Path.IsPathRooted(value))
                    {
                        cacheStore = Path.Combine(Directory.GetCurrentDirectory(), value);
                    }
                    else
                    {
                        cacheStore = value;
                    }                    
                }
                Refresh();
            }
        }

        private string cacheStore = CACHE_FILE;

        private Dictionary<string, byte[]> dataCache = new Dictionary<string, byte[]>();

        /// <summary>
        /// A relative name is resolved against the current directory when Refresh first reads
        /// Cache.
        /// </summary>
        public FileCacheManager(string cacheFileName)
        {
            cacheStore = cacheFileName;
            Refresh();
        }

        public bool Put(string key, object value)
        {
            bool success = false;
            // A null or empty key stores nothing and returns false. An existing key is
            // overwritten.
            if (!string.IsNullOrEmpty(key))
            {
                byte[] data = null;
                try
                {
                    data = IOUtil.Serialize(value);
                }
                catch (Exception ex)
                {
                    logger.Error("Cannot serialize the value for '" + key + "'", ex);
                }
                
                if (data != null)
                {
                    dataCache[key] = data;
                    success = true;
                }
            }
            return success;
        }

        public object Get(string key)
        {
            object data = null;
            // Returns null for empty or unknown keys and for entries that fail to deserialize.
            // Errors are logged, not thrown.
            if (!string.IsNullOrEmpty(key) && dataCache.ContainsKey(key))
            {
                byte[] rawData = dataCache[key];
                try
                {
                    data = IOUtil.Deserialize(rawData);
                }
                catch (Exception ex)
                {
                    logger.Error("Failed to load cached content for " + key + " due to " + ex.Message, ex);                    
                }
            }
            return data;
        }

        public void Flush()
        {
            try
            {
                byte[] raw = IOUtil.Serialize(dataCache);
                // Write failures are only logged as warnings, so callers cannot tell whether the
                // data was persisted.
                IOUtil.WriteByteArrayToFile(Cache, raw);
            }
            catch (Exception ex)
            {
                logger.Warn("Failed to flush the cache into persisted media due to " + ex.Message);                
            }
        }

        public void Flush(string directory)
        {
            try
            {
                byte[] raw = IOUtil.Serialize(dataCache);
                // The argument is passed as the target as-is, without the current-directory
                // resolution that the Cache property applies.
                IOUtil.WriteByteArrayToFile(directory, raw);
            }
            catch (Exception ex)
            {
                logger.Warn("Failed to flush the cache into persisted media due to " + ex.Message);
            }
        }

        public void Refresh()
        {
            try
            {
                byte[] raw = IOUtil.ReadByteArrayFromFile(Cache);
                // If reading or casting fails, the catch leaves the previous dictionary in place.
                // A null result is replaced by an empty dictionary, so dataCache is never null.
                dataCache = (Dictionary<string, byte[]>)IOUtil.Deserialize(raw);
                if (dataCache == null)
                {
                    dataCache = new Dictionary<string, byte[]>();
                }
            }
            catch (Exception ex)
            {
                logger.Warn("Failed to refresh the cache data due to " + ex.Message);
            }
        }
    }
}
