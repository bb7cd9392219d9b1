/*
 * Drives the ChampionsRingCore run and arena hooks through a scripted game harness and checks what
 * they produce. It covers run start resetting state and loading item lists, cell vent start and
 * end (timer, loot credit, barrels, shrines, revives, stripping), stage-exit routing, holdout
 * counting, final-fight extra lives and arena round items. Every test writes static fields on C
 * and the shared Run, so the "Game" collection runs them one at a time. The try/finally blocks
 * restore the config values the other tests expect.
 */
using System.Linq;
using EntityStates;
using EntityStates.Missions.Arena.NullWard;
using EntityStates.Missions.BrotherEncounter;
using RoR2;
using UnityEngine;
using Xunit;
using C = ChampionsRingCore.ChampionsRingCore;
using I = RoR2.ItemIndex;
using X = RoR2.Xoroshiro128Plus;

namespace ChampionsRingCore.Tests
{
    [Collection("Game")]
    public class RunAndArenaTests
    {
        static Run R => Run.instance;
        /// <summary>
        /// The credit is read back from ShareSuite's config after each vent; the asserted values
        /// show that the vent start writes it there.
        /// </summary>
        static int Credit => ShareSuite.ShareSuite.VoidFieldLootCredit.Value;
        static bool Alive(int i) => Game.Player(i).GetBody().healthComponent.alive;
        static void Give(int i, I item, int n = 1) => Game.Items(i).GiveItem(item, n);
        static int Count(int i, I item) => Game.Items(i).GetItemCount(item);

        /// <summary>
        /// Event mode is switched off and exitTime cleared before a fresh ward is built, so every
        /// caller must switch eventEnable back on in its finally block.
        /// </summary>
        static EntityStateMachine Arena()
        {
            C.eventEnable.Value = false;
            C.exitTime = false;
            return Game.NewArena();
        }

        /// <summary>
        /// Vent captures the harness output printed while the ward enters Active, where spawns,
        /// chat lines and credit messages appear. EndVent needs its Tick because revives and
        /// restocks only show after one.
        /// </summary>
        static string Vent(EntityStateMachine w) => Game.Output(() => w.SetNextState(new Active()));
        static void EndVent(EntityStateMachine w) { w.SetNextState(new Idle()); Game.Tick(); }
        /// <summary>
        /// Single throws unless exactly one purchasable sits at height y, compared as an exact
        /// float, so each height used below must identify one spawned interactable.
        /// </summary>
        static PurchaseInteraction At(float y) => Object.FindObjectsOfType<PurchaseInteraction>().Single(p => p.transform.position.y == y);

        [Fact]
        public void RunStartParsesListsResetsSeedsAndGoesToBazaarAfter30Ticks()
        {
            // Every field the run start must reset is dirtied first, so the tuple assertion below
            // proves each one was cleared.
            C.slain[1] = true; C.seedCount[0] = 5; C.cellVentsCompleted = 4; C.bazaarVisitNumber = 2; C.inBazaar = true; C.lunarMaxCrown = 3;
            Game.NewRun(3, 7);
            I[] ids(params int[] n) => n.Select(i => (I)i).ToArray();
            Assert.Equal(ids(86, 5, 31, 2, 35, 38, 51, 97, 68, 75, 80, 112, 90, 111, 43), C.championTierItems.Take(15));
            // The custom slots are written at count + 1.., so slot 15 is skipped.
            Assert.Equal(ids(127, 140, 142), C.championTierItems.Skip(16).Take(3));
            Assert.Equal(ids(49, 120, 35, 82, 96, 2, 35, 38, 97, 112, 43), C.championTierItemsEnemy.Take(11));
            Assert.Equal((11, 8, false, 0, 0, 0, false, 0), (C.enemyItemCount, C.equipmentCount, C.slain[1], C.seedCount[0], C.cellVentsCompleted, C.bazaarVisitNumber, C.inBazaar, C.lunarMaxCrown));
            // The 7 passed to NewRun reappears here: the expected event RNG is a Xoroshiro seeded
            // with the first ulong drawn from one seeded with 7.
            Assert.Equal(new X(new X(7).nextUlong).nextUlong, C.eventRNG.nextUlong);

            // The bazaar transition fires on exactly the 30th tick: 29 ticks print no next_stage
            // line, and one more prints it.
            Assert.DoesNotContain("next_stage", Game.Output(() => Game.Tick(29)));
            Assert.Contains("] next_stage bazaar", Game.Output(() => Game.Tick()));
            Assert.Equal("bazaar", R.sceneName);
        }

