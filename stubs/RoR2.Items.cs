// Stand-in for the game's items and equipment (RoR2): their indices, the item catalog's tiers,
// hidden flags and tags, pickups, and the inventory with its item counts and two equipment slots.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RoR2
{
    /// <summary>Items the plugin names. Items it names only by number (such as 12, 99 or 127) are
    /// valid indices too; the named ones sit above every number the plugin uses.</summary>
    public enum ItemIndex
    {
        None = -1,
        Tooth = 150, TreasureCache, BossDamageBonus, NearbyDamageBonus, PersonalShield,
        Infusion, EquipmentMagazine, TPHealingNova,
        ExtraLife, CaptainDefenseMatrix,
        TitanGoldDuringTP,
        GoldOnHit, RandomDamageZone, ShieldOnly, RepeatHeal, LunarPrimaryReplacement, LunarUtilityReplacement,
        LunarBadLuck, LunarDagger, AutoCastEquipment, FocusConvergence, LunarTrinket, MonstersOnShrineUse,
        ExtraLifeConsumed, HealthDecay, BoostDamage, TonicAffliction
    }

    public enum EquipmentIndex { None = -1, Recycle, Scanner, QuestVolatileBattery, Fruit, Meteor }
    public enum ItemTier { Tier1, Tier2, Tier3, Lunar, Boss, NoTier }
    public enum ItemTag { Any, Damage, Healing, Utility, WorldUnique }
    public enum BuffIndex { None = -1, Warbanner }

    public class ItemDef
    {
        public ItemIndex itemIndex;
        public ItemTier tier;
        public bool hidden;
        public ItemTag[] tags = new ItemTag[0];
        public bool DoesNotContainTag(ItemTag tag) => !tags.Contains(tag);
    }

    public static class ItemCatalog
    {
        // The champion-tier lists' items are lunar, as the bazaar sells them for lunar coins.
        static readonly int[] lunarNumbers = { 2, 5, 31, 35, 38, 43, 49, 51, 68, 75, 80, 82, 86, 90, 96, 97, 111, 112, 120, 127, 140, 142 };

        /// <summary>
        /// Unlike the game, which returns the definition stored in its catalog, this stub builds a
        /// new ItemDef on every call. It does so for any index, ItemIndex.None included, and fills
        /// in only the tier, the hidden flag and the tags.
        /// </summary>
        public static ItemDef GetItemDef(ItemIndex itemIndex)
        {
            ItemDef def = new ItemDef { itemIndex = itemIndex, tier = TierOf(itemIndex) };
            def.hidden = def.tier == ItemTier.NoTier;
            if(itemIndex == ItemIndex.TitanGoldDuringTP) {
                def.tags = new[] { ItemTag.WorldUnique };
            }
            return def;
        }

        static ItemTier TierOf(ItemIndex itemIndex)
        {
            int number = (int)itemIndex;
            if(lunarNumbers.Contains(number) || (itemIndex >= ItemIndex.GoldOnHit && itemIndex <= ItemIndex.MonstersOnShrineUse)) {
                return ItemTier.Lunar;
            }
            if(number == 118 || (itemIndex >= ItemIndex.Tooth && itemIndex <= ItemIndex.PersonalShield)) {
                return ItemTier.Tier1;
            }
            if(itemIndex >= ItemIndex.Infusion && itemIndex <= ItemIndex.TPHealingNova) {
                return ItemTier.Tier2;
            }
            if(number == 101 || itemIndex == ItemIndex.ExtraLife || itemIndex == ItemIndex.CaptainDefenseMatrix) {
                return ItemTier.Tier3;
            }
            if(itemIndex == ItemIndex.TitanGoldDuringTP) {
                return ItemTier.Boss;
            }
            // Every other item, such as 12, 99 and 100 of the rage bundle, is hidden.
            return ItemTier.NoTier;
        }

        /// <summary>Every item the catalog knows of a tier, lowest index first.</summary>
        internal static IEnumerable<ItemIndex> ItemsOfTier(ItemTier tier) =>
            Enumerable.Range(0, (int)ItemIndex.TonicAffliction + 1).Select(i => (ItemIndex)i).Where(i => TierOf(i) == tier);
    }

    public struct PickupIndex
    {
        public readonly ItemIndex itemIndex;
        public readonly EquipmentIndex equipmentIndex;

        public PickupIndex(ItemIndex itemIndex)
        {
            this.itemIndex = itemIndex;
            equipmentIndex = EquipmentIndex.None;
        }

        public PickupIndex(EquipmentIndex equipmentIndex)
        {
            itemIndex = ItemIndex.None;
            this.equipmentIndex = equipmentIndex;
        }

        public static readonly PickupIndex none = new PickupIndex(ItemIndex.None);

        /// <summary>
        /// Only items can count as lunar in this stub, so an equipment pickup always gives false.
        /// In the game, lunar equipment such as Meteor counts as lunar too.
        /// </summary>
        public bool IsLunar() => itemIndex != ItemIndex.None && ItemCatalog.GetItemDef(itemIndex).tier == ItemTier.Lunar;

        public override string ToString() => itemIndex != ItemIndex.None ? "ItemIndex." + itemIndex : "EquipmentIndex." + equipmentIndex;
    }

    public class PickupDef
    {
        public ItemIndex itemIndex;
    }

    public static class PickupCatalog
    {
        public static PickupIndex FindPickupIndex(ItemIndex itemIndex) => new PickupIndex(itemIndex);
        public static PickupDef GetPickupDef(PickupIndex pickupIndex) => new PickupDef { itemIndex = pickupIndex.itemIndex };
    }

    public class Inventory : MonoBehaviour
    {
        readonly Dictionary<ItemIndex, int> itemStacks = new Dictionary<ItemIndex, int>();
        public readonly List<ItemIndex> itemAcquisitionOrder = new List<ItemIndex>();
        readonly EquipmentIndex[] equipment = { EquipmentIndex.None, EquipmentIndex.None };
        readonly int[] charges = new int[2];

        public byte activeEquipmentSlot { get; private set; }
        public EquipmentIndex currentEquipmentIndex => equipment[activeEquipmentSlot];
        public EquipmentIndex alternateEquipmentIndex => equipment[1 - activeEquipmentSlot];

        public int GetItemCount(ItemIndex itemIndex) => itemStacks.TryGetValue(itemIndex, out int count) ? count : 0;

        public int GetTotalItemCountOfTier(ItemTier itemTier) => itemStacks.Where(s => ItemCatalog.GetItemDef(s.Key).tier == itemTier).Sum(s => s.Value);

        public void GiveItem(ItemIndex itemIndex, int count = 1)
        {
            if(count <= 0 || itemIndex == ItemIndex.None) {
                return;
            }
            if(!itemAcquisitionOrder.Contains(itemIndex)) {
                itemAcquisitionOrder.Add(itemIndex);
            }
            itemStacks[itemIndex] = GetItemCount(itemIndex) + count;
            // Each Fuel Cell adds a charge to every slot that holds equipment.
            if(itemIndex == ItemIndex.EquipmentMagazine) {
                for(int slot = 0; slot < 2; slot++) {
                    if(equipment[slot] != EquipmentIndex.None) {
                        charges[slot] += count;
                    }
                }
            }
        }

        public void RemoveItem(ItemIndex itemIndex, int count = 1)
        {
            int left = Math.Max(0, GetItemCount(itemIndex) - Math.Max(0, count));
            if(left > 0) {
                itemStacks[itemIndex] = left;
            } else {
                itemStacks.Remove(itemIndex);
                itemAcquisitionOrder.Remove(itemIndex);
            }
        }

        public void ResetItem(ItemIndex itemIndex) => On.HookChain.Wrap(On.RoR2.Inventory.resetItem, (On.RoR2.Inventory.orig_ResetItem)((s, i) => s.RemoveItem(i, s.GetItemCount(i))), (h, o) => (s, i) => h(o, s, i))(this, itemIndex);

        public void SetActiveEquipmentSlot(byte slotIndex) => activeEquipmentSlot = slotIndex;
        public EquipmentIndex GetEquipmentIndex() => currentEquipmentIndex;

        /// <summary>Sets the active slot's equipment, with one charge plus one per Fuel Cell.</summary>
        public void SetEquipmentIndex(EquipmentIndex newEquipmentIndex)
        {
            equipment[activeEquipmentSlot] = newEquipmentIndex;
            charges[activeEquipmentSlot] = newEquipmentIndex == EquipmentIndex.None ? 0 : 1 + GetItemCount(ItemIndex.EquipmentMagazine);
        }

        public int GetEquipmentRestockableChargeCount(byte slot) => charges[slot];
        public void DeductEquipmentCharges(byte slot, int deduction) => charges[slot] = Math.Max(0, charges[slot] - deduction);
    }
}
