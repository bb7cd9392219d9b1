/*
 * Checks the plugin's item and equipment hooks on live bodies: the Halcyon seed's extra lives and
 * rage, the recycler's bonus and its removal, the radar ward, the mirrored fuel array and its
 * blast, and which pickups may drop. The helpers set player 0's aim ray, place pickups along the z
 * axis in front of it, fill a chosen equipment slot, and build a fuel-array countdown attached to
 * player 0's body so Detonate can be called directly. These tests have no Dispose, so each sets
 * the static flags it relies on, such as inBazaar, and restores arrayFF and useHalcyon in finally
 * blocks.
 */
using System.Linq;
using EntityStates.QuestVolatileBattery;
using RoR2;
using UnityEngine;
using Xunit;
using C = ChampionsRingCore.ChampionsRingCore;

namespace ChampionsRingCore.Tests
{
    [Collection("Game")]
    public class ItemTests
    {
        const EquipmentIndex Array = EquipmentIndex.QuestVolatileBattery;

        static CharacterBody Body(int i) => Game.Player(i).GetBody();

        /// <summary>
        /// Sets the aim on the input bank and returns the slot, so the next equipment use fires
        /// along that ray.
        /// </summary>
        static EquipmentSlot Aim(Vector3 origin, Vector3 direction)
        {
            InputBankTest input = Body(0).GetComponent<InputBankTest>();
            (input.aimOrigin, input.aimDirection) = (origin, direction);
            return Body(0).GetComponent<EquipmentSlot>();
        }

        /// <summary>
        /// Pickups sit on the z axis so an aim from the origin along forward meets them; the nearer
        /// one is hit first.
        /// </summary>
        static void Pickup(PickupIndex pickup, float z)
        {
            GameObject o = new GameObject("GenericPickup");
            o.transform.position = new Vector3(0f, 0f, z);
            o.AddComponent<GenericPickupController>().pickupIndex = pickup;
        }

        /// <summary>
        /// Writes an equipment into the given slot and then restores the active slot, so the other
        /// slot's content is left as it was.
        /// </summary>
        static void Equip(Inventory inv, byte slot, EquipmentIndex e)
        {
            byte active = inv.activeEquipmentSlot;
            inv.SetActiveEquipmentSlot(slot);
            inv.SetEquipmentIndex(e);
            inv.SetActiveEquipmentSlot(active);
        }

        /// <summary>
        /// The countdown state runs in a state machine on an attachment bound to player 0's body,
        /// so the blast is centred on and credited to player 0.
        /// </summary>
        static CountDown Battery()
        {
            GameObject o = new GameObject("BatteryAttachment");
            o.AddComponent<NetworkedBodyAttachment>().attachedBody = Body(0);
            CountDown state = new CountDown();
            o.AddComponent<EntityStateMachine>().SetNextState(state);
            return state;
        }

        static HealthComponent Monster()
        {
            CharacterMaster m = Object.Instantiate(MasterCatalog.FindMasterPrefab("LemurianMaster")).GetComponent<CharacterMaster>();
            m.teamIndex = TeamIndex.Monster;
            // The Lemurian stands five units in front of the origin, within reach of the
            // fuel-array blasts below.
            return m.SpawnBody(m.bodyPrefab, new Vector3(0f, 0f, 5f), Quaternion.identity).healthComponent;
        }

        static int Count(int player, ItemIndex item) => Game.Items(player).GetItemCount(item);

        [Fact]
        public void HalcyonSeedGivesDiosThenRageOnLastRespawnAndSurvivesReset()
        {
            Game.NewRun(1);
            (C.inBazaar, C.useHalcyon) = (false, true);
            Game.Items(0).GiveItem(ItemIndex.TitanGoldDuringTP);
            // Outside the bazaar with Halcyon on, one tick gives one ExtraLife to a seed holder.
            Game.Tick();
            Assert.Equal(1, Count(0, ItemIndex.ExtraLife));
            Game.Items(0).ResetItem(ItemIndex.TitanGoldDuringTP);
            // ResetItem on the seed leaves its count at 1.
            Assert.Equal(1, Count(0, ItemIndex.TitanGoldDuringTP));

            string output = Game.Output(() => Body(0).healthComponent.Suicide());
            Assert.True(Body(0).healthComponent.alive);
            // On death the player is revived with the rage bundle (10, 1, 9, 100, 50), and the
            // seed, ExtraLife and ExtraLifeConsumed all read 0.
            Assert.Equal(new[] { 10, 1, 9, 100, 50, 0, 0, 0 }, new[] { ItemIndex.HealthDecay, (ItemIndex)99, (ItemIndex)100, ItemIndex.NearbyDamageBonus, ItemIndex.Tooth, ItemIndex.TitanGoldDuringTP, ItemIndex.ExtraLife, ItemIndex.ExtraLifeConsumed }.Select(i => Count(0, i)));
            Assert.Contains("[Chat] Player1<color=#AA00FF> feels the Bulwark's hand</color>", output);
        }

