// Stand-in for the ShareSuite plugin: only its VoidFieldLootCredit config entry, the number of
// shared item drops that the next cell vent pays out.
using BepInEx;
using BepInEx.Configuration;

namespace ShareSuite
{
    public class ShareSuite : BaseUnityPlugin
    {
        public static ConfigFile Config = new ConfigFile(Paths.ConfigPath + "\\ShareSuite.cfg", true);
        public static ConfigEntry<int> VoidFieldLootCredit = Config.Bind("Settings", "Void Field Loot Credit", 0, "How many shared drops the next cell vent gives");
    }
}
