// Stand-in for UnboundLib's main class: binding a value in its config file.
using System.Collections.Generic;
using BepInEx.Configuration;

namespace UnboundLib
{
    public class Unbound
    {
        static readonly Dictionary<string, object> config = new Dictionary<string, object>();

        /// <summary>Binds section/key to a config entry, made with the default value on first use.</summary>
        internal static ConfigEntry<T> BindConfig<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            string id = section + "/" + key;
            if (!config.TryGetValue(id, out object entry)) config[id] = entry = new ConfigEntry<T>(defaultValue);
            return (ConfigEntry<T>)entry;
        }
    }
}
