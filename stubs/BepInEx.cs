// Stand-in for BepInEx: plugin attributes, config entries, logging, paths and a Chainloader that
// creates each plugin in dependency order. HarmonyX's UnpatchSelf is added to Lib.Harmony here.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace HarmonyLib
{
    public static class HarmonyXExtensions
    {
        /// <summary>Removes only the patches made under this instance's id.</summary>
        public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
    }
}

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        /// <summary>
        /// This stub keeps Version as the raw string, whereas BepInEx's attribute parses it into a
        /// System.Version.
        /// </summary>
        public string Version { get; }
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; this.Version = Version; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }
        public string DependencyGUID { get; }
        public DependencyFlags Flags { get; }
        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency) { this.DependencyGUID = DependencyGUID; this.Flags = Flags; }
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata { get; internal set; }
        public BaseUnityPlugin Instance { get; internal set; }
        public string Location { get; internal set; }
    }

    public static class Paths
    {
        /// <summary>The game root is the current directory.</summary>
        public static string ConfigPath => Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        public PluginInfo Info { get; }
        /// <summary>
        /// In this stub Config is an in-memory ConfigFile with no file behind it. BepInEx backs it
        /// with a .cfg file named after the plugin's GUID in the config folder.
        /// </summary>
        public ConfigFile Config { get; } = new ConfigFile();
        protected ManualLogSource Logger { get; }

        protected BaseUnityPlugin()
        {
            Info = Chainloader.PluginInfos[GetType().GetCustomAttribute<BepInPlugin>().GUID];
            Logger = new ManualLogSource(Info.Metadata.Name);
        }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();
        private static readonly ManualLogSource _log = new ManualLogSource("BepInEx");

        /// <summary>
        /// Creates each plugin on its own GameObject, dependencies first. A plugin whose hard
        /// dependency is missing is skipped.
        /// </summary>
        public static void Load(IEnumerable<Type> pluginTypes)
        {
            var pending = pluginTypes.ToDictionary(t => t.GetCustomAttribute<BepInPlugin>().GUID);
            var done = new HashSet<string>();
            void LoadOne(string guid)
            {
                if (!done.Add(guid)) return;
                Type type = pending[guid];
                var deps = type.GetCustomAttributes<BepInDependency>().ToList();
                foreach (BepInDependency d in deps)
                    if (pending.ContainsKey(d.DependencyGUID)) LoadOne(d.DependencyGUID);
                var missing = deps.Where(d => d.Flags == BepInDependency.DependencyFlags.HardDependency && !PluginInfos.ContainsKey(d.DependencyGUID)).ToList();
                var meta = type.GetCustomAttribute<BepInPlugin>();
                if (missing.Count > 0)
                {
                    _log.LogError($"Could not load [{meta.Name} {meta.Version}] because it has missing dependencies: {string.Join(", ", missing.Select(d => d.DependencyGUID))}");
                    return;
                }
                _log.LogInfo($"Loading [{meta.Name} {meta.Version}]");
                var info = new PluginInfo { Metadata = meta, Location = type.Assembly.Location };
                PluginInfos[guid] = info;
                info.Instance = (BaseUnityPlugin)new GameObject(guid).AddComponent(type);
            }
            foreach (string guid in pending.Keys.ToList()) LoadOne(guid);
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public string SourceName { get; }
        public ManualLogSource(string sourceName) => SourceName = sourceName;
        private void Log(string level, object data) => System.Console.WriteLine($"[{level,-7}:{SourceName,10}] {data}");
        public void LogInfo(object data) => Log("Info", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogError(object data) => Log("Error", data);
    }
}

namespace BepInEx.Configuration
{
    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public T MinValue { get; }
        public T MaxValue { get; }
        public AcceptableValueRange(T minValue, T maxValue) { MinValue = minValue; MaxValue = maxValue; }

        public override object Clamp(object value)
            => MinValue.CompareTo(value) > 0 ? MinValue : MaxValue.CompareTo(value) < 0 ? MaxValue : value;
    }

    public class ConfigDescription
    {
        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null) { Description = description; AcceptableValues = acceptableValues; }
    }

    public abstract class ConfigEntryBase
    {
        public ConfigDescription Description { get; protected set; }
        public abstract Type SettingType { get; }
        public abstract object BoxedValue { get; set; }

        /// <summary>Reads the value as the .cfg file writes it.</summary>
        public void SetSerializedValue(string value)
        {
            if (SettingType == typeof(KeyboardShortcut))
                BoxedValue = new KeyboardShortcut((KeyCode)Enum.Parse(typeof(KeyCode), value, true));
            else
                BoxedValue = TypeDescriptor.GetConverter(SettingType).ConvertFromString(null, CultureInfo.InvariantCulture, value);
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T _value;
        public event EventHandler SettingChanged;
        public override Type SettingType => typeof(T);

        internal ConfigEntry(T defaultValue, ConfigDescription description)
        {
            Description = description;
            _value = defaultValue;
        }

        public T Value
        {
            get => _value;
            set
            {
                if (Description?.AcceptableValues != null) value = (T)Description.AcceptableValues.Clamp(value);
                if (Equals(_value, value)) return;
                _value = value;
                SettingChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public override object BoxedValue { get => Value; set => Value = (T)value; }
    }

    public class ConfigFile
    {
        private readonly Dictionary<(string, string), ConfigEntryBase> _entries = new Dictionary<(string, string), ConfigEntryBase>();

        public ConfigEntryBase this[string section, string key] => _entries[(section, key)];

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            // Binding the same section and key again here makes a fresh entry holding the default
            // value. BepInEx instead returns the entry that is already bound.
            var entry = new ConfigEntry<T>(defaultValue, configDescription);
            _entries[(section, key)] = entry;
            return entry;
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
            => Bind(section, key, defaultValue, new ConfigDescription(description));
    }

    public struct KeyboardShortcut
    {
        public KeyCode MainKey { get; }
        public KeyboardShortcut(KeyCode mainKey) => MainKey = mainKey;
        /// <summary>
        /// Only the main key is checked in this stub. A BepInEx shortcut also carries modifier
        /// keys, and all of them must be held.
        /// </summary>
        public bool IsDown() => Input.GetKeyDown(MainKey);
        public override string ToString() => MainKey.ToString();
    }
}
