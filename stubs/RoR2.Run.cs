// Stand-in for the game's run, stages, console, chat and spawning (RoR2): the run with its seed,
// stopwatch and stage count; loading a stage and destroying what it brought; the game console with
// the commands the plugin submits; chat output; placeholder assets and spawn cards.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using EntityStates;
using UnityEngine;

namespace RoR2
{
    public class Run
    {
        public static Run instance;
        public readonly ulong seed;
        public Xoroshiro128Plus runRNG;
        public float difficultyCoefficient = 1f;
        public int stageClearCount;
        public string sceneName = "";
        public SceneDef nextStageScene;
        float runStopwatch;
        internal readonly List<GameObject> stageObjects = new List<GameObject>();

        public Run(ulong seed)
        {
            this.seed = seed;
        }

        public void Start() => On.HookChain.Wrap(On.RoR2.Run.start, (On.RoR2.Run.orig_Start)(s => s.StartBody()), (h, o) => s => h(o, s))(this);
        void StartBody()
        {
            instance = this;
            runRNG = new Xoroshiro128Plus(seed);
            Debug.Log("[Run] Started with seed " + seed + " and " + PlayerCharacterMasterController.instances.Count + " players");
        }

        /// <summary>One fixed tick: components made since the last tick start, then the stage's
        /// controllers update.</summary>
        public void FixedUpdate() => On.HookChain.Wrap(On.RoR2.Run.fixedUpdate, (On.RoR2.Run.orig_FixedUpdate)(s => s.FixedUpdateBody()), (h, o) => s => h(o, s))(this);
        /// <summary>
        /// Unlike the game, this tick never advances the run stopwatch; it changes only through
        /// SetRunStopwatch or the fixed_time command.
        /// </summary>
        void FixedUpdateBody()
        {
            PlayerLoop.Frame();
            foreach(BazaarController bazaar in UnityEngine.Object.FindObjectsOfType<BazaarController>()) {
                bazaar.Update();
            }
        }

        public float GetRunStopwatch() => runStopwatch;
        public void SetRunStopwatch(float t) => runStopwatch = t;

        internal static void Track(GameObject obj) => instance?.stageObjects.Add(obj);

