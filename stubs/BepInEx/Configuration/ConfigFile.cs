// Stand-in for the BepInEx mod loader's settings (BepInEx.Configuration), not the real library: a
// config file of sections and entries, read when the plug-in starts and saved at every bind.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;

namespace BepInEx.Configuration
{
    public sealed class ConfigFile
    {
        private readonly string path;
        private readonly Dictionary<(string, string), string> saved = new Dictionary<(string, string), string>();
        private readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();

        public ConfigFile(string path)
        {
            this.path = path;
            if (!File.Exists(path))
            {
                return;
            }
            string section = "";
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2);
                }
                else if (!line.StartsWith("#") && line.Contains("="))
                {
                    int split = line.IndexOf('=');
                    saved[(section, line.Substring(0, split).Trim())] = line.Substring(split + 1).Trim();
                }
            }
        }

        /// <summary>
        /// Binding the same section and key twice makes a second entry, which Save writes twice.
        /// BepInEx instead returns the entry it already bound.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            return Bind(section, key, defaultValue, new ConfigDescription(description));
        }

        /// <summary>
        /// The entry takes its value from the file when the file has a readable one, kept within
        /// the acceptable range; the file is then saved with every entry bound so far.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription description)
        {
            var entry = new ConfigEntry<T>(section, key, defaultValue, description);
            if (saved.TryGetValue((section, key), out string text))
            {
                try
                {
                    entry.Value = (T)ConfigEntryBase.Parse(text, typeof(T));
                }
                catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException)
                {
                    // An unreadable value leaves the default in place, and the save below replaces it.
                }
            }
            entries.Add(entry);
            Save();
            return entry;
        }

        /// <summary>
        /// Keys read from the file but never bound are not written back. BepInEx keeps such entries
        /// when it saves.
        /// </summary>
        private void Save()
        {
            var text = new StringBuilder();
            var sections = new List<string>();
            foreach (ConfigEntryBase entry in entries)
            {
                if (!sections.Contains(entry.Section))
                {
                    sections.Add(entry.Section);
                }
            }
            foreach (string section in sections)
            {
                text.Append('[').Append(section).Append("]\n");
                foreach (ConfigEntryBase entry in entries)
                {
                    if (entry.Section == section)
                    {
                        entry.WriteTo(text);
                    }
                }
                text.Append('\n');
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllText(path, text.ToString());
        }
    }

    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(string section, string key, ConfigDescription description)
        {
            Section = section;
            Key = key;
            Description = description;
        }

        public string Section { get; }

        public string Key { get; }

        public ConfigDescription Description { get; }

        protected abstract object Default { get; }

        protected abstract object Current { get; }

        internal void WriteTo(StringBuilder text)
        {
            text.Append("\n## ").Append(Description.Description).Append('\n');
            text.Append("# Default value: ").Append(ToText(Default)).Append('\n');
            if (Description.AcceptableValues != null)
            {
                text.Append("# Acceptable value range: ").Append(Description.AcceptableValues).Append('\n');
            }
            text.Append(Key).Append(" = ").Append(ToText(Current)).Append('\n');
        }

        /// <summary>Bools, floats, enums by member name and shortcuts by key name, as the file holds them.</summary>
        internal static object Parse(string text, Type type)
        {
            // Only bool, float, KeyboardShortcut and enum types are read. Any other type reaches
            // Enum.Parse, whose ArgumentException keeps the default. BepInEx also reads ints,
            // strings and other types.
            if (type == typeof(bool))
            {
                return bool.Parse(text);
            }
            if (type == typeof(float))
            {
                return float.Parse(text, CultureInfo.InvariantCulture);
            }
            if (type == typeof(KeyboardShortcut))
            {
                return new KeyboardShortcut((KeyCode)Enum.Parse(typeof(KeyCode), text, true));
            }
            return Enum.Parse(type, text, true);
        }

        internal static string ToText(object value)
        {
            return value is bool flag ? (flag ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T value;

        internal ConfigEntry(string section, string key, T defaultValue, ConfigDescription description)
            : base(section, key, description)
        {
            DefaultValue = defaultValue;
            Value = defaultValue;
        }

        public T DefaultValue { get; }

        /// <summary>A value outside the acceptable range is clamped to it.</summary>
        public T Value
        {
            get => value;
            set => this.value = Description.AcceptableValues != null ? (T)Description.AcceptableValues.Clamp(value) : value;
        }

        protected override object Default => DefaultValue;

        protected override object Current => Value;
    }

    public sealed class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
        {
            Description = description;
            AcceptableValues = acceptableValues;
        }

        public string Description { get; }

        public AcceptableValueBase AcceptableValues { get; }
    }

    public abstract class AcceptableValueBase
    {
        internal abstract object Clamp(object value);
    }

    public sealed class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public AcceptableValueRange(T minValue, T maxValue)
        {
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public T MinValue { get; }

        public T MaxValue { get; }

        internal override object Clamp(object value)
        {
            if (MinValue.CompareTo(value) > 0)
            {
                return MinValue;
            }
            return MaxValue.CompareTo(value) < 0 ? MaxValue : value;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "From {0} to {1}", MinValue, MaxValue);
        }
    }

    /// <summary>
    /// Holds a single key, and IsDown ignores modifier keys. A BepInEx shortcut can also carry
    /// modifier keys that must be held.
    /// </summary>
    public struct KeyboardShortcut
    {
        public KeyboardShortcut(KeyCode mainKey)
        {
            MainKey = mainKey;
        }

        public KeyCode MainKey { get; }

        /// <summary>True in the frame the key went down.</summary>
        public bool IsDown()
        {
            return Input.GetKeyDown(MainKey);
        }

        public override string ToString()
        {
            return MainKey.ToString();
        }
    }
}