        [Fact]
        public void HalcyonRageNeedsSeedNoDiosLeftAndHalcyonOnAndBazaarGivesNoDios()
        {
            Game.NewRun(2);
            C.inBazaar = true;
            Game.Items(0).GiveItem(ItemIndex.TitanGoldDuringTP);
            Game.Tick();
            // In the bazaar the tick gives no ExtraLife.
            Assert.Equal(0, Count(0, ItemIndex.ExtraLife));

            Game.Items(0).GiveItem(ItemIndex.ExtraLife, 2);
            Game.Player(0).RespawnExtraLife();
            Game.Player(1).RespawnExtraLife();
            // Player 0 still has an ExtraLife left and player 1 has no seed, so neither gets rage.
            Assert.Equal((1, 1, 0, 0), (Count(0, ItemIndex.TitanGoldDuringTP), Count(0, ItemIndex.ExtraLife), Count(0, ItemIndex.HealthDecay), Count(1, ItemIndex.HealthDecay)));
            try {
                C.useHalcyon = false;
                Game.Player(0).RespawnExtraLife();
                // With Halcyon off, the respawn gives no rage, the seed stays and two ExtraLife
                // are now consumed.
                Assert.Equal((1, 0, 2), (Count(0, ItemIndex.TitanGoldDuringTP), Count(0, ItemIndex.HealthDecay), Count(0, ItemIndex.ExtraLifeConsumed)));
            } finally {
                C.useHalcyon = true;
            }

            CharacterMaster squid = Object.Instantiate(MasterCatalog.FindMasterPrefab("SquidTurretMaster")).GetComponent<CharacterMaster>();
            squid.inventory.GiveItem(ItemIndex.TitanGoldDuringTP);
            squid.inventory.GiveItem(ItemIndex.HealthDecay, 60);
            squid.RespawnExtraLife();
            // A non-player master with the seed and 60 HealthDecay is left with 10 HealthDecay and
            // no seed after its respawn.
            Assert.Equal((10, 0), (squid.inventory.GetItemCount(ItemIndex.HealthDecay), squid.inventory.GetItemCount(ItemIndex.TitanGoldDuringTP)));
        }

        [Fact]
        public void RecyclerGivesGesturesRefusesLunarsAndTakesThemBack()
        {
            Game.NewRun(1);
            C.inBazaar = false;
            Inventory inv = Game.Items(0);
            inv.SetEquipmentIndex(EquipmentIndex.Recycle);
            EquipmentSlot slot = Aim(Vector3.zero, Vector3.forward);
            Pickup(new PickupIndex(ItemIndex.Tooth), 5f);
            System.Func<(int, int, int)> state = () => (inv.GetItemCount(ItemIndex.EquipmentMagazine), inv.GetItemCount((ItemIndex)12), inv.GetEquipmentRestockableChargeCount(0));

            Assert.True(slot.PerformEquipmentAction(EquipmentIndex.Recycle));
            // Recycling the Tooth 5 units ahead succeeds and gives 15 magazines, 15 Recycled and
            // 16 charges.
            Assert.Equal((15, 15, 16), state());
            Game.Tick();
            Assert.Equal((15, 15, 16), state());

            Pickup(new PickupIndex(ItemIndex.LunarDagger), 4f);
            // The LunarDagger at z = 4 is nearer, so it is the target, and the use is refused with
            // the bonus untouched.
            Assert.False(slot.PerformEquipmentAction(EquipmentIndex.Recycle));
            Assert.Equal((15, 15, 16), state());

            inv.SetEquipmentIndex(EquipmentIndex.Fruit);
            Equip(inv, 1, EquipmentIndex.Scanner);
            // Once the recycler is out of the active slot, a tick removes the bonus, and each slot
            // is left with one charge.
            Game.Tick();
            Assert.Equal((0, 0, 1), state());
            Assert.Equal(1, inv.GetEquipmentRestockableChargeCount(1));

            inv.SetEquipmentIndex(EquipmentIndex.Recycle);
            slot.PerformEquipmentAction(EquipmentIndex.Recycle);
            C.inBazaar = true;
            // In the bazaar neither a tick nor another use leaves any bonus behind.
            Game.Tick();
            Assert.Equal((0, 0, 1), state());
            slot.PerformEquipmentAction(EquipmentIndex.Recycle);
            Assert.Equal((0, 0, 1), state());

            // Nothing under the aim: the use fails and nothing throws.
            Assert.False(Aim(Vector3.zero, Vector3.up).PerformEquipmentAction(EquipmentIndex.Recycle));
        }

