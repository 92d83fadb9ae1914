/*
 * Checks the cache library through CacheManager's static entry point and the CacheService stores
 * it hands out: creating and reusing stores by name, global flush, adding, casting reads, removal,
 * expiry, prefix scoping, listing while another thread writes, and emptying a store. Each test
 * uses its own store name so that stores left behind by other tests do not affect its checks. A
 * helper finds two strings with equal hash codes, so tests can check that names and keys are told
 * apart by their text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using com.zalronex.coreext.cachemanager;
using Xunit;

// CacheManager is process-wide: tests that change its defaults or flush it must not race the others.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace com.zalronex.coreext.cachemanager.tests
{
    /// <summary>
    /// The jobs of the cache, through CacheManager as a caller of the library reaches them
    /// </summary>
    public class CacheTests
    {
        [Fact]
        public void Get_CreatesStoreOnceWithCurrentDefaults()
        {
            // If the store already existed, Get would return it unchanged, and the defaults
            // checked below would not be the ones set here.
            Assert.False(CacheManager.IsExists("named"));
            // The defaults are saved so the finally block can restore them; otherwise the changed
            // values would reach stores that later tests create.
            int duration = CacheManager.DurationDefault;
            int maxQueries = CacheManager.MaxQueriesDefault;
            try
            {
                CacheManager.DurationDefault = 7;
                CacheManager.MaxQueriesDefault = 3;
                CacheService store = CacheManager.Get("named", "first:");
                // This change comes after creation, and the store is still expected to report 7,
                // so defaults are read once when the store is made.
                CacheManager.DurationDefault = 9;

                Assert.True(CacheManager.IsExists("named"));
                // A second Get under the same name must return the same instance, and its new
                // prefix is ignored: KeyPrefix stays first:.
                Assert.Same(store, CacheManager.Get("named", "second:"));
                Assert.Equal("first:", store.KeyPrefix);
                Assert.Equal(7, store.Duration);
                Assert.Equal(3, store.MaxQueries);
                Assert.NotEmpty(CacheManager.Get("unnamed-prefix").KeyPrefix);

                // With an empty prefix the two names themselves share a hash code, so getting two
                // distinct stores shows that lookup compares the names and not just their hashes.
                var (name, sameHash) = CollidingKeys("");
                Assert.NotSame(CacheManager.Get(name, "a:"), CacheManager.Get(sameHash, "a:"));
            }
            finally
            {
                CacheManager.DurationDefault = duration;
                CacheManager.MaxQueriesDefault = maxQueries;
            }
        }

        [Fact]
        public void Flush_DropsEveryStore()
        {
            CacheService store = CacheManager.Get("flushed", "flushed:");
            store.Add("a", 1);

            CacheManager.Flush();

            Assert.False(CacheManager.IsExists("flushed"));
            // The store returned after Flush must be a new instance and must not see the entry
            // added to the old one.
            CacheService again = CacheManager.Get("flushed", "flushed:");
            Assert.NotSame(store, again);
            Assert.False(again.IsExists("a"));
        }

        [Fact]
        public void Add_KeepsFirstValue_AndGetCastsIt()
        {
            CacheService store = CacheManager.Get("entries", "entries:");

            Assert.True(store.Add("a", "first"));
            Assert.False(store.Add("a", "second"));

            Assert.Equal("first", store.Get<string>("a"));
            // A missing key reads as the type's default: null for string and 0 for int.
            Assert.Null(store.Get<string>("never"));
            Assert.Equal(0, store.Get<int>("never"));
            // A stored value of another type is expected to throw InvalidCastException rather than
            // give a default.
            Assert.Throws<InvalidCastException>(() => store.Get<int>("a"));

            // The pair collides only once entries: is joined in front, matching this store's
            // prefix, so each read returning its own value shows that colliding keys are kept
            // apart.
            var (key, sameHash) = CollidingKeys("entries:");
            Assert.True(store.Add(key, "one"));
            Assert.True(store.Add(sameHash, "two"));
            Assert.Equal("one", store.Get<string>(key));
            Assert.Equal("two", store.Get<string>(sameHash));
        }

        [Fact]
        public void Remove_RemovesOnce()
        {
            CacheService store = CacheManager.Get("removed", "removed:");
            store.Add("a", 1);

            Assert.True(store.Remove("a"));
            Assert.False(store.IsExists("a"));
            Assert.Equal(0, store.Get<int>("a"));
            // Once the key is gone, a second Remove finds nothing and returns false.
            Assert.False(store.Remove("a"));
        }

        [Fact]
        public void Get_DropsExpiredEntry()
        {
            CacheService store = CacheManager.Get("expired", "expired:");
            store.Add("a", 1);
            Assert.Equal(1, store.Get<int>("a"));

            // Setting Duration to 0 after the add makes the entry count as expired, so the next
            // read is expected to drop it and return 0.
            store.Duration = 0;

            Assert.Equal(0, store.Get<int>("a"));
            Assert.False(store.IsExists("a"));
        }

        [Fact]
        public void Get_SweepsExpiredEntriesNeverRead()
        {
            CacheService store = CacheManager.Get("swept", "swept:");
            store.Add("a", 1);
            store.Add("b", 2);
            store.Duration = 0;

            // The read of an absent, unrelated key is expected to sweep out every expired entry,
            // so a and b are gone without ever being read.
            store.Get<int>("c");

            Assert.False(store.IsExists("a"));
            Assert.False(store.IsExists("b"));
            Assert.Empty(store.ToList<int>());
        }

        [Fact]
        public void KeyPrefix_HidesEntriesOfOldPrefix()
        {
            CacheService store = CacheManager.Get("prefixed", "old:");
            store.Add("a", 1);

            // The new prefix hides entries stored under the old one, and switching back shows they
            // were kept rather than deleted.
            store.KeyPrefix = "new:";
            Assert.False(store.IsExists("a"));
            Assert.Equal(0, store.Get<int>("a"));

            store.KeyPrefix = "old:";
            Assert.Equal(1, store.Get<int>("a"));
        }

        [Fact]
        public void ToList_AndGetItems_GiveEveryEntry()
        {
            CacheService store = CacheManager.Get("listed", "listed:");
            store.Add("a", 1);
            store.Add("b", 2);

            // The test does not rely on ToList's order, so the values are sorted before comparing.
            Assert.Equal(new[] { 1, 2 }, store.ToList<int>().OrderBy(i => i));
            Assert.Equal(2, store.GetItems().Cast<object>().Count());

            bool stop = false;
            // The writer keeps adding and removing entries while the loop below lists the store
            // for about 200 ms; the test passes only if listing throws nothing while the store
            // changes.
            Task writer = Task.Run(() =>
            {
                for (int i = 0; !Volatile.Read(ref stop); i++)
                {
                    store.Add("w" + i, i);
                    store.Remove("w" + i);
                }
            });
            try
            {
                for (DateTime until = DateTime.Now.AddMilliseconds(200); DateTime.Now < until;)
                {
                    store.ToList<int>();
                    foreach (object item in store.GetItems()) { }
                }
            }
            finally
            {
                // Stopping the writer in finally keeps it from changing the store after the test,
                // even if a listing throws, and Wait also surfaces any exception the writer hit.
                Volatile.Write(ref stop, true);
                writer.Wait();
            }
        }

        [Fact]
        public void FlushAndDispose_EmptyTheStore()
        {
            CacheService flushed = CacheManager.Get("store-flushed", "store-flushed:");
            flushed.Add("a", 1);
            flushed.Flush();
            Assert.Empty(flushed.ToList<int>());

            CacheService disposed = CacheManager.Get("store-disposed", "store-disposed:");
            disposed.Add("a", 1);
            // The store is still expected to answer ToList after Dispose, with no entries.
            disposed.Dispose();
            Assert.Empty(disposed.ToList<int>());
        }

        /// <summary>
        /// Two different keys whose texts, joined to the prefix, have equal string hash codes
        /// </summary>
        private static (string, string) CollidingKeys(string prefix)
        {
            // Tries k0, k1 and so on, remembering the first key for each hash code, and returns
            // when a hash code repeats. The loop has no bound and relies on a collision among
            // 32-bit hashes, which is likely within about 77,000 keys.
            var seen = new Dictionary<int, string>();
            for (int i = 0; ; i++)
            {
                string key = "k" + i;
                int hash = (prefix + key).GetHashCode();
                if (seen.TryGetValue(hash, out string other))
                {
                    // The earlier key comes first, and the two always differ because each value of
                    // i makes a new text.
                    return (other, key);
                }
                seen.Add(hash, key);
            }
        }
    }
}
