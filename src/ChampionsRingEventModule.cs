/*
 * Adds random events to the Void Fields null ward by hooking its Active state. Start fills
 * ChampionsRingCore.possibleEvents from the config toggles, and Awake registers the hooks. When
 * Active is entered, one event is picked at random, or a forced one is kept; it is stored in
 * ChampionsRingCore.currentEvent and then carried out around the players. When Active is left,
 * that stored value decides what to undo and is then reset to None. Start must have filled the
 * list before a ward activates, or the pick finds no event.
 */
using BepInEx;
using BepInEx.Configuration;
using EntityStates.Missions.Arena.NullWard;
using RoR2;
using System.Linq;
using UnityEngine.Networking;
using UnityEngine;
using ShareSuite;

namespace ChampionsRingCore
{
    public class ChampionsRingEventModule : BaseUnityPlugin
    {

        public static void Awake()
        {
            On.EntityStates.Missions.Arena.NullWard.Active.OnEnter += (orig, self) =>
            {
                // orig runs first, so the ward's own activation completes before any event is
                // added on top.
                orig(self);
                if (ChampionsRingCore.eventEnable.Value)
                {
                    //Get Center of the group.
                    Vector3 center = new Vector3(0f, 0f, 0f);
                    // Only connected players whose master has a body are averaged. For example,
                    // bodies at (0,0,0) and (10,0,20) give (5,0,10), which the next step raises to
                    // (5,30,10).
                    int counted = 0;
                    for (int i = 0; i < PlayerCharacterMasterController.instances.Count; i++)
                    {
                        if (PlayerCharacterMasterController.instances[i].isConnected && PlayerCharacterMasterController.instances[i].master && PlayerCharacterMasterController.instances[i].master.GetBody() != null)
                        {
                            center += PlayerCharacterMasterController.instances[i].master.GetBody().transform.position;
                            counted++;
                        }
                    }
                    // Divides by the players counted above; with none, the center stays at the origin.
                    center /= System.Math.Max(counted, 1);
                    // The 30-unit lift is applied to the center that the drones are spawned
                    // around.
                    center.y += 30f;
                    //Select Event.
                    if (!ChampionsRingCore.forceEvent)
                    {
                        // possibleEvents is empty if every event toggle is off while events are
                        // enabled; then no event runs.
                        ChampionsRingCore.currentEvent = ChampionsRingCore.possibleEvents.Count > 0 ? ChampionsRingCore.possibleEvents[ChampionsRingCore.eventRNG.RangeInt(0, ChampionsRingCore.possibleEvents.Count)] : ChampionsRingCore.EventIndex.None;
                    }
                    else
                    {
                        // A forced event keeps the currentEvent value that is already stored and
                        // is used only once. Clearing the flag sends the next ward back to random
                        // picks.
                        ChampionsRingCore.forceEvent = false;
                    }
                    //Execute Event.
                    switch (ChampionsRingCore.currentEvent)
                    {
                        case ChampionsRingCore.EventIndex.None:
                            Debug.Log("ChampionsRingCore - No event Index");
                            break;

                        case ChampionsRingCore.EventIndex.MeteorDrone:
                            //MeteorDrone.
                            Chat.SendBroadcastChat(new Chat.SimpleChatMessage { baseToken = "The weak should fear the strong." }); // Notification
                            // Adds one to ShareSuite's VoidFieldLootCredit setting.
                            ShareSuite.ShareSuite.VoidFieldLootCredit.Value++; // x1 share credit.

                            // Both drones are built the same way from the EquipmentDroneMaster
                            // prefab. The master is instantiated, spawned on the network, and then
                            // given a body from the prefab's bodyPrefab at the same spot. The two
                            // spots are 5 units on either side of the center along z.
                            GameObject drone = MasterCatalog.FindMasterPrefab("EquipmentDroneMaster");
                            GameObject droneP1 = Object.Instantiate(drone, center + new Vector3(0f, 0f, -5f), Quaternion.identity);
                            CharacterMaster masterP1 = droneP1.GetComponent<CharacterMaster>();
                            NetworkServer.Spawn(droneP1);
                            masterP1.SpawnBody(drone.GetComponent<CharacterMaster>().bodyPrefab, center + new Vector3(0f, 0f, -5f), Quaternion.identity);
                            // The team is set on both the master and its spawned body, so each
                            // drone fights on the monster side.
                            masterP1.teamIndex = TeamIndex.Monster;
                            masterP1.GetBody().teamComponent.teamIndex = TeamIndex.Monster;
                            // Each drone carries Meteor equipment; the first drone gets 10
                            // BoostDamage and the second gets 4.
                            masterP1.GetBody().inventory.SetEquipmentIndex(EquipmentIndex.Meteor);
                            masterP1.GetBody().inventory.GiveItem(ItemIndex.BoostDamage, 10);

                            GameObject droneP2 = Object.Instantiate(drone, center + new Vector3(0f, 0f, 5f), Quaternion.identity);
                            CharacterMaster masterP2 = droneP2.GetComponent<CharacterMaster>();
                            NetworkServer.Spawn(droneP2);
                            masterP2.SpawnBody(drone.GetComponent<CharacterMaster>().bodyPrefab, center + new Vector3(0f, 0f, 5f), Quaternion.identity);
                            masterP2.teamIndex = TeamIndex.Monster;
                            masterP2.GetBody().teamComponent.teamIndex = TeamIndex.Monster;
                            masterP2.GetBody().inventory.SetEquipmentIndex(EquipmentIndex.Meteor);
                            masterP2.GetBody().inventory.GiveItem(ItemIndex.BoostDamage, 4);
                            break;

                        case ChampionsRingCore.EventIndex.TimeDistort:
                            //Time Warp.
                            Chat.SendBroadcastChat(new Chat.SimpleChatMessage { baseToken = "Time Warps around you." });
                            ShareSuite.ShareSuite.VoidFieldLootCredit.Value++;
                            // The time_scale command is submitted as the first player in the
                            // instance list, which sets the game speed to 1.5.
                            Console.instance.SubmitCmd(PlayerCharacterMasterController.instances[0].networkUser, "time_scale 1.5");

                            break;


                    }
                    
                }
                else
                {
                    // With events disabled, currentEvent is cleared so that OnExit has nothing to
                    // undo.
                    ChampionsRingCore.currentEvent = ChampionsRingCore.EventIndex.None;
                }
            };


            On.EntityStates.Missions.Arena.NullWard.Active.OnExit += (orig, self) =>
            {
                orig(self);
                // Only the time warp has something to undo.
                switch (ChampionsRingCore.currentEvent)
                {
                    case ChampionsRingCore.EventIndex.None:
                        break;
                    case ChampionsRingCore.EventIndex.MeteorDrone:
                        break;
                    case ChampionsRingCore.EventIndex.TimeDistort:
                        Chat.SendBroadcastChat(new Chat.SimpleChatMessage { baseToken = "Time returns to normal." });
                        // Sets time_scale to 1.3 through the same first player's network user.
                        Console.instance.SubmitCmd(PlayerCharacterMasterController.instances[0].networkUser, "time_scale 1.3");
                        break;
                    default:
                        break;
                }
                // Resetting here keeps a later ward exit from repeating this undo.
                ChampionsRingCore.currentEvent = ChampionsRingCore.EventIndex.None;
                Debug.Log("ChampionsRingCore - Excecuted OnExit() code succesfully");
            };

        }

        public static void Start()
        {
            // Each enabled toggle adds its event once per call. Calling Start again would
            // therefore add duplicates, which would weight the random pick toward those events.
            if (ChampionsRingCore.eventEnable.Value)
            {
                if (ChampionsRingCore.eventMeteor1.Value)
                {
                    ChampionsRingCore.possibleEvents.Add(ChampionsRingCore.EventIndex.MeteorDrone);
                    Debug.Log("Champions Ring Core - Event Added - Meteor Drone");
                }
                if (ChampionsRingCore.eventTime1.Value)
                {
                    ChampionsRingCore.possibleEvents.Add(ChampionsRingCore.EventIndex.TimeDistort);
                    Debug.Log("Champions Ring Core - Event Added - Time Distort");
                }
            }
        }

    }
}