        [Fact]
        public void CellVentStartAddsTimeCreditBarrelsAndShrines()
        {
            try {
                var ward = Arena();
                R.SetRunStopwatch(100f);
                Give(0, I.TreasureCache, 5);
                Give(1, I.TPHealingNova);
                Give(1, I.MonstersOnShrineUse);
                var output = Vent(ward);
                // Starting at 100 seconds, the first vent moves the stopwatch to 190, adding 90.
                // With 5 caches on player 0, the credit becomes 4, which the chat line reports.
                Assert.Equal((190f, 1, 4), (R.GetRunStopwatch(), C.cellVentsCompleted, Credit));
                Assert.Contains("[Chat] <color=#AA00FF>Timer Updated</color>", output);
                Assert.Contains("Drops for cell vent 1 updated to 4.", output);
                // The slain test checks that the x 0 barrel disappears when player 0 is slain,
                // which ties each barrel to its player.
                Assert.Contains("[Spawn] iscBarrel1 at (0.0, -1.0, 0.0)", output);
                Assert.Contains("[Spawn] iscBarrel1 at (3.0, -1.0, 0.0)", output);
                // Shrines spawned by the vent are free: the purchasable at height 1.75 and the one
                // at height 7, placed at x -10, both cost 0.
                Assert.Equal(0, At(1.75f).cost);
                Assert.Equal((-10f, 0), (At(7f).transform.position.x, At(7f).cost));
            } finally { C.eventEnable.Value = true; }
        }

        [Fact]
        public void CellVentEndAddsArrayCreditThenRevivesStripsRestocksAndUnrages()
        {
            try {
                var ward = Arena();
                // Eight completed vents make this the ninth, which pays credit 2 here.
                C.cellVentsCompleted = 8;
                for(int i = 0; i < 2; i++) {
                    var inv = Game.Items(i);
                    inv.SetEquipmentIndex(EquipmentIndex.QuestVolatileBattery);
                    // Fills slot 1 with the battery as well, then switches back to slot 0.
                    inv.SetActiveEquipmentSlot(1); inv.SetEquipmentIndex(EquipmentIndex.QuestVolatileBattery); inv.SetActiveEquipmentSlot(0);
                }
                var p0 = Game.Items(0);
                p0.GiveItem(I.CaptainDefenseMatrix, 2); p0.GiveItem(I.ExtraLifeConsumed, 2);
                p0.GiveItem(I.HealthDecay, 10); p0.GiveItem((I)99); p0.GiveItem((I)100, 9);
                p0.GiveItem(I.NearbyDamageBonus, 100); p0.GiveItem(I.Tooth, 50);
                Game.Player(1).GetBody().healthComponent.Suicide();
                Vent(ward);
                // Idle is entered without a tick: the credit is already 2 but player 1 is still
                // dead, so the revive waits for the following Tick.
                ward.SetNextState(new Idle());
                Assert.Equal(2, Credit);
                Assert.False(Alive(1));
                Game.Tick();
                Assert.Equal((true, 0), (Alive(1), Count(1, I.ExtraLifeConsumed)));
                // Microbots and the rage bundle gone, one of two consumed Dio's restocked.
                Assert.Equal(new[] { I.ExtraLife, I.ExtraLifeConsumed }, p0.itemAcquisitionOrder.OrderBy(i => i));
                Assert.Equal((1, 1), (Count(0, I.ExtraLife), Count(0, I.ExtraLifeConsumed)));
            } finally { C.eventEnable.Value = true; }
        }

