// Stand-in for MysticsRisky2Utils, which here also speaks for Risk of Options (its options menu and mod info): configurable values,
// damage events and model overlays.
using BepInEx.Configuration;
using MysticsRisky2Utils.SoftDependencies;
using RoR2;
using UnityEngine;

namespace MysticsRisky2Utils
{
    public static class GenericGameEvents
    {
        public static Action<DamageReport> OnTakeDamage;
    }

    public static class Overlays
    {
        static readonly List<(Material material, Func<CharacterModel, bool> condition)> overlays = new();
        public static void CreateOverlay(Material material, Func<CharacterModel, bool> condition) => overlays.Add((material, condition));
        /// <summary>
        /// Only lists the materials whose condition holds for the model; nothing is drawn on it.
        /// </summary>
        public static IEnumerable<Material> Shown(CharacterModel model) => overlays.Where(o => o.condition(model)).Select(o => o.material);
    }
}

namespace MysticsRisky2Utils.ConfigOptions
{
    public class ConfigurableValue<T>
    {
        public ConfigEntry<T> bepinexConfigEntry;
        public static implicit operator T(ConfigurableValue<T> configurableValue) => configurableValue.bepinexConfigEntry.Value;
    }

    public static class ConfigurableValue
    {
        // The plug-in passes null, null and false after the description; they change nothing here.
        public static ConfigurableValue<bool> CreateBool(string modGUID, string modName, ConfigFile configFile, string section, string key, bool defaultValue, string description = "",
            object unused1 = null, object unused2 = null, bool unused3 = false, Action<bool> onChanged = null)
        {
            var entry = configFile.Bind(section, key, defaultValue, description);
            if (SoftDependencyManager.RiskOfOptionsDependency.enabled) SoftDependencyManager.RiskOfOptionsDependency.options[key] = entry;
            if (onChanged != null)
            {
                onChanged(entry.Value);
                entry.SettingChanged += (sender, args) => onChanged(entry.Value);
            }
            return new ConfigurableValue<bool> { bepinexConfigEntry = entry };
        }
    }
}

namespace MysticsRisky2Utils.SoftDependencies
{
    public static class SoftDependencyManager
    {
        public static class RiskOfOptionsDependency
        {
            public static bool enabled;
            public static readonly Dictionary<string, ConfigEntry<bool>> options = new();
            /// <summary>
            /// Only logs; Risk of Options shows the description and icon in its mod menu.
            /// </summary>
            public static void RegisterModInfo(string modGUID, string modName, string description, Sprite iconSprite) => Debug.Log($"Risk of Options: {modName} ({modGUID}): {description} [icon {iconSprite}]");
        }
    }
}
