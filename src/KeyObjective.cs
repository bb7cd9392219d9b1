/*
 * Gives the objective panel a key-kill line built from the shared kill counter and a static total.
 */
using RoR2;
using RoR2.UI;

using UnityEngine;

namespace ChampionsRingCore
{
    public class KeyObjective : ObjectivePanelController.ObjectiveTracker
    {
        /// <summary>
        /// Evaluated once at type initialization, e.g. a setting of 3 with 2 players gives 6;
        /// KeyNetworkMessage overwrites it later.
        /// </summary>
        public static int killTotal = ChampionsRingCore.keyHolders.Value * PlayerCharacterMasterController.instances.Count;

        public KeyObjective()
        {
            this.baseToken = "Kill Crabs to charge the cell: (0/5)";
        }

        protected override string GenerateString()
        {
            return "Kill the enemies blocking the Cell Vent: (" + ChampionsRingCore.killedEnemies + "/" + killTotal + ")";
        }

        protected override bool IsDirty()
        {
            return true;
        }
    }
}
