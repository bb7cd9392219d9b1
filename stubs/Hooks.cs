// Stand-in for the generated hook assembly (the On.* events). Each event wraps the stand-in's
// method of that name: calling the method runs the hooks added to it, the last added outermost,
// each handed an orig that runs the next hook or, last, the stand-in's own body.
using System;
using System.Collections.Generic;

namespace On
{
    /// <summary>
    /// In this stub, hooks run only when a method calls this wrapper, whereas MonoMod's HookGen
    /// installs each hook as a detour on the game's own method.
    /// </summary>
    public static class HookChain
    {
        /// <summary>Wraps the body in every hook, in the order they were added.</summary>
        public static TOrig Wrap<TOrig, THook>(List<THook> hooks, TOrig body, Func<THook, TOrig, TOrig> bind)
        {
            foreach(THook hook in hooks.ToArray()) {
                body = bind(hook, body);
            }
            return body;
        }
    }
}

namespace On.RoR2
{
    public static class Run
    {
        public delegate void orig_FixedUpdate(global::RoR2.Run self);
        public delegate void hook_FixedUpdate(orig_FixedUpdate orig, global::RoR2.Run self);
        internal static readonly List<hook_FixedUpdate> fixedUpdate = new List<hook_FixedUpdate>();
        public static event hook_FixedUpdate FixedUpdate { add => fixedUpdate.Add(value); remove => fixedUpdate.Remove(value); }
        public delegate void orig_Start(global::RoR2.Run self);
        public delegate void hook_Start(orig_Start orig, global::RoR2.Run self);
        internal static readonly List<hook_Start> start = new List<hook_Start>();
        public static event hook_Start Start { add => start.Add(value); remove => start.Remove(value); }
    }
    public static class CharacterMaster
    {
        public delegate void orig_RespawnExtraLife(global::RoR2.CharacterMaster self);
        public delegate void hook_RespawnExtraLife(orig_RespawnExtraLife orig, global::RoR2.CharacterMaster self);
        internal static readonly List<hook_RespawnExtraLife> respawnExtraLife = new List<hook_RespawnExtraLife>();
        public static event hook_RespawnExtraLife RespawnExtraLife { add => respawnExtraLife.Add(value); remove => respawnExtraLife.Remove(value); }
    }
    public static class Inventory
    {
        public delegate void orig_ResetItem(global::RoR2.Inventory self, global::RoR2.ItemIndex itemIndex);
        public delegate void hook_ResetItem(orig_ResetItem orig, global::RoR2.Inventory self, global::RoR2.ItemIndex itemIndex);
        internal static readonly List<hook_ResetItem> resetItem = new List<hook_ResetItem>();
        public static event hook_ResetItem ResetItem { add => resetItem.Add(value); remove => resetItem.Remove(value); }
    }
    public static class EquipmentSlot
    {
        public delegate bool orig_PerformEquipmentAction(global::RoR2.EquipmentSlot self, global::RoR2.EquipmentIndex equipmentDef);
        public delegate bool hook_PerformEquipmentAction(orig_PerformEquipmentAction orig, global::RoR2.EquipmentSlot self, global::RoR2.EquipmentIndex equipmentDef);
        internal static readonly List<hook_PerformEquipmentAction> performEquipmentAction = new List<hook_PerformEquipmentAction>();
        public static event hook_PerformEquipmentAction PerformEquipmentAction { add => performEquipmentAction.Add(value); remove => performEquipmentAction.Remove(value); }
    }
    public static class GenericPickupController
    {
        public delegate void orig_AttemptGrant(global::RoR2.GenericPickupController self, global::RoR2.CharacterBody body);
        public delegate void hook_AttemptGrant(orig_AttemptGrant orig, global::RoR2.GenericPickupController self, global::RoR2.CharacterBody body);
        internal static readonly List<hook_AttemptGrant> attemptGrant = new List<hook_AttemptGrant>();
        public static event hook_AttemptGrant AttemptGrant { add => attemptGrant.Add(value); remove => attemptGrant.Remove(value); }
    }
    public static class PickupDropletController
    {
        public delegate void orig_CreatePickupDroplet(global::RoR2.PickupIndex pickupIndex, global::UnityEngine.Vector3 position, global::UnityEngine.Vector3 velocity);
        public delegate void hook_CreatePickupDroplet(orig_CreatePickupDroplet orig, global::RoR2.PickupIndex pickupIndex, global::UnityEngine.Vector3 position, global::UnityEngine.Vector3 velocity);
        internal static readonly List<hook_CreatePickupDroplet> createPickupDroplet = new List<hook_CreatePickupDroplet>();
        public static event hook_CreatePickupDroplet CreatePickupDroplet { add => createPickupDroplet.Add(value); remove => createPickupDroplet.Remove(value); }
    }
    public static class PickupPickerController
    {
        public delegate void orig_SetOptionsFromInteractor(global::RoR2.PickupPickerController self, global::RoR2.Interactor activator);
        public delegate void hook_SetOptionsFromInteractor(orig_SetOptionsFromInteractor orig, global::RoR2.PickupPickerController self, global::RoR2.Interactor activator);
        internal static readonly List<hook_SetOptionsFromInteractor> setOptionsFromInteractor = new List<hook_SetOptionsFromInteractor>();
        public static event hook_SetOptionsFromInteractor SetOptionsFromInteractor { add => setOptionsFromInteractor.Add(value); remove => setOptionsFromInteractor.Remove(value); }
        public delegate void orig_SetOptionsServer(global::RoR2.PickupPickerController self, global::RoR2.PickupPickerController.Option[] newOptions);
        public delegate void hook_SetOptionsServer(orig_SetOptionsServer orig, global::RoR2.PickupPickerController self, global::RoR2.PickupPickerController.Option[] newOptions);
        internal static readonly List<hook_SetOptionsServer> setOptionsServer = new List<hook_SetOptionsServer>();
        public static event hook_SetOptionsServer SetOptionsServer { add => setOptionsServer.Add(value); remove => setOptionsServer.Remove(value); }
    }
    public static class PurchaseInteraction
    {
        public delegate global::RoR2.Interactability orig_GetInteractability(global::RoR2.PurchaseInteraction self, global::RoR2.Interactor activator);
        public delegate global::RoR2.Interactability hook_GetInteractability(orig_GetInteractability orig, global::RoR2.PurchaseInteraction self, global::RoR2.Interactor activator);
        internal static readonly List<hook_GetInteractability> getInteractability = new List<hook_GetInteractability>();
        public static event hook_GetInteractability GetInteractability { add => getInteractability.Add(value); remove => getInteractability.Remove(value); }
        public delegate bool orig_CanBeAffordedByInteractor(global::RoR2.PurchaseInteraction self, global::RoR2.Interactor activator);
        public delegate bool hook_CanBeAffordedByInteractor(orig_CanBeAffordedByInteractor orig, global::RoR2.PurchaseInteraction self, global::RoR2.Interactor activator);
        internal static readonly List<hook_CanBeAffordedByInteractor> canBeAffordedByInteractor = new List<hook_CanBeAffordedByInteractor>();
        public static event hook_CanBeAffordedByInteractor CanBeAffordedByInteractor { add => canBeAffordedByInteractor.Add(value); remove => canBeAffordedByInteractor.Remove(value); }
    }
    public static class ShopTerminalBehavior
    {
        public delegate void orig_SetPickupIndex(global::RoR2.ShopTerminalBehavior self, global::RoR2.PickupIndex newPickupIndex, bool newHidden);
        public delegate void hook_SetPickupIndex(orig_SetPickupIndex orig, global::RoR2.ShopTerminalBehavior self, global::RoR2.PickupIndex newPickupIndex, bool newHidden);
        internal static readonly List<hook_SetPickupIndex> setPickupIndex = new List<hook_SetPickupIndex>();
        public static event hook_SetPickupIndex SetPickupIndex { add => setPickupIndex.Add(value); remove => setPickupIndex.Remove(value); }
        public delegate void orig_SetNoPickup(global::RoR2.ShopTerminalBehavior self);
        public delegate void hook_SetNoPickup(orig_SetNoPickup orig, global::RoR2.ShopTerminalBehavior self);
        internal static readonly List<hook_SetNoPickup> setNoPickup = new List<hook_SetNoPickup>();
        public static event hook_SetNoPickup SetNoPickup { add => setNoPickup.Add(value); remove => setNoPickup.Remove(value); }
        public delegate void orig_SetHasBeenPurchased(global::RoR2.ShopTerminalBehavior self, bool newHasBeenPurchased);
        public delegate void hook_SetHasBeenPurchased(orig_SetHasBeenPurchased orig, global::RoR2.ShopTerminalBehavior self, bool newHasBeenPurchased);
        internal static readonly List<hook_SetHasBeenPurchased> setHasBeenPurchased = new List<hook_SetHasBeenPurchased>();
        public static event hook_SetHasBeenPurchased SetHasBeenPurchased { add => setHasBeenPurchased.Add(value); remove => setHasBeenPurchased.Remove(value); }
    }
    public static class SceneExitController
    {
        public delegate void orig_Begin(global::RoR2.SceneExitController self);
        public delegate void hook_Begin(orig_Begin orig, global::RoR2.SceneExitController self);
        internal static readonly List<hook_Begin> begin = new List<hook_Begin>();
        public static event hook_Begin Begin { add => begin.Add(value); remove => begin.Remove(value); }
    }
    public static class SeerStationController
    {
        public delegate void orig_SetRunNextStageToTarget(global::RoR2.SeerStationController self);
        public delegate void hook_SetRunNextStageToTarget(orig_SetRunNextStageToTarget orig, global::RoR2.SeerStationController self);
        internal static readonly List<hook_SetRunNextStageToTarget> setRunNextStageToTarget = new List<hook_SetRunNextStageToTarget>();
        public static event hook_SetRunNextStageToTarget SetRunNextStageToTarget { add => setRunNextStageToTarget.Add(value); remove => setRunNextStageToTarget.Remove(value); }
    }
    public static class HoldoutZoneController
    {
        public delegate int orig_CountLivingPlayers(global::RoR2.HoldoutZoneController self);
        public delegate int hook_CountLivingPlayers(orig_CountLivingPlayers orig, global::RoR2.HoldoutZoneController self);
        internal static readonly List<hook_CountLivingPlayers> countLivingPlayers = new List<hook_CountLivingPlayers>();
        public static event hook_CountLivingPlayers CountLivingPlayers { add => countLivingPlayers.Add(value); remove => countLivingPlayers.Remove(value); }
        public delegate int orig_CountPlayersInRadius(global::UnityEngine.Vector3 origin, float chargeRadiusSqr, global::RoR2.TeamIndex teamIndex);
        public delegate int hook_CountPlayersInRadius(orig_CountPlayersInRadius orig, global::UnityEngine.Vector3 origin, float chargeRadiusSqr, global::RoR2.TeamIndex teamIndex);
        internal static readonly List<hook_CountPlayersInRadius> countPlayersInRadius = new List<hook_CountPlayersInRadius>();
        public static event hook_CountPlayersInRadius CountPlayersInRadius { add => countPlayersInRadius.Add(value); remove => countPlayersInRadius.Remove(value); }
    }
    public static class CombatDirector
    {
        public delegate void orig_OnEnable(global::RoR2.CombatDirector self);
        public delegate void hook_OnEnable(orig_OnEnable orig, global::RoR2.CombatDirector self);
        internal static readonly List<hook_OnEnable> onEnable = new List<hook_OnEnable>();
        public static event hook_OnEnable OnEnable { add => onEnable.Add(value); remove => onEnable.Remove(value); }
    }
    public static class FireworkLauncher
    {
        public delegate void orig_FixedUpdate(global::RoR2.FireworkLauncher self);
        public delegate void hook_FixedUpdate(orig_FixedUpdate orig, global::RoR2.FireworkLauncher self);
        internal static readonly List<hook_FixedUpdate> fixedUpdate = new List<hook_FixedUpdate>();
        public static event hook_FixedUpdate FixedUpdate { add => fixedUpdate.Add(value); remove => fixedUpdate.Remove(value); }
    }
    public static class ArenaMissionController
    {
        public delegate void orig_Awake(global::RoR2.ArenaMissionController self);
        public delegate void hook_Awake(orig_Awake orig, global::RoR2.ArenaMissionController self);
        internal static readonly List<hook_Awake> awake = new List<hook_Awake>();
        public static event hook_Awake Awake { add => awake.Add(value); remove => awake.Remove(value); }
        public delegate void orig_OnEnable(global::RoR2.ArenaMissionController self);
        public delegate void hook_OnEnable(orig_OnEnable orig, global::RoR2.ArenaMissionController self);
        internal static readonly List<hook_OnEnable> onEnable = new List<hook_OnEnable>();
        public static event hook_OnEnable OnEnable { add => onEnable.Add(value); remove => onEnable.Remove(value); }
        public delegate void orig_BeginRound(global::RoR2.ArenaMissionController self);
        public delegate void hook_BeginRound(orig_BeginRound orig, global::RoR2.ArenaMissionController self);
        internal static readonly List<hook_BeginRound> beginRound = new List<hook_BeginRound>();
        public static event hook_BeginRound BeginRound { add => beginRound.Add(value); remove => beginRound.Remove(value); }
    }
    public static class BazaarController
    {
        public delegate void orig_Start(global::RoR2.BazaarController self);
        public delegate void hook_Start(orig_Start orig, global::RoR2.BazaarController self);
        internal static readonly List<hook_Start> start = new List<hook_Start>();
        public static event hook_Start Start { add => start.Add(value); remove => start.Remove(value); }
        public delegate void orig_Update(global::RoR2.BazaarController self);
        public delegate void hook_Update(orig_Update orig, global::RoR2.BazaarController self);
        internal static readonly List<hook_Update> update = new List<hook_Update>();
        public static event hook_Update Update { add => update.Add(value); remove => update.Remove(value); }
        public delegate void orig_OnDestroy(global::RoR2.BazaarController self);
        public delegate void hook_OnDestroy(orig_OnDestroy orig, global::RoR2.BazaarController self);
        internal static readonly List<hook_OnDestroy> onDestroy = new List<hook_OnDestroy>();
        public static event hook_OnDestroy OnDestroy { add => onDestroy.Add(value); remove => onDestroy.Remove(value); }
    }
}

