using System;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using System.Threading;

namespace WelvoNor
{
    /// <summary>
    /// Keyed cache where removed items linger for CloseToPurgeInterval seconds so a Lookup can
    /// reopen them; a timer purges and refreshes entries.
    /// </summary>
    public class ObjectCache<T>
    {
        /// <summary>
        /// Seconds after close before purging.
        /// </summary>
        public int CloseToPurgeInterval { get; set; } = 4;        // time till remove

        public int RefreshIntervalMinutes { get; set; } = 15;       // time till refresh (if OnObjectRefresh assigned)

        public delegate bool ObjectRemovedEvent(T userObject);
        public ObjectRemovedEvent OnObjectRemoved = null;

        public delegate bool ObjectRefreshEvent(T userObject);
        public ObjectRefreshEvent OnObjectRefresh = null;

        CancellationToken _cancellationToken = CancellationToken.None;
        private ConcurrentDictionary<string, CacheItem> dictCache = new ConcurrentDictionary<string, CacheItem>();

        private object myLock = new object();
        private Task taskPurge = null;
        private LoggerInstance Log = null;

        public ObjectCache(CancellationToken cancellationToken, LoggerInstance log)
        {
            Log = log;
            _cancellationToken = cancellationToken;
            TimeSpan delayTime = TimeSpan.FromSeconds(1);
            TimeSpan taskIntervalTime = TimeSpan.FromSeconds(1);
            // Purge runs every second after a one-second delay until the token is cancelled.
            taskPurge = Utility.RunPeriodicAsync(OnPurgeCache, delayTime, taskIntervalTime, _cancellationToken);
        }


        /// <summary>
        /// Blocks until the periodic task ends, which needs the token to be cancelled first.
        /// </summary>
        public void Stop()
        {
            taskPurge.Wait();
        }

        public bool Add(string key, T item)
        {
            CacheItem ci = new CacheItem();
            ci.UserObject = item;
            ci.LastRefreshTime = DateTime.Now;
            // Replaces any existing entry, resetting its close and refresh times.
            dictCache.AddOrUpdate(key, ci, (k, v) => { return ci; });
            return true;
        }

        /// <summary>
        /// With lazyClose the result is always false even when the key exists; only an immediate
        /// remove reports success.
        /// </summary>
        public bool Remove(string key, bool lazyClose = true)
        {
            bool ok = false;
            if (lazyClose)
            {
                // don't remove it yet - user might be interested in it later
                CacheItem ci;
                if (dictCache.TryGetValue(key, out ci))
                {
                    // just close update the close time
                    ci.CloseTime = DateTime.Now;
                }
            }
            else
            {
                // remove it immediately - no one can reopen it
                CacheItem ci;
                ok = dictCache.TryRemove(key, out ci);
            }
            return ok;
        }

        /// <summary>
        /// A lookup without reopenItem leaves a closed entry scheduled for purge.
        /// </summary>
        public bool Lookup(string key, out T obj, bool reopenItem = true)
        {
            bool ok = false;
            obj = default(T);

            CacheItem ci;
            lock (myLock)
            if (dictCache.TryGetValue(key, out ci))
            {
                // reset the close time so that we keep this object
                obj = ci.UserObject;
                if (reopenItem)
                {
                    ci.CloseTime = DateTime.MinValue;
                }
                ok = true;
            }
            return ok;
        }

        /// <summary>
        /// A negative interval makes every closed entry due at once, and it stays -1 for later
        /// purges too.
        /// </summary>
        public void FlushCache()
        {
            CloseToPurgeInterval = -1;
            OnPurgeCache();
        }

        private void OnPurgeCache()
        {
            // ConcurrentDictionary allows TryRemove while enumerating, so removals here do not
            // break the loop.
            foreach (var kvp in dictCache)
            {
                CacheItem ci = kvp.Value;

                // first check if this entry needs to purge in a few seconds
                if (ci.CloseTime != DateTime.MinValue)
                {
                    System.TimeSpan diff = DateTime.Now - ci.CloseTime;
                    // taken out of the list under the lock, so a Lookup either reopens it first or
                    // no longer finds it; the callback runs outside the lock
                    bool due;
                    lock (myLock)
                        due = diff.TotalSeconds > CloseToPurgeInterval && ci.CloseTime != DateTime.MinValue && dictCache.TryRemove(kvp);
                    if (due)
                    {
                        // time to purge
                        Log.Info($"PurgeCache remove {kvp.Key} closed at: {ci.CloseTime} closed for: {diff}");

                        // if there's a callback tell it we're removing it
                        bool ok = true;
                        // If the callback returns false the entry goes back and is offered again
                        // on the next pass.
                        if (OnObjectRemoved != null)
                        {
                            ok = OnObjectRemoved(ci.UserObject);
                        }

                        if (!ok)
                        {
                            dictCache.TryAdd(kvp.Key, ci);
                        }
                    }
                }

                // next check if this entry needs to be refreshed
                if (OnObjectRefresh != null)
                {
                    // Refresh is checked for every entry, including one just removed above.
                    System.TimeSpan diff = DateTime.Now - ci.LastRefreshTime;
                    if (diff.TotalMinutes > RefreshIntervalMinutes)
                    {
                        // time to refresh
                        Log.Info($"PurgeCache refresh {kvp.Key} last Refreshed at: {ci.LastRefreshTime}");

                        // tell them to refresh it
                        OnObjectRefresh(ci.UserObject);

                        // update the refresh time even if something goes wrong
                        ci.LastRefreshTime = DateTime.Now;
                    }
                }

            }
        }

        public class CacheItem
        {
            public T UserObject { get; set; }
            public DateTime CloseTime { get; set; }
            public DateTime LastRefreshTime { get; set; }
        }
    }
}
