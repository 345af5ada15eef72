/*
 * Stand-in for the BepInEx settings file: a plain text file of [Section] headers, "## description"
 * comments and "Key = value" lines. Bind takes the value already in the file and writes the entry
 * when it is missing.
 */
using System;
using System.Globalization;
using System.IO;

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly string _path;

        public ConfigFile(string path)
        {
            _path = Path.GetFullPath(path);
        }

        /// <summary>
        /// Unlike BepInEx, which gives back the same entry when a key is bound twice, this stub
        /// rereads the file and makes a new entry on each call.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            string[] lines = File.Exists(_path) ? File.ReadAllLines(_path) : new string[0];
            string current = null;
            foreach (string raw in lines)
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    current = line.Substring(1, line.Length - 2);
                    continue;
                }

                int eq = line.IndexOf('=');
                if (current != section || eq < 0 || line.Substring(0, eq).Trim() != key) continue;

                object value = Convert.ChangeType(line.Substring(eq + 1).Trim(), typeof(T), CultureInfo.InvariantCulture);
                return new ConfigEntry<T>(section, key, (T)value);
            }

            string text = Convert.ToString(defaultValue, CultureInfo.InvariantCulture);
            if (defaultValue is bool) text = text.ToLowerInvariant();

            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            string header = current == section ? "" : $"[{section}]{Environment.NewLine}{Environment.NewLine}";
            File.AppendAllText(_path, $"{header}## {description}{Environment.NewLine}{key} = {text}{Environment.NewLine}{Environment.NewLine}");
            return new ConfigEntry<T>(section, key, defaultValue);
        }
    }

    public class ConfigEntry<T>
    {
        internal ConfigEntry(string section, string key, T value)
        {
            Section = section;
            Key = key;
            Value = value;
        }

        public string Section { get; }
        public string Key { get; }
        /// <summary>
        /// Setting Value here writes nothing to the file, unlike BepInEx, which saves on each
        /// change by default.
        /// </summary>
        public T Value { get; set; }
    }
}
