// Stand-in for Risk of Rain 2's Assembly-CSharp (RoR2, EntityStates) with KinematicCharacterController.
// Hooked methods run through their On.* hooks; what the game would only show is printed.
using EntityStates;
using MysticsRisky2Utils;
using R2API;
using UnityEngine;
using UnityEngine.Networking;
using Hooks = On.Hooks;
using OnMithrix = On.EntityStates.BrotherMonster;
using OnEncounter = On.EntityStates.Missions.BrotherEncounter;

namespace KinematicCharacterController
{
    public class KinematicCharacterMotor : MonoBehaviour
    {
        /// <summary>
        /// The rotation is ignored; the real motor sets both position and rotation.
        /// </summary>
        public void SetPositionAndRotation(Vector3 position, Quaternion rotation) => transform.position = position;
    }
}

namespace RoR2
{
    public enum BodyIndex { }
    public enum ItemIndex { }
    public enum TeamIndex { None = -1, Player = 1, Monster = 2 }
    public enum DamageColorIndex { Default }
    public enum AttackerFiltering { NeverHitSelf }
    public struct ProcChainMask { }

    public class ResourceAvailability
    {
        bool available;
        Action onAvailable;

        public void CallWhenAvailable(Action callback)
        {
            if (available) callback();
            else onAvailable += callback;
        }

        public void MakeAvailable()
        {
            available = true;
            onAvailable?.Invoke();
        }
    }

    public static class BodyCatalog
    {
        public static readonly ResourceAvailability availability = new();
        static string[] bodyNames = { };

        public static void SetBodyNames(string[] names)
        {
            bodyNames = names;
            availability.MakeAvailable();
        }

        public static BodyIndex FindBodyIndex(string bodyName) => (BodyIndex)Array.IndexOf(bodyNames, bodyName);
    }

    public class MusicTrackDef { public string cachedName, comment; }

    public static class MusicTrackCatalog
    {
        static MusicTrackDef[] musicTrackDefs = { };
        public static void SetEntries(MusicTrackDef[] newMusicTrackDefs) => Hooks.Chain<On.RoR2.MusicTrackCatalog.orig_SetEntries>(On.RoR2.MusicTrackCatalog.SetEntries, defs => musicTrackDefs = defs)(newMusicTrackDefs);
        public static MusicTrackDef FindMusicTrackDef(string name) => musicTrackDefs.FirstOrDefault(d => d.cachedName == name);
    }

    public class MusicController : MonoBehaviour
    {
        public MusicTrackDef currentTrack;

        public void Update()
        {
            var track = currentTrack;
            // The base pick leaves the track as it is, so only a hook can switch it; the game
            // picks the track from the stage and the boss fight.
            Hooks.Chain<On.RoR2.MusicController.orig_PickCurrentTrack>(On.RoR2.MusicController.PickCurrentTrack, delegate { })(this, ref track);
            if (track != currentTrack) Debug.Log($"music: {(currentTrack = track).cachedName}");
        }
    }

    public class ItemDef { public string name; public ItemIndex itemIndex; }

    public static class ItemCatalog
    {
        public static readonly List<ItemDef> itemDefs = new();
        public static ItemDef GetItemDef(ItemIndex itemIndex) => itemDefs[(int)itemIndex];
    }

    public static class RoR2Content
    {
        public static class Items { public static ItemDef ScrapWhite; }
    }

    public static class LegacyResourcesAPI
    {
        public static readonly Dictionary<string, UnityEngine.Object> resources = new();
        public static T Load<T>(string path) where T : UnityEngine.Object => (T)resources[path];
    }

    public static class Language
    {
        public static readonly Dictionary<string, string> strings = new();
        public static string GetString(string token) => strings.TryGetValue(token, out var text) ? text : token;
    }

    public static class Chat
    {
        public static void AddMessage(string message) => Debug.Log("chat: " + message);
    }

