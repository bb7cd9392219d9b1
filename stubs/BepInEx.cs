// Stand-in for BepInEx, the plugin loader: plugin attributes, the plugin base class, its paths and
// its config files (BepInEx.Configuration). A config file is a plain text file of sections and
// "key = value" lines; a bound entry reads its value from the file when the file holds the key.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using UnityEngine;

namespace BepInEx
{
    /// <summary>
    /// Empty in this stub: BepInEx's BaseUnityPlugin also gives each plugin its Config file, Logger
    /// and Info.
    /// </summary>
    public class BaseUnityPlugin : MonoBehaviour { }

    public class PluginInfo { }

    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        /// <summary>
        /// The arguments are dropped in this stub, while BepInEx keeps them as the plugin's GUID,
        /// Name and Version.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version) { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }
        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency) { }
    }

    public static class Paths
    {
        /// <summary>The BepInEx/config folder under the working directory, unless the host sets it.</summary>
        public static string ConfigPath = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        readonly string path;
        readonly Dictionary<string, string> fileValues = new Dictionary<string, string>();
        readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();

        public ConfigFile(string configPath, bool saveOnInit)
        {
            // The game's platform separates folders with '\'.
            path = configPath.Replace('\\', Path.DirectorySeparatorChar);
            if(File.Exists(path)) {
                string section = "";
                foreach(string raw in File.ReadAllLines(path)) {
                    string line = raw.Trim();
                    if(line.StartsWith("[") && line.EndsWith("]")) {
                        section = line.Substring(1, line.Length - 2);
                    } else if(line.Length > 0 && !line.StartsWith("#") && line.Contains("=")) {
                        int eq = line.IndexOf('=');
                        fileValues[section + "|" + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                    }
                }
            }
            if(saveOnInit) {
                Save();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            ConfigEntryBase found = entries.FirstOrDefault(e => e.Section == section && e.Key == key);
            if(found != null) {
                return (ConfigEntry<T>)found;
            }
            ConfigEntry<T> entry = new ConfigEntry<T>(section, key, defaultValue, description);
            if(fileValues.TryGetValue(section + "|" + key, out string text)) {
                entry.Value = (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(text);
            }
            entries.Add(entry);
            Save();
            return entry;
        }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            List<string> lines = new List<string>();
            foreach(IGrouping<string, ConfigEntryBase> section in entries.GroupBy(e => e.Section)) {
                lines.Add("[" + section.Key + "]");
                lines.Add("");
                foreach(ConfigEntryBase entry in section) {
                    lines.Add("## " + entry.Description);
                    lines.Add("# Default value: " + entry.DefaultText);
                    lines.Add(entry.Key + " = " + entry.ValueText);
                    lines.Add("");
                }
            }
            File.WriteAllLines(path, lines);
        }
    }

    public abstract class ConfigEntryBase
    {
        public string Section { get; protected set; }
        public string Key { get; protected set; }
        public string Description { get; protected set; }
        internal abstract string DefaultText { get; }
        internal abstract string ValueText { get; }
    }

    public class ConfigEntry<T> : ConfigEntryBase
    {
        public T DefaultValue { get; }
        /// <summary>
        /// This is a plain property in this stub, so setting it neither raises SettingChanged nor
        /// saves the file; BepInEx's entries save on set while the file's SaveOnConfigSet is on.
        /// </summary>
        public T Value { get; set; }

        internal ConfigEntry(string section, string key, T defaultValue, string description)
        {
            Section = section;
            Key = key;
            Description = description;
            DefaultValue = defaultValue;
            Value = defaultValue;
        }

        internal override string DefaultText => TypeDescriptor.GetConverter(typeof(T)).ConvertToInvariantString(DefaultValue);
        internal override string ValueText => TypeDescriptor.GetConverter(typeof(T)).ConvertToInvariantString(Value);
    }
}
