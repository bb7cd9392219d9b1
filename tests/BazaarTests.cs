/*
 * Checks the plugin's bazaar rules by driving a live run through the Game helpers and reading back
 * the static settings on C, inventories and the captured console text. Enter moves the run to the
 * bazaar and ticks once, so the Newt's spawns, gifts and strips all show up in one output string
 * that Lines counts by prefix. Shop builds a lunar-coin terminal the plugin then reprices, focuses
 * or locks, and the scrapper helpers build a picker over a fixed seven-item inventory. Every test
 * shares the static settings, so the constructor and Dispose put them back to their defaults
 * around each test.
 */
using System.Linq;
using RoR2;
using UnityEngine;
using Xunit;
using C = ChampionsRingCore.ChampionsRingCore;
using static RoR2.CostTypeIndex;
using static RoR2.ItemIndex;

namespace ChampionsRingCore.Tests
{
    // J10-J15: bazaar entry and exit, the Newt, caps, terminals, purchases, scrapper.
    [Collection("Game")]
    public class BazaarTests : System.IDisposable
    {
        const ItemIndex Recycled = (ItemIndex)12, Champion = (ItemIndex)86, Red = (ItemIndex)101;

        /// <summary>
        /// xUnit builds a new instance for each test and disposes it afterwards, so calling Dispose
        /// here as well means each test starts from defaults, even if an earlier test failed
        /// midway.
        /// </summary>
        public BazaarTests() => Dispose();

        // The plugin's copied settings these tests rely on, at their defaults.
        public void Dispose()
        {
            // inBazaar and equipmentCount are not reset here, so tests that rely on them set them
            // themselves.
            C.spawnPrinters = C.scrapper = C.useFuelArray = C.spawnEquipment = C.focusPrinters = C.scrapReds = C.scrapLunars = true;
            C.yellowPrinters = C.scrapAny = C.scrapPSG = C.gouged = C.isFocused = false;
            C.blueCost = RedItem;
            C.blueCostNum = 3;
            C.purityCap = C.stridesCap = C.gougeCap = 1;
            // Time scale is global to the process and both bazaar entry and the vent events change
            // it (1.3 or 1.5 in these tests), so it is put back to 1.
            Time.timeScale = 1f;
        }

        /// <summary>
        /// The stage change and one tick run inside Output, so every chat and spawn line printed on
        /// arrival lands in the returned string; the tick lets the per-frame bazaar work run once.
        /// </summary>
        static string Enter() => Game.Output(() => { Game.Command("next_stage bazaar"); Game.Tick(); });

        /// <summary>
        /// Counts lines by prefix, so "[Spawn] iscDuplicator" also counts the iscDuplicatorMilitary
        /// and iscDuplicatorWild lines.
        /// </summary>
        static int Lines(string output, string start) => output.Split('\n').Count(l => l.StartsWith(start));

        /// <summary>
        /// The default price of two lunar coins is there to be rewritten: a LunarDagger shop reads
        /// cost 0 once this returns, and a Champion shop reads three RedItem.
        /// </summary>
        static PurchaseInteraction Shop(ItemIndex item, CostTypeIndex type = LunarCoin, int cost = 2)
        {
            PurchaseInteraction shop = new GameObject("Shop").AddComponent<PurchaseInteraction>();
            (shop.costType, shop.cost) = (type, cost);
            GameObject terminal = new GameObject("Terminal");
            // The terminal is a child of the shop, so the tests reach it through
            // GetComponentInChildren on the PurchaseInteraction.
            terminal.transform.parent = shop.transform;
            terminal.AddComponent<ShopTerminalBehavior>().SetPickupIndex(new PickupIndex(item));
            return shop;
        }

        /// <summary>
        /// Rebuilds the state a recycler use leaves (15 magazines, 15 Recycled, 16 restockable
        /// charges, as the recycler test in ItemTests shows), so the strip can be tested without
        /// aiming at a pickup.
        /// </summary>
        static void GiveRecycleBonus(Inventory inv)
        {
            inv.SetEquipmentIndex(EquipmentIndex.Recycle);
            inv.GiveItem(EquipmentMagazine, 15);
            inv.GiveItem(Recycled, 15);
        }

