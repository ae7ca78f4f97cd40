/*
 * Stores key-value settings in the app's local settings store and keeps an in-memory dictionary
 * holding the last value written or read for each key. Writes go to the store first. They refresh
 * the cache only when the stored value changed. Reads come from the cache when the key is there;
 * otherwise they go to the store, and the result is then cached. Every cache write goes through
 * UpdateCache, which holds a lock on the dictionary while it adds or replaces the entry.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Windows.Storage;

namespace SoltaRel.Common
{
    internal class PersistedSettingUtils
    {
        // Key to Value pair Settings Store
        private static readonly ApplicationDataContainer _localSettings = ApplicationData.Current.LocalSettings;

        // Maintains cache of last set/retrieved values
        private static readonly Dictionary<string, object> _cache = new Dictionary<string, object>();

        // Update
        public static void AddOrUpdateValue(string key, object value)
        {
            bool valueChanged = false;
            if (_localSettings.Values.ContainsKey(key))
            {
                // Values are compared by their string forms, so storing int 5 over an existing int
                // 5 writes nothing and leaves the cache as it is.
                if (_localSettings.Values[key].ToString() != null && _localSettings.Values[key].ToString() != Convert.ToString(value))
                {
                    _localSettings.Values[key] = value;
                    valueChanged = true;
                }
            }
            else
            {
                _localSettings.Values[key] = value;
                valueChanged = true;
            }
            if (valueChanged)
            {
                UpdateCache(key, value);
            }
        }

        // Retrieve
        public static T GetValueOrDefault<T>(string key, T defaultValue)
        {
            T returnValue;
            object value = null;
            // Once a key is cached, the store is no longer read for it; only a later cache update
            // changes what is returned.
            if (!_cache.TryGetValue(key, out value))
            {
                try
                {
                    if (_localSettings.Values[key] != null)
                    {
                        returnValue = (T)_localSettings.Values[key];
                    }
                    else
                    {
                        returnValue = defaultValue;
                    }
                }
                catch (KeyNotFoundException)
                {
                    returnValue = defaultValue;
                }
                catch (ArgumentException)
                {
                    returnValue = defaultValue;
                }
                // The default value is cached as well, so a key absent from the store is looked up
                // there only once.
                UpdateCache(key, returnValue);
            }
            else
            {
                returnValue = (T)value;
            }
            return returnValue;
        }

        // Update Cache
        private static void UpdateCache(string key, object value)
        {
            bool lockTaken = false;
            try
            {
                Monitor.Enter(_cache, ref lockTaken);
                if (_cache.ContainsKey(key))
                {
                    _cache[key] = value;
                }
                else
                {
                    _cache.Add(key, value);
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(_cache);
                }
            }
        }

    }
}