        [Fact]
        public void RadarWardSpawnsScaledPlayerWardWhereAimedAndNothingAtTheSky()
        {
            Game.NewRun(1);
            C.useRadarWard = true;
            Game.Items(0).GiveItem((ItemIndex)101, 2);
            EquipmentSlot slot = Aim(new Vector3(5f, 10f, 5f), Vector3.down);
            // With two of item 101, the ward lands where the downward aim meets the ground at (5,
            // 0, 5), owned by the player team.
            string output = Game.Output(() => Assert.True(slot.PerformEquipmentAction(EquipmentIndex.Scanner)));

            Assert.Contains("[Spawn] ScannerWard(Clone) at (5.0, 0.0, 5.0)", output);
            BuffWard ward = Object.FindObjectsOfType<BuffWard>().Single();
            Assert.Equal(TeamIndex.Player, ward.GetComponent<TeamFilter>().teamIndex);
            Assert.Equal(C.scannerWard.GetComponent<BuffWard>().radius * 3f, ward.radius);
            Game.Tick();
            // The scale is checked after a tick, and like the radius it is three times the
            // prefab's.
            Assert.Equal(C.scannerWard.transform.localScale * 3f, ward.transform.localScale);

            Aim(Vector3.up, Vector3.up);
            // An aim at the sky finds no point, so the use fails and the earlier ward stays the
            // only one.
            output = Game.Output(() => Assert.False(slot.PerformEquipmentAction(EquipmentIndex.Scanner)));
            Assert.Single(Object.FindObjectsOfType<BuffWard>());
            Assert.DoesNotContain("[Spawn]", output);
        }

        [Fact]
        public void FuelArrayIsMirroredAndBlastsEveryoneWithFriendlyFire()
        {
            Game.NewRun(2);
            (C.useFuelArray, C.inBazaar) = (true, false);
            Inventory inv = Game.Items(0);
            Equip(inv, 1, EquipmentIndex.Fruit);
            inv.SetEquipmentIndex(Array);
            Game.Tick();
            // Slot 0 holds the array, and a tick copies it into slot 1, pushing the Fruit out as a
            // pickup and keeping slot 0 active.
            Assert.Equal((Array, Array, (byte)0), (inv.currentEquipmentIndex, inv.alternateEquipmentIndex, inv.activeEquipmentSlot));
            Assert.Equal(EquipmentIndex.Fruit, Object.FindObjectsOfType<GenericPickupController>().Single().pickupIndex.equipmentIndex);

            // arrayFF is a config entry that outlives the test, so its value is saved and put back
            // in finally.
            bool ff = C.arrayFF.Value;
            try {
                C.arrayFF.Value = true;
                HealthComponent monster = Monster();
                Body(0).healthComponent.fullShield = 50f;
                CountDown battery = Battery();
                string output = Game.Output(battery.Detonate);
                // With friendly fire on, the blast deals 1500 damage, kills both players and the
                // Lemurian, even though player 0 has a 50-point shield, moves the state to Idle
                // and removes the array.
                Assert.Contains("for 1500 damage", output);
                Assert.Contains("[Chat] <style=cDeath>Player1 <style=cDeath>lost the fuel array!", output);
                Assert.IsType<EntityStates.Idle>(battery.outer.state);
                Assert.All(new[] { Body(0).healthComponent, Body(1).healthComponent, monster }, h => Assert.False(h.alive));
                Assert.Equal(EquipmentIndex.None, inv.currentEquipmentIndex);
            } finally {
                C.arrayFF.Value = ff;
            }
        }

