// Stand-in for R2API (R2API.Core, R2API.DamageType, R2API.Language): language tokens and modded damage types.
using RoR2;

namespace R2API
{
    public static class LanguageAPI
    {
        public static void Add(string key, string value) => Language.strings[key] = value;
    }

    public static class DamageAPI
    {
        public enum ModdedDamageType { }
        static int reserved;
        public static ModdedDamageType ReserveDamageType() => (ModdedDamageType)reserved++;
        public static void AddModdedDamageType(OverlapAttack overlapAttack, ModdedDamageType moddedDamageType) => overlapAttack.moddedDamageTypes.Add(moddedDamageType);
        public static bool HasModdedDamageType(DamageInfo damageInfo, ModdedDamageType moddedDamageType) => damageInfo.moddedDamageTypes.Contains(moddedDamageType);
    }
}

namespace R2API.Utils
{
    public enum CompatibilityLevel { EveryoneMustHaveMod }
    public enum VersionStrictness { EveryoneNeedSameModVersion }

    public class NetworkCompatibility : Attribute
    {
        /// <summary>
        /// Ignores both arguments; R2API uses them to require the mod, in the same version, on
        /// every player in a multiplayer game.
        /// </summary>
        public NetworkCompatibility(CompatibilityLevel compatibility, VersionStrictness versionStrictness) { }
    }

    public class R2APISubmoduleDependency : Attribute
    {
        public R2APISubmoduleDependency(string[] submodules) { }
    }
}