namespace On.EntityStates.NewtMonster
{
    public static class SpawnState
    {
        public delegate void orig_OnEnter(global::EntityStates.NewtMonster.SpawnState self);
        public delegate void hook_OnEnter(orig_OnEnter orig, global::EntityStates.NewtMonster.SpawnState self);
        internal static readonly List<hook_OnEnter> onEnter = new List<hook_OnEnter>();
        public static event hook_OnEnter OnEnter { add => onEnter.Add(value); remove => onEnter.Remove(value); }
    }
}

namespace On.EntityStates.Missions.Arena.NullWard
{
    public static class Active
    {
        public delegate void orig_OnEnter(global::EntityStates.Missions.Arena.NullWard.Active self);
        public delegate void hook_OnEnter(orig_OnEnter orig, global::EntityStates.Missions.Arena.NullWard.Active self);
        internal static readonly List<hook_OnEnter> onEnter = new List<hook_OnEnter>();
        public static event hook_OnEnter OnEnter { add => onEnter.Add(value); remove => onEnter.Remove(value); }
        public delegate void orig_OnExit(global::EntityStates.Missions.Arena.NullWard.Active self);
        public delegate void hook_OnExit(orig_OnExit orig, global::EntityStates.Missions.Arena.NullWard.Active self);
        internal static readonly List<hook_OnExit> onExit = new List<hook_OnExit>();
        public static event hook_OnExit OnExit { add => onExit.Add(value); remove => onExit.Remove(value); }
    }
}