        [Fact]
        public void FuelArrayMirrorsFromSecondSlotAndIsClearedWhenGone()
        {
            Game.NewRun(1);
            C.useFuelArray = true;
            Inventory inv = Game.Items(0);
            inv.SetActiveEquipmentSlot(1);
            inv.SetEquipmentIndex(Array);
            Game.Tick();
            Assert.Equal((Array, Array, (byte)1), (inv.currentEquipmentIndex, inv.alternateEquipmentIndex, inv.activeEquipmentSlot));
            // Slot 0 was empty, so nothing is dropped when the array is mirrored from slot 1.
            Assert.Empty(Object.FindObjectsOfType<GenericPickupController>());

            inv.SetEquipmentIndex(EquipmentIndex.None);
            // When the array is gone, two ticks clear the mirrored copy as well.
            Game.Tick(2);
            Assert.Equal((EquipmentIndex.None, EquipmentIndex.None), (inv.currentEquipmentIndex, inv.alternateEquipmentIndex));
        }

        [Fact]
        public void FuelArrayWithoutFriendlyFireIsHarmlessInBazaarAndDetonatesNormallyOutside()
        {
            Game.NewRun(2);
            Game.Items(0).SetEquipmentIndex(Array);
            HealthComponent monster = Monster();
            bool ff = C.arrayFF.Value;
            try {
                C.arrayFF.Value = false;
                C.inBazaar = true;
                // Without friendly fire, in the bazaar the countdown blasts nothing and the array
                // is kept.
                Assert.DoesNotContain("[Blast]", Game.Output(Battery().Detonate));
                Assert.Equal(Array, Game.Items(0).currentEquipmentIndex);
                Assert.True(monster.alive);

                C.inBazaar = false;
                // Outside the bazaar the blast kills the Lemurian and spares both players.
                Assert.Contains("[Blast]", Game.Output(Battery().Detonate));
                Assert.False(monster.alive);
                Assert.True(Body(0).healthComponent.alive && Body(1).healthComponent.alive);
            } finally {
                C.arrayFF.Value = ff;
            }
        }

        [Fact]
        public void ChampionLunarDropsOnlySoloAndGougeIsSharedByTheTeam()
        {
            Game.NewRun(3);
            // Index 86, named Champion in BazaarTests, drops no pickup in a three-player run.
            PickupDropletController.CreatePickupDroplet(new PickupIndex((ItemIndex)86), Vector3.zero, Vector3.up);
            Assert.Empty(Object.FindObjectsOfType<GenericPickupController>());

            C.gouged = false;
            Game.Items(1).GiveItem(ItemIndex.MonstersOnShrineUse);
            Pickup(new PickupIndex(ItemIndex.MonstersOnShrineUse), 0f);
            Object.FindObjectsOfType<GenericPickupController>().Single().AttemptGrant(Body(0));
            // Player 1 already held one, so the grant to player 0 gives one to each player who
            // lacked it, and all three read 1.
            Assert.Equal(new[] { 1, 1, 1 }, new[] { 0, 1, 2 }.Select(i => Count(i, ItemIndex.MonstersOnShrineUse)));
            Assert.True(C.gouged);

            Game.NewRun(1);
            PickupDropletController.CreatePickupDroplet(new PickupIndex((ItemIndex)86), Vector3.zero, Vector3.up);
            // In a solo run the same droplet does leave a pickup.
            Assert.Single(Object.FindObjectsOfType<GenericPickupController>());
        }

        [Fact]
        public void MultiplayerDropsOtherLunarsAndEquipmentButNotCustomChampionItems()
        {
            Game.NewRun(2);
            PickupDropletController.CreatePickupDroplet(new PickupIndex(ItemIndex.LunarDagger), Vector3.zero, Vector3.up);
            PickupDropletController.CreatePickupDroplet(new PickupIndex(EquipmentIndex.Fruit), Vector3.zero, Vector3.up);
            PickupDropletController.CreatePickupDroplet(new PickupIndex((ItemIndex)142), Vector3.zero, Vector3.up);
            // LunarDagger and Fruit still drop with two players, while index 142 leaves no pickup.
            Assert.Equal(new[] { "ItemIndex.LunarDagger", "EquipmentIndex.Fruit" }, Object.FindObjectsOfType<GenericPickupController>().Select(p => p.pickupIndex.ToString()));
        }
    }
}
