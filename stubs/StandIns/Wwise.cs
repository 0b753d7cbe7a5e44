// Stand-in for the Wwise sound engine's C# API (AkSoundEngine): its ids and state groups.
using System.Text;

public static class AkSoundEngine
{
    static readonly Dictionary<uint, uint> states = new();

    // Wwise's ids are the 32-bit FNV-1 hash of the lower-cased name.
    public static uint GetIDFromString(string name)
    {
        uint hash = 2166136261;
        foreach (var b in Encoding.UTF8.GetBytes(name.ToLowerInvariant())) hash = (hash * 16777619) ^ b;
        return hash;
    }

    public static void SetState(uint stateGroup, uint state) => states[stateGroup] = state;
    public static void GetState(uint stateGroup, out uint state) => states.TryGetValue(stateGroup, out state);
}
