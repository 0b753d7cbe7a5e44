// Stand-in for Risk of Rain 2 with BepInEx: loads SmugDanceEmote as BepInEx does, fills the catalogs, spawns a stage, then plays
// the player's commands from standard input (shared/jobs.md).
using System.Reflection;
using BepInEx;
using EmotesAPI;
using EntityStates;
using MysticsRisky2Utils;
using MysticsRisky2Utils.SoftDependencies;
using RoR2;
using RoR2.UI;
using SmugDanceEmote;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using static SmugDanceEmote.SmugDanceEmotePlugin;

NetworkServer.active = true;
SoftDependencyManager.RiskOfOptionsDependency.enabled = true;
var plugin = typeof(SmugDanceEmotePlugin).GetCustomAttribute<BepInPlugin>();
Console.WriteLine($"Loading [{plugin.Name} {plugin.Version}]");
new GameObject("BepInEx_Manager").AddComponent<SmugDanceEmotePlugin>();

BodyCatalog.SetBodyNames(new[] { "CommandoBody", "BrotherBody", "BrotherHurtBody" });
MusicTrackCatalog.SetEntries(new[] { ("muSong13", "stage"), ("muSong23", "boss"), ("muSong16", "boss"), ("muIntroCutscene", "intro") }
    .Select(t => new MusicTrackDef { cachedName = t.Item1, comment = t.Item2 }).ToArray());
foreach (var item in new[] { "ScrapWhite", "Syringe", "Hoof", "Crowbar" })
    ItemCatalog.itemDefs.Add(new ItemDef { name = item, itemIndex = (ItemIndex)ItemCatalog.itemDefs.Count });
RoR2Content.Items.ScrapWhite = ItemCatalog.itemDefs[0];
var meteorStorm = new GameObject("MeteorStorm").AddComponent<MeteorStormController>();
meteorStorm.warningEffectPrefab = new GameObject("MeteorStrikePredictionEffect");
meteorStorm.impactEffectPrefab = new GameObject("MeteorStrikeImpact");
LegacyResourcesAPI.resources["Prefabs/NetworkedObjects/MeteorStorm"] = meteorStorm.gameObject;

var player = Spawn("CommandoBody", TeamIndex.Player, Vector3.zero);
var mapper = Model(player, "mdlCommando").gameObject.AddComponent<BoneMapper>();
mapper.h = player.gameObject;
CustomEmotesAPI.localMapper = mapper;
player.gameObject.AddComponent<EquipmentSlot>();
player.characterMotor.jumpCount = 1;
var inventory = player.master.inventory;
foreach (var item in ItemCatalog.itemDefs.Skip(1)) inventory.GiveItem(item);
var mithrix = Spawn("BrotherBody", TeamIndex.Monster, new Vector3(0f, 0f, 30f));
mithrix.damage = 16f;
mithrix.inputBank.aimDirection = (player.corePosition - mithrix.corePosition).normalized;
mithrix.master.gameObject.AddComponent<BaseAI>().currentEnemy = new BaseAI.Target { characterBody = player };
var mithrixAnimator = Model(mithrix, "mdlBrother").gameObject.AddComponent<Animator>();
var music = new GameObject("MusicController").AddComponent<MusicController>();
music.currentTrack = MusicTrackCatalog.FindMusicTrackDef("muSong13");
var panel = new GameObject("HUD").AddComponent<ObjectivePanelController>();
panel.currentMaster = player.master;
var camera = NewCamera();
var run = new GameObject("Run").AddComponent<Run>();
var emote = "none";
CustomEmotesAPI.animChanged += (name, dancer) => emote = dancer == mapper ? name : emote;
EntityState mithrixState = null;
var screen = new RenderTexture();

