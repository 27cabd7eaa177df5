// Stand-in for the BepInEx loader's API: only what the plugin and the example call.
// ConfigFile reads and writes a plain .cfg file in the current folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        /// <summary>
        /// This stub drops the version; BepInEx parses it into a Version property of the attribute.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
        }

        public string GUID { get; }
        public string Name { get; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        // As with the loader, the config file is named after the plugin's GUID.
        protected BaseUnityPlugin()
        {
            BepInPlugin info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            // The file lands in the current folder here, while BepInEx keeps it in its config
            // folder.
            Config = new ConfigFile(Path.Combine(Directory.GetCurrentDirectory(), info.GUID + ".cfg"));
            Logger = new ManualLogSource(info.Name);
        }

        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly string _path;
        // "Section.Key" -> value text, first as read from the file, then as bound or set.
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();
        private readonly List<string[]> _bound = new List<string[]>();

        public ConfigFile(string path)
        {
            _path = path;
            if (!File.Exists(path)) return;
            string section = "";
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (!line.StartsWith("#") && eq > 0)
                    _values[section + "." + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            string id = section + "." + key;
            T value = defaultValue;
            if (_values.TryGetValue(id, out string text))
            {
                try { value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture); }
                catch (FormatException) { }
            }
            // Binding the same key again adds another entry in this stub, whereas BepInEx returns
            // the entry already bound.
            _bound.Add(new[] { section, key, description });
            ConfigEntry<T> entry = new ConfigEntry<T>(this, id, value);
            Set(id, value);
            return entry;
        }

        internal void Set(string id, object value)
        {
            _values[id] = Convert.ToString(value, CultureInfo.InvariantCulture);
            StringBuilder sb = new StringBuilder();
            string section = null;
            foreach (string[] b in _bound)
            {
                if (b[0] != section) sb.Append((section == null ? "" : "\n") + "[" + (section = b[0]) + "]\n");
                sb.Append("\n# " + b[2] + "\n" + b[1] + " = " + _values[b[0] + "." + b[1]] + "\n");
            }
            File.WriteAllText(_path, sb.ToString());
        }
    }

    public class ConfigEntry<T>
    {
        private readonly ConfigFile _file;
        private readonly string _id;
        private T _value;

        internal ConfigEntry(ConfigFile file, string id, T value)
        {
            _file = file;
            _id = id;
            _value = value;
        }

        // Setting the value writes the config file, as the loader's save on set does.
        public T Value
        {
            get { return _value; }
            set
            {
                _value = value;
                _file.Set(_id, value);
            }
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string _source;

        public ManualLogSource(string source)
        {
            _source = source;
        }

        public void LogInfo(object data) { Console.WriteLine("[Info   :" + _source + "] " + data); }
        public void LogDebug(object data) { Console.WriteLine("[Debug  :" + _source + "] " + data); }
    }
}
