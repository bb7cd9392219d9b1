/*
 * Drives the arena null ward's state machine from Game.NewArena: entering Active starts a vent
 * event, and returning to Idle ends it. The event is drawn from possibleEvents unless force_event
 * picked one, which is used once and then dropped. Both the forced flag and the pool are static
 * and shared with the other test classes, so the tests set or restore them.
 */
using System.Linq;
using EntityStates.Missions.Arena.NullWard;
using RoR2;
using UnityEngine;
using Xunit;

namespace ChampionsRingCore.Tests
{
    [Collection("Game")]
    public class EventTests
    {
        [Fact]
        public void VentStartRunsAnEventFromThePoolAndVentEndUndoesIt()
        {
            EntityStateMachine ward = Game.NewArena();
            // force_event in other tests can leave this flag set, so it is cleared to get a drawn
            // event.
            ChampionsRingCore.forceEvent = false;
            string start = Game.Output(() => ward.SetNextState(new Active()));
            Assert.Contains(ChampionsRingCore.currentEvent, new[] { ChampionsRingCore.EventIndex.MeteorDrone, ChampionsRingCore.EventIndex.TimeDistort });
            Assert.True(start.Contains("The weak should fear the strong.") || start.Contains("Time Warps around you."));
            // Starting an event sets the shared loot credit to 4.
            Assert.Equal(4, ShareSuite.ShareSuite.VoidFieldLootCredit.Value);

            string end = Game.Output(() => ward.SetNextState(new EntityStates.Idle()));
            Assert.Contains("[Chat] Time returns to normal.", end);
            // The end of the event leaves the time scale at 1.3, the same value bazaar entry
            // leaves.
            Assert.Equal(1.3f, Time.timeScale);
            Assert.Equal(ChampionsRingCore.EventIndex.None, ChampionsRingCore.currentEvent);

            // Both event toggles off leave the pool empty: no event runs and the ward goes on.
            var pool = ChampionsRingCore.possibleEvents.ToList();
            // possibleEvents is static, so it is copied and restored in the finally block to keep
            // the pool for later tests even if an assert fails.
            ChampionsRingCore.possibleEvents.Clear();
            try {
                Assert.Contains("No event Index", Game.Output(() => ward.SetNextState(new Active())));
                Assert.Equal(ChampionsRingCore.EventIndex.None, ChampionsRingCore.currentEvent);
            } finally {
                ChampionsRingCore.possibleEvents.AddRange(pool);
            }
        }

        [Fact]
        public void ForcedEventsRunOnceWithTheirEffects()
        {
            EntityStateMachine ward = Game.NewArena();
            // Index 0 forces MeteorDrone; the flag is cleared after this one use.
            Game.Command("force_event 0");
            string meteor = Game.Output(() => ward.SetNextState(new Active()));
            Assert.Contains("[Chat] The weak should fear the strong.", meteor);
            Assert.False(ChampionsRingCore.forceEvent);
            // Sorting by z gives the two drones a fixed order: the one at z = -5 holds 10
            // BoostDamage and the one at z = 5 holds 4.
            CharacterMaster[] drones = Object.FindObjectsOfType<CharacterMaster>().Where(m => m.name.StartsWith("EquipmentDroneMaster")).OrderBy(m => m.GetBody().transform.position.z).ToArray();
            Assert.Equal(2, drones.Length);
            Assert.Equal(new[] { "(1.5, 30.0, -5.0)", "(1.5, 30.0, 5.0)" }, drones.Select(d => d.GetBody().transform.position.ToString()));
            Assert.Equal(new[] { 10, 4 }, drones.Select(d => d.inventory.GetItemCount(ItemIndex.BoostDamage)));
            Assert.All(drones, d => Assert.Equal((TeamIndex.Monster, EquipmentIndex.Meteor), (d.GetBody().teamComponent.teamIndex, d.inventory.currentEquipmentIndex)));
            Assert.Equal(4, ShareSuite.ShareSuite.VoidFieldLootCredit.Value);
            // Ending the meteor event prints no time message.
            Assert.DoesNotContain("Time returns to normal.", Game.Output(() => ward.SetNextState(new EntityStates.Idle())));

            Game.Command("force_event 1");
            string warp = Game.Output(() => ward.SetNextState(new Active()));
            Assert.Contains("[Chat] Time Warps around you.", warp);
            // TimeDistort speeds time to 1.5 while it runs.
            Assert.Equal(1.5f, Time.timeScale);
            Assert.Equal(4, ShareSuite.ShareSuite.VoidFieldLootCredit.Value);
        }
    }
}