    /// <summary>
    /// System.Random takes the place of the xoroshiro128+ generator and gets no seed, so the draws
    /// differ from the game's.
    /// </summary>
    public class Xoroshiro128Plus : System.Random
    {
        public int nextInt => Next(int.MinValue, int.MaxValue);
        public T NextElementUniform<T>(List<T> list) => list[Next(list.Count)];
    }

    public class TimerQueue
    {
        double time;
        readonly List<(double due, Action action)> timers = new();
        public void CreateTimer(float delay, Action action) => timers.Add((time + delay, action));

        public void Update(float deltaTime)
        {
            time += deltaTime;
            foreach (var timer in timers.Where(t => t.due <= time).ToList())
            {
                timers.Remove(timer);
                timer.action();
            }
        }
    }

    public static class RoR2Application
    {
        public static readonly Xoroshiro128Plus rng = new();
        public static readonly TimerQueue fixedTimeTimers = new();
    }

    public class CharacterBody : MonoBehaviour
    {
        public CharacterMaster master;
        public BodyIndex bodyIndex;
        public bool isPlayerControlled;
        public float damage, crit;
        public InputBankTest inputBank => GetComponent<InputBankTest>();
        public CharacterMotor characterMotor => GetComponent<CharacterMotor>();
        public Rigidbody rigidbody => GetComponent<Rigidbody>();
        public HealthComponent healthComponent => GetComponent<HealthComponent>();
        public Vector3 corePosition => transform.position;
        public Vector3 footPosition => transform.position;
    }

    public class CharacterMaster : MonoBehaviour
    {
        public Inventory inventory => GetComponent<Inventory>();
        public BaseAI[] aiComponents => gameObject.components.OfType<BaseAI>().ToArray();
    }

    public class BaseAI : MonoBehaviour
    {
        public class Target
        {
            public CharacterBody characterBody;
            public Vector3? lastKnownBullseyePosition;
        }

        public Target currentEnemy;
        void FixedUpdate() => currentEnemy.lastKnownBullseyePosition = currentEnemy.characterBody.corePosition;
    }

    public class Inventory : MonoBehaviour
    {
        public readonly List<ItemIndex> itemAcquisitionOrder = new();
        readonly Dictionary<ItemIndex, int> itemStacks = new();
        public int GetItemCount(ItemIndex itemIndex) => itemStacks.TryGetValue(itemIndex, out var count) ? count : 0;

        public void GiveItem(ItemDef itemDef)
        {
            if (!itemAcquisitionOrder.Contains(itemDef.itemIndex)) itemAcquisitionOrder.Add(itemDef.itemIndex);
            itemStacks[itemDef.itemIndex] = GetItemCount(itemDef.itemIndex) + 1;
        }

        public void RemoveItem(ItemIndex itemIndex)
        {
            if (--itemStacks[itemIndex] == 0) itemAcquisitionOrder.Remove(itemIndex);
        }
    }

    public static class CharacterMasterNotificationQueue
    {
        public enum TransformationType { ContagiousVoid }

        public static void SendTransformNotification(CharacterMaster characterMaster, ItemIndex oldIndex, ItemIndex newIndex, TransformationType transformationType) =>
            Debug.Log($"notification for {characterMaster.gameObject.name}: {ItemCatalog.GetItemDef(oldIndex).name} became {ItemCatalog.GetItemDef(newIndex).name} ({transformationType})");
    }

    public class InputBankTest : MonoBehaviour
    {
        public Vector3 aimDirection;
        public bool anyButtonDown;
        public bool CheckAnyButtonDown() => anyButtonDown;
        void Update() => anyButtonDown = false;
    }

    public class CharacterMotor : MonoBehaviour
    {
        public Vector3 velocity;
        /// <summary>
        /// Nothing here clears it, so bodies count as grounded the whole time, unlike with the
        /// game's motor.
        /// </summary>
        public bool isGrounded = true;
        public int jumpCount;
        public KinematicCharacterController.KinematicCharacterMotor Motor => GetComponent<KinematicCharacterController.KinematicCharacterMotor>();
        /// <summary>
        /// Moves by velocity only, with no gravity or collisions.
        /// </summary>
        void FixedUpdate() => transform.position += velocity * Time.deltaTime;
    }

