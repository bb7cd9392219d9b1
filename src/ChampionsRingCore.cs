/*
 * Turns a run into a loop of bazaar visits and cell-vent arena stages, and changes items, shops
 * and rewards to fit that loop. Config entries are bound and copied into static fields when the
 * class loads, and the console commands are registered in Awake, where every game hook is
 * installed. Run.Start parses the champion-tier ID strings and resets the per-run and
 * per-player-slot state. The vent hooks set the loot credit and raise exitTime, which the next
 * server Run.FixedUpdate consumes to revive players and strip temporary items. The bazaar hooks
 * toggle inBazaar, which many other hooks read, and SceneExitController.Begin picks the next scene
 * from bazaarVisitNumber. Start builds the scanner ward prefab that the Scanner equipment hook
 * spawns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using EntityStates;
using EntityStates.NewtMonster;
using R2API;
using R2API.Utils;
using RoR2;
using ShareSuite;
using UnityEngine;
using UnityEngine.Networking;
using ChampionsRingCore;
using Console = RoR2.Console;
using Object = UnityEngine.Object;

namespace ChampionsRingCore
{
    /// <summary>
    /// The hard dependency keeps this plugin from loading without R2API, and the submodule
    /// attribute asks R2API to load CommandHelper. Awake calls CommandHelper to register every
    /// static method below marked with ConCommand.
    /// </summary>
    [BepInDependency("com.bepis.r2api", BepInDependency.DependencyFlags.HardDependency)]
    [BepInPlugin("com.SyneRel.ChampionsRingCore", "Champion's Ring Core Mod", "1.1.8")]
    [R2APISubmoduleDependency(nameof(CommandHelper))]
    public class ChampionsRingCore : BaseUnityPlugin
    {
        /// <summary>
        /// Network-registered prefab built once in Start and cloned by the Scanner equipment hook
        /// each time a radar ward is placed. It stays null until Start has run.
        /// </summary>
        public static GameObject scannerWard;
        PluginInfo itemDropAPIFixes;
        bool hasFixesAPI;
        /// <summary>
        /// Random source for the enemy champion-item roll in the ArenaMissionController.BeginRound
        /// hook. It is replaced on every server run start with a generator seeded from the run's
        /// own RNG, so the rolls follow the run seed.
        /// </summary>
        public static Xoroshiro128Plus eventRNG;

        /// <summary>
        /// The order of these members is part of the console interface: force_event casts its
        /// integer argument straight to this enum, so 0 is MeteorDrone, 15 is Fissure and -1 is
        /// None. Inserting or reordering members changes what each number selects.
        /// </summary>
        public enum EventIndex
        {
            None = -1,
            MeteorDrone,
            TimeDistort,
            Challenger,
            LastStand,
            Slayer,
            Toxins,
            Sunset,
            BindingRing,
            Circulate,
            Lifespan,
            Speedrun,
            Mitosis,
            ClusterSplit,
            Horizon,
            KeyHolders,
            Fissure
        }

        #region Config Values
        /// <summary>
        /// Created in a static initializer, so the file exists before Awake runs and before any
        /// entry below is bound. The second argument asks BepInEx to save the file on creation, so
        /// a missing file is written out with the defaults.
        /// </summary>
        public static ConfigFile CustomConfigFile = new ConfigFile(Paths.ConfigPath + "\\SyneRel.ChampionsRingCore.cfg", true);

        /// <summary>
        /// Every ID sits between two semicolons, with one at the very start and one at the very
        /// end. The parser in the Run.Start hook reads only the text that runs from one ';' to the
        /// next, so an ID with no ';' after it is never read. This default holds 15 IDs.
        /// </summary>
        public static string championTierDefault = ";" + 86 + ";" + 5 + ";" + 31 + ";" 
                                                    + 2 + ";" + 35 + ";" + 38 + ";"
                                                    + 51 + ";" + 97 + ";" + 68
                                                    + ";" + 75 + ";" + 80 + ";" + 112 + ";"
                                                    + 90 + ";" + 111 + ";" + 43 + ";";
        /// <summary>
        /// Parsed on each server run start into championTierItems. Those entries mark which items
        /// count as champion tier in shop pricing, scrapper filtering, droplet blocking and the
        /// crlist credit total.
        /// </summary>
        public static ConfigEntry<string> championTiers = CustomConfigFile.Bind<string>("Champions Ring Config", "Champion Tier Items", championTierDefault, "Items that are treated as Champion Tier. Seperate with ;. Make sure you update the maximum if you go over 20. Uses Item ID Numbers : https://github.com/risk-of-thunder/R2Wiki/wiki/Item-&-Equipment-IDs-and-Names");
        /// <summary>
        /// Holds 11 IDs, and 35 appears twice. Because the BeginRound hook picks an array index
        /// uniformly, a duplicated ID is twice as likely to be handed to enemies as any single
        /// entry.
        /// </summary>
        public static string championTierEnemyDefault = ";" + 49 + ";" + 120 + ";" + 35 + ";"
                                                    + 82 + ";" + 96 + ";" + 2 + ";"
                                                    + 35 + ";" + 38 + ";" + 97 + ";"
                                                    + 112 + ";" + 43 + ";";
        /// <summary>
        /// Parsed into championTierItemsEnemy, and its entry count is stored in enemyItemCount,
        /// which bounds the random pick in the BeginRound hook.
        /// </summary>
        public static ConfigEntry<string> championTiersEnemy = CustomConfigFile.Bind<string>("Champions Ring Config.MissionController", "Champion Tier Enemy Items", championTierEnemyDefault, "Champion Tier items enemies can recieve. Remove from this list to ban enemies from recieving them");

        /// <summary>
        /// A value of zero means the slot is unused. Each nonzero custom ID is written into
        /// championTierItems after the IDs parsed from the string, at an offset from the parsed
        /// count fixed per slot.
        /// </summary>
        public static ConfigEntry<int> customChampionTier1 = CustomConfigFile.Bind<int>("Champions Ring Config", "Custom Item Champion Tier 1", 127, "ID of custom item to make champion tier");
        public static ConfigEntry<int> customChampionTier2 = CustomConfigFile.Bind<int>("Champions Ring Config", "Custom Item Champion Tier 2", 140, "ID of custom item to make champion tier");
        public static ConfigEntry<int> customChampionTier3 = CustomConfigFile.Bind<int>("Champions Ring Config", "Custom Item Champion Tier 3", 142, "ID of custom item to make champion tier");
        public static ConfigEntry<int> customChampionTier4 = CustomConfigFile.Bind<int>("Champions Ring Config", "Custom Item Champion Tier 4", 0, "ID of custom item to make champion tier");
        public static ConfigEntry<int> customChampionTier5 = CustomConfigFile.Bind<int>("Champions Ring Config", "Custom Item Champion Tier 5", 0, "ID of custom item to make champion tier");
        /// <summary>
        /// Read once, when the static arrays below are allocated at class load, so a new value only
        /// takes effect after a restart. Parsed IDs plus the custom slot offsets must fit inside
        /// this length, or parsing throws IndexOutOfRangeException at run start.
        /// </summary>
        public static ConfigEntry<int> championsMax = CustomConfigFile.Bind<int>("Champions Ring Config", "Champions Max Items", 35, "Increase if nessicary. Will result in a IndexOutOfRangeException in the console at the start of the run if this number is to small.");
        /// <summary>
        /// Every slot the parser does not write keeps the enum's default value, and the membership
        /// loops elsewhere scan the full array length, not just the filled part.
        /// </summary>
        public static readonly ItemIndex[] championTierItems = new ItemIndex[ChampionsRingCore.championsMax.Value];
        public static ConfigEntry<int> bannedMax = CustomConfigFile.Bind<int>("Champions Ring Config", "Banned Max Items", 20, "Increase if nessicary. Will result in a IndexOutOfRangeException in the console at the start of the run if this number is to small.");
        private static readonly ItemIndex[] bannedItems = new ItemIndex[ChampionsRingCore.bannedMax.Value];
        /// <summary>
        /// Only the first enemyItemCount entries are filled by parsing. The BeginRound hook picks
        /// only from that prefix.
        /// </summary>
        public static readonly ItemIndex[] championTierItemsEnemy = new ItemIndex[ChampionsRingCore.championsMax.Value];
        public static int enemyItemCount = 0;

        private static readonly ItemIndex[] cappedItems = new ItemIndex[] { ItemIndex.LunarUtilityReplacement, ItemIndex.LunarDagger, ItemIndex.LunarBadLuck, (ItemIndex)90, ItemIndex.AutoCastEquipment };
        public static ConfigEntry<bool> useFuelArray1 = CustomConfigFile.Bind<bool>("Champions Ring Config", "Enable Fuel Array", true, "Enable fuel array");
        public static ConfigEntry<float> eliteBias = CustomConfigFile.Bind<float>("Champions Ring Config", "Elite Bias", 0.2f, "Decrease so spawn more elites");
        public static ConfigEntry<bool> useDiosShrine = CustomConfigFile.Bind<bool>("Champions Ring Config", "Enable Dios Shrine", false, "Enable to switch from healing shrines to Dios shrine spawning for lepton");
        public static ConfigEntry<int> shrineCost = CustomConfigFile.Bind<int>("Champions Ring Config", "Base Dios Shrine Cost", 500, "How much Dios shrines cost, without scaling");
        /// <summary>
        /// Seconds added to the run stopwatch each time a cell vent's ward becomes active. This
        /// raises difficulty scaling by that much per vent.
        /// </summary>
        public static ConfigEntry<int> timeScale = CustomConfigFile.Bind<int>("Champions Ring Config", "Time Scale", 90, "How many seconds to add to the timer in each cell vent");
        /// <summary>
        /// Extra lives handed to every player on entering each of the four final boss phases, so
        /// the default of 1 gives four over the fight.
        /// </summary>
        public static ConfigEntry<int> diosPerPhase = CustomConfigFile.Bind<int>("Champions Ring Config", "Dios Per Phase", 1, "How many Dios to give in each phase of Mythrix");
        /// <summary>
        /// Multiplies each CombatDirector's eliteBias when the director is enabled. 0.5 halves it,
        /// and it is applied again on every enable of a director.
        /// </summary>
        public static ConfigEntry<float> eliteCostMult = CustomConfigFile.Bind<float>("Champions Ring Config", "Elite cost Multiplier", 0.5f, "Changes the credit cost of elites in the spawn director");
        /// <summary>
        /// When true, the Detonate hook replaces the battery's vanilla detonation with a new
        /// BatteryState. When false, the vanilla detonation runs only outside the bazaar.
        /// </summary>
        public static ConfigEntry<bool> arrayFF = CustomConfigFile.Bind<bool>("Champions Ring Config", "Fuel Array Friendly Fire", true, "Make fuel arrays kill nearby teammates");
        public static ConfigEntry<float> radiusMult = CustomConfigFile.Bind<float>("Champions Ring Config", "Fuel Array Radius", 1f, "How much to increase th fuel array explosion size");
        /// <summary>
        /// Read in the vent exit cleanup: when true, a player who is dead and out of lives does not
        /// get a consumed extra life turned back into a usable one.
        /// </summary>
        public static ConfigEntry<bool> nerfDios = CustomConfigFile.Bind<bool>("Champions Ring Config", "Dios Best Freind nerf", true, "Dios only restock when you are alive.");

        public static ConfigEntry<bool> useEvents1 = CustomConfigFile.Bind<bool>("Champions Ring Config.Events", "Enable Events", true, "Enable Random Events");
        public static ConfigEntry<bool> useBoss1 = CustomConfigFile.Bind<bool>("Champions Ring Config.Events", "Enable Scav Boss", false, "Enable Lunar Scav Bosses on cell vent 9");
        /// <summary>
        /// Gates every write to ShareSuite's VoidFieldLootCredit made by the vent hooks. The
        /// console commands and the chat message still read that value either way.
        /// </summary>
        public static ConfigEntry<bool> useShareSuite1 = CustomConfigFile.Bind<bool>("Champions Ring Config.Rewards", "Enable", true, "Enable Share Suite integration");
        /// <summary>
        /// Base of the white reward tier, used while fewer than 5 vents are counted. Keys add to it
        /// and the result is clamped to the cap below.
        /// </summary>
        public static ConfigEntry<int> whiteDrops1 = CustomConfigFile.Bind<int>("Champions Ring Config.Rewards", "White Drop Base", 3, "How many whites drop on cell vent completion");
        public static ConfigEntry<int> whiteDropCap1 = CustomConfigFile.Bind<int>("Champions Ring Config.Rewards", "White Drop Cap", 8, "The maximum whites drop on cell vent completion");
        /// <summary>
        /// Base of the green reward tier, used from vent 5 through vent 8. APR items add to it and
        /// the result is clamped to the green cap.
        /// </summary>
        public static ConfigEntry<int> greenDrops1 = CustomConfigFile.Bind<int>("Champions Ring Config.Rewards", "Green Drop Base", 3, "How many greens drop on cell vent completion");
        public static ConfigEntry<int> greenDropCap1 = CustomConfigFile.Bind<int>("Champions Ring Config.Rewards", "Green Drop Cap", 8, "The maximum greens drop on cell vent completion");
        /// <summary>
        /// Used unchanged as the loot credit from vent 9 on, with no item bonus and no cap, apart
        /// from the single extra credit a fuel array can add on exit.
        /// </summary>
        public static ConfigEntry<int> redDrops1 = CustomConfigFile.Bind<int>("Champions Ring Config.Rewards", "Red Drop Base", 1, "How many reds drop on cell vent completion");
        /// <summary>
        /// Used as an integer divisor of the summed key count, so it must be at least 1. With 5 and
        /// 12 keys held in total, 12 / 5 adds 2 whites.
        /// </summary>
        public static ConfigEntry<int> keysToDrops1 = CustomConfigFile.Bind<int>("Champions Ring Config.Rewards", "Keys to drops", 5, "How many keys are needed for an additional whites drop");
        /// <summary>
        /// Integer divisor for the APR bonus in the green tier, so it must be at least 1. With 2
        /// and 5 APR held, 5 / 2 adds 2 greens.
        /// </summary>
        public static ConfigEntry<int> aprToDrops1 = CustomConfigFile.Bind<int>("Champions Ring Config.Rewards", "APR to drops", 2, "How many APR are needed for an additional green drop");
        /// <summary>
        /// How many free chests the first tome pickup inside the bazaar spawns around a fixed
        /// bazaar point.
        /// </summary>
        public static ConfigEntry<int> tomeChests1 = CustomConfigFile.Bind<int>("Champions Ring Config.Rewards", "Tome Chests", 10, "How many chests to spawn for Ghor's Tome");

        /// <summary>
        /// Amount of EquipmentMagazine and of item 12 granted on using Recycle outside the bazaar,
        /// and the same amount removed by the cleanup paths that take the grant back.
        /// </summary>
        public static ConfigEntry<int> gestureCount1 = CustomConfigFile.Bind<int>("Champions Ring Config", "Gesture Number", 15, "How many gestures to give players with recycler");
        /// <summary>
        /// Bazaar caps, enforced every server frame by the BazaarController.Update hook. Any master
        /// holding more than the cap loses one copy per frame until it is back at the cap.
        /// </summary>
        public static ConfigEntry<int> purityCap1 = CustomConfigFile.Bind<int>("Champions Ring Config.Bazaar", "Purity Cap", 1, "How many Purity the player is allowed to have");
        public static ConfigEntry<int> stridesCap1 = CustomConfigFile.Bind<int>("Champions Ring Config.Bazaar", "Strides Cap", 1, "How many Strides of Heresy the player is allowed to have");
        public static ConfigEntry<int> gougeCap1 = CustomConfigFile.Bind<int>("Champions Ring Config.Bazaar", "Gouge Cap", 1, "How many Defiant Gouges the player is allowed to have");

        /// <summary>
        /// Enables the Scanner hook that places a buff ward where the player aims.
        /// </summary>
        public static ConfigEntry<bool> useRadarWard1 = CustomConfigFile.Bind<bool>("Champions Ring Config.RadarWard", "Enable", true, "Enable spawning buff zones with radar");
        /// <summary>
        /// Copied into bannerTime, which becomes the ward prefab's expireDuration in Start. Since
        /// the prefab is built once, changes need a restart.
        /// </summary>
        public static ConfigEntry<int> bannerTime1 = CustomConfigFile.Bind<int>("Champions Ring Config.RadarWard", "Banner Buff Time", 60, "How long safe zones last");
        public static ConfigEntry<BuffIndex> scannerBuffType1 = CustomConfigFile.Bind<BuffIndex>("Champions Ring Config.RadarWard", "Banner Buff Type", BuffIndex.Warbanner, "If you want to change the buff of safe zones");
        public static ConfigEntry<string> scannerBuffTeam1 = CustomConfigFile.Bind<string>("Champions Ring Config.RadarWard", "Banner Buff Team", "Player", "If you want to change the team of safe zones");

        /// <summary>
        /// Enables the RespawnExtraLife hook branch that revives a player holding TitanGoldDuringTP
        /// into a temporary boosted state.
        /// </summary>
        public static ConfigEntry<bool> useHalcyon1 = CustomConfigFile.Bind<bool>("Champions Ring Config.Halcyon", "Enable", true, "Enable respawning in rage mode with Halcyon Seed");
        /// <summary>
        /// These three counts are given on that revival and taken away again by the exit cleanup,
        /// the unhalcyon command and the Newt spawn hook. They must stay unchanged during a run so
        /// the removal matches the grant.
        /// </summary>
        public static ConfigEntry<int> seedHealthDecay1 = CustomConfigFile.Bind<int>("Champions Ring Config.Halcyon", "Halcyon: Health Decay", 10, "How many health decay to recieve while in Rage Mode");
        public static ConfigEntry<int> seedFocusCrystal1 = CustomConfigFile.Bind<int>("Champions Ring Config.Halcyon", "Halcyon: Focus Crystal", 100, "How many focus crystal to recieve while in Rage Mode");
        public static ConfigEntry<int> seedMonsterTooth1 = CustomConfigFile.Bind<int>("Champions Ring Config.Halcyon", "Halcyon: Monster Tooth", 50, "How many monster tooth to recieve while in Rage Mode");

        /// <summary>
        /// Compared with bazaarVisitNumber when an arena exit begins. While fewer visits have
        /// happened the exit leads to the bazaar, and after that it leads to the moon.
        /// </summary>
        public static ConfigEntry<int> bazaarVisitTotal1 = CustomConfigFile.Bind<int>("Champions Ring Config.Bazaar", "Bazaar Visits", 4, "How many bazaars to visit before boss");
        /// <summary>
        /// Added once, at run start, to the first bazaar's equipment barrel count, which is two per
        /// player.
        /// </summary>
        public static ConfigEntry<int> bonusEquipment1 = CustomConfigFile.Bind<int>("Champions Ring Config.Bazaar", "Bonus Equipment", 2, "How many extra equipment barrels to spawn in the first bazaar");
        /// <summary>
        /// Passed as the count in a give_item TonicAffliction console command for each index in the
        /// Newt spawn hook, so the default sends a negative count.
        /// </summary>
        public static ConfigEntry<int> removeTonic1 = CustomConfigFile.Bind<int>("Champions Ring Config.Bazaar", "Remove Affliction", -1, "How many Tonic Afflictions to remove in the bazaar");
        /// <summary>
        /// Spliced verbatim after "give_item " in a console command, so the text must be an item
        /// name and an amount separated by a space, as in the default.
        /// </summary>
        public static ConfigEntry<string> newtGift11 = CustomConfigFile.Bind<string>("Champions Ring Config.Bazaar", "Newt Gift 1", "Infusion 5", "Item and amount recieved in bazaar, note that these are given through console command");
        public static ConfigEntry<string> newtGift21 = CustomConfigFile.Bind<string>("Champions Ring Config.Bazaar", "Newt Gift 2", "None 0", "Item and amount recieved in bazaar");
        public static ConfigEntry<string> newtGift31 = CustomConfigFile.Bind<string>("Champions Ring Config.Bazaar", "Newt Gift 3", "None 0", "Item and amount recieved in bazaar");

        /// <summary>
        /// Scrapper settings. The first controls spawning scrappers at the Newt. The rest decide
        /// which items the PickupPickerController hook offers to scrap.
        /// </summary>
        public static ConfigEntry<bool> scrapper1 = CustomConfigFile.Bind<bool>("Champions Ring Config.Scrapper", "Scrapper", true, "Spawn scrapper in bazaar");
        public static ConfigEntry<bool> scrapAny1 = CustomConfigFile.Bind<bool>("Champions Ring Config.Scrapper", "Scrap Any", false, "Fully enable scrapper");
        public static ConfigEntry<bool> scrapReds1 = CustomConfigFile.Bind<bool>("Champions Ring Config.Scrapper", "Scrap Reds", true, "Allow scrapping reds");
        public static ConfigEntry<bool> scrapLunars1 = CustomConfigFile.Bind<bool>("Champions Ring Config.Scrapper", "Scrap Blues", true, "Allow trashing lunars");
        public static ConfigEntry<bool> scrapPSG1 = CustomConfigFile.Bind<bool>("Champions Ring Config.Scrapper", "Scrap PSG", false, "Allow scrapping Personal Shield Generators");

        /// <summary>
        /// When on, wild printers are spawned at the Newt, and again on the first Focus Convergence
        /// terminal of a bazaar. Their cost type and amount are written onto the spawn card's
        /// prefab.
        /// </summary>
        public static ConfigEntry<bool> yellowPrinters1 = CustomConfigFile.Bind<bool>("Champions Ring Config.YellowPrinters", "Yellow Printers", false, "Spawn Yellow printers in bazaar");
        public static ConfigEntry<CostTypeIndex> yellowCost1 = CustomConfigFile.Bind<CostTypeIndex>("Champions Ring Config.YellowPrinters", "Yellow Printers Cost Type", CostTypeIndex.GreenItem, "What type of item printers take");
        public static ConfigEntry<int> yellowCostNum1 = CustomConfigFile.Bind<int>("Champions Ring Config.YellowPrinters", "Yellow Printer Cost", 3, "How many of that item it takes");

        /// <summary>
        /// Cost applied to lunar shop terminals whose item is in championTierItems, replacing the
        /// free price every two-coin terminal gets first.
        /// </summary>
        public static ConfigEntry<CostTypeIndex> blueCost1 = CustomConfigFile.Bind<CostTypeIndex>("Champions Ring Config.Bazaar", "Champion Tier Cost Type", CostTypeIndex.RedItem, "What type of item Champion Tiers cost");
        public static ConfigEntry<int> blueCostNum1 = CustomConfigFile.Bind<int>("Champions Ring Config.Bazaar", "Champion Tier Cost", 3, "How many of that item it takes");

        /// <summary>
        /// spawnEquipment controls the barrel grid at the Newt and the extra barrels from Beads.
        /// spawnPrinters controls the printer rows, and focusPrinters controls what Focus
        /// Convergence terminals do.
        /// </summary>
        public static ConfigEntry<bool> spawnEquipment1 = CustomConfigFile.Bind<bool>("Champions Ring Config.Bazaar", "Spawn Equipment", true, "Automate spawning equipment barrels, and money");
        public static ConfigEntry<bool> spawnPrinters1 = CustomConfigFile.Bind<bool>("Champions Ring Config.Bazaar", "Spawn Printers", true, "Automate spawning printers");
        public static ConfigEntry<bool> focusPrinters1 = CustomConfigFile.Bind<bool>("Champions Ring Config.Bazaar", "Focus Bazaar", true, "Automate Focused Convergence");

        /// <summary>
        /// Compared with ArenaMissionController.currentRound after each round begins. Rounds before
        /// this value never give enemies a champion item.
        /// </summary>
        public static ConfigEntry<int> addChampionItem = CustomConfigFile.Bind<int>("Champions Ring Config.MissionController", "Add Champion Tier at round", 9, "The first round the enemies can recieve a champion tier item set to 10+ to disable");
        /// <summary>
        /// The hook draws a float in [0, X) and succeeds below 1, so the chance is 1/X for X of at
        /// least 1. The default 5 gives 20% per eligible round.
        /// </summary>
        public static ConfigEntry<float> addChampionChance = CustomConfigFile.Bind<float>("Champions Ring Config.MissionController", "Add Champion Tier chance", 5f, "Chance for enemies to recieve an additional champion tier item. 1 divided by X");
        /// <summary>
        /// Both multipliers are applied to each ArenaMissionController in its Awake hook. 0.5 on
        /// the tick frequency halves how often degeneration ticks.
        /// </summary>
        public static ConfigEntry<float> degenFrequency = CustomConfigFile.Bind<float>("Champions Ring Config.MissionController", "Degen Tick Rate Multiplier", 0.5f, "How often the void hits the player for damage. Damage percent per secong auto-scales with this.");
        public static ConfigEntry<float> degenPercent = CustomConfigFile.Bind<float>("Champions Ring Config.MissionController", "Degeneration Percent  Multiplier", 1f, "How much health is degenerated over a fixed amount of time.");

        public static ConfigEntry<bool> eventEnable = CustomConfigFile.Bind<bool>("Champions Ring Config.Events", "Enable Events", true, "TESTING - Enable the event system");
        /// <summary>
        /// Copied into eventChance at class load. The copy is not read in this file.
        /// </summary>
        public static ConfigEntry<int> eventChance1 = CustomConfigFile.Bind<int>("Champions Ring Config.Events", "Event Chance", 75, "Likeliness of an event accoring. Generates a random number between 0 and this, then checks if it's less than the bazaar number");
        public static ConfigEntry<bool> eventEarly1 = CustomConfigFile.Bind<bool>("Champions Ring Config.Events", "Disable Early Events", false, "Stops events in the first void field");

        public static ConfigEntry<bool> eventMeteor1 = CustomConfigFile.Bind<bool>("Champions Ring Config.Events", "Meteor Drone", true, "Enable Meteor Event");
        public static ConfigEntry<bool> eventTime1 = CustomConfigFile.Bind<bool>("Champions Ring Config.Events", "Time Distort", true, "Enable Time Distort Event");
        #endregion
        #region Variables
        public static List<EventIndex> possibleEvents = new List<EventIndex>(10);
        public static EventIndex currentEvent = EventIndex.None;
        public static bool forceEvent = false;
        public bool earlyEvents = eventEarly1.Value;

        public static int eventChance = ChampionsRingCore.eventChance1.Value;

        /// <summary>
        /// One-shot handoff between the two PickupPickerController hooks. The option builder saves
        /// its list here and raises the flag just before calling SetOptionsServer, and the
        /// SetOptionsServer hook sends the saved list and lowers the flag.
        /// </summary>
        public static bool perserve = false;
        public static List<PickupPickerController.Option> perservedList;
        /// <summary>
        /// Raised when a player picks up a Gouge and the team is given one each. The bazaar Update
        /// hook lowers it after it has evened out counts once.
        /// </summary>
        public static bool gouged = false;
        /// <summary>
        /// These copies are taken once, when the static fields are initialized. Code that reads
        /// them does not see later changes to the ConfigEntry values.
        /// </summary>
        public static int gestureCount = ChampionsRingCore.gestureCount1.Value;
        public static int bannerTime = ChampionsRingCore.bannerTime1.Value;
        public static BuffIndex scannerBuffType = ChampionsRingCore.scannerBuffType1.Value;
        public static string scannerBuffTeam = ChampionsRingCore.scannerBuffTeam1.Value;
        public static string newtGift1 = ChampionsRingCore.newtGift11.Value;
        public static string newtGift2 = ChampionsRingCore.newtGift21.Value;
        public static string newtGift3 = ChampionsRingCore.newtGift31.Value;
        public static int seedHealthDecay = ChampionsRingCore.seedHealthDecay1.Value;
        public static int seedFocusCrystal = ChampionsRingCore.seedFocusCrystal1.Value;
        public static int seedMonsterTooth = ChampionsRingCore.seedMonsterTooth1.Value;
        public static int bazaarVisitTotal = ChampionsRingCore.bazaarVisitTotal1.Value;
        public static bool scrapAny = ChampionsRingCore.scrapAny1.Value;
        public static bool scrapReds = ChampionsRingCore.scrapReds1.Value;
        public static bool scrapLunars = ChampionsRingCore.scrapLunars1.Value;
        public static bool scrapPSG = ChampionsRingCore.scrapPSG1.Value;
        public static int bonusEquipment = ChampionsRingCore.bonusEquipment1.Value;
        public static int removeTonic = ChampionsRingCore.removeTonic1.Value;
        public static bool scrapper = ChampionsRingCore.scrapper1.Value;
        public static bool yellowPrinters = ChampionsRingCore.yellowPrinters1.Value;
        public static CostTypeIndex yellowCost = ChampionsRingCore.yellowCost1.Value;
        public static int yellowCostNum = ChampionsRingCore.yellowCostNum1.Value;
        public static CostTypeIndex blueCost = ChampionsRingCore.blueCost1.Value;
        public static int blueCostNum = ChampionsRingCore.blueCostNum1.Value;
        public static bool focusPrinters = ChampionsRingCore.focusPrinters1.Value;
        public static bool spawnPrinters = ChampionsRingCore.spawnPrinters1.Value;
        public static bool spawnEquipment = ChampionsRingCore.spawnEquipment1.Value;
        /// <summary>
        /// Per-player tables indexed by position in PlayerCharacterMasterController.instances, with
        /// a fixed 16 slots. All four arrays are reallocated on each server run start.
        /// </summary>
        public static int[] seedCount = new int[16];
        /// <summary>
        /// Last seen count of item 127 per slot, compared only while inside the bazaar.
        /// BazaarController.Start zeroes it.
        /// </summary>
        public static int[] tomeCount = new int[16];
        /// <summary>
        /// Set by slay and cleared by unslay. Slots flagged here are skipped by the vent exit
        /// revive and by the barrel placement at vent start.
        /// </summary>
        public static bool[] slain = new bool[16];
        /// <summary>
        /// Toggled by the fuel array logic in the tick loop to choose between filling and clearing
        /// the inactive equipment slot.
        /// </summary>
        public static bool[] hasArray = new bool[16];
        public static bool useRadarWard = ChampionsRingCore.useRadarWard1.Value;
        public static bool useHalcyon = ChampionsRingCore.useHalcyon1.Value;

        public static int purityCap = ChampionsRingCore.purityCap1.Value;
        public static int stridesCap = ChampionsRingCore.stridesCap1.Value;
        public static int gougeCap = ChampionsRingCore.gougeCap1.Value;

        public static EventIndex eventIndex = EventIndex.None;
        /// <summary>
        /// Raised by one each time a vent ward becomes active, and reset on run start and on each
        /// ArenaMissionController enable. Its value picks the reward tier and the vent-9 boss.
        /// </summary>
        public static int cellVentsCompleted = 0;
        /// <summary>
        /// Raised by one at each bazaar start and read for stage routing, for the stopwatch and
        /// stages-cleared values, and for the boss prefab name.
        /// </summary>
        public static int bazaarVisitNumber = 0;
        /// <summary>
        /// Set by the BazaarController Start hook and cleared by its OnDestroy hook. Many hooks
        /// switch behavior on it.
        /// </summary>
        public static bool inBazaar = false;
        /// <summary>
        /// Number of equipment barrels the next Newt spawn lays out. Focus and Beads terminals
        /// raise it by the player count, and the Newt spawn resets it to two per player.
        /// </summary>
        public static int equipmentCount = 0;
        /// <summary>
        /// Makes the Focus Convergence printers spawn once per bazaar. It is cleared when the
        /// bazaar controller is destroyed.
        /// </summary>
        public static bool isFocused = false;

        public static bool useShareSuite = ChampionsRingCore.useShareSuite1.Value;
        public static int whiteDrops = ChampionsRingCore.whiteDrops1.Value;
        public static int greenDrops = ChampionsRingCore.greenDrops1.Value;
        public static int redDrops = ChampionsRingCore.redDrops1.Value;
        public static int keysToDrops = ChampionsRingCore.keysToDrops1.Value;
        public static int aprToDrops = ChampionsRingCore.aprToDrops1.Value;
        public static int tomeChests = ChampionsRingCore.tomeChests1.Value;
        public static bool useFuelArray = ChampionsRingCore.useFuelArray1.Value;
        public static bool useBoss = ChampionsRingCore.useBoss1.Value;
        public static bool useEvents = ChampionsRingCore.useEvents1.Value;
        /// <summary>
        /// Per-lunar caps used by the bazaar Update hook. Each starts at zero on run start and
        /// rises by one every time a two-coin shop terminal is set to that lunar, so a lunar never
        /// offered is trimmed to zero.
        /// </summary>
        public static int lunarMaxVisions = 0;
        public static int lunarMaxCrown = 0;
        public static int lunarMaxRachis = 0;
        public static int lunarMaxTrans = 0;
        public static int lunarMaxBloom = 0;

        /// <summary>
        /// Raised by the vent OnExit hook on the server and consumed by the next server
        /// Run.FixedUpdate, which does the post-vent player cleanup and then lowers it.
        /// </summary>
        public static bool exitTime = false;
        /// <summary>
        /// Countdown in Run fixed-update ticks. Run.Start sets it to 30, and on the tick where it
        /// reads 1 the next_stage bazaar command is sent. It then drops to 0 and stays idle.
        /// </summary>
        public static int stageChangeTimer = 0;
        #endregion

        /// <summary>
        /// With an argument, overwrites ShareSuite's void field loot credit. With none, only logs
        /// the current value. Unlike the other commands, it logs exceptions and does not rethrow
        /// them.
        /// </summary>
        [ConCommand(commandName = "set_rewards", flags = ConVarFlags.ExecuteOnServer, helpText = "Usage: set_rewards [Reward Count] - Set rewards for next cell vent. Note that the rewards are automatically set when a vent is started.")]
        static void SetRewards(ConCommandArgs args)
        {
            try {
                if(args.Count > 0) {
                    ShareSuite.ShareSuite.VoidFieldLootCredit.Value = args.GetArgInt(0);
                }
                Debug.Log(ShareSuite.ShareSuite.VoidFieldLootCredit.Value);
            } catch (Exception e) {
                Debug.LogError(e);
            }
        }
        /// <summary>
        /// Sets the visit counter, then recomputes stages cleared and the stopwatch from it. The
        /// commands are submitted as player 0, so at least one player controller must exist.
        /// </summary>
        [ConCommand(commandName = "bazaar_number", flags = ConVarFlags.ExecuteOnServer, helpText = "Usage: bazaar_number [Number] - Set the current bazaar number.")]
        static void SetBazaar(ConCommandArgs args)
        {
            try {
                if(args.Count > 0) {
                    bazaarVisitNumber = args.GetArgInt(0);
                }
                // Stages cleared is twice the visit number. For visit 3 this sends
                // "run_set_stages_cleared 6".
                Console.instance.SubmitCmd(PlayerCharacterMasterController.instances[0].networkUser, "run_set_stages_cleared " + (bazaarVisitNumber * 2).ToString());
                // Stopwatch seconds are (N - 1) * 900 + 300, so visit 3 gives 2100. The
                // BazaarController.Start hook uses the same formula when a bazaar begins.
                Run.instance.SetRunStopwatch((bazaarVisitNumber - 1) * 900 + 300);
                Debug.Log("ChampionsRingCore - Bazaar number is now " + bazaarVisitNumber.ToString());
            } catch (Exception e) {
                Debug.Log("ChampionsRingCore - Command error:");
                throw e;
            }
        }
        /// <summary>
        /// The index refers to PlayerCharacterMasterController.instances. Indices at or above the
        /// list count are only logged.
        /// </summary>
        [ConCommand(commandName = "unslay", flags = ConVarFlags.ExecuteOnServer, helpText = "Usage: unslay [PlayerCharacterMasterController #] - Respawns the player at their current position. Resets if slay was used on them.")]
        static void Unslay(ConCommandArgs args)
        {
            try {
                if(args.Count > 0) {
                    if(args.GetArgInt(0) < PlayerCharacterMasterController.instances.Count) {
                        // Clearing the flag first makes the next vent exit and vent start treat
                        // this player normally again.
                        ChampionsRingCore.slain[args.GetArgInt(0)] = false;

                        // Respawns at the living body's feet if there is a body, otherwise at the
                        // master's recorded death position.
                        PlayerCharacterMasterController.instances[args.GetArgInt(0)].master.Respawn(PlayerCharacterMasterController.instances[args.GetArgInt(0)].master.GetBody() ? PlayerCharacterMasterController.instances[args.GetArgInt(0)].master.GetBody().footPosition : PlayerCharacterMasterController.instances[args.GetArgInt(0)].master.deathFootPosition, new Quaternion(0, 0, 0, 0), true);

                        // GetBody here returns the body just created by Respawn, which is where
                        // the logged user name comes from.
                        Debug.Log("ChampionsRingCore - Unslayed player " + args.GetArgInt(0).ToString() + ": " + PlayerCharacterMasterController.instances[args.GetArgInt(0)].master.GetBody().GetUserName());
                    } else {
                        Debug.Log("ChampionsRingCore - " + args.GetArgInt(0).ToString() + " is not a valid player number.");
                    }
                }
            } catch (Exception e) {
                Debug.Log("ChampionsRingCore - Command error:");
                throw e;
            }
        }
        /// <summary>
        /// The slain flag is what keeps the player down: the vent exit revive and the vent start
        /// barrel loop both skip flagged slots.
        /// </summary>
        [ConCommand(commandName = "slay", flags = ConVarFlags.ExecuteOnServer, helpText = "Usage: slay [PlayerCharacterMasterController #] - Kills the player. They will not respawn until unslay is used on them.")]
        static void Slay(ConCommandArgs args)
        {
            try {
                if(args.Count > 0) {
                    ChampionsRingCore.slain[args.GetArgInt(0)] = true;
                    if(args.GetArgInt(0) < PlayerCharacterMasterController.instances.Count) {
                        if(PlayerCharacterMasterController.instances[args.GetArgInt(0)].master.GetBody() != null) {
                            // Suicide kills the current body. Nothing in this command stops later
                            // revives that do not check the flag.
                            PlayerCharacterMasterController.instances[args.GetArgInt(0)].master.GetBody().healthComponent.Suicide();
                            Debug.Log("ChampionsRingCaptainModule - Slayed player " + args.GetArgInt(0).ToString() + ": " + PlayerCharacterMasterController.instances[args.GetArgInt(0)].master.GetBody().GetUserName());
                        } else {
                            Debug.Log("ChampionsRingCaptainModule - Player does not have a body to slay");
                        }
                    } else {
                        Debug.Log("ChampionsRingCaptainModule - " + args.GetArgInt(0).ToString() + " is not a valid player number.");
                    }
                }
            } catch (Exception e) {
                Debug.Log("ChampionsRingCaptainModule - Command error:");
                throw e;
            }
        }
        /// <summary>
        /// Moves an active arena mission to vent N. It writes the controller's round counters
        /// through reflection, then replays each skipped round's additions and adds time for it.
        /// </summary>
        [ConCommand(commandName = "vent_number", flags = ConVarFlags.ExecuteOnServer, helpText = "Usage: vent_number [Number] - Set the current cell vent number. Best used after cell vent is active.")]
        static void SetVent(ConCommandArgs args)
        {
            try {
                if(args.Count > 0) {
                    if(ArenaMissionController.instance) {
                        // Both the property and its backing field are written, to N - 1 cleared
                        // rounds, and currentRound is set to N.
                        ArenaMissionController.instance.SetPropertyValue<int>("clearedRounds", args.GetArgInt(0) - 1);
                        ArenaMissionController.instance.SetFieldValue<int>("_clearedRounds", args.GetArgInt(0) - 1);
                        ArenaMissionController.instance.SetPropertyValue<int>("currentRound", args.GetArgInt(0));

                        float fTime = Run.instance.GetRunStopwatch();

                        // Only moves forward: if the vent count is already at or above N, no
                        // rounds are replayed and no time is added. Going from 0 to 3 replays a
                        // monster type, a Tier1 item type and another monster type, and adds 270
                        // seconds.
                        while(ChampionsRingCore.cellVentsCompleted < args.GetArgInt(0)) {
                            ChampionsRingCore.cellVentsCompleted++;

                            // Round-by-round table of what the controller is told to add. Odd
                            // rounds up to 7 add monster types, rounds 2 and 4 add Tier1, 6 and 8
                            // add Tier2, and 9 adds Tier3.
                            switch(ChampionsRingCore.cellVentsCompleted) {
                                case 1:
                                    ArenaMissionController.instance.InvokeMethod("AddMonsterType");
                                    break;
                                case 2:
                                    ArenaMissionController.instance.InvokeMethod("AddItemType", ItemTier.Tier1);
                                    break;
                                case 3:
                                    ArenaMissionController.instance.InvokeMethod("AddMonsterType");
                                    break;
                                case 4:
                                    ArenaMissionController.instance.InvokeMethod("AddItemType", ItemTier.Tier1);
                                    break;
                                case 5:
                                    ArenaMissionController.instance.InvokeMethod("AddMonsterType");
                                    break;
                                case 6:
                                    ArenaMissionController.instance.InvokeMethod("AddItemType", ItemTier.Tier2);
                                    break;
                                case 7:
                                    ArenaMissionController.instance.InvokeMethod("AddMonsterType");
                                    break;
                                case 8:
                                    ArenaMissionController.instance.InvokeMethod("AddItemType", ItemTier.Tier2);
                                    break;
                                case 9:
                                    ArenaMissionController.instance.InvokeMethod("AddItemType", ItemTier.Tier3);
                                    break;
                            }

                            // A fixed 90 seconds per replayed round, independent of the timeScale
                            // entry that the vent OnEnter hook uses.
                            fTime += 90f;
                        }

                        Console.instance.SubmitCmd(PlayerCharacterMasterController.instances[0].networkUser, "fixed_time " + fTime);

                        // Add drops.
                        if(ChampionsRingCore.useShareSuite) {
                            // Same three tiers as the vent OnEnter hook, but this path counts
                            // items with the team-wide helper and does not clamp to the white or
                            // green caps.
                            if(ChampionsRingCore.cellVentsCompleted < 5) {
                                ShareSuite.ShareSuite.VoidFieldLootCredit.Value = ChampionsRingCore.whiteDrops + Util.GetItemCountForTeam(TeamIndex.Player, ItemIndex.TreasureCache, false, false) / ChampionsRingCore.keysToDrops;
                            } else if(ChampionsRingCore.cellVentsCompleted >= 5 && ChampionsRingCore.cellVentsCompleted < 9) {
                                ShareSuite.ShareSuite.VoidFieldLootCredit.Value = ChampionsRingCore.greenDrops + Util.GetItemCountForTeam(TeamIndex.Player, ItemIndex.BossDamageBonus, false, false) / ChampionsRingCore.aprToDrops;
                            } else {
                                ShareSuite.ShareSuite.VoidFieldLootCredit.Value = ChampionsRingCore.redDrops;
                            }
                        }

                        Debug.Log("ChampionsRingCore - Vent number set to " + args.GetArgInt(0).ToString());
                        Debug.Log("ChampionsRingCore - Vent rewards set to " + ShareSuite.ShareSuite.VoidFieldLootCredit.Value.ToString());
                    }
                }
            } catch (Exception e) {
                Debug.Log("ChampionsRingCore - Command error:");
                throw e;
            }
        }
        /// <summary>
        /// Casts the argument straight to EventIndex. Any value other than -1 marks the event as
        /// forced, and -1 clears the forcing.
        /// </summary>
        [ConCommand(commandName = "force_event", flags = ConVarFlags.ExecuteOnServer, helpText = "Usage: force_event [Event Index] - Set the event for the next cell vent to use.")]
        static void ForceEvent(ConCommandArgs args)
        {
            try {
                if(args.Count > 0) {
                    ChampionsRingCore.currentEvent = (EventIndex)args.GetArgInt(0);
                    if(ChampionsRingCore.currentEvent != EventIndex.None) {
                        ChampionsRingCore.forceEvent = true;
                    } else {
                        ChampionsRingCore.forceEvent = false;
                    }
                }
                Debug.Log(ChampionsRingCore.currentEvent);
            } catch (Exception e) {
                Debug.Log("ChampionsRingCore - Command error:");
                throw e;
            }
        }
        /// <summary>
        /// Logs each player slot's connection, death state, an item credit figure, equipment and
        /// health. The index shown is the one slay and unslay expect.
        /// </summary>
        [ConCommand(commandName = "crlist", flags = ConVarFlags.ExecuteOnServer, helpText = "Usage: pos - Prints to console all player positions")]
        static void PlayerList(ConCommandArgs args)
        {
            try {
                Debug.Log("ChampionsRingCore - PlayerCMC list:");

                for(int i = 0; i < PlayerCharacterMasterController.instances.Count; i++) {
                    if(PlayerCharacterMasterController.instances[i].isConnected) {
                        Debug.Log("   (" + i + "): " + PlayerCharacterMasterController.instances[i].GetDisplayName() + " is connected.");
                    } else {
                        Debug.Log("   (" + i + "): " + PlayerCharacterMasterController.instances[i].GetDisplayName() + " is not connected.");
                    }
                    if(PlayerCharacterMasterController.instances[i].master) {
                        if(PlayerCharacterMasterController.instances[i].master.IsDeadAndOutOfLivesServer()) {
                            Debug.Log("        Has CharacterMaster: true - Is True Dead: true");
                        } else {
                            Debug.Log("        Has CharacterMaster: true - Is True Dead: false");
                        }
                        if(PlayerCharacterMasterController.instances[i].master.inventory) {
                            // The credit weights Tier1 by 1, Tier2 by 3, Tier3 by 15 and each
                            // champion-list copy by 45. 4 whites, 2 greens, 1 red and 1 champion
                            // item give 4 + 6 + 15 + 45 = 70. An item that is both Tier3 and on
                            // the list counts under both terms.
                            int itemCredit = PlayerCharacterMasterController.instances[i].master.inventory.GetTotalItemCountOfTier(ItemTier.Tier1);
                            itemCredit += PlayerCharacterMasterController.instances[i].master.inventory.GetTotalItemCountOfTier(ItemTier.Tier2) * 3;
                            itemCredit += PlayerCharacterMasterController.instances[i].master.inventory.GetTotalItemCountOfTier(ItemTier.Tier3) * 15;
                            for(int j = 0; j < championTierItems.Length; j++) {
                                itemCredit += PlayerCharacterMasterController.instances[i].master.inventory.GetItemCount(championTierItems[j]) * 45;
                            }

                            Debug.Log("            Has Inventory: true - Item Credit: " + itemCredit + " - Equipments: " + PlayerCharacterMasterController.instances[i].master.inventory.currentEquipmentIndex + " and " + PlayerCharacterMasterController.instances[i].master.inventory.alternateEquipmentIndex);
                        } else {
                            Debug.Log("            Has Inventory: false");
                        }
                        if(PlayerCharacterMasterController.instances[i].master.hasBody) {
                            Debug.Log("            Has Body: true - Token Name: " + PlayerCharacterMasterController.instances[i].master.GetBody().baseNameToken);
                            if(PlayerCharacterMasterController.instances[i].master.GetBody().healthComponent) {
                                Debug.Log("                    Has HealthComponent: true - Health: " + PlayerCharacterMasterController.instances[i].master.GetBody().healthComponent.combinedHealth + "/" + PlayerCharacterMasterController.instances[i].master.GetBody().healthComponent.fullCombinedHealth);
                            } else {
                                Debug.Log("                    Has HealthComponent: false");
                            }
                        } else {
                            Debug.Log("            Has Body: false");
                        }
                    } else {
                        Debug.Log("        Has CharacterMaster: false");
                    }
                }
            } catch (Exception e) {
                Debug.Log("ChampionsRingCore - Command error:");
                throw e;
            }
        }
        [ConCommand(commandName = "pos", flags = ConVarFlags.ExecuteOnServer, helpText = "Usage: pos - Prints to console all player positions")]
        static void PlayerPos(ConCommandArgs args)
        {
            try {
                for(int i = 0; i < PlayerCharacterMasterController.instances.Count; i++) {
                    Debug.Log("isConnected of player " + i + " is " + PlayerCharacterMasterController.instances[i].isConnected);
                    if(PlayerCharacterMasterController.instances[i].master.hasBody) {
                        Debug.Log(PlayerCharacterMasterController.instances[i].master.GetBody().transform.position);
                    }
                }
            } catch (Exception e) {
                Debug.Log("ChampionsRingCore - Command error:");
                throw e;
            }
        }
        /// <summary>
        /// Loads the arena mission controller prefab, places a copy at the world origin and spawns
        /// it on the network so clients receive it.
        /// </summary>
        [ConCommand(commandName = "AMC", flags = ConVarFlags.ExecuteOnServer, helpText = "Usage: AMC - (TESTING!: NOT FOR USE IN NORMAL GAMES)")]
        static void CreateAMC(ConCommandArgs args)
        {
            GameObject missionControllerPrefab = Resources.Load<GameObject>("prefabs/networkedobjects/missioncontroller/ArenaMissionController");
            GameObject missionController = GameObject.Instantiate(missionControllerPrefab);
            missionController.transform.position = new Vector3(0, 0, 0);
            NetworkServer.Spawn(missionController);
            Debug.Log("Spawned AMC succesfully!");
        }
        /// <summary>
        /// Strips the boosted revival bundle from every player holding both HealthDecay and item
        /// 99, the pair the RespawnExtraLife hook hands out. The removed amounts mirror what that
        /// hook gives.
        /// </summary>
        [ConCommand(commandName = "unhalcyon", flags = ConVarFlags.ExecuteOnServer, helpText = "Usage: unhalcyon - Removes halcyon effect from all players")]
        static void unHalcyon(ConCommandArgs args)
        {
            Debug.Log("ChampionsRingCore - Removing Halcyon effect.");
            for(int i = 0; i < PlayerCharacterMasterController.instances.Count; i++) {
                if(PlayerCharacterMasterController.instances[i].master && PlayerCharacterMasterController.instances[i].master.inventory) if(PlayerCharacterMasterController.instances[i].master.inventory.GetItemCount(ItemIndex.HealthDecay) > 0 && PlayerCharacterMasterController.instances[i].master.inventory.GetItemCount((ItemIndex)99) > 0) {
                        PlayerCharacterMasterController.instances[i].master.inventory.RemoveItem(ItemIndex.Tooth, seedMonsterTooth);
                        PlayerCharacterMasterController.instances[i].master.inventory.RemoveItem(ItemIndex.NearbyDamageBonus, seedFocusCrystal);

                        PlayerCharacterMasterController.instances[i].master.inventory.RemoveItem(ItemIndex.HealthDecay, seedHealthDecay);
                        PlayerCharacterMasterController.instances[i].master.inventory.RemoveItem((ItemIndex)99, 1);
                        PlayerCharacterMasterController.instances[i].master.inventory.RemoveItem((ItemIndex)100, 9);
                        Debug.Log("ChampionsRingCore - Player " + i + ": removed halcyon effect");
                    }
            }
        }
        public void Awake()
        {
            #region Set Commands
            // Registers every ConCommand-attributed static method of this assembly once the game
            // console exists.
            CommandHelper.AddToConsoleWhenReady();
            #endregion
            #region Run Events
            // Server-side per-tick driver. It runs the first-stage countdown and the deferred vent
            // exit cleanup, then walks every player slot for the gesture, seed, tome and fuel
            // array rules. Vanilla FixedUpdate runs first on all peers.
            On.RoR2.Run.FixedUpdate += (orig, self) => 
            {
                orig(self);

                // Run this on server side only
                if(!NetworkServer.active) {
                    return;
                }
                // Only counts while nonzero. From 30, the bazaar command goes out on the 30th
                // server tick and the timer then rests at 0.
                if (stageChangeTimer != 0) {
                    if (stageChangeTimer==1) {
                        Console.instance.SubmitCmd(PlayerCharacterMasterController.instances[0].networkUser, "next_stage bazaar");
                    }
                    stageChangeTimer--;
                }

                // Deferred work from the vent OnExit hook. If any step throws, the flag is not
                // cleared, so the whole block runs again on the next tick.
                if (ChampionsRingCore.exitTime) {
                    Debug.Log("ChampionsRingCore - Excecuting OnExit() code");
                    try {
                        for (int i = 0; i < PlayerCharacterMasterController.instances.Count; i++) {
                            if (PlayerCharacterMasterController.instances[i].isConnected && PlayerCharacterMasterController.instances[i].master && PlayerCharacterMasterController.instances[i].master.inventory) {
                                // Slain players are left exactly as they are, dead or alive.
                                if (!ChampionsRingCore.slain[i]) {
                                    // A player who is out of lives and not in the HealthDecay
                                    // state is revived through RespawnExtraLife, which is itself
                                    // hooked below. One ExtraLifeConsumed is then taken away.
                                    if (PlayerCharacterMasterController.instances[i].master.IsDeadAndOutOfLivesServer() && !(PlayerCharacterMasterController.instances[i].master.inventory.GetItemCount(ItemIndex.HealthDecay) > 0)) {
                                        PlayerCharacterMasterController.instances[i].master.RespawnExtraLife();
                                        PlayerCharacterMasterController.instances[i].master.inventory.RemoveItem(ItemIndex.ExtraLifeConsumed, 1);
                                        Debug.Log("ChampionsRingCore - Player " + i + ": respawned");
                                    }
                                    if(PlayerCharacterMasterController.instances[i].master.GetBody() != null) {
                                        Debug.Log("ChampionsRingCore - Player " + i + " is connected. Updating post-vent status.");
                                        // Every non-Captain body loses all CaptainDefenseMatrix
                                        // after each vent.
                                        if(PlayerCharacterMasterController.instances[i].master.GetBody().baseNameToken != "CAPTAIN_BODY_NAME") {
                                            PlayerCharacterMasterController.instances[i].master.inventory.RemoveItem(ItemIndex.CaptainDefenseMatrix, PlayerCharacterMasterController.instances[i].master.inventory.GetItemCount(ItemIndex.CaptainDefenseMatrix));
                                        }
                                    }
                                    // Turns one consumed extra life back into a usable one per
                                    // vent exit. With nerfDios on, this is skipped for players who
                                    // are dead and out of lives. Three consumed become one usable
                                    // and two consumed after one exit.
                                    if (PlayerCharacterMasterController.instances[i].master.inventory.GetItemCount(ItemIndex.ExtraLifeConsumed) > 0 && (!ChampionsRingCore.nerfDios.Value || !PlayerCharacterMasterController.instances[i].master.IsDeadAndOutOfLivesServer())) {
                                        PlayerCharacterMasterController.instances[i].master.inventory.GiveItem(ItemIndex.ExtraLife, 1);
                                        PlayerCharacterMasterController.instances[i].master.inventory.RemoveItem(ItemIndex.ExtraLifeConsumed, 1);
                                        Debug.Log("ChampionsRingCore - Player " + i + ": extra lives restocked");
                                    }
                                    // Ends the boosted revival state at the end of the vent,
                                    // removing the same bundle the RespawnExtraLife hook granted.
                                    if (PlayerCharacterMasterController.instances[i].master.inventory.GetItemCount(ItemIndex.HealthDecay) > 0 && PlayerCharacterMasterController.instances[i].master.inventory.GetItemCount((ItemIndex)99) > 0) {
                                        PlayerCharacterMasterController.instances[i].master.inventory.RemoveItem(ItemIndex.Tooth, seedMonsterTooth);
                                        PlayerCharacterMasterController.instances[i].master.inventory.RemoveItem(ItemIndex.NearbyDamageBonus, seedFocusCrystal);

                                        PlayerCharacterMasterController.instances[i].master.inventory.RemoveItem(ItemIndex.HealthDecay, seedHealthDecay);
                                        PlayerCharacterMasterController.instances[i].master.inventory.RemoveItem((ItemIndex)99, 1);
                                        PlayerCharacterMasterController.instances[i].master.inventory.RemoveItem((ItemIndex)100, 9);
                                        Debug.Log("ChampionsRingCore - Player " + i + ": removed halcyon effect");
                                    }

                                    Debug.Log("ChampionsRingCore - Player " + i + " updated successfully!");
                                }
                            }
                        }

                        ChampionsRingCore.exitTime = false;
                    } catch(Exception e) {
                        Debug.Log("Champions Ring Core - Error in cell vent exit code");
                        throw e;
                    }
                }

                for (int i = 0; i < PlayerCharacterMasterController.instances.Count; i++) {
                    if (PlayerCharacterMasterController.instances[i].isConnected && PlayerCharacterMasterController.instances[i].master && PlayerCharacterMasterController.instances[i].master.GetBody()!=null && PlayerCharacterMasterController.instances[i].master.inventory) {
                        // Takes the Recycle grant back when the holder has item 12 and
                        // EquipmentMagazine and either no longer holds Recycle or is inside the
                        // bazaar. It removes gestureCount of each and deducts that many charges
                        // from both equipment slots.
                        if (PlayerCharacterMasterController.instances[i].master.inventory.GetItemCount((ItemIndex)12)>0 && (PlayerCharacterMasterController.instances[i].master.inventory.GetEquipmentIndex()!=EquipmentIndex.Recycle || ChampionsRingCore.inBazaar) && PlayerCharacterMasterController.instances[i].master.inventory.GetItemCount(ItemIndex.EquipmentMagazine)>0) {
                            PlayerCharacterMasterController.instances[i].master.inventory.RemoveItem(ItemIndex.EquipmentMagazine, ChampionsRingCore.gestureCount);
                            PlayerCharacterMasterController.instances[i].master.inventory.RemoveItem((ItemIndex)12, ChampionsRingCore.gestureCount);
                            PlayerCharacterMasterController.instances[i].master.inventory.DeductEquipmentCharges(0, ChampionsRingCore.gestureCount);
                            PlayerCharacterMasterController.instances[i].master.inventory.DeductEquipmentCharges(1, ChampionsRingCore.gestureCount);
                        }

                        // Outside the bazaar, any rise in TitanGoldDuringTP since the last look
                        // grants one ExtraLife, one per detected change, so going from 0 to 2 in
                        // one tick still gives one. Decreases only update the stored count.
                        if (PlayerCharacterMasterController.instances[i].master.inventory.GetItemCount(ItemIndex.TitanGoldDuringTP)!=ChampionsRingCore.seedCount[i] && !inBazaar) {
                            if (ChampionsRingCore.seedCount[i] < PlayerCharacterMasterController.instances[i].master.inventory.GetItemCount(ItemIndex.TitanGoldDuringTP)) {
                                if (PlayerCharacterMasterController.instances[i].master.inventory.GetItemCount(ItemIndex.TitanGoldDuringTP) > 0) {
                                    PlayerCharacterMasterController.instances[i].master.inventory.GiveItem(ItemIndex.ExtraLife, 1);
                                }
                            }
                            ChampionsRingCore.seedCount[i] = PlayerCharacterMasterController.instances[i].master.inventory.GetItemCount(ItemIndex.TitanGoldDuringTP);
                        }
                        // Inside the bazaar, a rise of item 127 to exactly 1 spawns free chests,
                        // and a rise beyond 1 gives three of item 118. The stored count is zeroed
                        // on each bazaar start.
                        if (inBazaar) {
                            if (PlayerCharacterMasterController.instances[i].master.inventory.GetItemCount((ItemIndex)127) != ChampionsRingCore.tomeCount[i]) {
                                if (ChampionsRingCore.tomeCount[i] < PlayerCharacterMasterController.instances[i].master.inventory.GetItemCount((ItemIndex)127)) {
                                    if (PlayerCharacterMasterController.instances[i].master.inventory.GetItemCount((ItemIndex)127) == 1) {
                                        DirectorPlacementRule placementRule = new DirectorPlacementRule {
                                            placementMode = DirectorPlacementRule.PlacementMode.Direct,
                                            position = new Vector3(0f, 0f, 0f),
                                        };
                                        SpawnCard chestSpawner = Resources.Load<SpawnCard>("SpawnCards/InteractableSpawnCard/iscChest1");
                                        // The zero cost is written onto the card's prefab before
                                        // the loop, so every chest spawned below is free.
                                        chestSpawner.prefab.GetComponent<PurchaseInteraction>().cost = 0;
                                        for (int j = 0; j < tomeChests; j++) {
                                            if (inBazaar) {
                                                // The chests sit on a ring of radius 3 around a
                                                // fixed bazaar point, half a unit lower. The angle
                                                // steps by one radian per chest: the first at (+3,
                                                // 0), the second near (1.62, 2.52). Ten chests go
                                                // past a full turn, so later ones land near earlier
                                                // ones.
                                                chestSpawner.DoSpawn(new Vector3(-139.4f, -24.6f, -19.3f) + new Vector3(Mathf.Cos(j) * 3, -0.5f, Mathf.Sin(j) * 3), Quaternion.Euler(new Vector3(0f, 0f, 0f)), new DirectorSpawnRequest(chestSpawner, placementRule, new Xoroshiro128Plus(0uL)));
                                            } else {
                                                chestSpawner.DoSpawn(PlayerCharacterMasterController.instances[i].master.GetBodyObject().transform.position + new Vector3(Mathf.Cos(j) * 3, -0.5f, Mathf.Sin(j) * 3), Quaternion.Euler(new Vector3(0f, 0f, 0f)), new DirectorSpawnRequest(chestSpawner, placementRule, new Xoroshiro128Plus(0uL)));
                                            }
                                        }
                                    } else if (PlayerCharacterMasterController.instances[i].master.inventory.GetItemCount((ItemIndex)127) > 1) {
                                        PlayerCharacterMasterController.instances[i].master.inventory.GiveItem((ItemIndex)118, 3);
                                    }
                                }
                                ChampionsRingCore.tomeCount[i] = PlayerCharacterMasterController.instances[i].master.inventory.GetItemCount((ItemIndex)127);
                            }
                        }
                        // Acts only while exactly one of the two equipment slots holds the
                        // battery. When hasArray is false, whatever is in the inactive slot is
                        // dropped as a pickup and replaced by the battery. When it is true, the
                        // inactive slot is emptied. Once both slots hold the battery the check
                        // fails and nothing changes.
                        if (ChampionsRingCore.useFuelArray) {
                            if ((PlayerCharacterMasterController.instances[i].master.inventory.currentEquipmentIndex == EquipmentIndex.QuestVolatileBattery || PlayerCharacterMasterController.instances[i].master.inventory.alternateEquipmentIndex == EquipmentIndex.QuestVolatileBattery) && PlayerCharacterMasterController.instances[i].master.inventory.currentEquipmentIndex != PlayerCharacterMasterController.instances[i].master.inventory.alternateEquipmentIndex) {
                                if (ChampionsRingCore.hasArray[i]) {
                                    ChampionsRingCore.hasArray[i] = false;
                                    // Switching the active slot is how the inactive slot is
                                    // edited: SetEquipmentIndex writes whichever slot is active,
                                    // and the original slot is made active again afterward.
                                    if (PlayerCharacterMasterController.instances[i].master.inventory.activeEquipmentSlot == 0) {
                                        PlayerCharacterMasterController.instances[i].master.inventory.SetActiveEquipmentSlot(1);
                                        PlayerCharacterMasterController.instances[i].master.inventory.SetEquipmentIndex(EquipmentIndex.None);
                                        PlayerCharacterMasterController.instances[i].master.inventory.SetActiveEquipmentSlot(0);
                                    }
                                    else {
                                        PlayerCharacterMasterController.instances[i].master.inventory.SetActiveEquipmentSlot(0);
                                        PlayerCharacterMasterController.instances[i].master.inventory.SetEquipmentIndex(EquipmentIndex.None);
                                        PlayerCharacterMasterController.instances[i].master.inventory.SetActiveEquipmentSlot(1); 
                                    }
                                }
                                else {
                                    ChampionsRingCore.hasArray[i] = true;
                                    if (PlayerCharacterMasterController.instances[i].master.inventory.activeEquipmentSlot == 0) {
                                        PlayerCharacterMasterController.instances[i].master.inventory.SetActiveEquipmentSlot(1);
                                        if (PlayerCharacterMasterController.instances[i].master.inventory.currentEquipmentIndex != EquipmentIndex.None) {
                                            PickupDropletController.CreatePickupDroplet(new PickupIndex(PlayerCharacterMasterController.instances[i].master.inventory.currentEquipmentIndex), PlayerCharacterMasterController.instances[i].master.GetBody().transform.position, Vector3.up * 10f);
                                        }
                                        PlayerCharacterMasterController.instances[i].master.inventory.SetEquipmentIndex(EquipmentIndex.QuestVolatileBattery);
                                        PlayerCharacterMasterController.instances[i].master.inventory.SetActiveEquipmentSlot(0);
                                    } else {
                                        PlayerCharacterMasterController.instances[i].master.inventory.SetActiveEquipmentSlot(0);
                                        if (PlayerCharacterMasterController.instances[i].master.inventory.currentEquipmentIndex != EquipmentIndex.None) {
                                            PickupDropletController.CreatePickupDroplet(new PickupIndex(PlayerCharacterMasterController.instances[i].master.inventory.currentEquipmentIndex), PlayerCharacterMasterController.instances[i].master.GetBody().transform.position, Vector3.up * 10f);
                                        }
                                        PlayerCharacterMasterController.instances[i].master.inventory.SetEquipmentIndex(EquipmentIndex.QuestVolatileBattery);
                                        PlayerCharacterMasterController.instances[i].master.inventory.SetActiveEquipmentSlot(1);
                                    }
                                }   
                            }
                        }
                    }
                }
            };

            // Clients only run vanilla Start. On the server, the per-slot arrays are reallocated
            // and the first-stage countdown armed before the champion lists are parsed and vanilla
            // Start runs.
            On.RoR2.Run.Start += (orig, self) => {
                if (!NetworkServer.active) { orig(self); return; }
                ChampionsRingCore.slain = new bool[16];
                ChampionsRingCore.seedCount = new int[16];
                ChampionsRingCore.tomeCount = new int[16];
                ChampionsRingCore.hasArray = new bool[16];

                ChampionsRingCore.stageChangeTimer = 30;

                #region Item Lists
                Debug.Log("Champions Ring Core - Parsing Chapion Tier items from config...");

                // For each ';' except a final character, the inner loop finds the next ';' and
                // parses the text between them. ";86;5;" yields 86 (from 0 to 3), then 5 (from 3
                // to 5). The last ';' starts no search. An empty segment such as ";;" or a
                // non-number makes Int32.Parse throw, which ends the hook before vanilla Start
                // runs.
                int count = 0;
                string parse = championTiers.Value;
                for (int i = 0; i < (parse.Length - 1); i++) {
                    if (parse.Substring(i, 1) == ";") {
                        for (int j = i + 1; j < parse.Length; j++) {
                            if (parse.Substring(j, 1) == ";") {
                                Debug.Log("Parsing Item ID - " + parse.Substring(i + 1, j - i - 1));
                                Debug.Log("Parsed ID as ItemIndex - " + (ItemIndex)Int32.Parse(parse.Substring(i + 1, j - i - 1)));
                                championTierItems[count] = (ItemIndex)Int32.Parse(parse.Substring(i + 1, j - i - 1));
                                count++;
                                break;
                            }
                        }
                    }
                }

                Debug.Log("Checking for Ancient Scepter and Permafrost");

                // Custom IDs go to positions count + 1 through count + 5, one per slot, and zero
                // entries leave their position unwritten. With the 15 default IDs, the three
                // default customs land at indices 16, 17 and 18.
                if (customChampionTier1.Value != 0)
                    championTierItems[count + 1] = (ItemIndex)customChampionTier1.Value;
                if (customChampionTier2.Value != 0)
                    championTierItems[count + 2] = (ItemIndex)customChampionTier2.Value;
                if (customChampionTier3.Value != 0)
                    championTierItems[count + 3] = (ItemIndex)customChampionTier3.Value;
                if (customChampionTier4.Value != 0)
                    championTierItems[count + 4] = (ItemIndex)customChampionTier4.Value;
                if (customChampionTier5.Value != 0)
                    championTierItems[count + 5] = (ItemIndex)customChampionTier5.Value;


                Debug.Log("Champions Ring Core - Parsing Chapion Tier items for enemies from config...");
                // The counter is reused for the enemy list, so enemyItemCount ends up as the
                // number of enemy IDs parsed.
                count = 0;

                parse = championTiersEnemy.Value;
                for (int i = 0; i < (parse.Length - 1); i++) {
                    if (parse.Substring(i, 1) == ";") {
                        for (int j = i + 1; j < parse.Length; j++) {
                            if (parse.Substring(j, 1) == ";") {
                                Debug.Log("Parsing Item ID - " + parse.Substring(i + 1, j - i - 1));
                                Debug.Log("Parsed ID as ItemIndex - " + (ItemIndex)Int32.Parse(parse.Substring(i + 1, j - i - 1)));
                                championTierItemsEnemy[count] = (ItemIndex)Int32.Parse(parse.Substring(i + 1, j - i - 1));
                                count++;
                                break;
                            }
                        }
                    }
                }
                enemyItemCount = count;

                Debug.Log("Champions Ring Core - Parsed Items succesfully!");
                #endregion
                // Vanilla Start runs only after parsing, and the event generator is seeded after
                // it, from the run's RNG.
                orig(self);

                eventRNG = new Xoroshiro128Plus(self.runRNG.nextUlong);

                // First-bazaar barrel count: with 3 players and 2 bonus, 3 * 2 + 2 gives 8
                // barrels.
                equipmentCount = PlayerCharacterMasterController.instances.Count * 2 + ChampionsRingCore.bonusEquipment;

                ChampionsRingCore.cellVentsCompleted = 0;
                ChampionsRingCore.bazaarVisitNumber = 0;
                ChampionsRingCore.inBazaar = false;

                ChampionsRingCore.lunarMaxVisions = 0;
                ChampionsRingCore.lunarMaxCrown = 0;
                ChampionsRingCore.lunarMaxRachis = 0;
                ChampionsRingCore.lunarMaxTrans = 0;
                ChampionsRingCore.lunarMaxBloom = 0;
            };

            // Runs when a cell vent's ward turns active, on the server after vanilla. It raises
            // the stopwatch, counts the vent, sets the loot credit, places barrels and shrines,
            // and at vent 9 may spawn a boss.
            On.EntityStates.Missions.Arena.NullWard.Active.OnEnter += (orig, self) => 
            {
                orig(self);

                // Run this on server side only
                if(!NetworkServer.active) {
                    return;
                }

                Debug.Log("ChampionsRingCore - Excecuting OnEnter() Code");

                // The new stopwatch value is pushed through the fixed_time console command as
                // player 0.
                float fTime = Run.instance.GetRunStopwatch();
                fTime += ChampionsRingCore.timeScale.Value;
                Console.instance.SubmitCmd(PlayerCharacterMasterController.instances[0].networkUser, "fixed_time " + fTime);
                ChampionsRingCore.cellVentsCompleted++;


                Chat.SendBroadcastChat(new Chat.SimpleChatMessage { baseToken = "<color=#AA00FF>Timer Updated</color>" });

                if(ChampionsRingCore.useShareSuite) {
                    int itemCountTotal;
                    // White tier: keys are summed over every player inventory. With 3 base, 12
                    // keys and 5 per drop, the credit is 3 + 12 / 5 = 5, then clamped to between 0
                    // and the white cap.
                    if(ChampionsRingCore.cellVentsCompleted >= 0 && ChampionsRingCore.cellVentsCompleted < 5) {
                        itemCountTotal = 0;
                        for(int j = 0; j < PlayerCharacterMasterController.instances.Count; j++) {
                            if(PlayerCharacterMasterController.instances[j].master && PlayerCharacterMasterController.instances[j].master.inventory) {
                                itemCountTotal += PlayerCharacterMasterController.instances[j].master.inventory.GetItemCount(ItemIndex.TreasureCache);
                            }
                        }
                        ShareSuite.ShareSuite.VoidFieldLootCredit.Value = Mathf.Clamp(ChampionsRingCore.whiteDrops + itemCountTotal / ChampionsRingCore.keysToDrops, 0, ChampionsRingCore.whiteDropCap1.Value);
                    } else if(ChampionsRingCore.cellVentsCompleted >= 5 && ChampionsRingCore.cellVentsCompleted < 9) {
                        itemCountTotal = 0;
                        for(int j = 0; j < PlayerCharacterMasterController.instances.Count; j++) {
                            if(PlayerCharacterMasterController.instances[j].master && PlayerCharacterMasterController.instances[j].master.inventory) {
                                itemCountTotal += PlayerCharacterMasterController.instances[j].master.inventory.GetItemCount(ItemIndex.BossDamageBonus);
                            }
                        }
                        ShareSuite.ShareSuite.VoidFieldLootCredit.Value = Mathf.Clamp(ChampionsRingCore.greenDrops + itemCountTotal / ChampionsRingCore.aprToDrops, 0, ChampionsRingCore.greenDropCap1.Value);
                    } else if(ChampionsRingCore.cellVentsCompleted >= 9) {
                        ShareSuite.ShareSuite.VoidFieldLootCredit.Value = ChampionsRingCore.redDrops;
                    }
                }

                Chat.SimpleChatMessage drop = new Chat.SimpleChatMessage();
                // The announced number is read from ShareSuite even when useShareSuite is off, in
                // which case it shows the previous value.
                drop.baseToken = "<color=#AA00FF>Drops for cell vent " + cellVentsCompleted.ToString() + " updated to " + ShareSuite.ShareSuite.VoidFieldLootCredit.Value.ToString() + ".</color>";
                Chat.SendBroadcastChat(drop);

                DirectorPlacementRule placementRule = new DirectorPlacementRule
                {
                    placementMode = DirectorPlacementRule.PlacementMode.Direct,
                    position = new Vector3(0f, 0f, 0f),
                };

                // One barrel per connected, non-slain player with a body, placed one unit below
                // the body's position.
                for(int i = 0; i < PlayerCharacterMasterController.instances.Count; i++) {
                    if(PlayerCharacterMasterController.instances[i].isConnected && !ChampionsRingCore.slain[i] && PlayerCharacterMasterController.instances[i].master && PlayerCharacterMasterController.instances[i].master.GetBody() != null) {
                        SpawnCard barrelSpawner = Resources.Load<SpawnCard>("SpawnCards/InteractableSpawnCard/iscBarrel1");
                        barrelSpawner.DoSpawn(PlayerCharacterMasterController.instances[i].master.GetBody().transform.position - new Vector3(0f, 1f, 0f), Quaternion.Euler(new Vector3(0f, 0f, 0f)), new DirectorSpawnRequest(barrelSpawner, placementRule, new Xoroshiro128Plus(0uL)));
                        Debug.Log("ChampionsRingCore - Place barrel for player " + PlayerCharacterMasterController.instances[i].master.GetBody().GetUserName());
                    }
                }

                // The healing shrine logic runs when any player holds TPHealingNova, counted
                // through the team-wide helper. Shrines are placed relative to the BuffWard that
                // owns this ward state.
                if(Util.GetItemCountForTeam(TeamIndex.Player, ItemIndex.TPHealingNova, false, true) > 0) {
                    placementRule = new DirectorPlacementRule
                    {
                        placementMode = DirectorPlacementRule.PlacementMode.Direct,
                        position = self.outer.GetComponentInParent<BuffWard>().gameObject.transform.position + new Vector3(0f, 2f, 0f),
                    };

                    // With useDiosShrine on, a single shrine is spawned through the director above
                    // the ward and given a scaled price.
                    if(ChampionsRingCore.useDiosShrine.Value) {
                        SpawnCard healingShrineSpawnCard = Resources.Load<SpawnCard>("SpawnCards/InteractableSpawnCard/iscShrineHealing");
                        healingShrineSpawnCard.prefab.GetComponent<PurchaseInteraction>().isShrine = false;
                        GameObject healingShrine = DirectorCore.instance.TrySpawnObject(new DirectorSpawnRequest(healingShrineSpawnCard, placementRule, new Xoroshiro128Plus(0uL)));
                        // Price is base * difficultyCoefficient^1.25 divided by the team's
                        // TPHealingNova count, truncated to an int. With 500, coefficient 2
                        // (2^1.25 ≈ 2.378) and 2 copies: 500 * 2.378 / 2 ≈ 594.6, so 594.
                        healingShrine.GetComponent<PurchaseInteraction>().Networkcost = (int)((ChampionsRingCore.shrineCost.Value * Mathf.Pow(Run.instance.difficultyCoefficient, 1.25f)) / Util.GetItemCountForTeam(TeamIndex.Player, ItemIndex.TPHealingNova, false, false));
                    } else {
                        placementRule = new DirectorPlacementRule
                        {
                            placementMode = DirectorPlacementRule.PlacementMode.Direct,
                            position = new Vector3(0f, 0f, 0f),
                        };
                        // Default path: isShrine is cleared and a zero cost is set on the card's
                        // prefab, and a free shrine is spawned 1.75 units above the ward.
                        SpawnCard healingShrineSpawnCard = Resources.Load<SpawnCard>("SpawnCards/InteractableSpawnCard/iscShrineHealing");
                        healingShrineSpawnCard.prefab.GetComponent<PurchaseInteraction>().isShrine = false;
                        healingShrineSpawnCard.prefab.GetComponent<PurchaseInteraction>().cost = 0;
                        healingShrineSpawnCard.DoSpawn(self.outer.GetComponentInParent<BuffWard>().gameObject.transform.position + new Vector3(0f, 1.75f, 0f), Quaternion.Euler(new Vector3(0f, 0f, 0f)), new DirectorSpawnRequest(healingShrineSpawnCard, placementRule, new Xoroshiro128Plus(0uL)));

                        // For 2 to 4 copies, one more free shrine per copy beyond the first, on a
                        // circle of radius 26. The angle j * 90 - 100 is passed to Mathf.Cos and
                        // Mathf.Sin, which take radians. With 3 copies, j runs 2 then 1.
                        if(Util.GetItemCountForTeam(TeamIndex.Player, ItemIndex.TPHealingNova, false, true) > 1 && !(Util.GetItemCountForTeam(TeamIndex.Player, ItemIndex.TPHealingNova, false, true) > 4)) {
                            for(int j = Util.GetItemCountForTeam(TeamIndex.Player, ItemIndex.TPHealingNova, false, true) - 1; j > 0; j--) {
                                placementRule = new DirectorPlacementRule
                                {
                                    placementMode = DirectorPlacementRule.PlacementMode.Direct,
                                    position = new Vector3(0f, 0f, 0f),
                                };
                                healingShrineSpawnCard = Resources.Load<SpawnCard>("SpawnCards/InteractableSpawnCard/iscShrineHealing");
                                healingShrineSpawnCard.prefab.GetComponent<PurchaseInteraction>().isShrine = false;
                                healingShrineSpawnCard.prefab.GetComponent<PurchaseInteraction>().cost = 0;
                                healingShrineSpawnCard.DoSpawn(self.outer.GetComponentInParent<BuffWard>().gameObject.transform.position + new Vector3(Mathf.Cos(j * 90 + -100) * 26, 0, Mathf.Sin(j * 90 + -100) * 26), Quaternion.Euler(new Vector3(0f, 0f, 0f)), new DirectorSpawnRequest(healingShrineSpawnCard, placementRule, new Xoroshiro128Plus(0uL)));
                            }
                        } else if(Util.GetItemCountForTeam(TeamIndex.Player, ItemIndex.TPHealingNova, false, true) > 1) {
                            for(int j = Util.GetItemCountForTeam(TeamIndex.Player, ItemIndex.TPHealingNova, false, true) - 1; j > 0; j--) {
                                if(j > 7) { j = 7; }
                                placementRule = new DirectorPlacementRule
                                {
                                    placementMode = DirectorPlacementRule.PlacementMode.Direct,
                                    position = new Vector3(0f, 0f, 0f),
                                };
                                healingShrineSpawnCard = Resources.Load<SpawnCard>("SpawnCards/InteractableSpawnCard/iscShrineHealing");
                                healingShrineSpawnCard.prefab.GetComponent<PurchaseInteraction>().cost = 0;
                                healingShrineSpawnCard.DoSpawn(self.outer.GetComponentInParent<BuffWard>().gameObject.transform.position + new Vector3(Mathf.Cos(j * 45 + -100) * 26, 0, Mathf.Sin(j * 45 + -100) * 26), Quaternion.Euler(new Vector3(0f, 0f, 0f)), new DirectorSpawnRequest(healingShrineSpawnCard, placementRule, new Xoroshiro128Plus(0uL)));
                            }
                        }
                    }
                }
                // If any player holds a Gouge, a free chance shrine is spawned at a fixed offset
                // from the ward.
                if(Util.GetItemCountForTeam(TeamIndex.Player, ItemIndex.MonstersOnShrineUse, false, true) > 0) {
                    placementRule = new DirectorPlacementRule
                    {
                        placementMode = DirectorPlacementRule.PlacementMode.Direct,
                        position = new Vector3(0f, 0f, 0f)
                    };
                    SpawnCard chanceShrineSpawnCard = Resources.Load<SpawnCard>("SpawnCards/InteractableSpawnCard/iscShrineChance");
                    chanceShrineSpawnCard.prefab.GetComponent<PurchaseInteraction>().cost = 0;
                    chanceShrineSpawnCard.DoSpawn(self.outer.GetComponentInParent<BuffWard>().gameObject.transform.position + new Vector3(-10, 7, -10), Quaternion.Euler(new Vector3(0f, 0f, 0f)), new DirectorSpawnRequest(chanceShrineSpawnCard, placementRule, new Xoroshiro128Plus(0uL)));
                }


                // Boss position is the summed positions of players with bodies, divided by their
                // count, raised 50 units. Two players at heights 0 and 10 give 5 + 50 = 55.
                Vector3 bossSpawnPos = new Vector3(0, 0, 0);
                int counted = 0;
                for(int i = 0; i < PlayerCharacterMasterController.instances.Count; i++) {
                    if(PlayerCharacterMasterController.instances[i].isConnected && PlayerCharacterMasterController.instances[i].master && PlayerCharacterMasterController.instances[i].master.GetBody() != null) {
                        bossSpawnPos += PlayerCharacterMasterController.instances[i].master.GetBody().transform.position;
                        counted++;
                    }
                }
                bossSpawnPos /= Math.Max(counted, 1);
                bossSpawnPos.y += 50f;

                // At vent 9, with useBoss on, the master prefab is looked up by a name built from
                // the current bazaar visit number. It is instantiated at the averaged player
                // position, spawned on the network, and given its body at the same spot.
                if(useBoss && cellVentsCompleted == 9) {
                    GameObject masterPrefab = MasterCatalog.FindMasterPrefab("ScavLunar" + bazaarVisitNumber + "Master");

                    GameObject bossObject = GameObject.Instantiate(masterPrefab, bossSpawnPos, Quaternion.identity);

                    CharacterMaster bossMaster = bossObject.GetComponent<CharacterMaster>();
                    NetworkServer.Spawn(bossObject);
                    bossMaster.SpawnBody(masterPrefab.GetComponent<CharacterMaster>().bodyPrefab, bossSpawnPos, Quaternion.identity);
                }

                Debug.Log("ChampionsRingCore - Excecuted OnEnter() code successfully!");
            };
            // Runs before vanilla OnExit on every peer. After vent 9, with fuel arrays and
            // ShareSuite enabled, the loot credit goes up by one if any connected player holds the
            // battery in both slots; the break stops it at one.
            On.EntityStates.Missions.Arena.NullWard.Active.OnExit += (orig, self) => {
                if(ChampionsRingCore.useFuelArray && ChampionsRingCore.useShareSuite && ChampionsRingCore.cellVentsCompleted >= 9) {
                    for(int i = 0; i < PlayerCharacterMasterController.instances.Count; i++) {
                        if(PlayerCharacterMasterController.instances[i].isConnected && PlayerCharacterMasterController.instances[i].master && PlayerCharacterMasterController.instances[i].master.inventory) {
                            if((PlayerCharacterMasterController.instances[i].master.inventory.currentEquipmentIndex == EquipmentIndex.QuestVolatileBattery || PlayerCharacterMasterController.instances[i].master.inventory.alternateEquipmentIndex == EquipmentIndex.QuestVolatileBattery) && PlayerCharacterMasterController.instances[i].master.inventory.currentEquipmentIndex == PlayerCharacterMasterController.instances[i].master.inventory.alternateEquipmentIndex) {
                                ShareSuite.ShareSuite.VoidFieldLootCredit.Value++;
                                Debug.Log("ChampionsRingCore - Fuel array found! Updated rewards to " + ShareSuite.ShareSuite.VoidFieldLootCredit.Value);
                                break;
                            }
                        }
                    }
                }

                orig(self);
                // Run this on server side only
                if(!NetworkServer.active) {
                    return;
                }

                // Only the server raises the flag. The cleanup itself runs in the next
                // Run.FixedUpdate.
                ChampionsRingCore.exitTime = true;
            };

            // After a vanilla extra-life revive on the server, a player who holds
            // TitanGoldDuringTP, has no ExtraLife left and has useHalcyon on enters the boosted
            // state, which uses up one seed and one ExtraLifeConsumed.
            On.RoR2.CharacterMaster.RespawnExtraLife += (orig, self) => {
                orig(self);
                if(!NetworkServer.active) {
                    return;
                }
                if(self.inventory) {
                    if(self.inventory.GetItemCount(ItemIndex.TitanGoldDuringTP) > 0 && self.inventory.GetItemCount(ItemIndex.ExtraLife) == 0 && ChampionsRingCore.useHalcyon) {
                        // The squid turret body loses 60 - seedHealthDecay HealthDecay, which is
                        // 50 with the default 10, where any other body gains seedHealthDecay.
                        if(self.GetBody().baseNameToken == "SQUIDTURRET_BODY_NAME") {
                            self.inventory.RemoveItem(ItemIndex.HealthDecay, 60 - ChampionsRingCore.seedHealthDecay);
                        } else {
                            self.inventory.GiveItem(ItemIndex.HealthDecay, ChampionsRingCore.seedHealthDecay);
                        }
                        // Items 99 and 100 are given in fixed counts of 1 and 9. Every removal
                        // path in this file takes back exactly these counts.
                        self.inventory.GiveItem((ItemIndex)99, 1);
                        self.inventory.GiveItem((ItemIndex)100, 9);
                        self.inventory.GiveItem(ItemIndex.NearbyDamageBonus, ChampionsRingCore.seedFocusCrystal);
                        self.inventory.GiveItem(ItemIndex.Tooth, ChampionsRingCore.seedMonsterTooth);

                        self.inventory.RemoveItem(ItemIndex.ExtraLifeConsumed, 1);
                        self.inventory.RemoveItem(ItemIndex.TitanGoldDuringTP, 1);

                        if(self.GetBody() != null && self.playerCharacterMasterController) {
                            Chat.SendBroadcastChat(new Chat.SimpleChatMessage { baseToken = self.GetBody().GetUserName() + "<color=#AA00FF> feels the Bulwark's hand</color>" });
                        }
                    }
                }
            };

            // Replaces the options of every picker controller, scrapper included, after vanilla
            // has filled them. Items are walked in acquisition order and offered only if allowed
            // by the scrap flags, not hidden and not WorldUnique.
            On.RoR2.PickupPickerController.SetOptionsFromInteractor += (orig, self, activator) => {
                orig(self, activator);
                if(!NetworkServer.active) {
                    return;
                }
                if(!activator) {
                    Debug.Log("No activator.");
                    return;
                }

                CharacterBody body = activator.GetComponent<CharacterBody>();
                if(!body) {
                    Debug.Log("No body.");
                    return;
                }

                Inventory inventory = body.inventory;
                if(!inventory) {
                    Debug.Log("No inventory.");
                    return;
                }
                List<PickupPickerController.Option> list = new List<PickupPickerController.Option>();
                for(int i = 0; i < inventory.itemAcquisitionOrder.Count; i++) {
                    ItemIndex itemIndex = inventory.itemAcquisitionOrder[i];
                    ItemDef itemDef = ItemCatalog.GetItemDef(itemIndex);
                    PickupIndex pickupIndex = PickupCatalog.FindPickupIndex(itemIndex);
                    // Lunars on the champion list are held back from the lunar rule, but
                    // scrapReds, scrapAny and scrapPSG do not check the list.
                    bool notChampionTier = true;
                    for(int j = 0; j < championTierItems.Length; j++) {
                        if(itemIndex == championTierItems[j]) {
                            notChampionTier = false;
                            break;
                        }
                    }
                    if((((itemDef.tier == ItemTier.Lunar && scrapLunars && notChampionTier) || (itemDef.tier == ItemTier.Tier3 && scrapReds) || scrapAny || (scrapPSG && itemIndex == ItemIndex.PersonalShield)) && !itemDef.hidden && itemDef.DoesNotContainTag(ItemTag.WorldUnique))) {
                        PickupPickerController.Option item = new PickupPickerController.Option {
                            available = true,
                            pickupIndex = pickupIndex
                        };
                        list.Add(item);                   
                    }
                }
                // The flag must be raised right before the call, because the SetOptionsServer hook
                // swaps in the saved list only while it is set, then lowers it.
                perservedList = list;
                perserve = true;
                self.SetOptionsServer(list.ToArray());
            };
            // Passes the saved list once when the option builder asked for it. Every other
            // caller's list goes through unchanged.
            On.RoR2.PickupPickerController.SetOptionsServer += (orig, self, oldList) => {
                if(perserve) {
                    perserve = false;
                    orig(self, perservedList.ToArray());
                } else {
                    orig(self, oldList);
                }
            };
            // With more than one player controller, a droplet whose item is on the champion list
            // and whose pickup is lunar is not created at all. Single-player runs and clients
            // always get vanilla behavior.
            On.RoR2.PickupDropletController.CreatePickupDroplet += (orig, pickupIndex, position, velocity) => {
                if(!NetworkServer.active) {
                    orig(pickupIndex, position, velocity);
                    return;
                }

                if(PlayerCharacterMasterController.instances.Count > 1) {
                    bool dropAllowed = true;
                    for(int i = 0; i < championTierItems.Length; i++) {
                        if(pickupIndex.itemIndex == championTierItems[i] && pickupIndex.IsLunar()) {
                            dropAllowed = false;
                        }
                    }
                    if(dropAllowed) {
                        orig(pickupIndex, position, velocity);
                    }
                } else {
                    orig(pickupIndex, position, velocity);
                }
            };

            // When a player-team body picks up a Gouge, every player without one gets one and the
            // picker loses one before vanilla grants the pickup. A picker starting at 0 goes 0, 1,
            // 0 and then 1 after the grant, so everyone ends with one.
            On.RoR2.GenericPickupController.AttemptGrant += (orig, self, cb) => 
            {
                TeamComponent teamComponent = cb.GetComponent<TeamComponent>();
                if(teamComponent && teamComponent.teamIndex == TeamIndex.Player) {
                    PickupDef pickupDef = PickupCatalog.GetPickupDef(self.pickupIndex);
                    if(pickupDef.itemIndex != ItemIndex.None) {
                        if(pickupDef.itemIndex == ItemIndex.MonstersOnShrineUse) {
                            ChampionsRingCore.gouged = true;
                            for(int i = 0; i < PlayerCharacterMasterController.instances.Count; i++) {
                                if(PlayerCharacterMasterController.instances[i].master.inventory.GetItemCount(ItemIndex.MonstersOnShrineUse) == 0) {
                                    PlayerCharacterMasterController.instances[i].master.inventory.GiveItem(ItemIndex.MonstersOnShrineUse, 1);
                                }
                            }
                            cb.inventory.RemoveItem(ItemIndex.MonstersOnShrineUse, 1);
                            Debug.Log("ChampionsRingCore - Gave Gouge to team");
                        }
                    }
                }
                orig(self, cb);
            };

            // Bazaar setup when the Newt spawns, on the server before vanilla. Engineer turrets
            // are killed, printers, scrappers and the battery are placed at fixed bazaar
            // coordinates, gifts are sent, the boosted state is removed, barrels are laid out and
            // the time scale is set.
            On.EntityStates.NewtMonster.SpawnState.OnEnter += (orig, self) => 
            {
                if(!NetworkServer.active) {
                    orig(self);
                    return;
                }
                try {
                    IReadOnlyList<TeamComponent> teamMembers = TeamComponent.GetTeamMembers(TeamIndex.Player);
                    for(int i = 0; i < teamMembers.Count; i++) {
                        if(teamMembers[i].body) {
                            // Only bodies whose token is the Engineer turret are killed, with
                            // TrueKill, so they do not come back. Errors here are logged and setup
                            // continues.
                            if(teamMembers[i].body.baseNameToken == "ENGITURRET_BODY_NAME") {
                                teamMembers[i].body.master.TrueKill();
                                Debug.Log("ChampionsRingCore - Killed Engi Turret");
                            }
                        }
                    }
                } catch(Exception) {
                    Debug.Log("ChampionsRingCore - Error in Newt kill turret script.");
                }
                Chat.SendBroadcastChat(new Chat.SimpleChatMessage { baseToken = "You are rewarded for your bravery." });

                DirectorPlacementRule placementRule = new DirectorPlacementRule
                {
                    placementMode = DirectorPlacementRule.PlacementMode.Direct,
                    position = new Vector3(0f, 0f, 0f)
                };

                // Fixed printer positions along one side of the bazaar. Euler angles over 360,
                // such as 450 or 630, wrap to 90 and 270.
                if(ChampionsRingCore.spawnPrinters) {
                    SpawnCard printerSpawner = Resources.Load<SpawnCard>("SpawnCards/InteractableSpawnCard/iscDuplicatorMilitary");
                    printerSpawner.DoSpawn(new Vector3(-77.7f, -22.5f, -77.5f), Quaternion.Euler(new Vector3(0.1f, 90f, 0.1f)), new DirectorSpawnRequest(printerSpawner, placementRule, new Xoroshiro128Plus(0uL)));
                    printerSpawner = Resources.Load<SpawnCard>("SpawnCards/InteractableSpawnCard/iscDuplicatorLarge");
                    printerSpawner.DoSpawn(new Vector3(-82.5f, -22.5f, -77.8f), Quaternion.Euler(new Vector3(0.1f, 180f, 0.1f)), new DirectorSpawnRequest(printerSpawner, placementRule, new Xoroshiro128Plus(0uL)));
                    printerSpawner.DoSpawn(new Vector3(-85.8f, -22.5f, -76.1f), Quaternion.Euler(new Vector3(0.1f, 270f, 0.1f)), new DirectorSpawnRequest(printerSpawner, placementRule, new Xoroshiro128Plus(0uL)));
                    printerSpawner = Resources.Load<SpawnCard>("SpawnCards/InteractableSpawnCard/iscDuplicator");
                    printerSpawner.DoSpawn(new Vector3(-88.7f, -22.5f, -70.3f), Quaternion.Euler(new Vector3(0.1f, 360f, 0.1f)), new DirectorSpawnRequest(printerSpawner, placementRule, new Xoroshiro128Plus(0uL)));
                    printerSpawner.DoSpawn(new Vector3(-92.4f, -22.5f, -68.6f), Quaternion.Euler(new Vector3(0.1f, 450f, 0.1f)), new DirectorSpawnRequest(printerSpawner, placementRule, new Xoroshiro128Plus(0uL)));
                    printerSpawner.DoSpawn(new Vector3(-95.9f, -22.5f, -66.3f), Quaternion.Euler(new Vector3(0.1f, 540f, 0.1f)), new DirectorSpawnRequest(printerSpawner, placementRule, new Xoroshiro128Plus(0uL)));
                    printerSpawner.DoSpawn(new Vector3(-101.9f, -22.5f, -64.1f), Quaternion.Euler(new Vector3(0.1f, 630f, 0.1f)), new DirectorSpawnRequest(printerSpawner, placementRule, new Xoroshiro128Plus(0uL)));
                }

                if(ChampionsRingCore.scrapper) {
                    SpawnCard scrapperSpawner = Resources.Load<SpawnCard>("SpawnCards/InteractableSpawnCard/iscScrapper");
                    scrapperSpawner.DoSpawn(new Vector3(-71.1f, -24.1f, -29.1f), Quaternion.Euler(new Vector3(0f, 0f, 0f)), new DirectorSpawnRequest(scrapperSpawner, placementRule, new Xoroshiro128Plus(0uL)));
                    scrapperSpawner.DoSpawn(new Vector3(-66.4f, -22.5f, -18.4f), Quaternion.Euler(new Vector3(0f, 0f, 0f)), new DirectorSpawnRequest(scrapperSpawner, placementRule, new Xoroshiro128Plus(0uL)));
                }

                if(ChampionsRingCore.yellowPrinters) {
                    SpawnCard yprinterspawner = Resources.Load<SpawnCard>("SpawnCards/InteractableSpawnCard/iscDuplicatorWild");
                    // Like the chest card, this sets the price on the prefab, so every later spawn
                    // from the card shares the configured cost.
                    yprinterspawner.prefab.GetComponent<PurchaseInteraction>().cost = yellowCostNum;
                    yprinterspawner.prefab.GetComponent<PurchaseInteraction>().costType = yellowCost;
                    yprinterspawner.DoSpawn(new Vector3(-84.5f, -23.8f, -5.7f), Quaternion.Euler(new Vector3(0f, 0f, 0f)), new DirectorSpawnRequest(yprinterspawner, placementRule, new Xoroshiro128Plus(0uL)));
                    yprinterspawner.DoSpawn(new Vector3(-88.8f, -24.4f, -7.9f), Quaternion.Euler(new Vector3(0f, 0f, 0f)), new DirectorSpawnRequest(yprinterspawner, placementRule, new Xoroshiro128Plus(0uL)));
                    yprinterspawner.DoSpawn(new Vector3(-124.4f, -24.2f, -4.1f), Quaternion.Euler(new Vector3(0.1f, 90f, 0.1f)), new DirectorSpawnRequest(yprinterspawner, placementRule, new Xoroshiro128Plus(0uL)));
                }

                if(ChampionsRingCore.useFuelArray) {
                    PickupDropletController.CreatePickupDroplet(new PickupIndex(EquipmentIndex.QuestVolatileBattery), new Vector3(-124.4f, -22.2f, -47.8f), Vector3.up);
                }

                // Console commands are submitted as player 0, so these lines need at least one
                // player controller.
                Console.instance.SubmitCmd(PlayerCharacterMasterController.instances[0].networkUser, "kill_all neutral");
                // Runs over the CharacterMaster list minus one entry, appending the loop index to
                // each give_item command. With the default first gift and i = 0 the command is
                // "give_item Infusion 5 0".
                for(int i = 0; i < CharacterMaster.readOnlyInstancesList.Count - 1; i++) {
                    Console.instance.SubmitCmd(PlayerCharacterMasterController.instances[0].networkUser, "give_item " + ChampionsRingCore.newtGift1 + " " + i);
                    Console.instance.SubmitCmd(PlayerCharacterMasterController.instances[0].networkUser, "give_item " + ChampionsRingCore.newtGift2 + " " + i);
                    Console.instance.SubmitCmd(PlayerCharacterMasterController.instances[0].networkUser, "give_item " + ChampionsRingCore.newtGift3 + " " + i);
                    Console.instance.SubmitCmd(PlayerCharacterMasterController.instances[0].networkUser, "give_item TonicAffliction " + ChampionsRingCore.removeTonic + " " + i);

                    // Because the loop bound comes from the CharacterMaster list, the index is
                    // checked against the player list before touching a player's inventory.
                    if(i < PlayerCharacterMasterController.instances.Count && PlayerCharacterMasterController.instances[i].master) {
                        if(PlayerCharacterMasterController.instances[i].master.inventory.GetItemCount(ItemIndex.HealthDecay) > 0 && PlayerCharacterMasterController.instances[i].master.inventory.GetItemCount((ItemIndex)99) > 0) {
                            PlayerCharacterMasterController.instances[i].master.inventory.RemoveItem(ItemIndex.Tooth, seedMonsterTooth);
                            PlayerCharacterMasterController.instances[i].master.inventory.RemoveItem(ItemIndex.NearbyDamageBonus, seedFocusCrystal);

                            PlayerCharacterMasterController.instances[i].master.inventory.RemoveItem(ItemIndex.HealthDecay, seedHealthDecay);
                            PlayerCharacterMasterController.instances[i].master.inventory.RemoveItem((ItemIndex)99, 1);
                            PlayerCharacterMasterController.instances[i].master.inventory.RemoveItem((ItemIndex)100, 9);
                            Debug.Log("ChampionsRingCore - Player " + i + ": removed halcyon effect");
                        }
                    }
                }

                // Barrels are laid out in rows of ten. Each step moves X by -2.5 and Z by +1.75,
                // and after every tenth barrel the row shifts by +25.5 X and -14.5 Z. The first
                // row starts at (-92.3, -35.0), so the second starts at (-91.8, -32.0).
                if(ChampionsRingCore.spawnEquipment) {
                    float X = -92.3f;
                    float Z = -35.0f;
                    SpawnCard barrelSpawner = Resources.Load<SpawnCard>("SpawnCards/InteractableSpawnCard/iscEquipmentBarrel");
                    barrelSpawner.prefab.GetComponent<PurchaseInteraction>().cost = 0;
                    for(int i = 0; i < ChampionsRingCore.equipmentCount; i++) {
                        if(i % 10 == 0 && i != 0) {
                            X = X + 25.5f;
                            Z = Z - 14.5f;
                        }
                        barrelSpawner.DoSpawn(new Vector3(X, -26f, Z), Quaternion.Euler(new Vector3(0f, 0f, 0f)), new DirectorSpawnRequest(barrelSpawner, placementRule, new Xoroshiro128Plus(0uL)));
                        X = X - 2.5f;
                        Z = Z + 1.75f;
                    }
                    // Later bazaars start from two barrels per player, without the bonus from
                    // config. Focus and Beads terminals add to this.
                    equipmentCount = PlayerCharacterMasterController.instances.Count * 2;
                }
                Console.instance.SubmitCmd(PlayerCharacterMasterController.instances[0].networkUser, "time_scale 1.3");
                // Vanilla spawn runs only after all the setup above.
                orig(self);
            };

            // Server-only, every frame the bazaar controller updates. It first evens out Gouge
            // counts after a team grant, then trims capped items from every CharacterMaster,
            // enemies included.
            On.RoR2.BazaarController.Update += (orig, self) => {
                if (!NetworkServer.active) {
                    orig(self);
                    return;
                }

                if (ChampionsRingCore.gouged) {
                    for (int i = 0; i < PlayerCharacterMasterController.instances.Count; i++) {
                        if (PlayerCharacterMasterController.instances[i].master.inventory) {
                            // If any player's Gouge count differs from 1, one Gouge is removed
                            // from every player and the flag drops, so this correction runs once
                            // per grant. Counts of 2, 1 and 1 become 1, 0 and 0.
                            if(PlayerCharacterMasterController.instances[i].master.inventory.GetItemCount(ItemIndex.MonstersOnShrineUse) != 1) {
                                for(int j = 0; j < PlayerCharacterMasterController.instances.Count; j++) {
                                    PlayerCharacterMasterController.instances[j].master.inventory.RemoveItem(ItemIndex.MonstersOnShrineUse, 1);
                                }
                                ChampionsRingCore.gouged = false;
                                break;
                            }
                        }
                    }
                }
                
                //needs to be done on server, doesn't actually need to be done by all players.
                for (int i = 0; i < CharacterMaster.readOnlyInstancesList.Count; i++) {
                    // Each capped item above its cap loses one copy per frame, so a surplus of
                    // three drains over three frames. The five lunar caps come from the shop hook,
                    // and purity, strides and gouge caps come from config.
                    if(CharacterMaster.readOnlyInstancesList[i].inventory.GetItemCount(ItemIndex.GoldOnHit) > ChampionsRingCore.lunarMaxCrown) {
                        CharacterMaster.readOnlyInstancesList[i].inventory.RemoveItem(ItemIndex.GoldOnHit, 1);
                    }
                    if(CharacterMaster.readOnlyInstancesList[i].inventory.GetItemCount(ItemIndex.RandomDamageZone) > ChampionsRingCore.lunarMaxRachis) {
                        CharacterMaster.readOnlyInstancesList[i].inventory.RemoveItem(ItemIndex.RandomDamageZone, 1);
                    }
                    if(CharacterMaster.readOnlyInstancesList[i].inventory.GetItemCount(ItemIndex.ShieldOnly) > ChampionsRingCore.lunarMaxTrans) {
                        CharacterMaster.readOnlyInstancesList[i].inventory.RemoveItem(ItemIndex.ShieldOnly, 1);
                    }
                    if(CharacterMaster.readOnlyInstancesList[i].inventory.GetItemCount(ItemIndex.RepeatHeal) > ChampionsRingCore.lunarMaxBloom) {
                        CharacterMaster.readOnlyInstancesList[i].inventory.RemoveItem(ItemIndex.RepeatHeal, 1);
                    }
                    if(CharacterMaster.readOnlyInstancesList[i].inventory.GetItemCount(ItemIndex.LunarPrimaryReplacement) > ChampionsRingCore.lunarMaxVisions) {
                        CharacterMaster.readOnlyInstancesList[i].inventory.RemoveItem(ItemIndex.LunarPrimaryReplacement, 1);
                    }

                    if(CharacterMaster.readOnlyInstancesList[i].inventory.GetItemCount(ItemIndex.LunarBadLuck) > ChampionsRingCore.purityCap) {
                        CharacterMaster.readOnlyInstancesList[i].inventory.RemoveItem(ItemIndex.LunarBadLuck, 1);
                    }
                    if(CharacterMaster.readOnlyInstancesList[i].inventory.GetItemCount(ItemIndex.LunarUtilityReplacement) > ChampionsRingCore.stridesCap) {
                        CharacterMaster.readOnlyInstancesList[i].inventory.RemoveItem(ItemIndex.LunarUtilityReplacement, 1);
                    }
                    if(CharacterMaster.readOnlyInstancesList[i].inventory.GetItemCount(ItemIndex.MonstersOnShrineUse) > ChampionsRingCore.gougeCap) {
                        CharacterMaster.readOnlyInstancesList[i].inventory.RemoveItem(ItemIndex.MonstersOnShrineUse, 1);
                    }
                    // TitanGoldDuringTP is held to one per master while in the bazaar.
                    if(CharacterMaster.readOnlyInstancesList[i].inventory.GetItemCount(ItemIndex.TitanGoldDuringTP) > 1) {
                        CharacterMaster.readOnlyInstancesList[i].inventory.RemoveItem(ItemIndex.TitanGoldDuringTP, 1);
                    }
                }

                orig(self);
            };

            // Server bazaar entry. It marks the bazaar, counts the visit and sets stages cleared
            // and the stopwatch before vanilla Start. For visit 2 that is 4 stages and 1200
            // seconds.
            On.RoR2.BazaarController.Start += (orig, self) => {
                if(!NetworkServer.active) {
                    orig(self);
                    return;
                }

                ChampionsRingCore.inBazaar = true;
                ChampionsRingCore.bazaarVisitNumber++;

                Chat.SendBroadcastChat(new Chat.SimpleChatMessage { baseToken = "<color=#AA00FF>Entering Bazaar visit " + ChampionsRingCore.bazaarVisitNumber + "</color>" });

                Console.instance.SubmitCmd(PlayerCharacterMasterController.instances[0].networkUser, "run_set_stages_cleared " + (bazaarVisitNumber * 2).ToString());
                Console.instance.SubmitCmd(PlayerCharacterMasterController.instances[0].networkUser, "fixed_time " + ((bazaarVisitNumber - 1) * 900 + 300).ToString());

                orig(self);
                for (int i = 0; i < PlayerCharacterMasterController.instances.Count; i++) {
                    if (PlayerCharacterMasterController.instances[i].isConnected) {
                        // Removes any Recycle grant still held and deducts all restockable charges
                        // from both slots, so the grant does not carry into the bazaar.
                        if (PlayerCharacterMasterController.instances[i].master.inventory.GetItemCount(ItemIndex.EquipmentMagazine) > 0 && PlayerCharacterMasterController.instances[i].master.inventory.GetItemCount((ItemIndex)12) > 0) {
                            PlayerCharacterMasterController.instances[i].master.inventory.RemoveItem(ItemIndex.EquipmentMagazine, ChampionsRingCore.gestureCount);
                            PlayerCharacterMasterController.instances[i].master.inventory.RemoveItem((ItemIndex)12, ChampionsRingCore.gestureCount);
                            PlayerCharacterMasterController.instances[i].master.inventory.DeductEquipmentCharges(0, PlayerCharacterMasterController.instances[i].master.inventory.GetEquipmentRestockableChargeCount(0));
                            PlayerCharacterMasterController.instances[i].master.inventory.DeductEquipmentCharges(1, PlayerCharacterMasterController.instances[i].master.inventory.GetEquipmentRestockableChargeCount(1));
                        }
                        // Each connected seed holder loses one ExtraLife here. Since seedCount is
                        // zeroed just below, the first arena tick after leaving sees the seed as a
                        // rise and grants it back.
                        if (PlayerCharacterMasterController.instances[i].master.inventory.GetItemCount(ItemIndex.TitanGoldDuringTP) > 0) {
                            PlayerCharacterMasterController.instances[i].master.inventory.RemoveItem(ItemIndex.ExtraLife, 1);
                        }
                    }
                }
                for (int i = 0; i < ChampionsRingCore.seedCount.Length; i++) {
                    ChampionsRingCore.seedCount[i] = 0;
                }
                for (int i = 0; i < ChampionsRingCore.tomeCount.Length; i++) {
                    ChampionsRingCore.tomeCount[i] = 0;
                }
            };
            // Clearing isFocused lets the next bazaar spawn its focus printers again, and clearing
            // inBazaar switches the bazaar-only rules off.
            On.RoR2.BazaarController.OnDestroy += (orig, self) => {
                if(!NetworkServer.active) {
                    orig(self);
                    return;
                }

                ChampionsRingCore.isFocused = false;
                ChampionsRingCore.inBazaar = false;
                orig(self);
            };

            // Each new arena mission controller restarts the vent count, so reward tiers and the
            // vent-9 boss count from this arena's first vent.
            On.RoR2.ArenaMissionController.OnEnable += (orig, self) => {
                orig(self);
                ChampionsRingCore.cellVentsCompleted = 0;
            };
            #endregion
            #region Behavioral Changes
            // On the server, Scanner places a ward and Recycle may grant items or refuse lunar
            // targets before vanilla runs. Any other equipment goes straight to vanilla.
            On.RoR2.EquipmentSlot.PerformEquipmentAction += (orig, self, equipmentDef) => 
            {
                if(!NetworkServer.active) {
                    return orig(self, equipmentDef);
                }

                if(equipmentDef == EquipmentIndex.Scanner && ChampionsRingCore.useRadarWard) {
                    // Aim ray taken from the private inputBank field. Only the world layer is hit,
                    // out to 100000 units, and triggers are ignored.
                    Ray aimRay = new Ray(self.GetFieldValue<InputBankTest>("inputBank").aimOrigin, self.GetFieldValue<InputBankTest>("inputBank").aimDirection);
                    float maxDistance = 100000f;
                    RaycastHit raycastHit;
                    if(Physics.Raycast(aimRay, out raycastHit, maxDistance, LayerIndex.world.mask, QueryTriggerInteraction.Ignore)) {
                        // The ward is rotated so its forward points along the hit surface's
                        // normal.
                        GameObject wardObject = GameObject.Instantiate(scannerWard, raycastHit.point, Util.QuaternionSafeLookRotation(raycastHit.normal, Vector3.forward));
                        // The radius is multiplied by one more than the user's count of item 101:
                        // zero copies keep it, two copies triple it.
                        wardObject.GetComponent<BuffWard>().Networkradius *= self.characterBody.inventory.GetItemCount((ItemIndex)101) + 1;
                        wardObject.GetComponent<TeamFilter>().SetTeamServer(ChampionsRingCore.scannerBuffTeam);
                        NetworkServer.Spawn(wardObject);
                    } else {
                        // When the ray hits nothing, no ward is placed and false is returned
                        // without running vanilla.
                        return false;
                    }
                } else if(equipmentDef == EquipmentIndex.Recycle) {
                    // A Recycle use outside the bazaar with no item 12 held grants gestureCount of
                    // EquipmentMagazine and of item 12. The tick loop and the bazaar paths take
                    // them back.
                    if(!ChampionsRingCore.inBazaar && self.characterBody.inventory.GetItemCount((ItemIndex)12) == 0) {
                        self.characterBody.inventory.GiveItem(ItemIndex.EquipmentMagazine, ChampionsRingCore.gestureCount);
                        self.characterBody.inventory.GiveItem((ItemIndex)12, ChampionsRingCore.gestureCount);
                    }

                    // Finds the targeted pickup through the same private methods and arguments the
                    // equipment uses. A lunar target makes the use return false before vanilla can
                    // act on it.
                    GenericPickupController pickupController = self.InvokeMethod<GenericPickupController>("FindPickupController", self.InvokeMethod<Ray>("GetAimRay"), 10f, 30f, true, (self.equipmentIndex == EquipmentIndex.Recycle));
                    PickupIndex recycleItem = pickupController ? pickupController.pickupIndex : PickupIndex.none;

                    if(recycleItem.IsLunar()) {
                        return false;
                    }
                }
                return orig(self, equipmentDef);
            };

            // After vanilla picks the terminal's item, on the server. Terminals priced at 2 lunar
            // coins become free and then get per-item rules. Terminals priced in equipment become
            // unbuyable.
            On.RoR2.ShopTerminalBehavior.SetPickupIndex += (orig, self, newPickupIndex, newHidden) => 
            {
                orig(self, newPickupIndex, newHidden);
                if(!NetworkServer.active) {
                    return;
                }
                Debug.Log(newPickupIndex.itemIndex);
                if(self.GetComponentInParent<PurchaseInteraction>().costType == CostTypeIndex.LunarCoin && self.GetComponentInParent<PurchaseInteraction>().cost == 2) {
                    self.GetComponentInParent<PurchaseInteraction>().costType = CostTypeIndex.LunarCoin;
                    self.GetComponentInParent<PurchaseInteraction>().cost = 0;

                    // Focus Convergence terminals are disabled. The first one per bazaar announces
                    // focus and spawns extra printers, and every one adds the player count to the
                    // next barrel layout, so two terminals with 3 players add 6.
                    if(newPickupIndex.itemIndex == ItemIndex.FocusConvergence && focusPrinters) {
                        self.GetComponentInParent<PurchaseInteraction>().available = false;

                        DirectorPlacementRule placementRule = new DirectorPlacementRule
                        {
                            placementMode = DirectorPlacementRule.PlacementMode.Direct,
                            position = new Vector3(0f, 0f, 0f)
                        };

                        if(!isFocused) {
                            Chat.SendBroadcastChat(new Chat.SimpleChatMessage { baseToken = "<color=#AA00FF>The Bazaar is Focused.</color>" });

                            if(focusPrinters && spawnPrinters) {
                                SpawnCard printerSpawner = Resources.Load<SpawnCard>("SpawnCards/InteractableSpawnCard/iscDuplicatorMilitary");
                                printerSpawner.DoSpawn(new Vector3(-72.2f, -26.5f, -72.7f), Quaternion.Euler(new Vector3(0.1f, 90f, 0.1f)), new DirectorSpawnRequest(printerSpawner, placementRule, new Xoroshiro128Plus(0uL)));
                                printerSpawner = Resources.Load<SpawnCard>("SpawnCards/InteractableSpawnCard/iscDuplicatorLarge");
                                printerSpawner.DoSpawn(new Vector3(-74.1f, -24.6f, -65f), Quaternion.Euler(new Vector3(0.1f, 180f, 0.1f)), new DirectorSpawnRequest(printerSpawner, placementRule, new Xoroshiro128Plus(0uL)));
                                printerSpawner.DoSpawn(new Vector3(-77.8f, -24.7f, -61.8f), Quaternion.Euler(new Vector3(0.1f, 270f, 0.1f)), new DirectorSpawnRequest(printerSpawner, placementRule, new Xoroshiro128Plus(0uL)));
                                printerSpawner = Resources.Load<SpawnCard>("SpawnCards/InteractableSpawnCard/iscDuplicator");
                                printerSpawner.DoSpawn(new Vector3(-98.2f, -22.2f, -63.7f), Quaternion.Euler(new Vector3(0.1f, 360f, 0.1f)), new DirectorSpawnRequest(printerSpawner, placementRule, new Xoroshiro128Plus(0uL)));
                                printerSpawner.DoSpawn(new Vector3(-104.3f, -22.3f, -60.4f), Quaternion.Euler(new Vector3(0.1f, 360f, 0.1f)), new DirectorSpawnRequest(printerSpawner, placementRule, new Xoroshiro128Plus(0uL)));
                            }
                            if(yellowPrinters && focusPrinters) {
                                SpawnCard yprinterspawner = Resources.Load<SpawnCard>("SpawnCards/InteractableSpawnCard/iscDuplicatorWild");
                                yprinterspawner.prefab.GetComponent<PurchaseInteraction>().cost = yellowCostNum;
                                yprinterspawner.prefab.GetComponent<PurchaseInteraction>().costType = yellowCost;
                                yprinterspawner.DoSpawn(new Vector3(-107.7f, -24.3f, -5.6f), Quaternion.Euler(new Vector3(0f, 0f, 0f)), new DirectorSpawnRequest(yprinterspawner, placementRule, new Xoroshiro128Plus(0uL)));
                            }

                            isFocused = true;
                        }

                        ChampionsRingCore.equipmentCount += PlayerCharacterMasterController.instances.Count;
                    } else if(newPickupIndex.itemIndex == ItemIndex.LunarTrinket && spawnEquipment) {
                        Chat.SendBroadcastChat(new Chat.SimpleChatMessage { baseToken = "<color=#AA00FF>The Beads of Fealty grant gifts.</color>" });

                        self.GetComponentInParent<PurchaseInteraction>().available = false;

                        ChampionsRingCore.equipmentCount += PlayerCharacterMasterController.instances.Count;
                    } else if(newPickupIndex.itemIndex == ItemIndex.ShieldOnly) {
                        ChampionsRingCore.lunarMaxTrans++;
                    } else if(newPickupIndex.itemIndex == ItemIndex.GoldOnHit) {
                        ChampionsRingCore.lunarMaxCrown++;
                    } else if(newPickupIndex.itemIndex == ItemIndex.LunarPrimaryReplacement) {
                        ChampionsRingCore.lunarMaxVisions++;
                    } else if(newPickupIndex.itemIndex == ItemIndex.RandomDamageZone) {
                        ChampionsRingCore.lunarMaxRachis++;
                    } else if(newPickupIndex.itemIndex == ItemIndex.RepeatHeal) {
                        ChampionsRingCore.lunarMaxBloom++;
                    }

                    // Champion-list items, after the terminal has been made free above, are
                    // repriced to the configured champion-tier cost.
                    for(int j = 0; j < championTierItems.Length; j++) {
                        if(newPickupIndex.itemIndex == championTierItems[j]) {
                            self.GetComponentInParent<PurchaseInteraction>().costType = blueCost;
                            self.GetComponentInParent<PurchaseInteraction>().cost = blueCostNum;
                            break;
                        }
                    }
                } else if(self.GetComponentInParent<PurchaseInteraction>().costType == CostTypeIndex.Equipment) {
					// Equipment-priced terminals get no cost type and a price of 999.
					self.GetComponentInParent<PurchaseInteraction>().costType = CostTypeIndex.None;
					self.GetComponentInParent<PurchaseInteraction>().cost = 999;
                }
            };
            // On the server the vanilla method is not called, so a terminal is never switched to
            // showing no pickup.
            On.RoR2.ShopTerminalBehavior.SetNoPickup += (orig, self) => {
                if(!NetworkServer.active) {
                    orig(self);
                    return;
                }
            };

            // On the server vanilla is skipped and the terminal's purchase interaction is
            // re-enabled and unlocked after each purchase, so it can be bought again.
            On.RoR2.ShopTerminalBehavior.SetHasBeenPurchased += (orig, self, newHasBeenPurchased) => {
                if(!NetworkServer.active) {
                    orig(self, newHasBeenPurchased);
                    return;
                }

                self.GetComponentInParent<PurchaseInteraction>().available = true;
                self.GetComponentInParent<PurchaseInteraction>().lockGameObject = null;
            };
            // Seer stations never set the next stage on the server. The destination is chosen by
            // the SceneExitController hook.
            On.RoR2.SeerStationController.SetRunNextStageToTarget += (orig, self) => {
                if(!NetworkServer.active) {
                    orig(self);
                }
            };
            // In the bazaar, when the game asks whether a player can afford something while they
            // still hold the Recycle grant, the grant and all restockable charges are removed
            // first. The affordability answer itself comes from vanilla.
            On.RoR2.PurchaseInteraction.CanBeAffordedByInteractor += (orig, self, interactor) => 
            {
                if(ChampionsRingCore.inBazaar && interactor.GetComponent<CharacterBody>().inventory.GetItemCount(ItemIndex.EquipmentMagazine) > 0 && interactor.GetComponent<CharacterBody>().inventory.GetItemCount((ItemIndex)12) > 0) {
                    interactor.GetComponent<CharacterBody>().inventory.RemoveItem(ItemIndex.EquipmentMagazine, gestureCount);
                    interactor.GetComponent<CharacterBody>().inventory.RemoveItem((ItemIndex)12, gestureCount);
                    interactor.GetComponent<CharacterBody>().inventory.DeductEquipmentCharges(0, interactor.GetComponent<CharacterBody>().inventory.GetEquipmentRestockableChargeCount(0));
                    interactor.GetComponent<CharacterBody>().inventory.DeductEquipmentCharges(1, interactor.GetComponent<CharacterBody>().inventory.GetEquipmentRestockableChargeCount(1));
                }
                return orig(self, interactor);
            };

            // Every purchase whose cost type is Equipment is reported as disabled, on all peers.
            On.RoR2.PurchaseInteraction.GetInteractability += (orig, self, interactor) => {
                if(self.costType == CostTypeIndex.Equipment) {
                    return Interactability.Disabled;
                }
                return orig(self, interactor);
            };

            // Redirects exits that would go to the run's next scene: from the bazaar to the arena,
            // and from elsewhere to the bazaar until bazaarVisitTotal visits have been counted,
            // then to the moon. With 4, the exit after the fourth visit's arena leads to the moon.
            On.RoR2.SceneExitController.Begin += (orig, self) => {
                if(!NetworkServer.active) {
                    orig(self);
                    return;
                }

                if(self.useRunNextStageScene) {
                    self.useRunNextStageScene = false;
                    if(ChampionsRingCore.inBazaar) {
                        self.destinationScene = SceneCatalog.GetSceneDefFromSceneName("arena");
                    } else {
                        if(ChampionsRingCore.bazaarVisitNumber < ChampionsRingCore.bazaarVisitTotal) {
                            self.destinationScene = SceneCatalog.GetSceneDefFromSceneName("bazaar");
                        } else {
                            self.destinationScene = SceneCatalog.GetSceneDefFromSceneName("moon");
                        }
                    }
                }
                orig(self);
            };

            // While any player-team member holds item 101, holdout zones count one living player
            // and one player in radius, whatever the real numbers are.
            On.RoR2.HoldoutZoneController.CountLivingPlayers += (orig, self) => {
                if(Util.GetItemCountForTeam(TeamIndex.Player, (ItemIndex)101, true, true) > 0) {
                    return 1;
                }
                return orig(self);
            };
            On.RoR2.HoldoutZoneController.CountPlayersInRadius += (orig, origin, chargeRadiusSqr, teamIndex) => {
                if(Util.GetItemCountForTeam(TeamIndex.Player, (ItemIndex)101, true, true) > 0) {
                    return 1;
                }
                return orig(origin, chargeRadiusSqr, teamIndex);
            };

            // Each of the four boss phases gives every player with a master diosPerPhase extra
            // lives after vanilla entry. Errors are logged and do not stop the phase.
            On.EntityStates.Missions.BrotherEncounter.Phase1.OnEnter += (orig, self) =>
            {
                orig(self);

                try {
                    for(int i = 0; i < PlayerCharacterMasterController.instances.Count; i++) {
                        if(PlayerCharacterMasterController.instances[i].master) {
                            PlayerCharacterMasterController.instances[i].master.inventory.GiveItem(ItemIndex.ExtraLife, diosPerPhase.Value);
                            Debug.Log("ChampionsRingCore - Gave Dio's to " + PlayerCharacterMasterController.instances[i].GetDisplayName());
                        }
                    }
                } catch(Exception e) {
                    Debug.Log(e);
                }
            };
            On.EntityStates.Missions.BrotherEncounter.Phase2.OnEnter += (orig, self) =>
            {
                orig(self);

                try {
                    for(int i = 0; i < PlayerCharacterMasterController.instances.Count; i++) {
                        if(PlayerCharacterMasterController.instances[i].master) {
                            PlayerCharacterMasterController.instances[i].master.inventory.GiveItem(ItemIndex.ExtraLife, diosPerPhase.Value);
                            Debug.Log("ChampionsRingCore - Gave Dio's to " + PlayerCharacterMasterController.instances[i].GetDisplayName());
                        }
                    }
                } catch(Exception e) {
                    Debug.Log(e);
                }
            };
            On.EntityStates.Missions.BrotherEncounter.Phase3.OnEnter += (orig, self) =>
            {
                orig(self);

                try {
                    for(int i = 0; i < PlayerCharacterMasterController.instances.Count; i++) {
                        if(PlayerCharacterMasterController.instances[i].master) {
                            PlayerCharacterMasterController.instances[i].master.inventory.GiveItem(ItemIndex.ExtraLife, diosPerPhase.Value);
                            Debug.Log("ChampionsRingCore - Gave Dio's to " + PlayerCharacterMasterController.instances[i].GetDisplayName());
                        }
                    }
                } catch(Exception e) {
                    Debug.Log(e);
                }
            };
            On.EntityStates.Missions.BrotherEncounter.Phase4.OnEnter += (orig, self) =>
            {
                orig(self);

                try {
                    for(int i = 0; i < PlayerCharacterMasterController.instances.Count; i++) {
                        if(PlayerCharacterMasterController.instances[i].master && PlayerCharacterMasterController.instances[i].master.inventory) {
                            PlayerCharacterMasterController.instances[i].master.inventory.GiveItem(ItemIndex.ExtraLife, diosPerPhase.Value);
                            Debug.Log("ChampionsRingCore - Gave Dio's to " + PlayerCharacterMasterController.instances[i].GetDisplayName());

                            // Removes and regives the full ExtraLife count, leaving the total as
                            // it was after the grant above.
                            int itemCount = PlayerCharacterMasterController.instances[i].master.inventory.GetItemCount(ItemIndex.ExtraLife);
                            PlayerCharacterMasterController.instances[i].master.inventory.RemoveItem(ItemIndex.ExtraLife, itemCount);
                            PlayerCharacterMasterController.instances[i].master.inventory.GiveItem(ItemIndex.ExtraLife, itemCount);
                        }
                    }
                } catch(Exception e) {
                    Debug.Log(e);
                }
            };

            // ResetItem never clears TitanGoldDuringTP. Every other item goes through vanilla.
            On.RoR2.Inventory.ResetItem += (orig, self, item) => {
                if(item == ItemIndex.TitanGoldDuringTP) {
                    Debug.Log("ChampionsRingCore - Did not remove Halcyon");
                    return;
                }
                else { orig(self, item); }
            };

            // With arrayFF on, vanilla detonation is replaced by moving the battery's state
            // machine to a new BatteryState. With it off, vanilla detonation runs only outside the
            // bazaar.
            On.EntityStates.QuestVolatileBattery.CountDown.Detonate += (orig, self) => {
                if (arrayFF.Value) {
                    self.outer.SetNextState(new BatteryState());
                }
                else { 
                    if(!ChampionsRingCore.inBazaar) {
                        orig(self);
                    }
                }
            };

            On.RoR2.CombatDirector.OnEnable += (orig, self) => {
                orig(self);
                // Applied after vanilla enable on each director.
                self.eliteBias *= eliteCostMult.Value;
            };

            On.RoR2.FireworkLauncher.FixedUpdate += (orig, self) =>
            {
                if (ChampionsRingCore.inBazaar) {
                    // Emptying the launcher's remaining count before vanilla runs leaves it with
                    // nothing to fire in the bazaar.
                    self.remaining = 0;
                }
                orig(self);
            };

            On.RoR2.ArenaMissionController.BeginRound += (orig, self) => {
                orig(self);
                // Checked after vanilla starts the round. The round must reach the configured
                // value and a draw in [0, X) must be below 1.
                if (self.currentRound >= ChampionsRingCore.addChampionItem.Value && eventRNG.RangeFloat(0f, ChampionsRingCore.addChampionChance.Value) < 1) {
                    Debug.Log("ChampionsRingCore - Starting Add item event");
                    foreach (var enemyItem in ChampionsRingCore.championTierItemsEnemy) {
                        Debug.Log(enemyItem);
                    }

                    // The enemy team's shared inventory is read from a private field through
                    // reflection.
                    Inventory inventory = self.GetFieldValue<Inventory>("inventory");
                    // Casting the float draw to int truncates, so with 11 parsed IDs the index
                    // runs 0 to 10, evenly.
                    ItemIndex item = ChampionsRingCore.championTierItemsEnemy[(int)eventRNG.RangeFloat(0, ChampionsRingCore.enemyItemCount)];
                    PickupIndex pickupIndex = new PickupIndex(item);
                    inventory.GiveItem(item);
                    Chat.SendBroadcastChat(new Chat.SimpleChatMessage { baseToken = "<color=#AA00FF>[WARNING] </color>" + pickupIndex + "<color=#AA00FF> has been integrated into the Cell...!</color>" });

                    // A TitanGoldDuringTP grant also gives enemies one ExtraLife, shown in the
                    // first disabled pickup display, which is enabled for it.
                    if (item == ItemIndex.TitanGoldDuringTP) {
                        //handled seperately for safety
                        PickupIndex extraLifeIndex = new PickupIndex(ItemIndex.ExtraLife);
                        inventory.GiveItem(ItemIndex.ExtraLife);
                        //Update miniboss item display to reflect what they have
                        for (int j = 0; j < self.pickupDisplays.Length; j++) {
                            PickupDisplay pickupDisplay = self.pickupDisplays[j];
                            if (!pickupDisplay.enabled) {
                                pickupDisplay.enabled = true;
                                pickupDisplay.SetPickupIndex(extraLifeIndex);
                                break;
                            }
                        }
                    }
                }
            };
            On.RoR2.ArenaMissionController.Awake += (orig, self) => {
                orig(self);
                // Both degeneration values are scaled once per controller, right after vanilla
                // Awake sets them.
                self.percentDegenPerSecond *= ChampionsRingCore.degenPercent.Value;
                self.degenTickFrequency *= ChampionsRingCore.degenFrequency.Value;
            };
            #endregion
            // Added after the vent hooks above, so an event's credit lands on top of the vent's.
            ChampionsRingEventModule.Awake();
        }

        /// <summary>
        /// Builds the scanner ward prefab from a temporary warbanner copy. Unity calls Start after
        /// Awake, so the prefab exists before the equipment hook can need it.
        /// </summary>
        public void Start()
        {
            Debug.Log("ChampionsRingCore - Creating scanner prefab...");
            GameObject warbanner = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/NetworkedObjects/WarbannerWard"), Vector3.zero, new Quaternion(0, 0, 0, 0));
            GameObject newObject = new GameObject("ScannerWardBase");
            // The NetworkIdentity lets copies be spawned with NetworkServer.Spawn, and the
            // TeamFilter is what the Scanner hook sets the ward's team on.
            newObject.AddComponent<NetworkIdentity>();
            newObject.AddComponent<TeamFilter>();
            Debug.Log("ChampionsRingCore - Added NewtworkIdentity and TeamFilter...");

            GameObject indicator = new GameObject("ScannerWardBaseIndicator");
            indicator.transform.parent = newObject.transform;

            //setting the scale essentially sets the size of the ward
            newObject.transform.localScale *= warbanner.GetComponent<BuffWard>().Networkradius * 2;

            // The indicator uses the warbanner's sphere mesh with a copy of the null safe ward's
            // material, tinted blue at 0.9 alpha so edits do not touch the original material.
            indicator.AddComponent<MeshFilter>().mesh = warbanner.transform.Find("Indicator").Find("IndicatorSphere").GetComponentInChildren<MeshFilter>().mesh;
            indicator.AddComponent<MeshRenderer>().material = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/Networkedobjects/NullSafeWard").transform.Find("Indicator").Find("IndicatorSphere").GetComponentInChildren<MeshRenderer>().material);
            indicator.GetComponent<MeshRenderer>().material.SetVector("_TintColor", new Vector4(0, 0, 1, 0.9f));

            Debug.Log("ChampionsRingCore - Created Indicator Prefab! - " + indicator);

            BuffWard buffWard = newObject.AddComponent<BuffWard>();
            buffWard.buffType = scannerBuffType;
            // Every 0.2 seconds the ward applies the buff for 0.5 seconds, so the buff lingers
            // about half a second after leaving the zone. The ward expires after bannerTime
            // seconds, 60 by default.
            buffWard.buffDuration = 0.5f;
            buffWard.expires = true;
            buffWard.interval = 0.2f;
            buffWard.Networkradius = warbanner.GetComponent<BuffWard>().Networkradius;
            buffWard.expireDuration = bannerTime;
            // Each spawned copy scales itself, indicator included, by its radius over this one.
            SyncWardSize syncWardSize = newObject.AddComponent<SyncWardSize>();
            syncWardSize.target = newObject;
            syncWardSize.ward = buffWard;
            syncWardSize.defaultRadius = buffWard.Networkradius;
            Debug.Log("ChampionsRingCore - Added BuffWard...");

            Debug.Log("ChampionsRingCore - Created newObject successfully! - " + newObject);

            // The clone is registered for networking, which is what lets the Scanner hook spawn
            // copies on clients.
            scannerWard = newObject.InstantiateClone("ScannerWard", true);

            // Only the temporary warbanner and the template are destroyed. The registered clone
            // stays as the prefab.
            UnityEngine.Object.Destroy(warbanner);
            UnityEngine.Object.Destroy(newObject);

            Debug.Log("ChampionsRingCore - Created scanner prefab successfully! - " + scannerWard);
            // Called after the ward prefab is finished.
            ChampionsRingEventModule.Start();
        }
    }
}