for (string line; (line = Console.ReadLine()) != null;)
{
    var words = line.Trim().Split(' ', 2);
    var arg = words.Length > 1 ? words[1] : "";
    try
    {
        switch (words[0])
        {
            case "emote": CustomEmotesAPI.PlayAnimation(arg); break;
            case "wait":
                for (int frames = (int)Math.Round(float.Parse(arg) * 60f); frames > 0; frames--) Frame();
                Console.WriteLine($"emote {emote}, intensity {player.GetComponent<SmugDanceEmoteHelper>().intensity:0.000}, screen {screen.drawn}, depth {camera.depthTextureMode}");
                break;
            case "move": player.characterMotor.velocity = player.rigidbody.velocity = new Vector3(float.Parse(arg), 0f, 0f); break;
            case "press": player.inputBank.anyButtonDown = true; break;
            case "stage":
                UnityEngine.Object.Destroy(camera.gameObject);
                // Only the event fires, and it gets two empty scenes; Unity raises
                // activeSceneChanged itself when a scene loads, and passes the old and new scenes.
                SceneManager.activeSceneChanged?.Invoke(new Scene(), new Scene());
                camera = NewCamera();
                Console.WriteLine("screen filters: " + string.Join(", ", SmugDanceEmotePostProcessing.ScreenFilters.list.Select(f => f.asset)));
                break;
            case "ally": // another player joins, plays emote NAME and runs off at 5 units a second
                var ally = Spawn("CommandoBody", TeamIndex.Player, Vector3.zero);
                var allyMapper = Model(ally, "mdlCommando").gameObject.AddComponent<BoneMapper>();
                allyMapper.h = ally.gameObject;
                CustomEmotesAPI.animChanged(arg, allyMapper);
                ally.characterMotor.velocity = new Vector3(5f, 0f, 0f);
                break;
            case "run": // the run ends (the team is wiped, or the players leave it) and a new one starts
                UnityEngine.Object.Destroy(run.gameObject);
                run = new GameObject("Run").AddComponent<Run>();
                break;
            case "set":
                var option = arg.Split('=');
                SoftDependencyManager.RiskOfOptionsDependency.options[option[0].Trim()].Value = bool.Parse(option[1]);
                break;
            case "boss": Enter("EntityStates.Missions.BrotherEncounter." + arg, null); break;
            case "mithrix": mithrixState = Enter("EntityStates.BrotherMonster." + arg, mithrix); break;
            case "hurt": player.healthComponent.TakeDamage(new DamageInfo { damage = player.healthComponent.health - float.Parse(arg) * player.healthComponent.fullHealth }); break;
            case "equipment": player.GetComponent<EquipmentSlot>().OnEquipmentExecuted(); break;
            case "music":
                AkSoundEngine.SetState(AkSoundEngine.GetIDFromString("bossPhase"), AkSoundEngine.GetIDFromString(arg));
                music.Update();
                break;
            case "show":
                panel.Update();
                Console.WriteLine("objectives: " + string.Join(" | ", panel.trackers.Select(t => t.cachedString)));
                foreach (var model in UnityEngine.Object.FindObjectsOfType<CharacterModel>())
                    Console.WriteLine($"{model.gameObject.name} overlays: {string.Join(", ", Overlays.Shown(model))}");
                Console.WriteLine("items: " + string.Join(", ", inventory.itemAcquisitionOrder.Select(i => $"{ItemCatalog.GetItemDef(i).name} x{inventory.GetItemCount(i)}")));
                Console.WriteLine($"player at {player.corePosition}, jump count {player.characterMotor.jumpCount}; Mithrix at {mithrix.corePosition}");
                break;
            default: Console.WriteLine($"unknown command: {line}"); break;
        }
    }
    catch (Exception e) // as Unity does, an exception is logged and the game goes on
    {
        Console.WriteLine($"error: {e.GetBaseException().Message}");
    }
}

// One frame: fixed update (with the fixed-time timers and Mithrix's state), update, then the camera's render.
void Frame()
{
    // Unlike Unity, which runs FixedUpdate on its own timestep and may run it zero or several
    // times a frame, each frame here runs exactly one fixed update, with Time.deltaTime held at
    // 1/60 s for both passes.
    Time.deltaTime = 1f / 60f;
    foreach (var component in UnityEngine.Object.FindObjectsOfType<Component>()) Send(component, "FixedUpdate");
    mithrixState?.FixedUpdate();
    RoR2Application.fixedTimeTimers.Update(Time.deltaTime);
    foreach (var component in UnityEngine.Object.FindObjectsOfType<Component>()) Send(component, "Update");
    screen = new RenderTexture();
    // Unity hands OnRenderImage the image the camera rendered; here the source is only a texture
    // marked as the stage, and the screen texture starts fresh each frame.
    foreach (var component in camera.gameObject.components) Send(component, "OnRenderImage", new RenderTexture { drawn = "the stage" }, screen);
}

static void Send(object target, string message, params object[] args) =>
    target.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(target, args);

EntityState Enter(string stateName, CharacterBody body)
{
    // States are built directly and all share Mithrix's animator; in the game an
    // EntityStateMachine creates and sets up each state.
    var state = (EntityState)Activator.CreateInstance(typeof(EntityState).Assembly.GetType(stateName, true));
    state.gameObject = body?.gameObject;
    state.modelAnimator = mithrixAnimator;
    state.OnEnter();
    Console.WriteLine($"entered {stateName}");
    return state;
}

Camera NewCamera()
{
    var cameraObject = new GameObject("Main Camera");
    cameraObject.AddComponent<CameraRigController>().targetBody = player;
    var sceneCamera = cameraObject.AddComponent<Camera>();
    cameraObject.AddComponent<SceneCamera>();
    return sceneCamera;
}

static CharacterBody Spawn(string bodyName, TeamIndex team, Vector3 position)
{
    var bodyObject = new GameObject(bodyName);
    bodyObject.transform.position = position;
    var body = bodyObject.AddComponent<CharacterBody>();
    body.bodyIndex = BodyCatalog.FindBodyIndex(bodyName);
    body.isPlayerControlled = team == TeamIndex.Player;
    body.master = new GameObject(bodyName.Replace("Body", "Master")).AddComponent<CharacterMaster>();
    body.master.gameObject.AddComponent<Inventory>();
    bodyObject.AddComponent<InputBankTest>();
    bodyObject.AddComponent<CharacterMotor>();
    bodyObject.AddComponent<KinematicCharacterController.KinematicCharacterMotor>();
    bodyObject.AddComponent<Rigidbody>();
    bodyObject.AddComponent<TeamComponent>().teamIndex = team;
    bodyObject.AddComponent<HealthComponent>(); // last, as the plug-in's helper reads the body's parts when it wakes
    return body;
}

static CharacterModel Model(CharacterBody body, string modelName)
{
    var model = new GameObject(modelName).AddComponent<CharacterModel>();
    model.body = body;
    return model;
}
