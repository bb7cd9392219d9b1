/*
 * Runs the plugin's console commands through Game.Command, which submits each line as player 0's
 * network user, and checks what each one changes or prints. This covers the shared ShareSuite loot
 * credit, the run's stage count and stopwatch, slain flags and revived bodies, the arena
 * controller's rounds, the forced event, and player listings.
 */
using System.Linq;
using RoR2;
using UnityEngine;
using Xunit;

namespace ChampionsRingCore.Tests
{
    /// <summary>The plugin's console commands, typed at the game console.</summary>
    [Collection("Game")]
    public class CommandTests
    {
        [Fact]
        public void SetRewardsPrintsOrSetsTheCredit()
        {
            Game.NewRun();
            Game.Command("set_rewards 7");
            Assert.Equal(7, ShareSuite.ShareSuite.VoidFieldLootCredit.Value);
            // A bare set_rewards echoes the command and prints the current value; carriage returns
            // are stripped so the compare also holds where the console writes CRLF.
            Assert.Equal("] set_rewards\n7\n", Game.Output(() => Game.Command("set_rewards")).Replace("\r", ""));
        }

        [Fact]
        public void BazaarNumberSetsStagesAndStopwatchAndRejectsANonNumber()
        {
            Game.NewRun();
            Game.Command("bazaar_number 3");
            // Bazaar number 3 gives 6 cleared stages and 2100 seconds on the stopwatch.
            Assert.Equal((6, 2100f), (Run.instance.stageClearCount, Run.instance.GetRunStopwatch()));

            // The set_rewards run after the bad bazaar_number still takes effect, so the failure
            // is reported as a ConCommandException and the console keeps working.
            string output = Game.Output(() => { Game.Command("bazaar_number x"); Game.Command("set_rewards 2"); });
            Assert.Contains("Command \"bazaar_number\" failed: ConCommandException", output);
            Assert.Equal(2, ShareSuite.ShareSuite.VoidFieldLootCredit.Value);
        }

        [Fact]
        public void SlayAndUnslayKillAndReviveAValidPlayerOnly()
        {
            Game.NewRun();
            Game.Command("slay 1");
            Assert.True(ChampionsRingCore.slain[1]);
            Assert.True(Game.Player(1).IsDeadAndOutOfLivesServer());

            Game.Command("unslay 1");
            Assert.False(ChampionsRingCore.slain[1]);
            Assert.True(Game.Player(1).GetBody().healthComponent.alive);
            // NewRun places player i at x = 3i, so player 1 is revived at its start point (3, 0,
            // 0).
            Assert.Equal("(3.0, 0.0, 0.0)", Game.Player(1).GetBody().transform.position.ToString());

            // A slain body the game has cleaned up: unslay brings the player back where they fell.
            Game.Command("slay 1");
            // The body object is destroyed while slain, and unslay still brings player 1 back at
            // (3, 0, 0).
            Object.Destroy(Game.Player(1).GetBodyObject());
            Game.Command("unslay 1");
            Assert.True(Game.Player(1).GetBody().healthComponent.alive);
            Assert.Equal("(3.0, 0.0, 0.0)", Game.Player(1).GetBody().transform.position.ToString());

            // With two players, index 5 is out of range, and each command prints the same
            // rejection once.
            string output = Game.Output(() => { Game.Command("slay 5"); Game.Command("unslay 5"); });
            Assert.Equal(2, output.Split('\n').Count(l => l.Contains("5 is not a valid player number.")));
        }

