// Stand-in for the game's characters and combat (RoR2): players, masters, bodies, health, teams,
// equipment use and aim, blasts and effects, and the state machines that run entity states.
using System;
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using UnityEngine;

namespace RoR2
{
    public enum TeamIndex { None = -1, Neutral, Player, Monster, Lunar }

    public class PlayerCharacterMasterController : MonoBehaviour
    {
        public static readonly List<PlayerCharacterMasterController> instances = new List<PlayerCharacterMasterController>();
        public NetworkUser networkUser;
        public bool isConnected = true;
        public CharacterMaster master => GetComponent<CharacterMaster>();

        void OnEnable() => instances.Add(this);
        void OnDisable() => instances.Remove(this);

        public string GetDisplayName() => networkUser.userName;

        /// <summary>Stand-in only: what the game does when a player joins. Makes the player's
        /// master, inventory and user, and spawns the body at the position.</summary>
        public static PlayerCharacterMasterController CreatePlayer(string userName, Vector3 position, string bodyName = "CommandoBody")
        {
            GameObject masterObject = new GameObject(userName + "Master");
            masterObject.AddComponent<Inventory>();
            CharacterMaster master = masterObject.AddComponent<CharacterMaster>();
            master.teamIndex = TeamIndex.Player;
            master.bodyPrefab = Assets.Body(bodyName);
            PlayerCharacterMasterController player = masterObject.AddComponent<PlayerCharacterMasterController>();
            player.networkUser = new NetworkUser { userName = userName };
            master.SpawnBody(master.bodyPrefab, position, Quaternion.identity);
            return player;
        }
    }

    public class CharacterMaster : MonoBehaviour
    {
        static readonly List<CharacterMaster> instancesList = new List<CharacterMaster>();
        public static IReadOnlyList<CharacterMaster> readOnlyInstancesList => instancesList;
        public GameObject bodyPrefab;
        public TeamIndex teamIndex;
        CharacterBody bodyInstance;

        void OnEnable() => instancesList.Add(this);
        void OnDisable() => instancesList.Remove(this);

        public Inventory inventory => GetComponent<Inventory>();
        public PlayerCharacterMasterController playerCharacterMasterController => GetComponent<PlayerCharacterMasterController>();

        public Vector3 deathFootPosition;

        /// <summary>A dead body stays the master's body, where it fell, until the master respawns
        /// or the body is destroyed.</summary>
        public CharacterBody GetBody() => bodyInstance ? bodyInstance : null;
        public GameObject GetBodyObject() => bodyInstance ? bodyInstance.gameObject : null;
        public bool hasBody => bodyInstance;

        public bool IsDeadAndOutOfLivesServer() => !(bodyInstance && bodyInstance.healthComponent.alive) && inventory.GetItemCount(ItemIndex.ExtraLife) == 0;

        public CharacterBody SpawnBody(GameObject prefab, Vector3 position, Quaternion rotation)
        {
            bodyInstance = Instantiate(prefab, position, rotation).GetComponent<CharacterBody>();
            bodyInstance.master = this;
            bodyInstance.teamComponent.teamIndex = teamIndex;
            Debug.Log("[Spawn] " + bodyInstance.gameObject.name + " at " + position);
            return bodyInstance;
        }

        /// <summary>
        /// tryToGroundSafely is ignored in this stub, so the body appears exactly at footPosition;
        /// the game uses the flag to move the spawn onto safe ground.
        /// </summary>
        public CharacterBody Respawn(Vector3 footPosition, Quaternion rotation, bool tryToGroundSafely)
        {
            Destroy(GetBodyObject());
            return SpawnBody(bodyPrefab, footPosition, rotation);
        }

        /// <summary>Spends one Dio's, leaving a consumed one, and brings the body back where it fell.</summary>
        public void RespawnExtraLife() => On.HookChain.Wrap(On.RoR2.CharacterMaster.respawnExtraLife, (On.RoR2.CharacterMaster.orig_RespawnExtraLife)(s => s.RespawnExtraLifeBody()), (h, o) => s => h(o, s))(this);
        void RespawnExtraLifeBody()
        {
            inventory.RemoveItem(ItemIndex.ExtraLife, 1);
            inventory.GiveItem(ItemIndex.ExtraLifeConsumed, 1);
            Respawn(bodyInstance ? bodyInstance.footPosition : Vector3.zero, Quaternion.identity, true);
        }

        /// <summary>A body's death: a held Dio's brings it back.</summary>
        internal void OnBodyDeath()
        {
            deathFootPosition = bodyInstance.footPosition;
            // This stub respawns at once, inside the killing blow's TakeDamage call, whereas the
            // game waits a short delay after death before the Dio's respawn.
            if(inventory.GetItemCount(ItemIndex.ExtraLife) > 0) {
                RespawnExtraLife();
            }
        }

