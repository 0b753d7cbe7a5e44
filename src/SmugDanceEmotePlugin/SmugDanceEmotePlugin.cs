/*
 * Adds a dance emote through the custom emotes library, with two effects tied to it, and adds an
 * optional harder mode for the final boss fight. When a skeleton's animation changes, a controller
 * on that skeleton fades an intensity value up or down and writes it into a helper on the matching
 * character. The helper also cancels the local player's emote on input or movement. A
 * post-processing component on each scene camera reads the intensity from its target body's helper
 * and distorts the screen, then draws at most one optional badge filter. A static class adds a
 * config toggle that hooks or unhooks boss skill states, an item-stealing damage type, and
 * objective rows whose bonus flags are shared statics. Awake must run first, because it fills
 * every static material field and the filter list that the other parts read.
 */
using BepInEx;
using BepInEx.Configuration;
using EmotesAPI;
using KinematicCharacterController;
using MysticsRisky2Utils;
using MysticsRisky2Utils.ConfigOptions;
using MysticsRisky2Utils.SoftDependencies;
using R2API;
using R2API.Utils;
using RoR2;
using RoR2.Projectile;
using RoR2.UI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

namespace SmugDanceEmote
{
    /// <summary>
    /// The hard dependencies make BepInEx load the emotes, options and utility plugins before this
    /// one. The network flag requires every player in a lobby to run the same version of this
    /// plugin. DamageAPI is requested because DeathWish reserves a custom damage type.
    /// </summary>
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    [BepInDependency("com.weliveinasociety.CustomEmotesAPI", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.rune580.riskofoptions", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.obteren.mysticsrisky2utils", BepInDependency.DependencyFlags.HardDependency)]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.EveryoneNeedSameModVersion)]
    [R2APISubmoduleDependency(new string[] { "DamageAPI" })]
    public class SmugDanceEmotePlugin : BaseUnityPlugin
    {
        // Passed as the owner id to every ConfigurableValue created in this class.
        public const string PluginGUID = "com.obteren.smugdanceemote";
        public const string PluginName = "SmugDanceEmote";
        public const string PluginVersion = "1.0.0";

        // The options are kept in their own file inside the BepInEx config folder. The second
        // argument tells BepInEx to save the file as soon as it is created.
        public static ConfigFile config = new ConfigFile(Paths.ConfigPath + @"\TheMysticSword-SmugDanceEmote.cfg", true);
        // Static, so it is created as soon as the class is first used, before Awake runs.
        // OnRenderImage tests it directly as a bool.
        public static ConfigurableValue<bool> enableScreenFilter = ConfigurableValue.CreateBool(
            PluginGUID,
            PluginName,
            config,
            "Options",
            "Enable Screen Filter",
            true,
            "Should the emote apply a screen filter after a few seconds of dancing?");

        // Every asset is loaded here, into static fields, before the hooks that create components
        // reading those fields are installed.
        public void Awake()
        {
            // The bundle is looked up next to the plugin's own DLL. If it is missing, LoadFromFile
            // returns null and the first LoadAsset call below throws.
            var assetBundle = AssetBundle.LoadFromFile(Path.Combine(Path.GetDirectoryName(Info.Location), "smugdanceassetbundle"));

            if (SoftDependencyManager.RiskOfOptionsDependency.enabled)
            {
                SoftDependencyManager.RiskOfOptionsDependency.RegisterModInfo(PluginGUID, PluginName, "You don't have to prove yourself to anyone", assetBundle.LoadAsset<Sprite>("Assets/Textures/SmugDanceEmoteModIcon.png"));
            }

            // The animation handler below recognizes this emote only by the name "Smug Dance",
            // which is also this clip's file name.
            CustomEmotesAPI.AddCustomAnimation(assetBundle.LoadAsset<AnimationClip>("Assets/Animations/A Hat in Time animations/Hat Kid/Smug Dance.anim"), true, "", "", null, null, null, false, true, true, true, true, false);
            // Fires for every animation change on every bone mapper, not only for this emote, so
            // the handler must tell the cases apart itself.
            CustomEmotesAPI.animChanged += CustomEmotesAPI_animChanged;

            // This is a shared prefab. Each camera makes its own copy in
            // SmugDanceEmotePostProcessing.Awake, so writing one camera's distortion value does
            // not change any other camera.
            SmugDanceEmotePostProcessing.materialPrefab = assetBundle.LoadAsset<Material>("Assets/Materials/matPeaceAndTranquility.mat");
            // Each entry pairs a material with its own toggle, and every toggle is off by default.
            // OnRenderImage draws only the first enabled entry, so the order of this list decides
            // which filter wins.
            SmugDanceEmotePostProcessing.ScreenFilters.list = new List<SmugDanceEmotePostProcessing.ScreenFilters.ScreenFilterInfo>()
            {
                new SmugDanceEmotePostProcessing.ScreenFilters.ScreenFilterInfo()
                {
                    asset = assetBundle.LoadAsset<Material>("Assets/Materials/matRetroBadge.mat"),
                    toggleOption = ConfigurableValue.CreateBool(
                        PluginGUID,
                        PluginName,
                        config,
                        "Options",
                        "Retro Badge",
                        false,
                        "Glorious 2-bit action!")
                },
                new SmugDanceEmotePostProcessing.ScreenFilters.ScreenFilterInfo()
                {
                    asset = assetBundle.LoadAsset<Material>("Assets/Materials/matREDtroVRBadge.mat"),
                    toggleOption = ConfigurableValue.CreateBool(
                        PluginGUID,
                        PluginName,
                        config,
                        "Options",
                        "REDtro VR Badge",
                        false,
                        "My eyes hurt.")
                }
            };

            // Every scene camera gets the post-processing component and every object with a
            // HealthComponent gets the helper. This means both already exist when the controller
            // and the cameras look them up.
            On.RoR2.SceneCamera.Awake += SceneCamera_Awake;
            On.RoR2.HealthComponent.Awake += HealthComponent_Awake;

            SceneManager.activeSceneChanged += SceneManager_activeSceneChanged;

            DeathWish.matEXBoss = assetBundle.LoadAsset<Material>("Assets/Materials/matEXBoss.mat");
            DeathWish.Init();
        }

        // orig runs first so the health component finishes its own Awake before the helper's Awake
        // reads the body reference from it.
        private void HealthComponent_Awake(On.RoR2.HealthComponent.orig_Awake orig, RoR2.HealthComponent self)
        {
            orig(self);

            self.gameObject.AddComponent<SmugDanceEmoteHelper>();
        }

        // orig runs first so the SceneCamera is set up before SmugDanceEmotePostProcessing.Awake
        // reads its cameraRigController.
        private void SceneCamera_Awake(On.RoR2.SceneCamera.orig_Awake orig, RoR2.SceneCamera self)
        {
            orig(self);

            self.gameObject.AddComponent<SmugDanceEmotePostProcessing>();
        }

        // OrderBy computes one random key per element, so the list comes out in a random order.
        // For example, with both filters enabled, keys 17 and 5 put the second filter first, and
        // only that one is drawn for the whole scene.
        private void SceneManager_activeSceneChanged(Scene arg0, Scene arg1)
        {
            SmugDanceEmotePostProcessing.ScreenFilters.list = SmugDanceEmotePostProcessing.ScreenFilters.list.OrderBy(x => RoR2.RoR2Application.rng.nextInt).ToList();
        }

        // The controller is added on the first animation change and reused after that. Switching
        // to any other animation, including "none", sets playing to false, which starts the
        // fade-out instead of cutting the effect off at once.
        private void CustomEmotesAPI_animChanged(string newAnimation, BoneMapper mapper)
        {
            var controller = mapper.GetComponent<SmugDanceEmoteController>();

            if (!controller)
            {
                // On an active object, Awake runs inside AddComponent, so mapper and emoteHelper
                // are cached before playing is set on the next line.
                controller = mapper.gameObject.AddComponent<SmugDanceEmoteController>();
            }

            controller.playing = newAnimation == "Smug Dance";
        }

        // Sits on the bone mapper's object and turns the on/off emote state into a smooth 0 to 1
        // intensity, which it pushes into the helper every frame.
        public class SmugDanceEmoteController : MonoBehaviour
        {
            public BoneMapper mapper;
            public SmugDanceEmoteHelper emoteHelper;

            /// <summary>
            /// Counts up to fadeInDuration while dancing. With these defaults, fading in takes 8
            /// seconds and fading out from full takes 8 / 6, about 1.33 seconds.
            /// </summary>
            public float fadeInTimer = 0f;
            public float fadeInDuration = 8f;
            public float fadeInScale = 1f;
            public float fadeOutScale = 6f;

            public bool playing = false;

            public void Awake()
            {
                mapper = GetComponent<BoneMapper>();
                // If mapper.h is not set, emoteHelper stays null and Update does nothing for this
                // mapper.
                if (mapper.h)
                {
                    emoteHelper = mapper.h.GetComponent<SmugDanceEmoteHelper>();
                }
            }

            /// <summary>
            /// For example, after 2 seconds of dancing the timer is 2 and intensity is 2 / 8 =
            /// 0.25. After stopping, the timer falls by 6 per second and the clamp brings it to
            /// exactly 0, which is the value OnRenderImage tests for.
            /// </summary>
            public void Update()
            {
                if (emoteHelper)
                {
                    if (playing)
                    {
                        if(fadeInTimer < fadeInDuration)
                        {
                            fadeInTimer = Mathf.Min(fadeInTimer + Time.deltaTime * fadeInScale, fadeInDuration);
                        }
                    }
                    else
                    {
                        if(fadeInTimer > 0f)
                        {
                            fadeInTimer = Mathf.Max(fadeInTimer - Time.deltaTime * fadeOutScale, 0f);
                        }
                    }

                    // Both values are written every frame, even when the timer is already at a
                    // limit, so the helper always mirrors the controller's current state.
                    emoteHelper.playing = playing;
                    emoteHelper.intensity = Mathf.Clamp01(fadeInTimer / fadeInDuration);
                }
            }
        }

        // Lives on each object that has a HealthComponent. The controller writes playing and
        // intensity into it, and the cameras and FixedUpdate read them.
        public class SmugDanceEmoteHelper : MonoBehaviour
        {
            public bool playing = false;
            public float intensity = 0f;

            public InputBankTest inputBank;
            public RoR2.CharacterMotor characterMotor;
            public Rigidbody rigidbody;

            /// <summary>
            /// The references are cached once. If the body is not set yet, all three stay null and
            /// ShouldCancelEmote can never return true for this object.
            /// </summary>
            public void Awake()
            {
                var healthComponent = GetComponent<RoR2.HealthComponent>();
                if (healthComponent)
                {
                    var body = healthComponent.body;
                    if (body)
                    {
                        inputBank = body.inputBank;
                        characterMotor = body.characterMotor;
                        rigidbody = body.rigidbody;
                    }
                }
            }

            /// <summary>
            /// Acts only when this helper belongs to the local player's own character, matched by
            /// comparing localMapper.h with this object. Helpers on other characters never cancel
            /// the emote.
            /// </summary>
            public void FixedUpdate()
            {
                if (playing && CustomEmotesAPI.localMapper && CustomEmotesAPI.localMapper.h == gameObject)
                {
                    if (ShouldCancelEmote())
                    {
                        CustomEmotesAPI.PlayAnimation("none", -2);
                    }
                }
            }

            /// <summary>
            /// The threshold 16 is a squared speed, so any speed above 4 units per second cancels
            /// the emote. A velocity of (3, 0, 3) gives 18 and cancels, while (2, 0, 3) gives 13
            /// and does not. Any newly pressed button also cancels.
            /// </summary>
            public bool ShouldCancelEmote()
            {
                if(inputBank && inputBank.CheckAnyButtonDown()) return true;
                if(characterMotor && characterMotor.velocity.sqrMagnitude > 16f) return true;
                if(rigidbody && rigidbody.velocity.sqrMagnitude > 16f) return true;

                return false;
            }
        }

        // Added to every scene camera. Unity calls OnRenderImage on it after the camera renders,
        // which lets it replace the final image.
        public class SmugDanceEmotePostProcessing : MonoBehaviour
        {
            public static Material materialPrefab;
            /// <summary>
            /// Created per camera in Awake and destroyed in OnDestroy, while materialPrefab itself
            /// is never changed.
            /// </summary>
            public Material materialInstance;

            /// <summary>
            /// A static list shared by every camera, so a reshuffle or a toggle change affects all
            /// of them at once.
            /// </summary>
            public static class ScreenFilters
            {
                public class ScreenFilterInfo
                {
                    public Material asset;
                    public ConfigurableValue<bool> toggleOption;
                }

                public static List<ScreenFilterInfo> list = new List<ScreenFilterInfo>();
            };

            public static Material matRetroBadge;
            public static Material matRedtroVRBadge;
            public static Material matBungusVisionFilter;

            /// <summary>
            /// Copied from the target body's helper. If the current target has no helper, it keeps
            /// its last value.
            /// </summary>
            public float intensity = 0f;

            public RoR2.CameraRigController cameraRigController;
            public Camera camera;
            /// <summary>
            /// Set while rendering and read in the next Update, so the depth mode switches one
            /// frame after a filter first draws.
            /// </summary>
            public bool anyFilterEnabled = false;

            public void Awake()
            {
                materialInstance = UnityEngine.Object.Instantiate(materialPrefab);

                var sceneCamera = GetComponent<RoR2.SceneCamera>();
                if (sceneCamera)
                {
                    cameraRigController = sceneCamera.cameraRigController;
                }
            }

            public void Update()
            {
                // The intensity is taken from whichever body the camera rig is following at the
                // moment, so it changes when the camera switches targets.
                if (cameraRigController && cameraRigController.targetBody)
                {
                    var helper = cameraRigController.targetBody.GetComponent<SmugDanceEmoteHelper>();
                    if (helper)
                    {
                        intensity = helper.intensity;
                    }
                }

                // The Camera is fetched lazily. The depth mode is only checked on frames where the
                // camera is already cached.
                if (!camera)
                {
                    camera = GetComponent<Camera>();
                }
                else
                {
                    // This component only ever switches depth normals on; turning every filter off
                    // later leaves the mode as it is.
                    if (anyFilterEnabled && camera.depthTextureMode != DepthTextureMode.DepthNormals)
                        camera.depthTextureMode = DepthTextureMode.DepthNormals;
                }
            }

            public void OnRenderImage(RenderTexture source, RenderTexture destination)
            {
                // An intensity of exactly 0, or the global toggle being off, gives a plain copy.
                // This keeps the distortion material off the screen once the fade-out has
                // finished.
                if (intensity == 0f || !enableScreenFilter)
                {
                    Graphics.Blit(source, destination);
                }
                else
                {
                    // The 0 to 1 intensity is passed straight to the shader as its distortion
                    // strength.
                    materialInstance.SetFloat("_DistortionPower", intensity);
                    Graphics.Blit(source, destination, materialInstance);
                }

                bool filterActive = false;
                // The filter pass reads the original source image again, not the distorted result,
                // so the two passes are not chained. The break means at most one filter is drawn
                // per frame.
                foreach (var screenFilter in ScreenFilters.list)
                {
                    if (screenFilter.toggleOption)
                    {
                        filterActive = true;
                        Graphics.Blit(source, destination, screenFilter.asset);
                        break;
                    }
                }

                anyFilterEnabled = filterActive;
            }

            /// <summary>
            /// Only the per-camera copy is destroyed. The shared prefab stays available for cameras
            /// created later.
            /// </summary>
            public void OnDestroy()
            {
                if (materialInstance) UnityEngine.Object.Destroy(materialInstance);
            }
        }

        // Hard mode for the final boss. It uses one toggle, encounter state hooks that set shared
        // flags, objective rows that read those flags, and skill hooks that change the boss's
        // attacks.
        public static class DeathWish
        {
            public static ConfigurableValue<bool> deathWishEnabled;
            public static Material matEXBoss;

            /// <summary>
            /// Added to the dash attack in SprintBash_OnEnter, and detected in
            /// GenericGameEvents_OnTakeDamage to take away an item.
            /// </summary>
            public static DamageAPI.ModdedDamageType destroyItemDamageType;

            /// <summary>
            /// Left at their default values until the body catalog is ready, so the overlay check
            /// cannot match either boss form before then.
            /// </summary>
            public static BodyIndex brotherBodyIndex;
            public static BodyIndex brotherHurtBodyIndex;

            /// <summary>
            /// The Wwise id of the state group read and set in MusicController_PickCurrentTrack.
            /// oldState and oldTrack hold the last values seen there, so chat is written only when
            /// a value changes.
            /// </summary>
            public static uint akStateBossPhase;
            private static uint oldState;
            private static string oldTrack;

            /// <summary>
            /// Three objects kept alive across scene loads, one used as the objective source for
            /// each of the three tracker types.
            /// </summary>
            public static GameObject objectiveDummy1;
            public static GameObject objectiveDummy2;
            public static GameObject objectiveDummy3;

            public static void Init()
            {
                // The final argument runs on every value change and hooks or unhooks the boss
                // skill changes through ToggleBrother.
                deathWishEnabled = ConfigurableValue.CreateBool(
                    PluginGUID,
                    PluginName,
                    config,
                    "Options",
                    "Death Wish",
                    false,
                    "Make the final boss harder",
                    null,
                    null,
                    false,
                    newValue => ToggleBrother(newValue));

                // Reserved once at startup, so every check for this damage type compares against
                // the same value.
                destroyItemDamageType = DamageAPI.ReserveDamageType();

                GenericGameEvents.OnTakeDamage += GenericGameEvents_OnTakeDamage;

                BodyCatalog.availability.CallWhenAvailable(() =>
                {
                    brotherBodyIndex = BodyCatalog.FindBodyIndex("BrotherBody");
                    brotherHurtBodyIndex = BodyCatalog.FindBodyIndex("BrotherHurtBody");
                });

                // Evaluated for each character model, and true only for either boss body while the
                // toggle is on.
                Overlays.CreateOverlay(matEXBoss, characterModel =>
                {
                    return characterModel.body && (characterModel.body.bodyIndex == brotherBodyIndex || characterModel.body.bodyIndex == brotherHurtBodyIndex) && deathWishEnabled;
                });

                On.RoR2.MusicController.PickCurrentTrack += MusicController_PickCurrentTrack;

                ObjectivePanelController.collectObjectiveSources += ObjectivePanelController_collectObjectiveSources;

                // Each bonus has a matching token with a _FAILED suffix, which the trackers pick
                // by appending the suffix to the base key.
                LanguageAPI.Add("OBJECTIVE_SMUGDANCEEMOTE_DEATHWISH_BROTHEREX", "Defeat <color=#AB9AD3>Mithrix EX</color>");
                LanguageAPI.Add("OBJECTIVE_SMUGDANCEEMOTE_DEATHWISH_BROTHEREX_BONUS1", "<color=#AB9AD3>Bonus:</color> Complete without using Equipment!");
                LanguageAPI.Add("OBJECTIVE_SMUGDANCEEMOTE_DEATHWISH_BROTHEREX_BONUS1_FAILED", "<color=red>Bonus Failed: Complete without using Equipment!</color>");
                LanguageAPI.Add("OBJECTIVE_SMUGDANCEEMOTE_DEATHWISH_BROTHEREX_BONUS2", "<color=#AB9AD3>Bonus:</color> Don't let your HP drop to 10%!");
                LanguageAPI.Add("OBJECTIVE_SMUGDANCEEMOTE_DEATHWISH_BROTHEREX_BONUS2_FAILED", "<color=red>Bonus Failed: Don't let your HP drop to 10%!</color>");

                // PreEncounter resets both bonuses, Phase1 marks the fight as running, and either
                // EncounterFinished or the run ending clears that mark.
                On.EntityStates.Missions.BrotherEncounter.PreEncounter.OnEnter += PreEncounter_OnEnter;
                On.EntityStates.Missions.BrotherEncounter.Phase1.OnEnter += Phase1_OnEnter;
                On.EntityStates.Missions.BrotherEncounter.EncounterFinished.OnEnter += EncounterFinished_OnEnter;
                Run.onRunDestroyGlobal += run => encounterExists = false;
                On.RoR2.EquipmentSlot.OnEquipmentExecuted += EquipmentSlot_OnEquipmentExecuted;

                // Converts the state group's name into the id Wwise uses, so it is computed once
                // instead of on every music pick.
                akStateBossPhase = AkSoundEngine.GetIDFromString("bossPhase");

                On.RoR2.MusicTrackCatalog.SetEntries += MusicTrackCatalog_SetEntries;

                // DontDestroyOnLoad keeps these source objects alive across stage changes, so the
                // descriptors can point at the same objects for the whole session.
                objectiveDummy1 = new GameObject();
                GameObject.DontDestroyOnLoad(objectiveDummy1);
                objectiveDummy2 = new GameObject();
                GameObject.DontDestroyOnLoad(objectiveDummy2);
                objectiveDummy3 = new GameObject();
                GameObject.DontDestroyOnLoad(objectiveDummy3);
            }

            /// <summary>
            /// The game's normal pick runs first, and the result is overridden only while the hard
            /// fight is running. Each case swaps in a track and then sets the group to a value no
            /// case handles. A later pick therefore overrides the track again only if the state
            /// changes back to one of the listed values.
            /// </summary>
            private static void MusicController_PickCurrentTrack(On.RoR2.MusicController.orig_PickCurrentTrack orig, MusicController self, ref MusicTrackDef newTrack)
            {
                orig(self, ref newTrack);
                if (IsBrotherEXFightActive())
                {
                    // The state is read on every pick, but it is written to chat only when it
                    // differs from the previous pick.
                    AkSoundEngine.GetState(akStateBossPhase, out uint state);
                    if (state != oldState)
                    {
                        Chat.AddMessage(state.ToString());
                    }

                    oldState = state;

                    if (newTrack.cachedName != oldTrack)
                    {
                        Chat.AddMessage(newTrack.cachedName);
                    }

                    oldTrack = newTrack.cachedName;

                    switch (state)
                    {
                        case 3630028971: //phase 1
                            Chat.AddMessage("phase 1!");
                            newTrack = MusicTrackCatalog.FindMusicTrackDef("muSong23");
                            AkSoundEngine.SetState(akStateBossPhase, 748895195u);
                            break;

                        case 3630028968: //phase 2
                            Chat.AddMessage("phase 2!");
                            newTrack = MusicTrackCatalog.FindMusicTrackDef("muSong16");
                            AkSoundEngine.SetState(akStateBossPhase, 748895195u);
                            break;

                        case 3630028969: //last hit
                            newTrack = MusicTrackCatalog.FindMusicTrackDef("muSong23");
                            AkSoundEngine.SetState(akStateBossPhase, 748895195u);
                            break;

                        case 3630028974: //intro
                            newTrack = MusicTrackCatalog.FindMusicTrackDef("muIntroCutscene");

                            AkSoundEngine.SetState(akStateBossPhase, 748895195u);
                            break;
                    }
                }
            }

            /// <summary>
            /// After the catalog stores its entries, each track's name and comment is written to
            /// the Unity log.
            /// </summary>
            private static void MusicTrackCatalog_SetEntries(On.RoR2.MusicTrackCatalog.orig_SetEntries orig, MusicTrackDef[] newMusicTrackDefs)
            {
                orig(newMusicTrackDefs);

                foreach (var item in newMusicTrackDefs)
                    Debug.Log(item.cachedName + ".. " + item.comment);
            }

            /// <summary>
            /// Hooks every EquipmentSlot, so equipment use by any character during the fight fails
            /// the first bonus, not only use by the player.
            /// </summary>
            private static void EquipmentSlot_OnEquipmentExecuted(On.RoR2.EquipmentSlot.orig_OnEquipmentExecuted orig, EquipmentSlot self)
            {
                orig(self);

                if (IsBrotherEXFightActive())
                    bonus1Active = false;
            }

            /// <summary>
            /// Read by the bonus trackers through IsDirty, so they are shared by every tracker
            /// instance.
            /// </summary>
            public static bool bonus1Active;
            public static bool bonus2Active;

            /// <summary>
            /// Both bonuses are reset before orig runs, so each new encounter starts with them
            /// passing.
            /// </summary>
            private static void PreEncounter_OnEnter(On.EntityStates.Missions.BrotherEncounter.PreEncounter.orig_OnEnter orig, EntityStates.Missions.BrotherEncounter.PreEncounter self)
            {
                bonus1Active = true;
                bonus2Active = true;

                orig(self);
            }

            /// <summary>
            /// True only when the toggle is on and the Phase1 hook has run without a later
            /// EncounterFinished or run end.
            /// </summary>
            public static bool IsBrotherEXFightActive()
            {
                return deathWishEnabled && encounterExists;
            }

            private static bool encounterExists;

            private static void Phase1_OnEnter(On.EntityStates.Missions.BrotherEncounter.Phase1.orig_OnEnter orig, EntityStates.Missions.BrotherEncounter.Phase1 self)
            {
                orig(self);

                encounterExists = true;
            }

            private static void EncounterFinished_OnEnter(On.EntityStates.Missions.BrotherEncounter.EncounterFinished.orig_OnEnter orig, EntityStates.Missions.BrotherEncounter.EncounterFinished self)
            {
                orig(self);

                encounterExists = false;
            }

            /// <summary>
            /// Called for each master when the objective panel collects its rows. During the hard
            /// fight it adds one main row and two bonus rows.
            /// </summary>
            private static void ObjectivePanelController_collectObjectiveSources(CharacterMaster master, List<ObjectivePanelController.ObjectiveSourceDescriptor> objectiveSourcesList)
            {
                if (IsBrotherEXFightActive())
                {
                    objectiveSourcesList.Add(new ObjectivePanelController.ObjectiveSourceDescriptor
                    {
                        master = master,
                        objectiveType = typeof(BrotherEXObjectiveTracker),
                        source = objectiveDummy1
                    });
                    objectiveSourcesList.Add(new ObjectivePanelController.ObjectiveSourceDescriptor
                    {
                        master = master,
                        objectiveType = typeof(BrotherEXBonus1ObjectiveTracker),
                        source = objectiveDummy2
                    });
                    objectiveSourcesList.Add(new ObjectivePanelController.ObjectiveSourceDescriptor
                    {
                        master = master,
                        objectiveType = typeof(BrotherEXBonus2ObjectiveTracker),
                        source = objectiveDummy3
                    });
                }
            }

            public class BrotherEXObjectiveTracker : ObjectivePanelController.ObjectiveTracker
            {
                public override string GenerateString()
                {
                    return Language.GetString("OBJECTIVE_SMUGDANCEEMOTE_DEATHWISH_BROTHEREX");
                }
            }

            /// <summary>
            /// status starts false and bonus1Active is true after PreEncounter, so the first
            /// IsDirty returns true and switches the row to the passing text. It refreshes once
            /// more when the flag falls to false.
            /// </summary>
            public class BrotherEXBonus1ObjectiveTracker : ObjectivePanelController.ObjectiveTracker
            {
                public bool status = false;

                public override string GenerateString()
                {
                    return Language.GetString("OBJECTIVE_SMUGDANCEEMOTE_DEATHWISH_BROTHEREX_BONUS1" + (status ? "" : "_FAILED"));
                }

                public override bool IsDirty()
                {
                    if (bonus1Active != status)
                    {
                        status = bonus1Active;
                        return true;
                    }
                    return false;
                }
            }

            public class BrotherEXBonus2ObjectiveTracker : ObjectivePanelController.ObjectiveTracker
            {
                public bool status = false;

                public override string GenerateString()
                {
                    return Language.GetString("OBJECTIVE_SMUGDANCEEMOTE_DEATHWISH_BROTHEREX_BONUS2" + (status ? "" : "_FAILED"));
                }

                public override bool IsDirty()
                {
                    if (bonus2Active != status)
                    {
                        status = bonus2Active;
                        return true;
                    }
                    return false;
                }
            }

            /// <summary>
            /// The item swap runs only on the server. One entry is chosen uniformly from the
            /// victim's acquisition order and removed, and one white scrap is given in its place.
            /// An empty inventory skips the swap.
            /// </summary>
            private static void GenericGameEvents_OnTakeDamage(DamageReport damageReport)
            {
                if(NetworkServer.active && DamageAPI.HasModdedDamageType(damageReport.damageInfo, destroyItemDamageType) && damageReport.victimMaster && damageReport.victimMaster.inventory)
                {
                    var itemOrder = damageReport.victimMaster.inventory.itemAcquisitionOrder;
                    if(itemOrder.Count > 0)
                    {
                        var itemToRemove = RoR2Application.rng.NextElementUniform(itemOrder);
                        damageReport.victimMaster.inventory.RemoveItem(itemToRemove);
                        damageReport.victimMaster.inventory.GiveItem(RoR2Content.Items.ScrapWhite);
                        CharacterMasterNotificationQueue.SendTransformNotification(damageReport.victimMaster, itemToRemove, RoR2Content.Items.ScrapWhite.itemIndex, CharacterMasterNotificationQueue.TransformationType.ContagiousVoid);
                    }
                }

                // Fails the second bonus when a player-controlled body ends a hit at 10% combined
                // health or lower. For example, 50 out of 500 gives 0.1, which counts as a fail.
                if (IsBrotherEXFightActive() && damageReport.victimBody && damageReport.victimBody.isPlayerControlled
                    && damageReport.victimBody.healthComponent && damageReport.victimBody.healthComponent.combinedHealthFraction <= 0.1f)
                {
                    bonus2Active = false;
                }
            }

            /// <summary>
            /// Adds or removes all six hooks together. Enabling twice in a row attaches each hook
            /// twice, because += does not check for an existing subscription.
            /// </summary>
            public static void ToggleBrother(bool enabled)
            {
                if (enabled)
                {
                    On.EntityStates.BrotherMonster.WeaponSlam.FixedUpdate += WeaponSlam_FixedUpdate;
                    On.EntityStates.BrotherMonster.SprintBash.OnEnter += SprintBash_OnEnter;
                    On.EntityStates.BrotherMonster.HoldSkyLeap.OnEnter += HoldSkyLeap_OnEnter;
                    On.EntityStates.BrotherMonster.HoldSkyLeap.FixedUpdate += HoldSkyLeap_FixedUpdate;
                    On.EntityStates.BrotherMonster.ExitSkyLeap.OnEnter += ExitSkyLeap_OnEnter;
                    On.EntityStates.BrotherMonster.UltChannelState.FireWave += UltChannelState_FireWave;
                }
                else
                {
                    On.EntityStates.BrotherMonster.WeaponSlam.FixedUpdate -= WeaponSlam_FixedUpdate;
                    On.EntityStates.BrotherMonster.SprintBash.OnEnter -= SprintBash_OnEnter;
                    On.EntityStates.BrotherMonster.HoldSkyLeap.OnEnter -= HoldSkyLeap_OnEnter;
                    On.EntityStates.BrotherMonster.HoldSkyLeap.FixedUpdate -= HoldSkyLeap_FixedUpdate;
                    On.EntityStates.BrotherMonster.ExitSkyLeap.OnEnter -= ExitSkyLeap_OnEnter;
                    On.EntityStates.BrotherMonster.UltChannelState.FireWave -= UltChannelState_FireWave;
                }
            }

            /// <summary>
            /// Runs only on the server. It affects only grounded players, giving each an upward
            /// force of 1500 plus 200 toward myPosition, and resets their jump count. For example,
            /// a boss due east of a player adds 200 of eastward push.
            /// </summary>
            public static void DoKnockup(Vector3 myPosition)
            {
                if (!NetworkServer.active) return;
                foreach (var member in TeamComponent.GetTeamMembers(TeamIndex.Player))
                {
                    if (member.body && member.body.characterMotor && member.body.characterMotor.isGrounded
                    && member.body.healthComponent)
                    {
                        member.body.healthComponent.TakeDamageForce(Vector3.up * 1500f + (myPosition - member.body.corePosition).normalized * 200f, true, true);
                        member.body.characterMotor.jumpCount = 0;
                    }
                }
            }

            /// <summary>
            /// The check runs before orig, so it sees the frame on which the blast hitbox is active
            /// but the blast has not yet been recorded as done.
            /// </summary>
            private static void WeaponSlam_FixedUpdate(On.EntityStates.BrotherMonster.WeaponSlam.orig_FixedUpdate orig, EntityStates.BrotherMonster.WeaponSlam self)
            {
                if (NetworkServer.active && self.modelAnimator)
                {
                    if (self.modelAnimator.GetFloat("blast.hitBoxActive") > 0.5f && !self.hasDoneBlastAttack)
                    {
                        DoKnockup(self.characterBody.corePosition);
                    }
                }
                orig(self);
            }

            /// <summary>
            /// overlapAttack is tagged only after orig has run, so the tag goes onto the attack
            /// object that the original OnEnter prepared.
            /// </summary>
            private static void SprintBash_OnEnter(On.EntityStates.BrotherMonster.SprintBash.orig_OnEnter orig, EntityStates.BrotherMonster.SprintBash self)
            {
                orig(self);

                DamageAPI.AddModdedDamageType(self.overlapAttack, destroyItemDamageType);
            }

            /// <summary>
            /// The horizontal position is saved before orig runs. Afterwards the body is put back
            /// at that x and z, with the new height kept and the rotation reset to identity.
            /// </summary>
            private static void HoldSkyLeap_OnEnter(On.EntityStates.BrotherMonster.HoldSkyLeap.orig_OnEnter orig, EntityStates.BrotherMonster.HoldSkyLeap self)
            {
                var pos = self.characterBody.transform.position;
                orig(self);
                self.characterMotor.Motor.SetPositionAndRotation(new Vector3(pos.x, self.characterBody.transform.position.y, pos.z), Quaternion.identity);
            }

            /// <summary>
            /// One SmoothDamp velocity shared by every leap, so it carries over from one leap to
            /// the next.
            /// </summary>
            private static Vector3 leapVelocity;

            /// <summary>
            /// Each frame after orig, the body glides toward the first AI's current enemy's last
            /// known position, with a smoothing time of 3 seconds.
            /// </summary>
            private static void HoldSkyLeap_FixedUpdate(On.EntityStates.BrotherMonster.HoldSkyLeap.orig_FixedUpdate orig, EntityStates.BrotherMonster.HoldSkyLeap self)
            {
                orig(self);
                if (self.characterBody.master.aiComponents.Length != 0 && self.characterBody.master.aiComponents[0].currentEnemy != null)
                {
                    self.characterBody.transform.position = Vector3.SmoothDamp(self.characterBody.transform.position, self.characterBody.master.aiComponents[0].currentEnemy.lastKnownBullseyePosition.Value, ref leapVelocity, 3f);
                }
            }

            private static void ExitSkyLeap_OnEnter(On.EntityStates.BrotherMonster.ExitSkyLeap.orig_OnEnter orig, EntityStates.BrotherMonster.ExitSkyLeap self)
            {
                orig(self);
            }

            /// <summary>
            /// Adds to the original wave. On the authority it fires a full ring of leap waves,
            /// schedules a knockup 2 seconds later, and on the server drops delayed meteors around
            /// every player.
            /// </summary>
            private static void UltChannelState_FireWave(On.EntityStates.BrotherMonster.UltChannelState.orig_FireWave orig, EntityStates.BrotherMonster.UltChannelState self)
            {
                orig(self);

                if (self.isAuthority)
                {
                    // The even angle between waves in the ring. If waveProjectileCount were 12,
                    // the waves would be 30 degrees apart.
                    float rotation = 360f / EntityStates.BrotherMonster.ExitSkyLeap.waveProjectileCount;
                    // The aim direction is flattened onto the ground plane so every wave travels
                    // horizontally.
                    Vector3 forward = Vector3.ProjectOnPlane(self.inputBank.aimDirection, Vector3.up);
                    var footPosition = self.characterBody.footPosition;
                    for (int i = 0; i < EntityStates.BrotherMonster.ExitSkyLeap.waveProjectileCount; i++)
                    {
                        var direction = Quaternion.AngleAxis(rotation * i, Vector3.up) * forward;
                        ProjectileManager.instance.FireProjectile(EntityStates.BrotherMonster.ExitSkyLeap.waveProjectilePrefab, footPosition, Util.QuaternionSafeLookRotation(direction), self.gameObject, self.characterBody.damage * EntityStates.BrotherMonster.ExitSkyLeap.waveProjectileDamageCoefficient, EntityStates.BrotherMonster.ExitSkyLeap.waveProjectileForce, Util.CheckRoll(self.characterBody.crit, self.characterBody.master), DamageColorIndex.Default, null, -1f);
                    }

                    // The timer runs on fixed time, and it returns early if the state or its
                    // object is gone by then.
                    RoR2Application.fixedTimeTimers.CreateTimer(2f, () =>
                    {
                        if (self == null || !self.gameObject) return;
                        DoKnockup(self.characterBody.corePosition);
                    });

                    // The prefab is loaded only to reuse its warning and impact effect prefabs.
                    var meteorStormController =
                    LegacyResourcesAPI.Load<GameObject>("Prefabs/NetworkedObjects/MeteorStorm").GetComponent<MeteorStormController>();
                    float meteorRadius = 8f;
                    float effectRadius = 20f;
                    int meteorCount = 3;
                    float meteorDamage = 1f;

                    // Crit is rolled once, and every meteor of this wave shares the result.
                    bool crit = self.RollCrit();
                    if (NetworkServer.active)
                    {
                        foreach (var member in TeamComponent.GetTeamMembers(TeamIndex.Player))
                        {
                            if (member.body)
                            {
                                for (int i = 0; i < meteorCount; i++)
                                {
                                    var meteorPosition = member.body.footPosition;
                                    // A random point within 20 units on the ground plane around
                                    // the player's feet. For example, an offset of (5, -3) moves
                                    // the meteor +5 on x and -3 on z.
                                    var offset = UnityEngine.Random.insideUnitCircle * effectRadius;
                                    meteorPosition.x += offset.x;
                                    meteorPosition.z += offset.y;

                                    // The warning is sized to meteorRadius, so it marks the same
                                    // area the blast will later cover.
                                    EffectManager.SpawnEffect(meteorStormController.warningEffectPrefab, new EffectData
                                    {
                                        origin = meteorPosition,
                                        scale = meteorRadius
                                    }, true);

                                    // meteorPosition is declared inside the loop, so each timer
                                    // keeps its own position rather than the last one computed.
                                    RoR2Application.fixedTimeTimers.CreateTimer(2f, () =>
                                    {
                                        if (self == null || !self.gameObject) return;
                                        EffectManager.SpawnEffect(meteorStormController.impactEffectPrefab, new EffectData
                                        {
                                            origin = meteorPosition
                                        }, true);
                                        // With falloff set to None, the full damageStat times
                                        // meteorDamage is dealt anywhere inside the radius.
                                        BlastAttack blastAttack = new BlastAttack
                                        {
                                            inflictor = self.gameObject,
                                            baseDamage = self.damageStat * meteorDamage,
                                            attackerFiltering = AttackerFiltering.NeverHitSelf,
                                            crit = crit,
                                            falloffModel = BlastAttack.FalloffModel.None,
                                            attacker = self.gameObject,
                                            bonusForce = Vector3.zero
                                        };
                                        blastAttack.damageColorIndex = DamageColorIndex.Default;
                                        blastAttack.position = meteorPosition;
                                        blastAttack.procChainMask = default;
                                        blastAttack.procCoefficient = 1f;
                                        blastAttack.teamIndex = TeamIndex.None;
                                        blastAttack.radius = meteorRadius;
                                        blastAttack.Fire();
                                    });
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