        [Fact]
        public void BazaarStartSetsVisitTimeAndStripsBonusesAndDestroyClearsFlags()
        {
            Game.NewRun();
            C.bazaarVisitNumber = 1;
            GiveRecycleBonus(Game.Items(0));
            Game.Items(1).GiveItem(TitanGoldDuringTP);
            Game.Items(1).GiveItem(ExtraLife, 2);
            // Per-player counters the plugin keeps; entering the bazaar must zero them.
            C.seedCount[1] = C.tomeCount[0] = 1;

            string output = Enter();

            Assert.Contains("[Chat] <color=#AA00FF>Entering Bazaar visit 2</color>", output);
            Assert.True(C.inBazaar);
            // The visit number goes from 1 to 2, and the run is set to 4 cleared stages and 1200
            // seconds on the stopwatch for that visit.
            Assert.Equal((2, 4, 1200f), (C.bazaarVisitNumber, Run.instance.stageClearCount, Run.instance.GetRunStopwatch()));
            Inventory inv = Game.Items(0);
            // All 16 charges go, not just the 15 the per-tick strip takes.
            Assert.Equal((0, 0, 0), (inv.GetItemCount(EquipmentMagazine), inv.GetItemCount(Recycled), inv.GetEquipmentRestockableChargeCount(0)));
            // Of player 1's two ExtraLife, one is left after entry.
            Assert.Equal(1, Game.Items(1).GetItemCount(ExtraLife));
            Assert.Equal((0, 0), (C.seedCount[1], C.tomeCount[0]));

            // isFocused is set by hand so the exit to the arena can be seen clearing it along with
            // inBazaar.
            C.isFocused = true;
            Game.Command("next_stage arena");
            Assert.False(C.inBazaar || C.isFocused);
        }

        [Fact]
        public void NewtKillsTurretsSpawnsRewardsGivesGiftsAndStripsRage()
        {
            Game.NewRun();
            // A player-team turret placed before entry; Unity's overloaded bool makes
            // Assert.False(turret) below mean the turret object was destroyed.
            CharacterMaster turret = Object.Instantiate(MasterCatalog.FindMasterPrefab("EngiTurretMaster")).GetComponent<CharacterMaster>();
            turret.teamIndex = TeamIndex.Player;
            turret.SpawnBody(turret.bodyPrefab, Vector3.zero, Quaternion.identity);
            Inventory inv = Game.Items(0);
            // These five counts match the rage bundle the Halcyon test in ItemTests sees granted
            // (10, 1, 9, 100, 50); entry must remove every one of them.
            inv.GiveItem(HealthDecay, 10);
            inv.GiveItem((ItemIndex)99);
            inv.GiveItem((ItemIndex)100, 9);
            inv.GiveItem(NearbyDamageBonus, 100);
            inv.GiveItem(Tooth, 50);
            // Two TonicAffliction become one after entry.
            inv.GiveItem(TonicAffliction, 2);
            // With the count at 11, eleven equipment barrels spawn, and the count reads 4
            // afterwards.
            C.equipmentCount = 11;

            string output = Enter();

            Assert.False(turret);
            Assert.True(Game.Player(0).GetBody().healthComponent.alive);
            Assert.Contains("[Chat] You are rewarded for your bravery.", output);
            // Seven lines start with iscDuplicator, and the military printer among them lands at a
            // fixed point.
            Assert.Equal(7, Lines(output, "[Spawn] iscDuplicator"));
            Assert.Contains("[Spawn] iscDuplicatorMilitary at (-77.7, -22.5, -77.5)", output);
            Assert.Equal(2, Lines(output, "[Spawn] iscScrapper"));
            Assert.Contains(Object.FindObjectsOfType<GenericPickupController>(), p => p.pickupIndex.equipmentIndex == EquipmentIndex.QuestVolatileBattery);
            // The kill_all neutral line shows the entry runs that console command.
            Assert.Contains("] kill_all neutral", output);
            // Each of the two players gets 5 Infusion as the Newt's gift.
            Assert.Equal((5, 5), (inv.GetItemCount(Infusion), Game.Items(1).GetItemCount(Infusion)));
            Assert.Equal(1, inv.GetItemCount(TonicAffliction));
            Assert.Equal(0, inv.GetItemCount(HealthDecay) + inv.GetItemCount((ItemIndex)99) + inv.GetItemCount((ItemIndex)100) + inv.GetItemCount(NearbyDamageBonus) + inv.GetItemCount(Tooth));
            // Ten barrels in a row, the eleventh starts the next row.
            Assert.Equal(11, Lines(output, "[Spawn] iscEquipmentBarrel"));
            Assert.Contains("[Spawn] iscEquipmentBarrel at (-91.8, -26.0, -32.0)", output);
            Assert.Equal(4, C.equipmentCount);
            // Dispose puts the time scale back to 1 for the next test.
            Assert.Equal(1.3f, Time.timeScale);
        }