    public class TeamComponent : MonoBehaviour
    {
        public TeamIndex teamIndex;
        public CharacterBody body => GetComponent<CharacterBody>();
        public static IEnumerable<TeamComponent> GetTeamMembers(TeamIndex teamIndex) => FindObjectsOfType<TeamComponent>().Where(t => t.teamIndex == teamIndex);
    }

    public class DamageInfo
    {
        public float damage;
        public List<DamageAPI.ModdedDamageType> moddedDamageTypes = new();
    }

    public class DamageReport
    {
        public DamageInfo damageInfo;
        public CharacterBody victimBody;
        public CharacterMaster victimMaster;
    }

    public class HealthComponent : MonoBehaviour
    {
        public float health = 100f, fullHealth = 100f;
        public CharacterBody body => GetComponent<CharacterBody>();
        public float combinedHealthFraction => health / fullHealth;
        void Awake() => Hooks.Chain<On.RoR2.HealthComponent.orig_Awake>(On.RoR2.HealthComponent.Awake, delegate { })(this);

        public void TakeDamage(DamageInfo damageInfo)
        {
            // Damage comes straight off health, with no armor, shield or death; health stops at 0.
            health = Math.Max(health - damageInfo.damage, 0f);
            Debug.Log($"{gameObject.name} takes {damageInfo.damage:0.##} damage, health {health:0.##}/{fullHealth}");
            GenericGameEvents.OnTakeDamage?.Invoke(new DamageReport { damageInfo = damageInfo, victimBody = body, victimMaster = body.master });
        }

        /// <summary>
        /// Only logs; the game pushes the body.
        /// </summary>
        public void TakeDamageForce(Vector3 force, bool alwaysApply, bool disableAirControlUntilCollision) => Debug.Log($"{gameObject.name} takes force {force}");
    }

    public class OverlapAttack
    {
        public TeamIndex teamIndex;
        public float damage;
        public readonly List<DamageAPI.ModdedDamageType> moddedDamageTypes = new();
        readonly List<HealthComponent> ignoredHealthComponentList = new();

        // Hits each body of another team once; there are no hitboxes to keep it to those in reach.
        public void Fire()
        {
            foreach (var victim in UnityEngine.Object.FindObjectsOfType<HealthComponent>().Where(h => h.GetComponent<TeamComponent>().teamIndex != teamIndex && !ignoredHealthComponentList.Contains(h)))
            {
                ignoredHealthComponentList.Add(victim);
                victim.TakeDamage(new DamageInfo { damage = damage, moddedDamageTypes = new(moddedDamageTypes) });
            }
        }
    }

    public class BlastAttack
    {
        public enum FalloffModel { None }
        public GameObject attacker, inflictor;
        public float baseDamage, radius, procCoefficient;
        public bool crit;
        public Vector3 position, bonusForce;
        public AttackerFiltering attackerFiltering;
        public FalloffModel falloffModel;
        public DamageColorIndex damageColorIndex;
        public ProcChainMask procChainMask;
        public TeamIndex teamIndex;
        /// <summary>
        /// Only logs; the game damages the bodies within the radius.
        /// </summary>
        public void Fire() => Debug.Log($"blast attack at {position} radius {radius} damage {baseDamage:0.##} crit {crit}");
    }

    public class EffectData { public Vector3 origin; public float scale = 1f; }

    public static class EffectManager
    {
        /// <summary>
        /// Only logs; no effect is spawned.
        /// </summary>
        public static void SpawnEffect(GameObject effectPrefab, EffectData effectData, bool transmit) => Debug.Log($"effect {effectPrefab} at {effectData.origin} scale {effectData.scale}");
    }

    public class MeteorStormController : MonoBehaviour { public GameObject warningEffectPrefab, impactEffectPrefab; }

