/*
 * Syncs the slayer objective's kill progress and active state. On receipt it writes the shared
 * counters and adds or removes the slayer objective delegate on the panel's source list.
 */
using R2API.Networking;
using R2API.Networking.Interfaces;
using UnityEngine.Networking;

namespace ChampionsRingCore
{
    public class SlayerNetworkMessage : INetMessage
    {
        public int killCurrent;
        public int killTotal;
        public bool active;

        public void Deserialize(NetworkReader reader)
        {
            killCurrent = reader.ReadInt32();
            killTotal = reader.ReadInt32();
            active = reader.ReadBoolean();
        }

        public void OnReceived()
        {
            SlayerObjective.killTotal = killTotal;
            if (active)
            {
                ChampionsRingCore.killedEnemies = killCurrent;
                // Testing the old flag stops the delegate from being added twice, or removed when
                // it was never added.
                if(!ChampionsRingCore.clientSlayerActive)
                {
                    RoR2.UI.ObjectivePanelController.collectObjectiveSources += ChampionsRingCore.instance.SlayerUIDel;
                }
            }
            else
            {
                // An inactive objective leaves the shared counter equal to the total.
                ChampionsRingCore.killedEnemies = killTotal;
                if (ChampionsRingCore.clientSlayerActive)
                {
                    RoR2.UI.ObjectivePanelController.collectObjectiveSources -= ChampionsRingCore.instance.SlayerUIDel;
                }
            }
            ChampionsRingCore.clientSlayerActive = active;
        }

        /// <summary>
        /// The write order must match the order Deserialize reads.
        /// </summary>
        public void Serialize(NetworkWriter writer)
        {
            writer.Write(killCurrent);
            writer.Write(killTotal);
            writer.Write(active);
        }
    }
}
