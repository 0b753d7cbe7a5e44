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
        public delegate void hook_Awake(orig_Awake orig, Game.SceneCamera self);
        public static hook_Awake Awake;
    }

    public static class HealthComponent
    {
        public delegate void orig_Awake(Game.HealthComponent self);
        public delegate void hook_Awake(orig_Awake orig, Game.HealthComponent self);
        public static hook_Awake Awake;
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
        public delegate void hook_SetEntries(orig_SetEntries orig, Game.MusicTrackDef[] newMusicTrackDefs);
        public static hook_SetEntries SetEntries;
    }

    public static class EquipmentSlot
    {
        public delegate void orig_OnEquipmentExecuted(Game.EquipmentSlot self);
        public delegate void hook_OnEquipmentExecuted(orig_OnEquipmentExecuted orig, Game.EquipmentSlot self);
        public static hook_OnEquipmentExecuted OnEquipmentExecuted;
    }
}

namespace On.EntityStates.Missions.BrotherEncounter
{
    public static class PreEncounter
    {
        public delegate void orig_OnEnter(Encounter.PreEncounter self);
        public delegate void hook_OnEnter(orig_OnEnter orig, Encounter.PreEncounter self);
        public static hook_OnEnter OnEnter;
    }

    public static class Phase1
    {
        public delegate void orig_OnEnter(Encounter.Phase1 self);
        public delegate void hook_OnEnter(orig_OnEnter orig, Encounter.Phase1 self);
        public static hook_OnEnter OnEnter;
    }

    public static class EncounterFinished
    {
        public delegate void orig_OnEnter(Encounter.EncounterFinished self);
        public delegate void hook_OnEnter(orig_OnEnter orig, Encounter.EncounterFinished self);
        public static hook_OnEnter OnEnter;
    }
}

namespace On.EntityStates.BrotherMonster
{
    public static class WeaponSlam
    {
        public delegate void orig_FixedUpdate(Mithrix.WeaponSlam self);
        public delegate void hook_FixedUpdate(orig_FixedUpdate orig, Mithrix.WeaponSlam self);
        public static hook_FixedUpdate FixedUpdate;
    }

    public static class SprintBash
    {
        public delegate void orig_OnEnter(Mithrix.SprintBash self);
        public delegate void hook_OnEnter(orig_OnEnter orig, Mithrix.SprintBash self);
        public static hook_OnEnter OnEnter;
    }

    public static class HoldSkyLeap
    {
        public delegate void orig_OnEnter(Mithrix.HoldSkyLeap self);
        public delegate void hook_OnEnter(orig_OnEnter orig, Mithrix.HoldSkyLeap self);
        public static hook_OnEnter OnEnter;
        public delegate void orig_FixedUpdate(Mithrix.HoldSkyLeap self);
        public delegate void hook_FixedUpdate(orig_FixedUpdate orig, Mithrix.HoldSkyLeap self);
        public static hook_FixedUpdate FixedUpdate;
    }

    public static class ExitSkyLeap
    {
        public delegate void orig_OnEnter(Mithrix.ExitSkyLeap self);
        public delegate void hook_OnEnter(orig_OnEnter orig, Mithrix.ExitSkyLeap self);
        public static hook_OnEnter OnEnter;
    }

    public static class UltChannelState
    {
        public delegate void orig_FireWave(Mithrix.UltChannelState self);
        public delegate void hook_FireWave(orig_FireWave orig, Mithrix.UltChannelState self);
        public static hook_FireWave FireWave;
    }
}