        public void TrueKill()
        {
            Debug.Log("[Death] " + name + " was killed for good");
            Destroy(GetBodyObject());
            Destroy(gameObject);
        }
    }

    public class CharacterBody : MonoBehaviour
    {
        public static readonly List<CharacterBody> instancesList = new List<CharacterBody>();
        public string baseNameToken;
        public CharacterMaster master;

        void OnEnable() => instancesList.Add(this);
        void OnDisable() => instancesList.Remove(this);

        public Inventory inventory => master ? master.inventory : null;
        public HealthComponent healthComponent => GetComponent<HealthComponent>();
        public TeamComponent teamComponent => GetComponent<TeamComponent>();
        public Vector3 footPosition => transform.position;
        public Vector3 corePosition => transform.position + Vector3.up;

        public string GetUserName() => master && master.playerCharacterMasterController ? master.playerCharacterMasterController.GetDisplayName() : baseNameToken;
    }

    public class HealthComponent : MonoBehaviour
    {
        public float health = 100f;
        public float shield;
        public float fullHealth = 100f;
        public float fullShield;

        public float fullCombinedHealth => fullHealth + fullShield;
        public float combinedHealth => health + shield;
        public bool alive => health > 0f;
        public CharacterBody body => GetComponent<CharacterBody>();

        /// <summary>
        /// This stub takes a bare amount, whereas the game's TakeDamage takes a DamageInfo and
        /// applies armor and barrier first.
        /// </summary>
        public void TakeDamage(float damage)
        {
            if(!alive) {
                return;
            }
            float toShield = Math.Min(shield, damage);
            shield -= toShield;
            health -= damage - toShield;
            Debug.Log("[Damage] " + body.GetUserName() + " took " + damage + " damage, " + Math.Max(0f, combinedHealth) + " left");
            if(health <= 0f) {
                health = 0f;
                Debug.Log("[Death] " + body.GetUserName() + " died");
                if(body.master) {
                    body.master.OnBodyDeath();
                }
            }
        }

        public void Suicide() => TakeDamage(combinedHealth);
    }

    public class TeamComponent : MonoBehaviour
    {
        public TeamIndex teamIndex;
        public CharacterBody body => GetComponent<CharacterBody>();

        public static IReadOnlyList<TeamComponent> GetTeamMembers(TeamIndex teamIndex) => FindObjectsOfType<TeamComponent>().Where(t => t.teamIndex == teamIndex).ToList();
    }

    public class TeamFilter : MonoBehaviour
    {
        public TeamIndex teamIndex;

        /// <summary>Takes a team's name, such as "Player".</summary>
        public void SetTeamServer(string teamName) => teamIndex = (TeamIndex)Enum.Parse(typeof(TeamIndex), teamName, true);
    }

    public static class Util
    {
        public static int GetItemCountForTeam(TeamIndex teamIndex, ItemIndex itemIndex, bool requireAlive, bool requireConnected = true)
        {
            int count = 0;
            foreach(CharacterMaster master in CharacterMaster.readOnlyInstancesList) {
                if(master.teamIndex != teamIndex || (requireAlive && !(master.GetBody() && master.GetBody().healthComponent.alive))) {
                    continue;
                }
                if(requireConnected && master.playerCharacterMasterController && !master.playerCharacterMasterController.isConnected) {
                    continue;
                }
                count += master.inventory.GetItemCount(itemIndex);
            }
            return count;
        }

        /// <summary>
        /// This stub always returns the identity rotation, whatever the vectors; the game's version
        /// returns a real look rotation and falls back to identity only for a zero forward vector.
        /// </summary>
        public static Quaternion QuaternionSafeLookRotation(Vector3 forward, Vector3 upwards) => Quaternion.identity;
    }

    public class InputBankTest : MonoBehaviour
    {
        public Vector3 aimOrigin;
        public Vector3 aimDirection = Vector3.forward;
    }

    public class Interactor : MonoBehaviour { }

    public struct LayerIndex
    {
        public static readonly LayerIndex world = new LayerIndex { mask = new LayerMask { value = 1 } };
        public LayerMask mask;
    }

    public class EquipmentSlot : MonoBehaviour
    {
        InputBankTest inputBank;

        void Awake() => inputBank = GetComponent<InputBankTest>();

        public CharacterBody characterBody => GetComponent<CharacterBody>();
        public EquipmentIndex equipmentIndex => characterBody.inventory.currentEquipmentIndex;

