// Stand-in for the BepInEx mod loader (BepInEx, BepInEx.Configuration, BepInEx.Logging), which
// can't be had here: only the members that the plug-in and the start call. The config file is a
// real INI-style .cfg file; the log prints its lines to the console.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; this.Version = Version; }
    }

    public static class Paths
    {
        /// <summary>The config folder; the host points it at BepInEx/config in the game folder.</summary>
        public static string ConfigPath { get; set; }
    }

    public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }

        protected BaseUnityPlugin()
        {
            var info = (BepInPlugin)GetType().GetCustomAttributes(typeof(BepInPlugin), false).Single();
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"), false);
            Logger = new ManualLogSource(info.Name);
        }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly string _path;
        private readonly Dictionary<(string, string), string> _saved = new Dictionary<(string, string), string>();
        private readonly List<ConfigEntryBase> _entries = new List<ConfigEntryBase>();

        public ConfigFile(string configPath, bool saveOnInit)
        {
            _path = configPath;
            string section = "";
            foreach (string line in File.Exists(_path) ? File.ReadAllLines(_path) : new string[0])
            {
                string l = line.Trim();
                if (l.StartsWith("[")) section = l.Trim('[', ']');
                else if (!l.StartsWith("#") && l.Contains("="))
                    _saved[(section, l.Substring(0, l.IndexOf('=')).Trim())] = l.Substring(l.IndexOf('=') + 1).Trim();
            }
            if (saveOnInit) Save();
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        /// <summary>The value saved in the file, else the default; writes the file when it lacks the entry.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            var entry = new ConfigEntry<T>(section, key, configDescription) { Value = defaultValue };
            _entries.Add(entry);
            // Binding the same section and key twice adds a second entry here, whereas BepInEx
            // returns the existing one; a key found in the file is not saved here, while BepInEx
            // saves the config on every new Bind by default.
            if (_saved.TryGetValue((section, key), out string text))
                entry.Value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            else Save();
            return entry;
        }

        /// <summary>Writes every entry, and keeps the lines of the file that no entry is bound to.</summary>
        public void Save()
        {
            var rows = _entries.Select(e => (e.Section, e.Key, $"## {e.Description.Description}\n", e.Text))
                .Concat(_saved.Where(s => !_entries.Any(e => (e.Section, e.Key) == s.Key))
                    .Select(s => (s.Key.Item1, s.Key.Item2, "", s.Value)));
            var sb = new StringBuilder();
            foreach (var section in rows.GroupBy(r => r.Item1))
            {
                sb.Append($"[{section.Key}]\n\n");
                foreach (var r in section) sb.Append($"{r.Item3}{r.Item2} = {r.Item4}\n\n");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            File.WriteAllText(_path, sb.ToString());
        }
    }

    public abstract class ConfigEntryBase
    {
        public string Section { get; }
        public string Key { get; }
        public ConfigDescription Description { get; }
        protected ConfigEntryBase(string section, string key, ConfigDescription description) { Section = section; Key = key; Description = description; }
        internal abstract string Text { get; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T _value;
        internal ConfigEntry(string section, string key, ConfigDescription description) : base(section, key, description) { }

        /// <summary>Clamped into the entry's acceptable range, if it has one.</summary>
        public T Value
        {
            get => _value;
            // Setting Value here only stores it; in BepInEx, with SaveOnConfigSet on by default, a
            // change raises SettingChanged and saves the file.
            set => _value = Description.AcceptableValues is null ? value : (T)Description.AcceptableValues.Clamp(value);
        }

        internal override string Text => _value is bool b ? (b ? "true" : "false") : Convert.ToString(_value, CultureInfo.InvariantCulture);
    }

    public sealed class ConfigDescription
    {
        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null) { Description = description; AcceptableValues = acceptableValues; }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    public sealed class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public T MinValue { get; }
        public T MaxValue { get; }
        public AcceptableValueRange(T minValue, T maxValue) { MinValue = minValue; MaxValue = maxValue; }

        public override object Clamp(object value)
        {
            var v = (T)value;
            return v.CompareTo(MinValue) < 0 ? MinValue : v.CompareTo(MaxValue) > 0 ? MaxValue : v;
        }
    }
}

namespace BepInEx.Logging
{
    public sealed class ManualLogSource
    {
        public string SourceName { get; }
        public ManualLogSource(string sourceName) => SourceName = sourceName;
        public void LogMessage(object data) => Log("Message", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogError(object data) => Log("Error", data);
        private void Log(string level, object data) => Console.WriteLine($"[{level}:{SourceName}] {data}");
    }
}
