/*
 * Saves and loads values by key in the app's saved settings through PersistedSettingUtils. Load
 * passes default(T) as the fallback value.
 */
using System.Collections.Generic;
using Windows.Storage;
namespace SoltaRel.Common
{
    class Tombstoning
    {
        public static void Save(string key, object value)
        {
            PersistedSettingUtils.AddOrUpdateValue(key,value);
        }

        public static T Load<T>(string key)
        {
            return PersistedSettingUtils.GetValueOrDefault<T>(key, default(T));
        }
    }
}