        [Fact]
        public void VentCreditTiersAndCapsAndVent9Boss()
        {
            try {
                var ward = Arena();
                C.useBoss = true;
                C.bazaarVisitNumber = 2;
                Give(0, I.TreasureCache, 7);
                Give(1, I.TreasureCache, 3);
                Give(0, I.BossDamageBonus, 3);
                // Player 0 holds 7 caches and 3 boss-damage items, and player 1 holds 3 caches.
                // Vents 1–4 pay 5, vents 5–8 pay 4, and vents 9 and later pay 1. With useBoss set,
                // only vent 9 spawns the lunar scavenger at height 50.
                foreach((int vent, int credit) in new[] { (1, 5), (4, 5), (5, 4), (8, 4), (9, 1), (10, 1) }) {
                    C.cellVentsCompleted = vent - 1;
                    var output = Vent(ward);
                    Assert.Equal((vent, credit), (vent, Credit));
                    Assert.Equal(vent == 9, output.Contains("[Spawn] ScavLunar2Master(Clone) at (1.5, 50.0, 0.0)"));
                }
                // Raising player 0 to 47 caches and 23 boss-damage items makes vents 1 and 5 both
                // pay 8, so the early and middle tiers meet at the same cap.
                Give(0, I.TreasureCache, 40);
                Give(0, I.BossDamageBonus, 20);
                int pay(int vent) { C.cellVentsCompleted = vent - 1; Vent(ward); return Credit; }
                Assert.Equal((8, 8), (pay(1), pay(5)));
                // A whiteDrops of -20 drives the credit to 0 rather than below it.
                C.whiteDrops = -20;
                Assert.Equal(0, pay(1));
            } finally { C.eventEnable.Value = true; C.useBoss = false; C.whiteDrops = 3; }
        }

        [Fact]
        public void LeptonShrineLayoutsAndDiosShrinePrice()
        {
            try {
                var ward = Arena();
                Give(0, I.TPHealingNova, 3);
                var three = Vent(ward);
                // Splitting on the spawn tag and subtracting one counts the shrine spawns: 3 novas
                // give 3 shrines.
                Assert.Equal(3, three.Split("[Spawn] iscShrineHealing").Length - 1);
                Assert.Contains("iscShrineHealing at (-2.9, 0.0, -25.8)", three);

                Give(0, I.TPHealingNova, 7);
                var ten = Vent(ward);
                // Ten novas on player 0 yield only 8 shrines, in a different layout.
                Assert.Equal(8, ten.Split("[Spawn] iscShrineHealing").Length - 1);
                Assert.Contains("iscShrineHealing at (5.1, 0.0, 25.5)", ten);

                // With the Dio's shrine option on and a fresh ward, one nova on each player spawns
                // a single healing shrine. The purchasable at height 2 then costs 987 at
                // difficulty coefficient 3.
                C.useDiosShrine.Value = true;
                ward = Arena();
                R.difficultyCoefficient = 3f;
                Give(0, I.TPHealingNova);
                Give(1, I.TPHealingNova);
                var dios = Vent(ward);
                Assert.Equal(1, dios.Split("[Spawn] iscShrineHealing").Length - 1);
                Assert.Equal(987, At(2f).cost);
            } finally { C.eventEnable.Value = true; C.useDiosShrine.Value = false; }
        }

