/*
 * Carries the key objective's kill progress and active flag to receivers. On arrival it updates
 * the shared static counters and adds or removes the key objective delegate on the objective
 * panel's source list.
 */
using R2API.Networking;
using R2API.Networking.Interfaces;
using UnityEngine.Networking;

namespace ChampionsRingCore
{
    public class KeyNetworkMessage : INetMessage
    {
        public int killCurrent;
        public int killTotal;
        public bool active;

        /// <summary>
        /// Reads the fields in the same order Serialize writes them, so changing one order without
        /// the other garbles the message.
        /// </summary>
        public void Deserialize(NetworkReader reader)
        {
            killCurrent = reader.ReadInt32();
            killTotal = reader.ReadInt32();
            active = reader.ReadBoolean();
        }

        public void OnReceived()
        {
            KeyObjective.killTotal = killTotal;
            if (active)
            {
                ChampionsRingCore.killedEnemies = killCurrent;
                // Checking the previous flag keeps the delegate from being subscribed twice across
                // repeated messages.
                if (!ChampionsRingCore.clientKeyActive)
                {
                    RoR2.UI.ObjectivePanelController.collectObjectiveSources += ChampionsRingCore.instance.KeyUIDel;
                }
            }
            else
            {
                // When the objective is inactive, the shared counter is set to the total so it
                // reads as full.
                ChampionsRingCore.killedEnemies = killTotal;
                if (ChampionsRingCore.clientKeyActive)
                {
                    RoR2.UI.ObjectivePanelController.collectObjectiveSources -= ChampionsRingCore.instance.KeyUIDel;
                }
            }
            ChampionsRingCore.clientKeyActive = active;
        }

        public void Serialize(NetworkWriter writer)
        {
            writer.Write(killCurrent);
            writer.Write(killTotal);
            writer.Write(active);
        }
    }
}
