/*
 * Checks the file-backed cache built by CacheManagerStaticFactory and FileCacheManager. Entries
 * stay in memory until Flush writes the file. A new manager on the same file reads them back, and
 * Refresh reloads from disk. Bad input is refused by Put returning false rather than by an
 * exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace Valdero.Tests
{
    public class CacheTests : TempDirTest
    {
        [Fact]
        public void FileCache_PersistsOnFlush_RefreshReloads()
        {
            string file = T("cache.bin");
            ICacheManager cache = CacheManagerStaticFactory.GetCacheManager(CacheType.File, file);
            Assert.True(cache.Put("list", new List<string> { "a", "b" }));
            Assert.True(cache.Put("n", 6));
            // Put alone writes nothing: the file appears only on Flush.
            Assert.False(File.Exists(file));
            cache.Flush();

            ICacheManager reopened = CacheManagerStaticFactory.GetCacheManager(CacheType.File, file);
            Assert.Equal(new[] { "a", "b" }, (List<string>)reopened.Get("list"));
            reopened.Put("extra", "x");
            // The flushed "n" must still be there after the reload.
            reopened.Refresh();                      // unflushed entries are dropped
            Assert.Null(reopened.Get("extra"));
            Assert.Equal(6, reopened.Get("n"));
            // A memory cache given a file path is refused with ArgumentException.
            Assert.Throws<ArgumentException>(() => CacheManagerStaticFactory.GetCacheManager(CacheType.Memory, file));
        }

        [Fact]
        public void FileCache_RejectsBadInput_SurvivesCorruptFile()
        {
            // Five arbitrary bytes that are not a cache file: the constructor must still succeed
            // with an empty cache.
            File.WriteAllBytes(T("c.bin"), new byte[] { 0, 1, 2, 3, 4 });
            var cache = new FileCacheManager(T("c.bin"));
            // An empty key and a null value are both refused with false.
            Assert.False(cache.Put("", 1));
            Assert.False(cache.Put("k", null));
            Assert.False(cache.Put("k", new Widget(1)));    // not serializable
            Assert.Null(cache.Get("k"));
            Assert.True(cache.Put("k", 1));
            Assert.Equal(1, cache.Get("k"));
        }
    }
}