        /// <summary>Leaves the current stage, destroying what it brought, and loads the next.</summary>
        public void AdvanceStage(string nextScene)
        {
            foreach(GameObject obj in stageObjects.ToArray()) {
                UnityEngine.Object.Destroy(obj);
            }
            stageObjects.Clear();
            sceneName = nextScene;
            Debug.Log("[Stage] Loaded " + nextScene);
            if(nextScene == "bazaar") {
                GameObject bazaar = new GameObject("BazaarController");
                Track(bazaar);
                bazaar.AddComponent<BazaarController>();
                GameObject newt = UnityEngine.Object.Instantiate(MasterCatalog.FindMasterPrefab("ShopkeeperMaster"));
                Track(newt);
                newt.GetComponent<CharacterMaster>().teamIndex = TeamIndex.None;
                CharacterBody newtBody = newt.GetComponent<CharacterMaster>().SpawnBody(newt.GetComponent<CharacterMaster>().bodyPrefab, new Vector3(-80f, -23f, -40f), Quaternion.identity);
                Track(newtBody.gameObject);
                newtBody.gameObject.AddComponent<EntityStateMachine>().initialState = new EntityStates.NewtMonster.SpawnState();
            } else if(nextScene == "arena") {
                GameObject ward = new GameObject("NullSafeZone");
                Track(ward);
                ward.AddComponent<BuffWard>().radius = 15f;
                GameObject machine = new GameObject("NullWardStateMachine");
                machine.transform.parent = ward.transform;
                machine.AddComponent<EntityStateMachine>();
                GameObject controller = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("prefabs/networkedobjects/missioncontroller/ArenaMissionController"));
                Track(controller);
                controller.GetComponent<ArenaMissionController>().nullWards = new[] { ward };
            }
        }
    }

    public class SceneDef : UnityEngine.Object
    {
        public string baseSceneName;
    }

    public static class SceneCatalog
    {
        /// <summary>
        /// Unlike the game, which looks the name up among its registered scenes, this stub makes a
        /// new SceneDef for any name it is given.
        /// </summary>
        public static SceneDef GetSceneDefFromSceneName(string sceneName) => new SceneDef { name = sceneName, baseSceneName = sceneName };
    }

    /// <summary>The xoroshiro128+ generator, seeded through splitmix64.</summary>
    public class Xoroshiro128Plus
    {
        ulong state0, state1;

        public Xoroshiro128Plus(ulong seed)
        {
            state0 = SplitMix(ref seed);
            state1 = SplitMix(ref seed);
        }

        static ulong SplitMix(ref ulong x)
        {
            ulong z = x += 0x9E3779B97F4A7C15UL;
            z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9UL;
            z = (z ^ (z >> 27)) * 0x94D049BB133111EBUL;
            return z ^ (z >> 31);
        }

        public ulong nextUlong
        {
            get {
                ulong s0 = state0, s1 = state1, result = s0 + s1;
                s1 ^= s0;
                state0 = ((s0 << 55) | (s0 >> 9)) ^ s1 ^ (s1 << 14);
                state1 = (s1 << 36) | (s1 >> 28);
                return result;
            }
        }

        public float nextNormalizedFloat => (nextUlong >> 40) / (float)(1UL << 24);
        public float RangeFloat(float minInclusive, float maxExclusive) => minInclusive + (maxExclusive - minInclusive) * nextNormalizedFloat;
        public int RangeInt(int minInclusive, int maxExclusive) => minInclusive + (int)(nextUlong % (ulong)(maxExclusive - minInclusive));
    }

    public static class Chat
    {
        public abstract class ChatMessageBase
        {
            public abstract string ConstructChatString();
        }

        public class SimpleChatMessage : ChatMessageBase
        {
            public string baseToken;
            public override string ConstructChatString() => baseToken;
        }

        /// <summary>
        /// This stub only writes the message text to the log, while the game sends the broadcast to
        /// every client's chat.
        /// </summary>
        public static void SendBroadcastChat(ChatMessageBase message) => Debug.Log("[Chat] " + message.ConstructChatString());
    }

    public class NetworkUser
    {
        public string userName;
    }

    public enum ConVarFlags { None = 0, ExecuteOnServer = 1 }

    [AttributeUsage(AttributeTargets.Method)]
    public class ConCommandAttribute : Attribute
    {
        public string commandName;
        public ConVarFlags flags;
        public string helpText;
    }

    public class ConCommandException : Exception
    {
        public ConCommandException(string message) : base(message) { }
    }

    public struct ConCommandArgs
    {
        public List<string> userArgs;

        public int Count => userArgs.Count;

        public int GetArgInt(int index)
        {
            if(index >= Count || !int.TryParse(userArgs[index], NumberStyles.Integer, CultureInfo.InvariantCulture, out int value)) {
                throw new ConCommandException("Argument " + index + " must be an integer.");
            }
            return value;
        }

        /// <summary>
        /// Unlike the game, which throws ConCommandException for a missing or unparsable float,
        /// this stub lets float.Parse or the list indexer throw their own exceptions. SubmitCmd
        /// still catches these and prints them.
        /// </summary>
        internal float GetArgFloat(int index) => float.Parse(userArgs[index], CultureInfo.InvariantCulture);
    }

    /// <summary>The game console: the plugin's [ConCommand]s and the game commands it submits. A
    /// command that throws has its error printed, and the console goes on.</summary>
    public class Console
    {
        public static readonly Console instance = new Console();
        readonly Dictionary<string, Action<ConCommandArgs>> commands = new Dictionary<string, Action<ConCommandArgs>>(StringComparer.OrdinalIgnoreCase);

        Console()
        {
            commands["next_stage"] = args => Run.instance.AdvanceStage(args.userArgs[0]);
            commands["run_set_stages_cleared"] = args => Run.instance.stageClearCount = args.GetArgInt(0);
            commands["fixed_time"] = args => Run.instance.SetRunStopwatch(args.GetArgFloat(0));
            commands["time_scale"] = args => Time.timeScale = args.GetArgFloat(0);
            commands["kill_all"] = KillAll;
            commands["give_item"] = GiveItem;
        }

        internal void RegisterCommands(Assembly assembly)
        {
            foreach(MethodInfo method in assembly.GetTypes().SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))) {
                ConCommandAttribute attribute = method.GetCustomAttribute<ConCommandAttribute>();
                if(attribute != null) {
                    commands[attribute.commandName] = args => method.Invoke(null, new object[] { args });
                }
            }
        }

        public void SubmitCmd(NetworkUser sender, string cmd)
        {
            Debug.Log("] " + cmd);
            List<string> words = cmd.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            if(words.Count == 0) {
                return;
            }
            if(!commands.TryGetValue(words[0], out Action<ConCommandArgs> command)) {
                Debug.Log("Unknown command \"" + words[0] + "\".");
                return;
            }
            try {
                command(new ConCommandArgs { userArgs = words.Skip(1).ToList() });
            } catch(Exception e) {
                Exception error = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                Debug.LogError("Command \"" + words[0] + "\" failed: " + error.GetType().Name + ": " + error.Message);
            }
        }

        static void KillAll(ConCommandArgs args)
        {
            TeamIndex team = args.Count > 0 ? (TeamIndex)Enum.Parse(typeof(TeamIndex), args.userArgs[0], true) : TeamIndex.Monster;
            int killed = 0;
            foreach(TeamComponent member in TeamComponent.GetTeamMembers(team)) {
                if(member.body && member.body.healthComponent.alive) {
                    member.body.healthComponent.Suicide();
                    killed++;
                }
            }
            Debug.Log("Killed " + killed + " of team " + team + ".");
        }

        static void GiveItem(ConCommandArgs args)
        {
            if(!Enum.TryParse(args.userArgs[0], true, out ItemIndex item) || item == ItemIndex.None) {
                Debug.Log("Item \"" + args.userArgs[0] + "\" not found.");
                return;
            }
            int count = args.Count > 1 ? args.GetArgInt(1) : 1;
            int player = args.Count > 2 ? args.GetArgInt(2) : 0;
            Inventory inventory = PlayerCharacterMasterController.instances[player].master.inventory;
            if(count < 0) {
                inventory.RemoveItem(item, -count);
            } else {
                inventory.GiveItem(item, count);
            }
            Debug.Log("Gave " + count + " " + item + " to player " + player + ".");
        }
    }

    /// <summary>Hands out the blank placeholders that Resources.Load and the catalogs return: plain
    /// objects with the parts the plugin reads from them.</summary>
    internal static class Assets
    {
        internal static UnityEngine.Object Placeholder(string path, Type type)
        {
            string name = path.Substring(path.LastIndexOf('/') + 1);
            if(type == typeof(SpawnCard)) {
                GameObject interactable = GameObject.Prefab(name.StartsWith("isc") ? name.Substring(3) : name);
                PurchaseInteraction purchase = interactable.AddComponent<PurchaseInteraction>();
                purchase.isShrine = interactable.name.StartsWith("Shrine");
                return new SpawnCard { name = name, prefab = interactable };
            }
            GameObject prefab = GameObject.Prefab(name);
            switch(name.ToLowerInvariant()) {
                case "warbannerward":
                    prefab.AddComponent<BuffWard>().radius = 16f;
                    Child(Child(prefab, "Indicator"), "IndicatorSphere").AddComponent<MeshFilter>().mesh = new Mesh { name = "IndicatorSphere" };
                    break;
                case "nullsafeward":
                    Child(Child(prefab, "Indicator"), "IndicatorSphere").AddComponent<MeshRenderer>().material = new Material { name = "NullSafeWardIndicator" };
                    break;
                case "arenamissioncontroller":
                    ArenaMissionController controller = prefab.AddComponent<ArenaMissionController>();
                    controller.inventory = prefab.AddComponent<Inventory>();
                    controller.pickupDisplays = new[] { Child(prefab, "PickupDisplay0").AddComponent<PickupDisplay>(), Child(prefab, "PickupDisplay1").AddComponent<PickupDisplay>() };
                    foreach(PickupDisplay display in controller.pickupDisplays) {
                        display.enabled = false;
                    }
                    break;
            }
            return prefab;
        }

        static GameObject Child(GameObject parent, string name)
        {
            GameObject child = GameObject.Prefab(name);
            child.transform.parent = parent.transform;
            return child;
        }

        /// <summary>A body prefab: "CaptainBody" has the name token CAPTAIN_BODY_NAME.</summary>
        internal static GameObject Body(string bodyName)
        {
            GameObject body = GameObject.Prefab(bodyName);
            body.AddComponent<CharacterBody>().baseNameToken = bodyName.Replace("Body", "").ToUpperInvariant() + "_BODY_NAME";
            body.AddComponent<HealthComponent>();
            body.AddComponent<TeamComponent>();
            body.AddComponent<InputBankTest>();
            body.AddComponent<EquipmentSlot>();
            body.AddComponent<Interactor>();
            return body;
        }
    }

    public static class MasterCatalog
    {
        static readonly Dictionary<string, GameObject> masters = new Dictionary<string, GameObject>();

        /// <summary>
        /// Unlike the game's catalog, which finds only the masters it registered, this stub builds
        /// and caches a prefab for any name. The prefab gets an Inventory and a CharacterMaster
        /// whose body prefab is named by swapping "Master" for "Body".
        /// </summary>
        public static GameObject FindMasterPrefab(string name)
        {
            if(!masters.TryGetValue(name, out GameObject prefab)) {
                prefab = GameObject.Prefab(name);
                prefab.AddComponent<Inventory>();
                prefab.AddComponent<CharacterMaster>().bodyPrefab = Assets.Body(name.Replace("Master", "Body"));
                masters[name] = prefab;
            }
            return prefab;
        }
    }

    public class SpawnCard : UnityEngine.Object
    {
        public GameObject prefab;

        public GameObject DoSpawn(Vector3 position, Quaternion rotation, DirectorSpawnRequest directorSpawnRequest)
        {
            GameObject spawned = UnityEngine.Object.Instantiate(prefab, position, rotation);
            Run.Track(spawned);
            Debug.Log("[Spawn] " + name + " at " + position);
            return spawned;
        }
    }

    public class DirectorPlacementRule
    {
        public enum PlacementMode { Direct, Approximate, Random }
        public PlacementMode placementMode;
        public Vector3 position;
    }

    public class DirectorSpawnRequest
    {
        public SpawnCard spawnCard;
        public DirectorPlacementRule placementRule;
        public Xoroshiro128Plus rng;

        public DirectorSpawnRequest(SpawnCard spawnCard, DirectorPlacementRule placementRule, Xoroshiro128Plus rng)
        {
            this.spawnCard = spawnCard;
            this.placementRule = placementRule;
            this.rng = rng;
        }
    }

    public class DirectorCore
    {
        public static readonly DirectorCore instance = new DirectorCore();

        /// <summary>
        /// Unlike the game, this stub ignores the placement mode and the rng. It always spawns at
        /// placementRule.position with no rotation, and it never fails to place.
        /// </summary>
        public GameObject TrySpawnObject(DirectorSpawnRequest directorSpawnRequest) =>
            directorSpawnRequest.spawnCard.DoSpawn(directorSpawnRequest.placementRule.position, Quaternion.identity, directorSpawnRequest);
    }
}
