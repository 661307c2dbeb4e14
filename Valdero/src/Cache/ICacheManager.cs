/*
 * Contract for storage keyed first by cache name, then by entry key.
 */
namespace Valdero.Cache
{
    public interface ICacheManager
    {
        void Write(string cacheName, string key, object value);
        object Read(string cacheName, string key);
        void Delete(string cacheName, string key);

    }
}