    public static class Util
    {
        public static Quaternion QuaternionSafeLookRotation(Vector3 forward) => forward.sqrMagnitude > 0f ? Quaternion.LookRotation(forward) : Quaternion.identity;
        /// <summary>
        /// The master's luck is not counted, unlike in the game's CheckRoll.
        /// </summary>
        public static bool CheckRoll(float percentChance, CharacterMaster effectOriginMaster) => percentChance > 0f && UnityEngine.Random.value * 100f < percentChance;
    }

    public class EquipmentSlot : MonoBehaviour
    {
        public void OnEquipmentExecuted() => Hooks.Chain<On.RoR2.EquipmentSlot.orig_OnEquipmentExecuted>(On.RoR2.EquipmentSlot.OnEquipmentExecuted, self => Debug.Log($"{self.gameObject.name} uses its equipment"))(this);
    }

    public class Run : MonoBehaviour
    {
        public static Action<Run> onRunDestroyGlobal;
        public void OnDestroy() => onRunDestroyGlobal?.Invoke(this);
    }

    public class CharacterModel : MonoBehaviour { public CharacterBody body; }
    public class CameraRigController : MonoBehaviour { public CharacterBody targetBody; }

    public class SceneCamera : MonoBehaviour
    {
        public CameraRigController cameraRigController => GetComponent<CameraRigController>();
        void Awake() => Hooks.Chain<On.RoR2.SceneCamera.orig_Awake>(On.RoR2.SceneCamera.Awake, delegate { })(this);
    }
}

namespace RoR2.Projectile
{
    public class ProjectileManager
    {
        public static readonly ProjectileManager instance = new();

        public void FireProjectile(GameObject prefab, Vector3 position, Quaternion rotation, GameObject owner, float damage, float force, bool crit, DamageColorIndex damageColorIndex, GameObject target, float speedOverride) =>
            Debug.Log($"projectile {prefab} at {position} toward {rotation * Vector3.forward} damage {damage:0.##} force {force} crit {crit}");
    }
}

namespace RoR2.UI
{
    public class ObjectivePanelController : MonoBehaviour
    {
        public struct ObjectiveSourceDescriptor
        {
            public CharacterMaster master;
            public Type objectiveType;
            public UnityEngine.Object source;
        }

        public class ObjectiveTracker
        {
            public ObjectiveSourceDescriptor sourceDescriptor;
            public string cachedString;
            public virtual string GenerateString() => "";
            public virtual bool IsDirty() => GenerateString() != cachedString;
        }

        public static Action<CharacterMaster, List<ObjectiveSourceDescriptor>> collectObjectiveSources;
        public CharacterMaster currentMaster;
        public readonly List<ObjectiveTracker> trackers = new();

        // Makes a tracker for each source collected and drops those whose source is gone; a tracker's string is made again when it is dirty.
        public void Update()
        {
            var sources = new List<ObjectiveSourceDescriptor>();
            collectObjectiveSources?.Invoke(currentMaster, sources);
            trackers.RemoveAll(t => !sources.Contains(t.sourceDescriptor));
            foreach (var source in sources.Where(s => !trackers.Exists(t => t.sourceDescriptor.Equals(s))))
            {
                var tracker = (ObjectiveTracker)Activator.CreateInstance(source.objectiveType);
                tracker.sourceDescriptor = source;
                trackers.Add(tracker);
            }
            foreach (var tracker in trackers)
                if (tracker.IsDirty() || tracker.cachedString == null) tracker.cachedString = tracker.GenerateString();
        }
    }
}

namespace EntityStates
{
    public class EntityState
    {
        public GameObject gameObject;
        public Animator modelAnimator;
        /// <summary>
        /// Depends only on NetworkServer.active; the game asks whether this client has authority
        /// over the state's object.
        /// </summary>
        public bool isAuthority => NetworkServer.active;
        public RoR2.CharacterBody characterBody => gameObject.GetComponent<RoR2.CharacterBody>();
        public RoR2.CharacterMotor characterMotor => characterBody.characterMotor;
        public RoR2.InputBankTest inputBank => characterBody.inputBank;
        public virtual void OnEnter() { }
        public virtual void FixedUpdate() { }
    }