namespace On.EntityStates.Missions.BrotherEncounter
{
    public static class Phase1
    {
        public delegate void orig_OnEnter(global::EntityStates.Missions.BrotherEncounter.Phase1 self);
        public delegate void hook_OnEnter(orig_OnEnter orig, global::EntityStates.Missions.BrotherEncounter.Phase1 self);
        internal static readonly List<hook_OnEnter> onEnter = new List<hook_OnEnter>();
        public static event hook_OnEnter OnEnter { add => onEnter.Add(value); remove => onEnter.Remove(value); }
    }
    public static class Phase2
    {
        public delegate void orig_OnEnter(global::EntityStates.Missions.BrotherEncounter.Phase2 self);
        public delegate void hook_OnEnter(orig_OnEnter orig, global::EntityStates.Missions.BrotherEncounter.Phase2 self);
        internal static readonly List<hook_OnEnter> onEnter = new List<hook_OnEnter>();
        public static event hook_OnEnter OnEnter { add => onEnter.Add(value); remove => onEnter.Remove(value); }
    }
    public static class Phase3
    {
        public delegate void orig_OnEnter(global::EntityStates.Missions.BrotherEncounter.Phase3 self);
        public delegate void hook_OnEnter(orig_OnEnter orig, global::EntityStates.Missions.BrotherEncounter.Phase3 self);
        internal static readonly List<hook_OnEnter> onEnter = new List<hook_OnEnter>();
        public static event hook_OnEnter OnEnter { add => onEnter.Add(value); remove => onEnter.Remove(value); }
    }
    public static class Phase4
    {
        public delegate void orig_OnEnter(global::EntityStates.Missions.BrotherEncounter.Phase4 self);
        public delegate void hook_OnEnter(orig_OnEnter orig, global::EntityStates.Missions.BrotherEncounter.Phase4 self);
        internal static readonly List<hook_OnEnter> onEnter = new List<hook_OnEnter>();
        public static event hook_OnEnter OnEnter { add => onEnter.Add(value); remove => onEnter.Remove(value); }
    }
}

namespace On.EntityStates.QuestVolatileBattery
{
    public static class CountDown
    {
        public delegate void orig_Detonate(global::EntityStates.QuestVolatileBattery.CountDown self);
        public delegate void hook_Detonate(orig_Detonate orig, global::EntityStates.QuestVolatileBattery.CountDown self);
        internal static readonly List<hook_Detonate> detonate = new List<hook_Detonate>();
        public static event hook_Detonate Detonate { add => detonate.Add(value); remove => detonate.Remove(value); }
    }
}