        [Fact]
        public void SlainStayDeadUnbarreledAndNerfWithholdsDiosFromTheDead()
        {
            try {
                var ward = Arena();
                // A third player, index 2, stays alive, and its single defense matrix survives the
                // vent end.
                PlayerCharacterMasterController.CreatePlayer("Captain", new Vector3(6f, 0f, 0f), "CaptainBody");
                Give(2, I.CaptainDefenseMatrix);
                // Slain player 0 gets no barrel at x 0 and stays dead after the vent; both dead
                // players hold one consumed Dio's.
                C.slain[0] = true;
                Give(1, I.HealthDecay);
                for(int i = 0; i < 2; i++) {
                    Game.Player(i).GetBody().healthComponent.Suicide();
                    Game.Items(i).GiveItem(I.ExtraLifeConsumed);
                }
                Assert.DoesNotContain("iscBarrel1 at (0.0, -1.0, 0.0)", Vent(ward));
                EndVent(ward);
                // With nerfDios on, player 1 also stays dead and gets no Dio's back.
                Assert.Equal((false, false, 1, 1, 1, 0), (Alive(0), Alive(1), Count(2, I.CaptainDefenseMatrix), Count(0, I.ExtraLifeConsumed), Count(1, I.ExtraLifeConsumed), Count(1, I.ExtraLife)));

                // With nerfDios off, player 1's consumed Dio's returns as an ExtraLife, while
                // slain player 0 stays dead and keeps its consumed one.
                C.nerfDios.Value = false;
                Vent(ward);
                EndVent(ward);
                Assert.Equal((0, 1, false, 1, 0), (Count(1, I.ExtraLifeConsumed), Count(1, I.ExtraLife), Alive(0), Count(0, I.ExtraLifeConsumed), Count(0, I.ExtraLife)));
            } finally { C.eventEnable.Value = true; C.nerfDios.Value = true; }
        }

        [Fact]
        public void ExitsRouteBazaarToArenaElseToBazaarAndSeersDoNothing()
        {
            Game.NewRun();
            var exit = new GameObject("Exit").AddComponent<SceneExitController>();
            C.inBazaar = true;
            // Leaving the bazaar sends the run to the arena, and an exit from anywhere else that
            // uses the run's next scene goes to the bazaar.
            exit.Begin();
            Assert.Equal("arena", R.sceneName);
            exit.useRunNextStageScene = true;
            C.inBazaar = false;
            exit.Begin();
            Assert.Equal("bazaar", R.sceneName);

            var seer = new GameObject("Seer").AddComponent<SeerStationController>();
            seer.targetScene = SceneCatalog.GetSceneDefFromSceneName("goolake");
            // The seer's target is dropped, leaving nextStageScene null.
            seer.SetRunNextStageToTarget();
            Assert.Null(R.nextStageScene);
        }

        [Fact]
        public void ExitGoesToMoonAfterBazaarVisitTotalAndFixedExitsAreLeftAlone()
        {
            Game.NewRun();
            var exit = new GameObject("Exit").AddComponent<SceneExitController>();
            // After 3 bazaar visits the exit still goes to the bazaar; at 4 it goes to the moon.
            foreach((int visits, string scene) in new[] { (3, "bazaar"), (4, "moon") }) {
                C.inBazaar = false;
                C.bazaarVisitNumber = visits;
                exit.useRunNextStageScene = true;
                exit.Begin();
                Assert.Equal(scene, R.sceneName);
            }
            // A set destinationScene is honoured even with 4 visits counted and
            // useRunNextStageScene still true from the loop.
            exit.destinationScene = SceneCatalog.GetSceneDefFromSceneName("blackbeach");
            exit.Begin();
            Assert.Equal("blackbeach", R.sceneName);
        }

        [Fact]
        public void HoldoutZonesCountOneWhileALivingConnectedPlayerHolds101()
        {
            Game.NewRun();
            var zone = new GameObject("Zone").AddComponent<HoldoutZoneController>();
            (int, int) counts() => (zone.CountLivingPlayers(), HoldoutZoneController.CountPlayersInRadius(new Vector3(100f, 0f, 0f), 1f, TeamIndex.Player));
            Assert.Equal((2, 0), counts());
            // Holding (I)101 takes player 1 out of the living count and makes it count inside the
            // radius at x 100.
            Give(1, (I)101);
            Assert.Equal((1, 1), counts());
            var p1 = PlayerCharacterMasterController.instances[1];
            // A disconnected holder loses both effects, giving (2, 0). A dead holder is neither
            // living nor counted, giving (1, 0).
            p1.isConnected = false;
            Assert.Equal((2, 0), counts());
            p1.isConnected = true;
            Game.Player(1).GetBody().healthComponent.Suicide();
            Assert.Equal((1, 0), counts());
        }

