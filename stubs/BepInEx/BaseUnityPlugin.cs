// Stand-in for the BepInEx mod loader (BepInEx), not the real library: the plug-in attribute, the
// plug-in base class and the loader that adds each plug-in to a kept game object.
using System;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public BepInPlugin(string guid, string name, string version)
        {
            GUID = guid;
            Name = name;
            Version = version;
        }

        public string GUID { get; }

        public string Name { get; }

        public string Version { get; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        /// <summary>The log source and the config file are ready before Awake runs.</summary>
        protected BaseUnityPlugin()
        {
            var info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
        }

        protected ManualLogSource Logger { get; }

        protected ConfigFile Config { get; }
    }

    /// <summary>The loader's stand-in: finds the plug-ins in an assembly and starts them.</summary>
    public static class PluginLoader
    {
        private static readonly ManualLogSource log = new ManualLogSource("BepInEx");

        public static void LoadPlugins(Assembly assembly)
        {
            var manager = new GameObject("BepInEx_Manager");
            UnityEngine.Object.DontDestroyOnLoad(manager);
            foreach (Type type in assembly.GetTypes())
            {
                var info = (BepInPlugin)Attribute.GetCustomAttribute(type, typeof(BepInPlugin));
                if (info != null && typeof(BaseUnityPlugin).IsAssignableFrom(type))
                {
                    log.LogInfo($"Loading [{info.Name} {info.Version}]");
                    manager.AddComponent(type);
                }
            }
        }
    }
}
