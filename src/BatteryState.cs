/*
 * Detonates the fuel array carried by a body as soon as this state is entered. It plays the
 * battery explosion effect at the body's core, fires one blast whose damage comes from the
 * carrier's health, and then moves the state machine to Idle so the blast is not repeated by this
 * state. Outside the bazaar it clears the carrier's equipment and broadcasts a loss message;
 * inside the bazaar it only broadcasts a suicide message and leaves the equipment in place.
 */
using EntityStates.QuestVolatileBattery;
using RoR2;
using UnityEngine;

namespace ChampionsRingCore
{
    public class BatteryState : QuestVolatileBatteryBaseState
    {
        public override void OnEnter()
        {
            base.OnEnter();
            // Without an attached body there is no position or attacker, so nothing fires and the
            // state is left as it is.
            if (!base.networkedBodyAttachment.attachedBody)
            {
                return;
            }
            // Damage is ten times the carrier's full combined health; for example, 500 gives 5000.
            // Without a health component it stays zero, and the blast only pushes.
            float damage = 0.0f;
            if (base.attachedHealthComponent)
            {
                damage = base.attachedHealthComponent.fullCombinedHealth * 10f;
            }
            Vector3 corePosition = base.networkedBodyAttachment.attachedBody.corePosition;
            EffectManager.SpawnEffect(EntityStates.QuestVolatileBattery.CountDown.explosionEffectPrefab, new EffectData
            {
                origin = corePosition,
                scale = EntityStates.QuestVolatileBattery.CountDown.explosionRadius * ChampionsRingCore.radiusMult.Value * 10000f

            }, true);
            Debug.Log("ChampionsRingCore - Detonating fuel array...");
            Debug.Log(EntityStates.QuestVolatileBattery.CountDown.explosionEffectPrefab);
            // With no falloff, every target in the radius takes the full damage. AlwaysHitSelf
            // together with TeamIndex.None lets the blast hit the carrier as well as any team. The
            // radius is the game's battery radius times the configured multiplier.
            BlastAttack blastAttack = new BlastAttack()
            {
                position = corePosition + Random.onUnitSphere,
                radius = EntityStates.QuestVolatileBattery.CountDown.explosionRadius * ChampionsRingCore.radiusMult.Value,
                falloffModel = BlastAttack.FalloffModel.None,
                attacker = base.networkedBodyAttachment.attachedBodyObject,
                inflictor = base.networkedBodyAttachment.gameObject,
                damageColorIndex = DamageColorIndex.Bleed,
                baseDamage = damage,
                baseForce = 5000f,
                bonusForce = Vector3.zero,
                attackerFiltering = AttackerFiltering.AlwaysHitSelf,
                crit = false,
                procChainMask = new ProcChainMask(),
                procCoefficient = 1f,
                teamIndex = TeamIndex.None
            };
            blastAttack.Fire();
            // Leaving for Idle right after firing keeps this state from running the detonation
            // again.
            outer.SetNextState(new EntityStates.Idle());
            if (!ChampionsRingCore.inBazaar)
            {
                Chat.SendBroadcastChat(new Chat.SimpleChatMessage()
                {
                    baseToken = "<style=cDeath>" + base.networkedBodyAttachment.attachedBody.GetUserName() + " <style=cDeath>lost the fuel array!</style></style>"
                });
                // Clearing the equipment slot takes the array away from the carrier.
                base.networkedBodyAttachment.attachedBody.inventory.SetEquipmentIndex(EquipmentIndex.None);
            }
            else
            {
                Chat.SendBroadcastChat(new Chat.SimpleChatMessage()
                {
                    baseToken = "<style=cDeath>" + base.networkedBodyAttachment.attachedBody.GetUserName() + " <style=cDeath>commited suicide.</style></style>"
                });
            }
        }
        public override void OnExit()
        {
            base.OnExit();
        }
        public override void FixedUpdate()
        {
            base.FixedUpdate();
        }
    }
}
