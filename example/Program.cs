/*
 * Walks a caller through the cache: a named store with the prefix city: is fetched or created
 * through CacheManager, then entries are added, read back with a cast to string, one is removed
 * and the rest are listed, with each result printed to the console.
 */
using System;
using com.zalronex.coreext.cachemanager;

namespace com.zalronex.coreext.cachemanager.example
{
    /// <summary>
    /// Short use of the cache: one named store, a few entries
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            CacheService store = CacheManager.Get("cities", "city:");
            Console.WriteLine("store 'cities' exists: " + CacheManager.IsExists("cities"));

            Console.WriteLine("add paris: " + store.Add("paris", "Paris, 2102650"));
            Console.WriteLine("add rome: " + store.Add("rome", "Rome, 2746984"));
            Console.WriteLine("add oslo: " + store.Add("oslo", "Oslo, 717710"));
            // The key paris is already present, so the tests expect Add to return false and keep
            // the first value, which the read below then shows.
            Console.WriteLine("add paris again: " + store.Add("paris", "Paris, 0"));

            Console.WriteLine("get paris: " + store.Get<string>("paris"));
            Console.WriteLine("get rome: " + store.Get<string>("rome"));

            Console.WriteLine("remove oslo: " + store.Remove("oslo"));
            foreach (string city in store.ToList<string>())
            {
                Console.WriteLine("listed: " + city);
            }
        }
    }
}