        [Fact]
        public void FinalFightPhasesGiveEachPlayerADios()
        {
            Game.NewRun();
            var moon = new GameObject("Moon").AddComponent<EntityStateMachine>();
            moon.SetNextState(new Phase1());
            Assert.Equal((1, 1), (Count(0, I.ExtraLife), Count(1, I.ExtraLife)));
            // A player with no body does not stop the players after them.
            Object.Destroy(Game.Player(0).GetBodyObject());
            // Phases 2 to 4 each add one more, reaching 4 for both players, and that includes
            // player 0, whose body was destroyed.
            moon.SetNextState(new Phase2());
            moon.SetNextState(new Phase3());
            moon.SetNextState(new Phase4());
            Assert.Equal((4, 4), (Count(0, I.ExtraLife), Count(1, I.ExtraLife)));
        }

        [Fact]
        public void DirectorsFireworksAndArenaControllerAdjusted()
        {
            Game.NewRun();
            Assert.Equal(0.5f, new GameObject("Director").AddComponent<CombatDirector>().eliteBias);
            var fireworks = new GameObject("Fireworks").AddComponent<FireworkLauncher>();
            // Outside the bazaar, one FixedUpdate leaves 9 fireworks remaining; in the bazaar it
            // leaves 0.
            fireworks.FixedUpdate();
            Assert.Equal(9, fireworks.remaining);
            C.inBazaar = true;
            fireworks.FixedUpdate();
            Assert.Equal(0, fireworks.remaining);

            C.cellVentsCompleted = 5;
            // Entering the arena resets the completed vent count from 5 to 0 and sets the degen
            // values to 2 and 0.5.
            R.AdvanceStage("arena");
            var arena = ArenaMissionController.instance;
            Assert.Equal((0, 2f, 0.5f), (C.cellVentsCompleted, arena.percentDegenPerSecond, arena.degenTickFrequency));
            for(int i = 0; i < 8; i++) {
                arena.BeginRound();
            }
            // Eight rounds pass first. The ninth, with the event RNG seeded 5, adds (I)49, the
            // head of the enemy list, to the arena inventory and prints a warning naming it.
            C.eventRNG = new X(5);
            var output = Game.Output(() => arena.BeginRound());
            Assert.Equal(new[] { (I)49 }, arena.inventory.itemAcquisitionOrder);
            Assert.Contains("[WARNING] </color>ItemIndex.49<color=#AA00FF> has been integrated into the Cell...!", output);
        }

        [Fact]
        public void ArenaItemNeedsRound9AndRollAndSeedAddsDiosOnFirstFreeDisplay()
        {
            try {
                // Restricts the enemy list to the single TitanGoldDuringTP id, so any item added
                // must be that one.
                C.championTiersEnemy.Value = ";" + (int)I.TitanGoldDuringTP + ";";
                Game.NewRun();
                R.AdvanceStage("arena");
                var arena = ArenaMissionController.instance;
                C.eventRNG = new X(5);
                // Eight seed-5 rounds add nothing, so no round before the ninth adds an item.
                for(int i = 0; i < 8; i++) {
                    arena.BeginRound();
                }
                Assert.Empty(arena.inventory.itemAcquisitionOrder);
                // Round nine with seed 3 also adds nothing, so reaching round nine is not enough
                // and the roll must succeed too.
                C.eventRNG = new X(3);
                arena.BeginRound();
                Assert.Empty(arena.inventory.itemAcquisitionOrder);
                // Each later seed-5 round adds the item plus a Dio's shown on the first display
                // not yet showing one: first only the first display, then both.
                foreach(bool[] shown in new[] { new[] { true, false }, new[] { true, true } }) {
                    C.eventRNG = new X(5);
                    arena.BeginRound();
                    Assert.Equal(shown, arena.pickupDisplays.Select(d => d.enabled && d.pickupIndex.itemIndex == I.ExtraLife));
                }
                // Two successful rounds leave two of each item, and the finally block restores the
                // default enemy list.
                Assert.Equal((2, 2), (arena.inventory.GetItemCount(I.TitanGoldDuringTP), arena.inventory.GetItemCount(I.ExtraLife)));
            } finally { C.championTiersEnemy.Value = C.championTierEnemyDefault; }
        }
    }
}
