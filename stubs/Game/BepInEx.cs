// Stand-in for the BepInEx 5 loader: plugin base class, attributes, console logging and the Chainloader.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected ManualLogSource Logger { get; }

        protected BaseUnityPlugin()
        {
            var info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Logger = new ManualLogSource(info?.Name ?? GetType().Name);
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; this.Version = Version; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        [Flags]
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }
        public string DependencyGUID { get; }
        public DependencyFlags Flags { get; }
        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency) { this.DependencyGUID = DependencyGUID; this.Flags = Flags; }
    }

    /// <summary>The host plays the game's process, so this filters nothing.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInProcess : Attribute
    {
        public string ProcessName { get; }
        public BepInProcess(string ProcessName) { this.ProcessName = ProcessName; }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        /// <summary>Every line logged by any source, for the host and the tests to read.</summary>
        public static readonly List<string> Lines = new List<string>();
        public string SourceName { get; }
        public ManualLogSource(string sourceName) { SourceName = sourceName; }

        public void LogInfo(object data) => Log("Info", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogError(object data) => Log("Error", data);

        void Log(string level, object data)
        {
            string line = $"[{level,-7}:{SourceName}] {data}";
            lock (Lines) Lines.Add(line);
            Console.WriteLine(line);
        }
    }
}

namespace BepInEx.Bootstrap
{
    /// <summary>Does the loader's part: loads plugin assemblies, creates each plugin on its own GameObject (Awake), then calls Start.</summary>
    public static class Chainloader
    {
        /// <summary>Loads the plugins, then the add-on assemblies that load after their Awake, then runs each plugin's Start.</summary>
        public static void Start(IEnumerable<string> pluginPaths, IEnumerable<string> addonPaths)
        {
            var started = new List<BaseUnityPlugin>();
            foreach (string path in pluginPaths)
            {
                foreach (Type type in Assembly.LoadFrom(path).GetTypes().Where(t => typeof(BaseUnityPlugin).IsAssignableFrom(t) && !t.IsAbstract))
                {
                    var plugin = (BaseUnityPlugin)new GameObject(type.Name).AddComponent(type);
                    started.Add(plugin);
                }
            }
            foreach (string path in addonPaths) Assembly.LoadFrom(path);
            foreach (BaseUnityPlugin plugin in started) plugin.Call("Start");
        }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigDescription { }

    public class ConfigEntry<T>
    {
        public T Value { get; set; }
        public ConfigEntry(T value) { Value = value; }
    }
}
