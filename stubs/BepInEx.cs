// Stand-in for the BepInEx loader: the plug-in attribute, its base class, the log and the config
// file, as the plug-in calls them. Not BepInEx's code.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        internal readonly string GUID, Name;

        /// <summary>
        /// Version is ignored here, while BepInEx keeps it as the plug-in's Version.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version) => (this.GUID, this.Name) = (GUID, Name);
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        /// <summary>Made from the plug-in's BepInPlugin, with the config file in BepInEx/config under the current folder.</summary>
        protected BaseUnityPlugin()
        {
            var info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
        }

        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Logging
{
    public sealed class ManualLogSource
    {
        private readonly string _source;
        public ManualLogSource(string sourceName) => _source = sourceName;
        /// <summary>
        /// This writes straight to the console, while BepInEx passes log lines to its listeners.
        /// </summary>
        public void LogInfo(object data) => Console.WriteLine($"[Info   :{_source}] {data}");
        public void LogWarning(object data) => Console.WriteLine($"[Warning:{_source}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public sealed class ConfigFile
    {
        private readonly string _path;
        private readonly Dictionary<string, string> _saved = new Dictionary<string, string>();
        private readonly List<(string Section, Func<string> Text)> _entries = new List<(string, Func<string>)>();

        public ConfigFile(string path)
        {
            _path = Path.GetFullPath(path);
            if (!File.Exists(_path)) return;
            var section = "";
            foreach (var line in File.ReadAllLines(_path).Select(l => l.Trim()))
            {
                if (line.StartsWith("[")) section = line.Trim('[', ']');
                else if (!line.StartsWith("#") && line.Contains('='))
                    _saved[section + "." + line.Split('=')[0].Trim()] = line.Substring(line.IndexOf('=') + 1).Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        /// <summary>The saved value where the file has one that reads as T, else the default; then the file is written.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            var entry = new ConfigEntry<T>(this, defaultValue, configDescription.AcceptableValues);
            if (_saved.TryGetValue(section + "." + key, out var text))
            {
                try { entry.Value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture); }
                catch (FormatException) { }
            }
            // A second Bind of the same section and key adds another entry here, while BepInEx
            // returns the entry already bound.
            _entries.Add((section, () => $"## {configDescription.Description}\n# Default value: {Text(defaultValue)}\n" +
                configDescription.AcceptableValues + $"{key} = {Text(entry.Value)}\n"));
            Save();
            return entry;
        }

        internal void Save()
        {
            var file = new StringBuilder();
            foreach (var section in _entries.GroupBy(e => e.Section))
            {
                file.Append($"[{section.Key}]\n\n");
                foreach (var e in section) file.Append(e.Text()).Append('\n');
            }
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            File.WriteAllText(_path, file.ToString());
        }

        private static string Text(object value) =>
            value is bool b ? (b ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    public sealed class ConfigDescription
    {
        internal readonly string Description;
        internal readonly AcceptableValueBase AcceptableValues;

        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null) =>
            (Description, AcceptableValues) = (description, acceptableValues);
    }

    public abstract class AcceptableValueBase
    {
        internal abstract object Clamp(object value);
    }

    public sealed class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        private readonly T _min, _max;

        /// <summary>
        /// There is no check that min is below max here, while BepInEx throws when it is not.
        /// </summary>
        public AcceptableValueRange(T minValue, T maxValue) => (_min, _max) = (minValue, maxValue);

        internal override object Clamp(object value) => _min.CompareTo(value) > 0 ? _min : _max.CompareTo(value) < 0 ? _max : value;

        public override string ToString() => $"# Acceptable value range: From {_min} to {_max}\n";
    }

    public sealed class ConfigEntry<T>
    {
        private readonly ConfigFile _file;
        private readonly AcceptableValueBase _range;
        private T _value;

        internal ConfigEntry(ConfigFile file, T defaultValue, AcceptableValueBase range) => (_file, _value, _range) = (file, defaultValue, range);

        /// <summary>Held within the entry's range, and saved when set.</summary>
        public T Value
        {
            get => _value;
            set
            {
                _value = _range == null ? value : (T)_range.Clamp(value);
                _file.Save();
            }
        }
    }
}
