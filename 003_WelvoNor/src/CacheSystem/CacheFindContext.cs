/*
 * Carries the search pattern for a find operation in the cache.
 */
using System.Collections.Concurrent;

namespace WelvoNor.CacheSystem
{
    public class CacheFindContext
    {
        public string SearchPattern { get; set; }

        public CacheFindContext() {
        }


    }
}