        /// <summary>Uses the equipment: Recycle needs a pickup under the aim.</summary>
        public bool PerformEquipmentAction(EquipmentIndex equipmentDef) => On.HookChain.Wrap(On.RoR2.EquipmentSlot.performEquipmentAction, (On.RoR2.EquipmentSlot.orig_PerformEquipmentAction)((s, e) => s.PerformEquipmentActionBody(e)), (h, o) => (s, e) => h(o, s, e))(this, equipmentDef);
        bool PerformEquipmentActionBody(EquipmentIndex equipmentDef)
        {
            Debug.Log("[Equipment] " + characterBody.GetUserName() + " used " + equipmentDef);
            // Every equipment other than Recycle succeeds here with nothing beyond the log line,
            // whereas the game carries out each equipment's own action.
            return equipmentDef != EquipmentIndex.Recycle || FindPickupController(GetAimRay(), 10f, 30f, true, true);
        }

        Ray GetAimRay() => new Ray(inputBank.aimOrigin, inputBank.aimDirection);

        /// <summary>The nearest pickup within maxDistance and maxAngle degrees of the aim.</summary>
        GenericPickupController FindPickupController(Ray aimRay, float maxAngle, float maxDistance, bool requireLoS, bool requireTransmutable)
        {
            GenericPickupController found = null;
            float nearest = maxDistance;
            // requireLoS and requireTransmutable are ignored in this stub, so walls do not block
            // the search and any pickup can be chosen.
            foreach(GenericPickupController pickup in FindObjectsOfType<GenericPickupController>()) {
                Vector3 offset = pickup.transform.position - aimRay.origin;
                float distance = offset.magnitude;
                float cosine = (offset.x * aimRay.direction.x + offset.y * aimRay.direction.y + offset.z * aimRay.direction.z) / (distance * aimRay.direction.magnitude);
                if(distance <= nearest && (distance == 0f || cosine >= Math.Cos(maxAngle * Math.PI / 180.0))) {
                    found = pickup;
                    nearest = distance;
                }
            }
            return found;
        }
    }

    public class NetworkedBodyAttachment : MonoBehaviour
    {
        public CharacterBody attachedBody;
        public GameObject attachedBodyObject => attachedBody ? attachedBody.gameObject : null;
    }

    public class EntityStateMachine : MonoBehaviour
    {
        public EntityState state;
        /// <summary>Entered when the machine starts.</summary>
        public EntityState initialState;

        void Start()
        {
            if(initialState != null) {
                SetNextState(initialState);
            }
        }

        /// <summary>
        /// This stub switches at once, running the old state's OnExit and the new state's OnEnter
        /// inside this call; the game only records the next state and switches on the machine's
        /// next update.
        /// </summary>
        public void SetNextState(EntityState newNextState)
        {
            state?.OnExit();
            state = newNextState;
            newNextState.outer = this;
            newNextState.OnEnter();
        }
    }

    public enum DamageColorIndex { Default, Bleed }
    public enum AttackerFiltering { Default, AlwaysHit, AlwaysHitSelf, NeverHitSelf }
    public struct ProcChainMask { }

    public class BlastAttack
    {
        public enum FalloffModel { None, Linear, SweetSpot }
        public Vector3 position;
        public float radius;
        public FalloffModel falloffModel;
        public GameObject attacker;
        public GameObject inflictor;
        public DamageColorIndex damageColorIndex;
        public float baseDamage;
        public float baseForce;
        public Vector3 bonusForce;
        public AttackerFiltering attackerFiltering;
        public bool crit;
        public ProcChainMask procChainMask;
        public float procCoefficient;
        public TeamIndex teamIndex;

        /// <summary>Damages every living body within the radius that is not on the blast's team
        /// (TeamIndex.None is no team, so it hits all); AlwaysHitSelf also hits the attacker.</summary>
        public void Fire()
        {
            Debug.Log("[Blast] radius " + radius + " at " + position + " for " + baseDamage + " damage");
            foreach(CharacterBody body in CharacterBody.instancesList.ToArray()) {
                bool isAttacker = attacker && body.gameObject == attacker;
                bool teamAllows = teamIndex == TeamIndex.None || body.teamComponent.teamIndex != teamIndex;
                if((isAttacker && attackerFiltering == AttackerFiltering.NeverHitSelf) || !(teamAllows || (isAttacker && attackerFiltering == AttackerFiltering.AlwaysHitSelf))) {
                    continue;
                }
                // Every body in range takes the full baseDamage, because falloffModel, crit, force
                // and proc fields are unused in this stub, unlike in the game's blast.
                if(Vector3.Distance(body.corePosition, position) <= radius) {
                    body.healthComponent.TakeDamage(baseDamage);
                }
            }
        }
    }

    public class EffectData
    {
        public Vector3 origin;
        public float scale;
    }

    public static class EffectManager
    {
        /// <summary>
        /// This stub only logs, whereas the game spawns the effect prefab and, when transmit is
        /// set, sends it to clients.
        /// </summary>
        public static void SpawnEffect(GameObject effectPrefab, EffectData effectData, bool transmit) =>
            Debug.Log("[Effect] " + effectPrefab.name + " at " + effectData.origin + ", scale " + effectData.scale);
    }
}
