// Stand-in for BepInEx, the mod loader: plug-in attributes, base class, logger and config
// file, with the members that the plug-in calls.
using System.ComponentModel;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    public class BepInPlugin(string GUID, string Name, string Version) : Attribute
    {
        public string GUID = GUID, Name = Name, Version = Version;
    }

    public class BepInProcess(string ProcessName) : Attribute
    {
        public string ProcessName = ProcessName;
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
        }

        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource(string sourceName)
    {
        /// <summary>
        /// Warnings go straight to standard output here, while BepInEx passes them through its log
        /// listeners.
        /// </summary>
        public void LogWarning(object data) => Console.WriteLine($"[Warning:{sourceName}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile(string path)
    {
        readonly string[] lines = File.Exists(path) ? File.ReadAllLines(path) : [];
        readonly List<object> entries = new();

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            // The key's line in its [section], where the file has one.
            var line = lines.SkipWhile(l => l.Trim() != $"[{section}]").Skip(1).TakeWhile(l => !l.StartsWith('['))
                .FirstOrDefault(l => l.Split('=')[0].Trim() == key);
            var entry = new ConfigEntry<T>(this, $"[{section}]\n## {description}\n{key} = ");
            entries.Add(entry);
            // Setting the value saves the file.
            entry.Value = line == null ? defaultValue
                : (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(line.Split('=')[1].Trim());
            return entry;
        }

        internal void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // Each entry repeats its section header here, while BepInEx writes each header once
            // above all of its entries.
            File.WriteAllText(path, string.Join("\n\n", entries) + "\n");
        }
    }

    public class ConfigEntry<T>(ConfigFile file, string text)
    {
        T value;

        public T Value
        {
            get => value;
            set { this.value = value; file.Save(); }
        }

        public override string ToString() => text + value;
    }
}
