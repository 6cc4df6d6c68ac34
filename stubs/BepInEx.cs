// A small working replacement for the BepInEx mod loader members that IAmClanka calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        /// <summary>
        /// The arguments are dropped here, whereas BepInEx's attribute keeps the GUID, name and
        /// version.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version)
        {
        }
    }

    /// <summary>
    /// Empty here, while the BepInEx class gives a plugin its Config file and Logger.
    /// </summary>
    public class BaseUnityPlugin : MonoBehaviour
    {
    }

    public static class Paths
    {
        // BepInEx keeps its config folder under the game's folder, the working directory.
        public static string ConfigPath { get; set; } = Path.Combine("BepInEx", "config");
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly string m_path;
        private readonly Dictionary<(string section, string key), string> m_values = new Dictionary<(string, string), string>();
        private readonly Dictionary<(string section, string key), string> m_descriptions = new Dictionary<(string, string), string>();

        public ConfigFile(string configPath, bool saveOnInit)
        {
            m_path = configPath;
            if (!File.Exists(m_path))
            {
                if (saveOnInit) Save();
                return;
            }

            string section = "";
            foreach (string line in File.ReadAllLines(m_path).Select(l => l.Trim()))
            {
                int equals = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2);
                }
                else if (!line.StartsWith("#") && equals > 0)
                {
                    m_values[(section, line.Substring(0, equals).Trim())] = line.Substring(equals + 1).Trim();
                }
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            T value = m_values.TryGetValue((section, key), out string text) ? (T)Convert.ChangeType(text, typeof(T)) : defaultValue;
            m_values[(section, key)] = Convert.ToString(value);
            m_descriptions[(section, key)] = description;
            Save();
            return new ConfigEntry<T>(value);
        }

        private void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(m_path)));
            StringBuilder text = new StringBuilder();
            foreach (var section in m_values.GroupBy(entry => entry.Key.section))
            {
                text.AppendLine("[" + section.Key + "]").AppendLine();
                foreach (var entry in section)
                {
                    if (m_descriptions.TryGetValue(entry.Key, out string description)) text.AppendLine("# " + description);
                    text.AppendLine(entry.Key.key + " = " + entry.Value).AppendLine();
                }
            }
            File.WriteAllText(m_path, text.ToString());
        }
    }

    public class ConfigEntry<T>
    {
        internal ConfigEntry(T value)
        {
            Value = value;
        }

        /// <summary>
        /// Read-only here; in BepInEx, Value can also be set.
        /// </summary>
        public T Value { get; }
    }
}
