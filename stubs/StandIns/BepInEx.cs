// Stand-in for BepInEx 5 (BepInEx.dll): the plug-in attributes, the plug-in's base class, Paths, and a ConfigFile that reads and
// writes its .cfg file.
using System.Globalization;
using BepInEx.Configuration;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public readonly string Name, Version;
        public BepInPlugin(string GUID, string Name, string Version) { this.Name = Name; this.Version = Version; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags { HardDependency = 1 }
        /// <summary>
        /// The arguments are ignored, so no dependency is checked; BepInEx skips a plug-in whose
        /// hard dependency is missing.
        /// </summary>
        public BepInDependency(string DependencyGUID, DependencyFlags Flags) { }
    }

    public class PluginInfo { public string Location; }

    public class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        /// <summary>
        /// Only Location is filled, in a new object made on each read; BepInEx's PluginInfo also
        /// carries the plug-in's metadata.
        /// </summary>
        public PluginInfo Info => new() { Location = GetType().Assembly.Location };
    }

    public static class Paths
    {
        /// <summary>
        /// Rooted at the working directory; BepInEx puts its config folder under its own install
        /// folder in the game.
        /// </summary>
        public static string ConfigPath => Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        readonly string path;
        readonly Dictionary<string, string> read = new();
        readonly List<(string section, Func<string> text)> entries = new();

        public ConfigFile(string configPath, bool saveOnInit)
        {
            path = configPath.Replace('\\', Path.DirectorySeparatorChar);
            string section = "";
            if (File.Exists(path))
                foreach (var line in File.ReadAllLines(path).Select(l => l.Trim()).Where(l => !l.StartsWith("#")))
                {
                    if (line.StartsWith("[")) section = line.Trim('[', ']');
                    else if (line.Contains("=")) read[section + "." + line.Split('=')[0].Trim()] = line.Substring(line.IndexOf('=') + 1).Trim();
                }
            if (saveOnInit) Save();
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var entry = new ConfigEntry<T>(this, read.TryGetValue(section + "." + key, out var text) ? (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture) : defaultValue);
            // BepInEx writes booleans, the only values bound here, in lower case.
            entries.Add((section, () => $"## {description}\n{key} = {entry.Value.ToString().ToLowerInvariant()}\n"));
            Save();
            return entry;
        }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, string.Concat(entries.GroupBy(e => e.section).Select(g => $"[{g.Key}]\n\n" + string.Concat(g.Select(e => e.text() + "\n")))));
        }
    }

    public class ConfigEntry<T>
    {
        readonly ConfigFile file;
        T value;
        public event EventHandler SettingChanged;
        public ConfigEntry(ConfigFile file, T value) { this.file = file; this.value = value; }

        public T Value
        {
            get => value;
            set
            {
                if (Equals(this.value, value)) return;
                this.value = value;
                file.Save();
                SettingChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