        [Fact]
        public void NewtSpawnsFollowTheirSwitches()
        {
            Game.NewRun();
            C.yellowPrinters = true;
            // Only the yellow printer switch is on, so printers, scrapper, fuel array and barrels
            // all stay out.
            C.spawnPrinters = C.scrapper = C.useFuelArray = C.spawnEquipment = false;
            C.equipmentCount = 7;

            string output = Enter();

            // All three spawn lines are yellow printers.
            Assert.Equal(3, Lines(output, "[Spawn] isc"));
            Assert.Equal(3, Lines(output, "[Spawn] iscDuplicatorWild"));
            // This covers every PurchaseInteraction in the scene, so each yellow printer here is
            // priced at three GreenItem.
            Assert.All(Object.FindObjectsOfType<PurchaseInteraction>(), p => Assert.Equal((GreenItem, 3), (p.costType, p.cost)));
            Assert.Empty(Object.FindObjectsOfType<GenericPickupController>());
            // With spawnEquipment off the count is left at 7.
            Assert.Equal(7, C.equipmentCount);
        }

        [Fact]
        public void BazaarUpdateTakesOneSurplusPerFrameFromEveryMaster()
        {
            Game.NewRun();
            Enter();
            Inventory inv = Game.Items(0);
            // After entry, the first master without a PlayerCharacterMasterController stands for
            // the Newt; it is stripped along with the players.
            Inventory newt = CharacterMaster.readOnlyInstancesList.First(m => !m.playerCharacterMasterController).inventory;
            ItemIndex[] lunars = { RandomDamageZone, ShieldOnly, RepeatHeal, LunarPrimaryReplacement };
            foreach(ItemIndex item in lunars) {
                inv.GiveItem(item);
            }
            inv.GiveItem(GoldOnHit, 2);
            inv.GiveItem(LunarUtilityReplacement, 3);
            inv.GiveItem(MonstersOnShrineUse, 2);
            inv.GiveItem(TitanGoldDuringTP, 3);
            newt.GiveItem(LunarBadLuck, 3);

            (int, int, int, int, int) Counts() => (inv.GetItemCount(GoldOnHit), inv.GetItemCount(LunarUtilityReplacement), inv.GetItemCount(MonstersOnShrineUse), inv.GetItemCount(TitanGoldDuringTP), newt.GetItemCount(LunarBadLuck));

            // Each tracked count drops by at most one per tick: the four single lunars reach 0 at
            // once, GoldOnHit goes 2 to 1 to 0, while LunarUtilityReplacement,
            // MonstersOnShrineUse, TitanGoldDuringTP and the Newt's LunarBadLuck go 3 or 2 down to
            // 1 and stay there.
            Game.Tick();
            Assert.All(lunars, i => Assert.Equal(0, inv.GetItemCount(i)));
            Assert.Equal((1, 2, 1, 2, 2), Counts());
            Game.Tick(3);
            Assert.Equal((0, 1, 1, 1, 1), Counts());
        }

