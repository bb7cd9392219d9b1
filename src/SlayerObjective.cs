/*
 * Builds the slayer objective line from the shared kill counter and a static total.
 */
using RoR2;
using RoR2.UI;

using UnityEngine;

namespace ChampionsRingCore
{
    public class SlayerObjective : ObjectivePanelController.ObjectiveTracker
    {
        /// <summary>
        /// Computed once when the type initializes, e.g. 50 with 4 players gives 200;
        /// SlayerNetworkMessage overwrites it later.
        /// </summary>
        public static int killTotal = ChampionsRingCore.slayerKills.Value * PlayerCharacterMasterController.instances.Count;

        public SlayerObjective()
        {
            this.baseToken = "Slay enemies to charge the Cell Vent: 0/50";
        }

        protected override string GenerateString()
        {
            return "Slay enemies to charge the Cell Vent: (" + ChampionsRingCore.killedEnemies + "/" + killTotal + ")";
        }

        protected override bool IsDirty()
        {
            // Always dirty, so the text is rebuilt on every check.
            return true;
        }
    }
}
