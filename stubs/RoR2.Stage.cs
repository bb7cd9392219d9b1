// Stand-in for the game's stage objects (RoR2): wards, pickups and droplets, the scrapper's
// picker, shop terminals and purchases, exits and seer stations, holdout zones, directors,
// fireworks, the arena's mission controller and the bazaar controller. Each holds the state the
// plugin reads and writes and does the plain thing its callers rely on.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RoR2
{
    public enum CostTypeIndex { None, Money, PercentHealth, LunarCoin, WhiteItem, GreenItem, RedItem, Equipment, VolatileBattery, LunarItemOrEquipment, BossItem }
    public enum Interactability { Disabled, ConditionsNotMet, Available }

    public class BuffWard : MonoBehaviour
    {
        public BuffIndex buffType;
        public float buffDuration;
        public float interval;
        public bool expires;
        public float expireDuration;
        public float radius;
        public float Networkradius { get => radius; set => radius = value; }
    }

    public class GenericPickupController : MonoBehaviour
    {
        public PickupIndex pickupIndex;

        /// <summary>Grants the pickup to the body and removes it from the world.</summary>
        public void AttemptGrant(CharacterBody body) => On.HookChain.Wrap(On.RoR2.GenericPickupController.attemptGrant, (On.RoR2.GenericPickupController.orig_AttemptGrant)((s, b) => s.AttemptGrantBody(b)), (h, o) => (s, b) => h(o, s, b))(this, body);
        void AttemptGrantBody(CharacterBody body)
        {
            if(pickupIndex.itemIndex != ItemIndex.None) {
                body.inventory.GiveItem(pickupIndex.itemIndex);
            } else {
                body.inventory.SetEquipmentIndex(pickupIndex.equipmentIndex);
            }
            Debug.Log("[Pickup] " + body.GetUserName() + " picked up " + pickupIndex);
            Destroy(gameObject);
        }
    }

    public static class PickupDropletController
    {
        /// <summary>The droplet lands where it is made, as a pickup.</summary>
        public static void CreatePickupDroplet(PickupIndex pickupIndex, Vector3 position, Vector3 velocity) => On.HookChain.Wrap(On.RoR2.PickupDropletController.createPickupDroplet, (On.RoR2.PickupDropletController.orig_CreatePickupDroplet)CreatePickupDropletBody, (h, o) => (p, x, v) => h(o, p, x, v))(pickupIndex, position, velocity);
        static void CreatePickupDropletBody(PickupIndex pickupIndex, Vector3 position, Vector3 velocity)
        {
            // The velocity argument is never used, so the pickup appears at the given position at
            // once. In the game the droplet travels along that velocity and becomes a pickup only
            // where it lands.
            GameObject pickup = new GameObject("GenericPickup");
            pickup.transform.position = position;
            pickup.AddComponent<GenericPickupController>().pickupIndex = pickupIndex;
            Run.Track(pickup);
            Debug.Log("[Droplet] " + pickupIndex + " at " + position);
        }
    }

    public class PickupPickerController : MonoBehaviour
    {
        public struct Option
        {
            public PickupIndex pickupIndex;
            public bool available;
        }

        public Option[] options = new Option[0];

        /// <summary>Offers every item the activator holds that is not hidden; offers nothing without an activator, body or inventory.</summary>
        public void SetOptionsFromInteractor(Interactor activator) => On.HookChain.Wrap(On.RoR2.PickupPickerController.setOptionsFromInteractor, (On.RoR2.PickupPickerController.orig_SetOptionsFromInteractor)((s, a) => s.SetOptionsFromInteractorBody(a)), (h, o) => (s, a) => h(o, s, a))(this, activator);
        void SetOptionsFromInteractorBody(Interactor activator)
        {
            CharacterBody body = activator ? activator.GetComponent<CharacterBody>() : null;
            Inventory inventory = body ? body.inventory : null;
            if(!inventory) {
                return;
            }
            SetOptionsServer(inventory.itemAcquisitionOrder.Where(i => !ItemCatalog.GetItemDef(i).hidden).Select(i => new Option { pickupIndex = new PickupIndex(i), available = true }).ToArray());
        }

        public void SetOptionsServer(Option[] newOptions) => On.HookChain.Wrap(On.RoR2.PickupPickerController.setOptionsServer, (On.RoR2.PickupPickerController.orig_SetOptionsServer)((s, n) => s.options = n), (h, o) => (s, n) => h(o, s, n))(this, newOptions);
    }

    public class PurchaseInteraction : MonoBehaviour
    {
        public int cost = 25;
        public CostTypeIndex costType = CostTypeIndex.Money;
        public bool available = true;
        public GameObject lockGameObject;
        public bool isShrine;
        public int Networkcost { get => cost; set => cost = value; }

        public Interactability GetInteractability(Interactor activator) => On.HookChain.Wrap(On.RoR2.PurchaseInteraction.getInteractability, (On.RoR2.PurchaseInteraction.orig_GetInteractability)((s, a) => s.available ? Interactability.Available : Interactability.Disabled), (h, o) => (s, a) => h(o, s, a))(this, activator);

        /// <summary>Item prices need that many items of the tier; money and coins are not counted here.</summary>
        public bool CanBeAffordedByInteractor(Interactor activator) => On.HookChain.Wrap(On.RoR2.PurchaseInteraction.canBeAffordedByInteractor, (On.RoR2.PurchaseInteraction.orig_CanBeAffordedByInteractor)((s, a) => s.CanBeAffordedBody(a)), (h, o) => (s, a) => h(o, s, a))(this, activator);
        bool CanBeAffordedBody(Interactor activator)
        {
            Inventory inventory = activator.GetComponent<CharacterBody>().inventory;
            switch(costType) {
                case CostTypeIndex.None: return cost <= 0;
                case CostTypeIndex.WhiteItem: return inventory.GetTotalItemCountOfTier(ItemTier.Tier1) >= cost;
                case CostTypeIndex.GreenItem: return inventory.GetTotalItemCountOfTier(ItemTier.Tier2) >= cost;
                case CostTypeIndex.RedItem: return inventory.GetTotalItemCountOfTier(ItemTier.Tier3) >= cost;
                case CostTypeIndex.Equipment: return inventory.currentEquipmentIndex != EquipmentIndex.None;
                default: return true;
            }
        }
    }

    public class ShopTerminalBehavior : MonoBehaviour
    {
        public PickupIndex pickupIndex = new PickupIndex(ItemIndex.None);

        /// <summary>
        /// The newHidden argument is ignored in this stub, so a terminal never treats its item as
        /// hidden. The game's terminal keeps that flag and hides the item's identity.
        /// </summary>
        public void SetPickupIndex(PickupIndex newPickupIndex, bool newHidden = false) => On.HookChain.Wrap(On.RoR2.ShopTerminalBehavior.setPickupIndex, (On.RoR2.ShopTerminalBehavior.orig_SetPickupIndex)((s, p, h) => s.pickupIndex = p), (h, o) => (s, p, n) => h(o, s, p, n))(this, newPickupIndex, newHidden);

        public void SetNoPickup() => On.HookChain.Wrap(On.RoR2.ShopTerminalBehavior.setNoPickup, (On.RoR2.ShopTerminalBehavior.orig_SetNoPickup)(s => s.pickupIndex = new PickupIndex(ItemIndex.None)), (h, o) => s => h(o, s))(this);

        /// <summary>A bought terminal is no longer available.</summary>
        public void SetHasBeenPurchased(bool newHasBeenPurchased) => On.HookChain.Wrap(On.RoR2.ShopTerminalBehavior.setHasBeenPurchased, (On.RoR2.ShopTerminalBehavior.orig_SetHasBeenPurchased)((s, b) => s.GetComponentInParent<PurchaseInteraction>().available = !b), (h, o) => (s, b) => h(o, s, b))(this, newHasBeenPurchased);
    }

    public class SceneExitController : MonoBehaviour
    {
        public bool useRunNextStageScene = true;
        public SceneDef destinationScene;

        /// <summary>Leaves for the run's next stage, or for the fixed destination.</summary>
        public void Begin() => On.HookChain.Wrap(On.RoR2.SceneExitController.begin, (On.RoR2.SceneExitController.orig_Begin)(s => Run.instance.AdvanceStage((s.useRunNextStageScene ? Run.instance.nextStageScene : s.destinationScene).baseSceneName)), (h, o) => s => h(o, s))(this);
    }

    public class SeerStationController : MonoBehaviour
    {
        public SceneDef targetScene;

        public void SetRunNextStageToTarget() => On.HookChain.Wrap(On.RoR2.SeerStationController.setRunNextStageToTarget, (On.RoR2.SeerStationController.orig_SetRunNextStageToTarget)(s => Run.instance.nextStageScene = s.targetScene), (h, o) => s => h(o, s))(this);
    }

    public class HoldoutZoneController : MonoBehaviour
    {
        /// <summary>Counts the players whose bodies are alive.</summary>
        public int CountLivingPlayers() => On.HookChain.Wrap(On.RoR2.HoldoutZoneController.countLivingPlayers, (On.RoR2.HoldoutZoneController.orig_CountLivingPlayers)(s => PlayerCharacterMasterController.instances.Count(p => p.master.GetBody() && p.master.GetBody().healthComponent.alive)), (h, o) => s => h(o, s))(this);

        /// <summary>Counts the team's living player bodies within the radius of the origin.</summary>
        public static int CountPlayersInRadius(Vector3 origin, float chargeRadiusSqr, TeamIndex teamIndex) => On.HookChain.Wrap(On.RoR2.HoldoutZoneController.countPlayersInRadius, (On.RoR2.HoldoutZoneController.orig_CountPlayersInRadius)CountPlayersInRadiusBody, (h, o) => (x, r, t) => h(o, x, r, t))(origin, chargeRadiusSqr, teamIndex);
        static int CountPlayersInRadiusBody(Vector3 origin, float chargeRadiusSqr, TeamIndex teamIndex) =>
            TeamComponent.GetTeamMembers(teamIndex).Count(t => t.body && t.body.master && t.body.master.playerCharacterMasterController && t.body.healthComponent.alive && (t.body.transform.position - origin).sqrMagnitude <= chargeRadiusSqr);
    }

    public class CombatDirector : MonoBehaviour
    {
        public float eliteBias = 1f;

        void OnEnable() => On.HookChain.Wrap(On.RoR2.CombatDirector.onEnable, (On.RoR2.CombatDirector.orig_OnEnable)(s => { }), (h, o) => s => h(o, s))(this);
    }

    public class FireworkLauncher : MonoBehaviour
    {
        public int remaining = 10;

        /// <summary>Launches one firework a tick while any remain.</summary>
        public void FixedUpdate() => On.HookChain.Wrap(On.RoR2.FireworkLauncher.fixedUpdate, (On.RoR2.FireworkLauncher.orig_FixedUpdate)(s => s.Launch()), (h, o) => s => h(o, s))(this);
        void Launch()
        {
            // Each call launches one firework, with no wait between launches. The game's launcher
            // spaces its launches by an interval.
            if(remaining > 0) {
                remaining--;
                Debug.Log("[Firework] launched, " + remaining + " left");
            }
        }
    }

    public class PickupDisplay : MonoBehaviour
    {
        public PickupIndex pickupIndex = new PickupIndex(ItemIndex.None);
        public void SetPickupIndex(PickupIndex newPickupIndex) => pickupIndex = newPickupIndex;
    }

    /// <summary>The arena: rounds begun at each cell vent, the monster types and the item
    /// inventory that the enemies gain round by round, and the void's damage over time.</summary>
    public class ArenaMissionController : MonoBehaviour
    {
        public static ArenaMissionController instance;
        public GameObject[] nullWards = new GameObject[0];
        public PickupDisplay[] pickupDisplays = new PickupDisplay[0];
        public Inventory inventory;
        public float percentDegenPerSecond = 2f;
        public float degenTickFrequency = 1f;
        public readonly List<string> monsterTypes = new List<string>();
        int _clearedRounds;

        public int currentRound { get; private set; }
        public int clearedRounds { get => _clearedRounds; private set => _clearedRounds = value; }

        void Awake() => On.HookChain.Wrap(On.RoR2.ArenaMissionController.awake, (On.RoR2.ArenaMissionController.orig_Awake)(s => { }), (h, o) => s => h(o, s))(this);
        void OnEnable() => On.HookChain.Wrap(On.RoR2.ArenaMissionController.onEnable, (On.RoR2.ArenaMissionController.orig_OnEnable)(s => instance = s), (h, o) => s => h(o, s))(this);

        void OnDisable()
        {
            if(instance == this) {
                instance = null;
            }
        }

        public void BeginRound() => On.HookChain.Wrap(On.RoR2.ArenaMissionController.beginRound, (On.RoR2.ArenaMissionController.orig_BeginRound)(s => s.BeginRoundBody()), (h, o) => s => h(o, s))(this);
        void BeginRoundBody()
        {
            // Only the counter advances and a line is logged. No null ward is started and the
            // enemies gain nothing here, while the game's BeginRound also starts that round's ward
            // and strengthens the enemies.
            currentRound++;
            Debug.Log("[Arena] Round " + currentRound + " begins");
        }

        internal void EndRound()
        {
            clearedRounds++;
            Debug.Log("[Arena] Round " + currentRound + " cleared");
        }

        void AddMonsterType()
        {
            monsterTypes.Add("Monster" + (monsterTypes.Count + 1));
            Debug.Log("[Arena] Added monster type " + monsterTypes.Last());
        }

        /// <summary>Gives the enemies the first item of the tier that they do not hold yet.</summary>
        void AddItemType(ItemTier tier)
        {
            // This stub always hands the enemies the first matching item in catalog order. The
            // game picks the arena's items at random.
            ItemIndex item = ItemCatalog.ItemsOfTier(tier).FirstOrDefault(i => inventory.GetItemCount(i) == 0);
            inventory.GiveItem(item);
            Debug.Log("[Arena] Added item type " + item);
        }
    }

    public class BazaarController : MonoBehaviour
    {
        /// <summary>
        /// Start, Update and OnDestroy all have empty bodies in this stub, so the bazaar sets
        /// nothing up and never changes. The game's controller prepares the bazaar's contents in
        /// Start.
        /// </summary>
        void Start() => On.HookChain.Wrap(On.RoR2.BazaarController.start, (On.RoR2.BazaarController.orig_Start)(s => { }), (h, o) => s => h(o, s))(this);
        public void Update() => On.HookChain.Wrap(On.RoR2.BazaarController.update, (On.RoR2.BazaarController.orig_Update)(s => { }), (h, o) => s => h(o, s))(this);
        void OnDestroy() => On.HookChain.Wrap(On.RoR2.BazaarController.onDestroy, (On.RoR2.BazaarController.orig_OnDestroy)(s => { }), (h, o) => s => h(o, s))(this);
    }
}