        [Fact]
        public void ShopTerminalsArePricedAndStayBuyable()
        {
            Game.NewRun();
            PurchaseInteraction lunar = Shop(LunarDagger), focus = null, beads = null;
            // Made before any bazaar entry, the LunarDagger terminal is still repriced to 0 coins
            // and stays available.
            Assert.Equal((LunarCoin, 0, true), (lunar.costType, lunar.cost, lunar.available));

            C.equipmentCount = 0;
            // Both shops are built in one capture, so the two chat lines and the five printer
            // spawns come from the FocusConvergence and LunarTrinket terminals.
            string output = Game.Output(() => { focus = Shop(FocusConvergence); beads = Shop(LunarTrinket); });
            Assert.Contains("[Chat] <color=#AA00FF>The Bazaar is Focused.</color>", output);
            Assert.Contains("[Chat] <color=#AA00FF>The Beads of Fealty grant gifts.</color>", output);
            Assert.Equal(5, Lines(output, "[Spawn] iscDuplicator"));
            // Both special terminals end up unavailable, and the equipment count goes from 0 to 4.
            Assert.False(focus.available || beads.available);
            Assert.Equal(4, C.equipmentCount);

            // The Champion price comes from blueCost and blueCostNum at their defaults, while a
            // terminal costing Equipment is given no cost type and a price of 999.
            PurchaseInteraction champion = Shop(Champion), equipment = Shop(Tooth, Equipment, 1);
            Assert.Equal((RedItem, 3), (champion.costType, champion.cost));
            Assert.Equal((CostTypeIndex.None, 999), (equipment.costType, equipment.cost));

            ShopTerminalBehavior terminal = lunar.GetComponentInChildren<ShopTerminalBehavior>();
            // After SetNoPickup the terminal still reports LunarDagger.
            terminal.SetNoPickup();
            Assert.Equal(LunarDagger, terminal.pickupIndex.itemIndex);
            lunar.lockGameObject = new GameObject("Lock");
            // Marking the terminal purchased keeps the shop available and removes its lock object.
            terminal.SetHasBeenPurchased(true);
            Assert.True(lunar.available);
            Assert.Null(lunar.lockGameObject);
        }

        [Fact]
        public void EquipmentCostIsDisabledAndBazaarChecksStripRecycleBonus()
        {
            Game.NewRun();
            Interactor interactor = Game.Player(0).GetBody().GetComponent<Interactor>();
            PurchaseInteraction shop = new GameObject("Shop").AddComponent<PurchaseInteraction>();
            Assert.Equal(Interactability.Available, shop.GetInteractability(interactor));
            shop.costType = Equipment;
            // Only the cost type differs between the two checks, and the Equipment cost type alone
            // makes the shop disabled.
            Assert.Equal(Interactability.Disabled, shop.GetInteractability(interactor));

            Inventory inv = Game.Items(0);
            GiveRecycleBonus(inv);
            C.inBazaar = false;
            // Outside the bazaar the affordability check leaves the recycler bonus in place: 15
            // Recycled and 16 charges.
            shop.CanBeAffordedByInteractor(interactor);
            Assert.Equal((15, 16), (inv.GetItemCount(Recycled), inv.GetEquipmentRestockableChargeCount(0)));
            C.inBazaar = true;
            shop.CanBeAffordedByInteractor(interactor);
            // inBazaar is not among the settings Dispose restores, so it is cleared before the
            // asserts, which could throw.
            C.inBazaar = false;
            Assert.Equal((0, 0, 0), (inv.GetItemCount(EquipmentMagazine), inv.GetItemCount(Recycled), inv.GetEquipmentRestockableChargeCount(0)));
        }

        static PickupPickerController Scrapper()
        {
            // Player 0 gets one of each of seven items, in this order; the options come back in
            // the same order.
            Game.NewRun();
            foreach(ItemIndex item in new[] { LunarDagger, Champion, Red, PersonalShield, Tooth, Recycled, TitanGoldDuringTP }) {
                Game.Items(0).GiveItem(item);
            }
            return new GameObject("Scrapper").AddComponent<PickupPickerController>();
        }

        static ItemIndex[] Scrap(PickupPickerController picker)
        {
            // The options are built from player 0's interactor and reduced to item indices, so a
            // call returns what the scrapper would offer.
            picker.SetOptionsFromInteractor(Game.Player(0).GetBody().GetComponent<Interactor>());
            return picker.options.Select(o => o.pickupIndex.itemIndex).ToArray();
        }

        [Fact]
        public void ScrapperOffersNonChampionLunarsAndReds()
        {
            PickupPickerController picker = Scrapper();
            // At default settings only LunarDagger and Red are offered; Champion, PersonalShield,
            // Tooth, Recycled and TitanGoldDuringTP are left out.
            Assert.Equal(new[] { LunarDagger, Red }, Scrap(picker));
            // A stray interactor without a body, or none, leaves the options as they are.
            Assert.Contains("No body.", Game.Output(() => picker.SetOptionsFromInteractor(new GameObject("Stray").AddComponent<Interactor>())));
            Assert.Contains("No activator.", Game.Output(() => picker.SetOptionsFromInteractor(null)));
            Assert.Equal(new[] { LunarDagger, Red }, picker.options.Select(o => o.pickupIndex.itemIndex));
            // Only the call right after is replaced.
            picker.SetOptionsServer(new PickupPickerController.Option[0]);
            Assert.Empty(picker.options);
        }

