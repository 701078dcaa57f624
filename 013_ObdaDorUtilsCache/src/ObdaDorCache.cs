/*
 * Process-wide in-memory key/value cache with per-entry expiry, created lazily as a single
 * instance whose defaults come from app settings. Insert, ClearCache and the timer-driven CleanUp
 * take a writer lock on the shared dictionary. TryGetValue reads it without locking and, through
 * CacheObject.IsValidNow, may extend an entry's expiry. ClearCache and CleanUp replace the
 * dictionary with a filtered copy rather than removing in place. GetSyncObject hands out one lock
 * object per name for callers' own locking.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Configuration;
using System.Collections.Concurrent;

namespace ObdaDor.Utils.Cache
{
    public class ObdaDorCache
    {
        const string ModuleName = "ObdaDorCache";

        readonly Timer cleanUp;

        readonly double defCacheTime;

        readonly System.Threading.ReaderWriterLock sync;

        readonly ConcurrentDictionary<string, object> syncObjects;

        ConcurrentDictionary<string, CacheObject> cache;

        /// <summary>
        /// Double-checked creation: the outer null test skips the lock once the instance exists,
        /// and the inner one stops two racing threads from each building a cache.
        /// </summary>
        public static ObdaDorCache Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (instanceLock)
                    {
                        if (instance == null)
                        {
                            instance = new ObdaDorCache();
                        }
                    }
                }
                return instance;
            }
        }


        static ObdaDorCache instance;

        static object instanceLock = new object();

        long cleanInterval = 0;

        private ObdaDorCache()
        {
            // Timer period in milliseconds; when unset it is 600000 ms, i.e. ten minutes.
            cleanInterval = string.IsNullOrEmpty(ConfigurationManager.AppSettings["CacheCleanInterval"]) ?
                600000L : Convert.ToInt64(ConfigurationManager.AppSettings["CacheCleanInterval"]);

            // Default lifetime used by the two-argument Insert; when unset it is 604800 s, i.e.
            // seven days.
            defCacheTime = string.IsNullOrEmpty(ConfigurationManager.AppSettings["CacheIntervalInSeconds"]) ?
                604800d : Convert.ToDouble(ConfigurationManager.AppSettings["CacheIntervalInSeconds"]);

            cache = new ConcurrentDictionary<string, CacheObject>();
            sync = new ReaderWriterLock();
            // Without a timer, CleanUp never runs and expired entries stay until overwritten or
            // cleared.
            if (cleanInterval != int.MinValue)
                cleanUp = new Timer(new TimerCallback(this.CleanUp), null, cleanInterval, cleanInterval);

            syncObjects = new ConcurrentDictionary<string, object>();
        }


        public void ClearCache(ClearCacheType clearType, string searchKey)
        {
            sync.AcquireWriterLock(Timeout.Infinite);
            try
            {
                switch (clearType)
                {
                    case ClearCacheType.ALL:
                        cache = new ConcurrentDictionary<string, CacheObject>();
                        break;

                    case ClearCacheType.SPECIFIC_KEY:
                        // Removes the key only if it is present with a non-null entry; an absent
                        // key is a no-op.
                        if (cache.ContainsKey(searchKey) && cache[searchKey] != null)
                        {
                            CacheObject tempCache;
                            cache.TryRemove(searchKey, out tempCache);
                        }
                        break;

                    case ClearCacheType.SPECIFIC_KEY_PREFIX:
                        var tempDictionary = new ConcurrentDictionary<string, CacheObject>();
                        
                        foreach (var item in cache)
	                    {
                            // Keeps only keys not starting with searchKey; e.g. prefix "user:"
                            // drops "user:1" and keeps "order:1".
                            if (!item.Key.StartsWith(searchKey.ToString()))
                                tempDictionary[item.Key] = item.Value;
	                    }
                        cache = tempDictionary;
                        break;
                }
            }
            finally
            {
                sync.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Every X minutes, running on a separate thread.
        /// </summary>
        void CleanUp(object source)
        {
            // Stops the timer so another callback cannot start while this pass holds the lock; the
            // finally block restarts it even if the pass throws.
            cleanUp.Change(Timeout.Infinite, Timeout.Infinite);
            sync.AcquireWriterLock(Timeout.Infinite);
            try
            {
                var tempDictionary = new ConcurrentDictionary<string, CacheObject>();

                foreach (KeyValuePair<string, CacheObject> pair in cache)
                {
                    // IsValid keeps unexpired entries and every extendable one, resetting the
                    // extendable ones' expiry as a side effect.
                    if (pair.Value.IsValid)
                        tempDictionary[pair.Key] = pair.Value;
                }

                cache = tempDictionary;
            }
            finally
            {
                sync.ReleaseWriterLock();
                // The timer runs again on the configured period.
                cleanUp.Change(cleanInterval, cleanInterval);
            }
        }

        public void Insert(string key, object value)
        {
            Insert(key, value, defCacheTime, false);
        }

        public void Insert(string key, object value, double validUntilSeconds, bool extendable, bool sliding = true)
        {
            sync.AcquireWriterLock(Timeout.Infinite);
            try
            {
                cache[key] = new CacheObject(value, validUntilSeconds, extendable, sliding);
            }
            finally
            {
                sync.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Lock-free lookup: a miss, an expired entry and any exception all return false with value
        /// null. A hit on a sliding entry restarts its lifetime, so frequently read keys stay
        /// cached.
        /// </summary>
        public bool TryGetValue(string key, out object value)
        {
            value = null;
            try
            {
                CacheObject cacheObj;
                if (!cache.TryGetValue(key, out cacheObj))
                    return false;
                if (cacheObj.IsValidNow)
                {
                    value = cacheObj.Data;
                    return true;
                }
                else
                    return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the same object for every call with a given name: the lock rechecks the
        /// dictionary so two first-time callers cannot get different objects. Entries are never
        /// removed.
        /// </summary>
        public object GetSyncObject(string name)
        {
            object syncObject;
            if (syncObjects.TryGetValue(name, out syncObject))
                return syncObject;
            else
            {
                lock (syncObjects)
                {
                    if (syncObjects.TryGetValue(name, out syncObject))
                        return syncObject;

                    syncObject = new object();
                    syncObjects.TryAdd(name, syncObject);
                    return syncObject;
                }
            }
        }
    }
}
