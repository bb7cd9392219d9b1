// Stand-in for the game's entity states (EntityStates): the base state run by an
// EntityStateMachine, and the states whose entry, exit or detonation the plugin hooks.
using RoR2;
using UnityEngine;

namespace EntityStates
{
    public class EntityState
    {
        public EntityStateMachine outer;
        protected T GetComponent<T>() => outer.GetComponent<T>();
        public virtual void OnEnter() { }
        public virtual void OnExit() { }
        public virtual void FixedUpdate() { }
    }

    public class Idle : EntityState { }
}

namespace EntityStates.NewtMonster
{
    public class SpawnState : EntityState
    {
        public override void OnEnter() => On.HookChain.Wrap(On.EntityStates.NewtMonster.SpawnState.onEnter, (On.EntityStates.NewtMonster.SpawnState.orig_OnEnter)(s => Debug.Log("[Newt] The Newt appears")), (h, o) => s => h(o, s))(this);
    }
}

namespace EntityStates.Missions.Arena.NullWard
{
    /// <summary>A cell vent: entering it begins the arena's round, leaving it clears the round.</summary>
    public class Active : EntityState
    {
        public override void OnEnter() => On.HookChain.Wrap(On.EntityStates.Missions.Arena.NullWard.Active.onEnter, (On.EntityStates.Missions.Arena.NullWard.Active.orig_OnEnter)(s => s.Begin()), (h, o) => s => h(o, s))(this);
        public override void OnExit() => On.HookChain.Wrap(On.EntityStates.Missions.Arena.NullWard.Active.onExit, (On.EntityStates.Missions.Arena.NullWard.Active.orig_OnExit)(s => s.End()), (h, o) => s => h(o, s))(this);

        void Begin()
        {
            Debug.Log("[Arena] Cell vent active");
            if(ArenaMissionController.instance) {
                ArenaMissionController.instance.BeginRound();
            }
        }

        void End()
        {
            Debug.Log("[Arena] Cell vent complete");
            if(ArenaMissionController.instance) {
                ArenaMissionController.instance.EndRound();
            }
        }
    }
}

namespace EntityStates.Missions.BrotherEncounter
{
    public class Phase1 : EntityState
    {
        public override void OnEnter() => On.HookChain.Wrap(On.EntityStates.Missions.BrotherEncounter.Phase1.onEnter, (On.EntityStates.Missions.BrotherEncounter.Phase1.orig_OnEnter)(s => Debug.Log("[Moon] Phase 1")), (h, o) => s => h(o, s))(this);
    }

    public class Phase2 : EntityState
    {
        public override void OnEnter() => On.HookChain.Wrap(On.EntityStates.Missions.BrotherEncounter.Phase2.onEnter, (On.EntityStates.Missions.BrotherEncounter.Phase2.orig_OnEnter)(s => Debug.Log("[Moon] Phase 2")), (h, o) => s => h(o, s))(this);
    }

    public class Phase3 : EntityState
    {
        public override void OnEnter() => On.HookChain.Wrap(On.EntityStates.Missions.BrotherEncounter.Phase3.onEnter, (On.EntityStates.Missions.BrotherEncounter.Phase3.orig_OnEnter)(s => Debug.Log("[Moon] Phase 3")), (h, o) => s => h(o, s))(this);
    }

    public class Phase4 : EntityState
    {
        public override void OnEnter() => On.HookChain.Wrap(On.EntityStates.Missions.BrotherEncounter.Phase4.onEnter, (On.EntityStates.Missions.BrotherEncounter.Phase4.orig_OnEnter)(s => Debug.Log("[Moon] Phase 4")), (h, o) => s => h(o, s))(this);
    }
}

namespace EntityStates.QuestVolatileBattery
{
    /// <summary>A state of the fuel array, run on its attachment to the holder's body.</summary>
    public class QuestVolatileBatteryBaseState : EntityState
    {
        protected NetworkedBodyAttachment networkedBodyAttachment { get; private set; }
        protected HealthComponent attachedHealthComponent { get; private set; }

        public override void OnEnter()
        {
            networkedBodyAttachment = GetComponent<NetworkedBodyAttachment>();
            if(networkedBodyAttachment && networkedBodyAttachment.attachedBody) {
                attachedHealthComponent = networkedBodyAttachment.attachedBody.healthComponent;
            }
        }
    }

    public class CountDown : QuestVolatileBatteryBaseState
    {
        public static float explosionRadius = 30f;
        public static GameObject explosionEffectPrefab = Resources.Load<GameObject>("prefabs/effects/VolatileBatteryExplosion");

        /// <summary>The array blows up: a blast that spares the holder's team, and it is used up.</summary>
        public void Detonate() => On.HookChain.Wrap(On.EntityStates.QuestVolatileBattery.CountDown.detonate, (On.EntityStates.QuestVolatileBattery.CountDown.orig_Detonate)(s => s.DetonateBody()), (h, o) => s => h(o, s))(this);
        void DetonateBody()
        {
            CharacterBody holder = networkedBodyAttachment.attachedBody;
            // Unlike the game's fuel array blast, which also kills its holder, this stub's blast
            // takes the holder's team and so spares the holder; it also spawns no explosion
            // effect, although explosionEffectPrefab is loaded.
            new BlastAttack { position = holder.corePosition, radius = explosionRadius, attacker = holder.gameObject, baseDamage = attachedHealthComponent.fullCombinedHealth, teamIndex = holder.teamComponent.teamIndex }.Fire();
            holder.inventory.SetEquipmentIndex(EquipmentIndex.None);
            outer.SetNextState(new Idle());
        }
    }
}