    public class BaseState : EntityState
    {
        public float damageStat => characterBody.damage;
        public bool RollCrit() => RoR2.Util.CheckRoll(characterBody.crit, characterBody.master);
    }
}

namespace EntityStates.Missions.BrotherEncounter
{
    public class PreEncounter : EntityState
    {
        public override void OnEnter() => Hooks.Chain<OnEncounter.PreEncounter.orig_OnEnter>(OnEncounter.PreEncounter.OnEnter, delegate { })(this);
    }

    public class Phase1 : EntityState
    {
        public override void OnEnter() => Hooks.Chain<OnEncounter.Phase1.orig_OnEnter>(OnEncounter.Phase1.OnEnter, delegate { })(this);
    }

    public class EncounterFinished : EntityState
    {
        public override void OnEnter() => Hooks.Chain<OnEncounter.EncounterFinished.orig_OnEnter>(OnEncounter.EncounterFinished.OnEnter, delegate { })(this);
    }
}

namespace EntityStates.BrotherMonster
{
    using RoR2;

    public class WeaponSlam : BaseState
    {
        public bool hasDoneBlastAttack;

        // The slam's animation opens the blast's hitbox.
        public override void OnEnter() => modelAnimator.SetFloat("blast.hitBoxActive", 1f);

        public override void FixedUpdate() => Hooks.Chain<OnMithrix.WeaponSlam.orig_FixedUpdate>(OnMithrix.WeaponSlam.FixedUpdate, self =>
        {
            if (self.modelAnimator.GetFloat("blast.hitBoxActive") > 0.5f && !self.hasDoneBlastAttack)
            {
                self.hasDoneBlastAttack = true;
                new BlastAttack { attacker = self.gameObject, baseDamage = self.damageStat, position = self.characterBody.footPosition, radius = 20f }.Fire();
            }
        })(this);
    }

    public class SprintBash : BaseState
    {
        public OverlapAttack overlapAttack;

        public override void OnEnter() => Hooks.Chain<OnMithrix.SprintBash.orig_OnEnter>(OnMithrix.SprintBash.OnEnter, self =>
            self.overlapAttack = new OverlapAttack { teamIndex = self.characterBody.GetComponent<TeamComponent>().teamIndex, damage = self.damageStat })(this);

        public override void FixedUpdate() => overlapAttack.Fire();
    }

    public class HoldSkyLeap : BaseState
    {
        // Mithrix leaps into the sky.
        public override void OnEnter() => Hooks.Chain<OnMithrix.HoldSkyLeap.orig_OnEnter>(OnMithrix.HoldSkyLeap.OnEnter, self => self.characterBody.transform.position += Vector3.up * 30f)(this);
        public override void FixedUpdate() => Hooks.Chain<OnMithrix.HoldSkyLeap.orig_FixedUpdate>(OnMithrix.HoldSkyLeap.FixedUpdate, delegate { })(this);
    }

    public class ExitSkyLeap : BaseState
    {
        public static int waveProjectileCount = 12;
        public static GameObject waveProjectilePrefab = new("BrotherSunderWave");
        public static float waveProjectileDamageCoefficient = 1f, waveProjectileForce = 1000f;
        /// <summary>
        /// The base fires nothing; in the game ExitSkyLeap sends out its ring of wave projectiles,
        /// so here waves come only from hooks.
        /// </summary>
        public override void OnEnter() => Hooks.Chain<OnMithrix.ExitSkyLeap.orig_OnEnter>(OnMithrix.ExitSkyLeap.OnEnter, delegate { })(this);
    }

    public class UltChannelState : BaseState
    {
        public override void OnEnter() => FireWave();
        /// <summary>
        /// The base only logs; the game's FireWave fires projectiles.
        /// </summary>
        public void FireWave() => Hooks.Chain<OnMithrix.UltChannelState.orig_FireWave>(OnMithrix.UltChannelState.FireWave, self => Debug.Log("Mithrix fires his ultimate's wave"))(this);
    }
}
