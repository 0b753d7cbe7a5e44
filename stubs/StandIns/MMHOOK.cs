// Stand-in for MMHOOK_RoR2's On.* hooks, which the game's hooked methods run through: the handler added last runs first, and the orig
// it is handed calls the one added before it, down to the method's body.
using System.Linq.Expressions;
using Game = RoR2;
using Mithrix = EntityStates.BrotherMonster;
using Encounter = EntityStates.Missions.BrotherEncounter;

namespace On
{
    public static class Hooks
    {
        /// <summary>
        /// The chain is built again on each call of the hooked method, so a handler added later
        /// takes part from the next call; MonoMod instead installs a detour when each handler is
        /// added.
        /// </summary>
        public static O Chain<O>(Delegate hooks, O body) where O : Delegate
        {
            foreach (var hook in hooks?.GetInvocationList() ?? new Delegate[0])
            {
                var parameters = typeof(O).GetMethod("Invoke").GetParameters().Select(p => Expression.Parameter(p.ParameterType)).ToArray();
                body = Expression.Lambda<O>(Expression.Invoke(Expression.Constant(hook), parameters.Prepend<Expression>(Expression.Constant(body))), parameters).Compile();
            }
            return body;
        }
    }
}

namespace On.RoR2
{
    public static class SceneCamera
    {
        public delegate void orig_Awake(Game.SceneCamera self);
        /// <summary>
        /// A plain static field takes the place of MMHOOK's event, which has a hook_ delegate type;
        /// adding a lambda with += works on both.
        /// </summary>
        public static Action<orig_Awake, Game.SceneCamera> Awake;
    }

    public static class HealthComponent
    {
        public delegate void orig_Awake(Game.HealthComponent self);
        public static Action<orig_Awake, Game.HealthComponent> Awake;
    }

    public static class MusicController
    {
        public delegate void orig_PickCurrentTrack(Game.MusicController self, ref Game.MusicTrackDef newTrack);
        public delegate void hook_PickCurrentTrack(orig_PickCurrentTrack orig, Game.MusicController self, ref Game.MusicTrackDef newTrack);
        public static hook_PickCurrentTrack PickCurrentTrack;
    }

    public static class MusicTrackCatalog
    {
        public delegate void orig_SetEntries(Game.MusicTrackDef[] newMusicTrackDefs);
        public static Action<orig_SetEntries, Game.MusicTrackDef[]> SetEntries;
    }

    public static class EquipmentSlot
    {
        public delegate void orig_OnEquipmentExecuted(Game.EquipmentSlot self);
        public static Action<orig_OnEquipmentExecuted, Game.EquipmentSlot> OnEquipmentExecuted;
    }
}

namespace On.EntityStates.Missions.BrotherEncounter
{
    public static class PreEncounter
    {
        public delegate void orig_OnEnter(Encounter.PreEncounter self);
        public static Action<orig_OnEnter, Encounter.PreEncounter> OnEnter;
    }

    public static class Phase1
    {
        public delegate void orig_OnEnter(Encounter.Phase1 self);
        public static Action<orig_OnEnter, Encounter.Phase1> OnEnter;
    }

    public static class EncounterFinished
    {
        public delegate void orig_OnEnter(Encounter.EncounterFinished self);
        public static Action<orig_OnEnter, Encounter.EncounterFinished> OnEnter;
    }
}

namespace On.EntityStates.BrotherMonster
{
    public static class WeaponSlam
    {
        public delegate void orig_FixedUpdate(Mithrix.WeaponSlam self);
        public static Action<orig_FixedUpdate, Mithrix.WeaponSlam> FixedUpdate;
    }

    public static class SprintBash
    {
        public delegate void orig_OnEnter(Mithrix.SprintBash self);
        public static Action<orig_OnEnter, Mithrix.SprintBash> OnEnter;
    }

    public static class HoldSkyLeap
    {
        public delegate void orig_OnEnter(Mithrix.HoldSkyLeap self);
        public static Action<orig_OnEnter, Mithrix.HoldSkyLeap> OnEnter;
        public delegate void orig_FixedUpdate(Mithrix.HoldSkyLeap self);
        public static Action<orig_FixedUpdate, Mithrix.HoldSkyLeap> FixedUpdate;
    }

    public static class ExitSkyLeap
    {
        public delegate void orig_OnEnter(Mithrix.ExitSkyLeap self);
        public static Action<orig_OnEnter, Mithrix.ExitSkyLeap> OnEnter;
    }

    public static class UltChannelState
    {
        public delegate void orig_FireWave(Mithrix.UltChannelState self);
        public static Action<orig_FireWave, Mithrix.UltChannelState> FireWave;
    }
}