        [Fact]
        public void VentNumberReplaysRoundsOnASpawnedArenaController()
        {
            Game.NewRun();
            Game.Items(0).GiveItem(ItemIndex.TreasureCache, 7);
            Game.Items(1).GiveItem(ItemIndex.TreasureCache, 3);
            Game.Command("vent_number 4");
            // Before any arena controller exists there is nothing to replay, and the vent count
            // stays 0.
            Assert.Equal(0, ChampionsRingCore.cellVentsCompleted);

            // AMC spawns the ArenaMissionController that the second vent_number works on.
            Game.Command("AMC");
            ArenaMissionController controller = ArenaMissionController.instance;
            Assert.NotNull(controller);
            Game.Command("vent_number 4");
            // Replaying to round 4 leaves three rounds cleared, with two monster types, two Tier1
            // items, 360 seconds and a loot credit of 5.
            Assert.Equal((4, 3, 4), (controller.currentRound, controller.clearedRounds, ChampionsRingCore.cellVentsCompleted));
            Assert.Equal(2, controller.monsterTypes.Count);
            Assert.Equal(2, controller.inventory.GetTotalItemCountOfTier(ItemTier.Tier1));
            Assert.Equal(360f, Run.instance.GetRunStopwatch());
            Assert.Equal(5, ShareSuite.ShareSuite.VoidFieldLootCredit.Value);
        }

        [Fact]
        public void ForceEventSetsOrClearsTheNextEvent()
        {
            Game.NewRun();
            Assert.Contains("TimeDistort", Game.Output(() => Game.Command("force_event 1")));
            // Index 1 is TimeDistort; force_event 0 gives MeteorDrone, as EventTests shows.
            Assert.Equal((ChampionsRingCore.EventIndex.TimeDistort, true), (ChampionsRingCore.currentEvent, ChampionsRingCore.forceEvent));
            Game.Command("force_event -1");
            Assert.False(ChampionsRingCore.forceEvent);
        }

        [Fact]
        public void CrlistAndPosListEveryPlayer()
        {
            Game.NewRun();
            Game.Items(1).GiveItem(ItemIndex.Tooth, 4);
            Game.Items(1).GiveItem(ItemIndex.Infusion, 2);
            Game.Items(1).GiveItem(ItemIndex.ExtraLife, 1);
            Game.Items(1).GiveItem((ItemIndex)86, 1);
            string list = Game.Output(() => Game.Command("crlist"));
            Assert.Contains("(0): Player1 is connected.", list);
            Assert.Contains("(1): Player2 is connected.", list);
            // Player 2's credit line reads 70 for the items given above, and both equipment slots
            // are empty.
            Assert.Contains("Item Credit: 70 - Equipments: None and None", list);

            string positions = Game.Output(() => Game.Command("pos"));
            // The positions follow NewRun's spacing of three units along x per player.
            Assert.Contains("(0.0, 0.0, 0.0)", positions);
            Assert.Contains("(3.0, 0.0, 0.0)", positions);

            // A player with no body does not stop the list.
            Object.Destroy(Game.Player(0).GetBodyObject());
            Assert.Contains("(3.0, 0.0, 0.0)", Game.Output(() => Game.Command("pos")));
        }

        [Fact]
        public void UnhalcyonStripsTheRageBundleFromRagingPlayersOnly()
        {
            Game.NewRun();
            Inventory raging = Game.Items(0);
            raging.GiveItem(ItemIndex.HealthDecay, 10);
            raging.GiveItem((ItemIndex)99, 1);
            raging.GiveItem((ItemIndex)100, 9);
            raging.GiveItem(ItemIndex.NearbyDamageBonus, 100);
            raging.GiveItem(ItemIndex.Tooth, 50);
            Game.Items(1).GiveItem(ItemIndex.HealthDecay, 10);
            Game.Items(1).GiveItem(ItemIndex.Tooth, 50);
            Game.Command("unhalcyon");
            // An empty acquisition order means player 0 loses every item it held, not only the
            // five from the bundle.
            Assert.Empty(raging.itemAcquisitionOrder);
            // Player 1 holds only two of the five, so it counts as not raging and keeps them.
            Assert.Equal((10, 50), (Game.Items(1).GetItemCount(ItemIndex.HealthDecay), Game.Items(1).GetItemCount(ItemIndex.Tooth)));
        }
    }
}