        [Fact]
        public void ScrapperFiltersFollowSettingsButNeverHiddenOrWorldUnique()
        {
            PickupPickerController picker = Scrapper();
            C.scrapPSG = true;
            // scrapPSG adds PersonalShield after the lunar and red choices.
            Assert.Equal(new[] { LunarDagger, Red, PersonalShield }, Scrap(picker));
            C.scrapLunars = C.scrapReds = false;
            Assert.Equal(new[] { PersonalShield }, Scrap(picker));
            C.scrapPSG = false;
            // With every switch off nothing is offered.
            Assert.Empty(Scrap(picker));
            C.scrapAny = true;
            // scrapAny opens up all but Recycled and TitanGoldDuringTP, which stay out even then.
            Assert.Equal(new[] { LunarDagger, Champion, Red, PersonalShield, Tooth }, Scrap(picker));
        }

        [Fact]
        public void FocusPrintersComeOncePerBazaar()
        {
            Game.NewRun();
            Enter();
            C.equipmentCount = 0;
            // Two FocusConvergence terminals in one visit give one chat line, five printers and
            // one rise of the count from 0 to 4.
            string output = Game.Output(() => { Shop(FocusConvergence); Shop(FocusConvergence); });
            Assert.Equal(1, Lines(output, "[Chat] <color=#AA00FF>The Bazaar is Focused."));
            Assert.Equal(5, Lines(output, "[Spawn] iscDuplicator"));
            Assert.Equal(4, C.equipmentCount);

            // Leaving for the arena clears isFocused, so the next visit can be focused again.
            Game.Command("next_stage arena");
            Enter();
            Assert.Contains("The Bazaar is Focused.", Game.Output(() => Shop(FocusConvergence)));
        }

        [Fact]
        public void LunarTerminalsRaiseAllowancesOnceAndCapsKeepThem()
        {
            Game.NewRun();
            Enter();
            ItemIndex[] lunars = { GoldOnHit, RandomDamageZone, ShieldOnly, RepeatHeal, LunarPrimaryReplacement };
            foreach(ItemIndex item in lunars) {
                // Each terminal has its pickup set twice (once in Shop and once here), yet every
                // allowance below ends at 1, not 2.
                Shop(item).GetComponentInChildren<ShopTerminalBehavior>().SetPickupIndex(new PickupIndex(item));
                Game.Items(0).GiveItem(item, 3);
            }
            Assert.Equal((1, 1, 1, 1, 1), (C.lunarMaxCrown, C.lunarMaxRachis, C.lunarMaxTrans, C.lunarMaxBloom, C.lunarMaxVisions));
            // Three ticks take each stack from 3 down to its allowance of 1; the third tick shows
            // it stops there.
            Game.Tick(3);
            Assert.All(lunars, i => Assert.Equal(1, Game.Items(0).GetItemCount(i)));
        }

        [Fact]
        public void ChampionPriceComesFromConfigOnLunarCoinTerminalsOnly()
        {
            Game.NewRun();
            (C.blueCost, C.blueCostNum) = (GreenItem, 5);
            // With blueCost set to five GreenItem, the item at index 140 is priced like Champion,
            // while the Champion terminal that costs Money keeps its 25.
            PurchaseInteraction custom = Shop((ItemIndex)140), money = Shop(Champion, Money, 25);
            Assert.Equal((GreenItem, 5), (custom.costType, custom.cost));
            Assert.Equal((Money, 25), (money.costType, money.cost));
        }

        [Fact]
        public void GougeCountOffOneTakesOneFromEveryPlayerOnce()
        {
            Game.NewRun();
            Enter();
            Game.Items(0).GiveItem(MonstersOnShrineUse);
            Game.Items(1).GiveItem(MonstersOnShrineUse);
            C.gouged = true;
            // One tick alone does not clear the flag.
            Game.Tick();
            Assert.True(C.gouged);
            Game.Items(1).GiveItem(MonstersOnShrineUse);
            // After player 1 gets a second copy, two ticks leave player 0 at 0 and player 1 at 1:
            // one is taken from each player, then the flag clears.
            Game.Tick(2);
            Assert.False(C.gouged);
            Assert.Equal((0, 1), (Game.Items(0).GetItemCount(MonstersOnShrineUse), Game.Items(1).GetItemCount(MonstersOnShrineUse)));
        }
    }
}
