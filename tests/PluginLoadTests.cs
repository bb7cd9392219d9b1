/*
 * Checks the state the plugin leaves behind in the shared "Game" test fixture: its config file
 * with chosen defaults, a handler on every On. hook, working console commands, the event pool and
 * the scanner ward prefab.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

namespace ChampionsRingCore.Tests
{
    /// <summary>
    /// Tests in the same xUnit collection run one after another, so game state is never touched in
    /// parallel.
    /// </summary>
    [Collection("Game")]
    public class PluginLoadTests
    {
        [Fact]
        public void LoadWritesConfigInstallsHooksBuildsEventPoolAndScannerWard()
        {
            string config = File.ReadAllText(Path.Combine(GameFixture.ConfigFolder, "SyneRel.ChampionsRingCore.cfg"));
            Assert.Contains("[Champions Ring Config.Bazaar]", config);
            Assert.Contains("Champion Tier Items = ;86;5;31;2;35;38;51;97;68;75;80;112;90;111;43;", config);
            Assert.Contains("Bazaar Visits = 4", config);
            Assert.Contains("Banner Buff Type = Warbanner", config);
            // Counting "# Default value:" lines pins the number of settings in the file at 69.
            Assert.Equal(69, config.Split('\n').Count(l => l.StartsWith("# Default value:")));

            // Each private static field of an On. hook type is read as the list of attached
            // handlers, and an empty one fails with its type and field name.
            foreach(System.Type hooks in typeof(On.HookChain).Assembly.GetTypes().Where(t => t.Namespace != null && t.Namespace.StartsWith("On."))) {
                foreach(FieldInfo list in hooks.GetFields(BindingFlags.Static | BindingFlags.NonPublic)) {
                    Assert.True(((System.Collections.IList)list.GetValue(null)).Count > 0, hooks.Name + "." + list.Name + " has no hook");
                }
            }

            Game.NewRun();
            // All output from the ten commands is captured together, so any error text from any of
            // them fails the two checks below.
            string commands = Game.Output(() => {
                foreach(string name in new[] { "set_rewards", "bazaar_number", "slay", "unslay", "vent_number", "force_event", "crlist", "pos", "AMC", "unhalcyon" }) {
                    Game.Command(name);
                }
            });
            Assert.DoesNotContain("Unknown command", commands);
            Assert.DoesNotContain("failed", commands);

            // Sequence equality is order-sensitive, so the pool must hold exactly these two events
            // in this order.
            Assert.Equal(new[] { ChampionsRingCore.EventIndex.MeteorDrone, ChampionsRingCore.EventIndex.TimeDistort }, ChampionsRingCore.possibleEvents);

            GameObject ward = ChampionsRingCore.scannerWard;
            Assert.Equal("ScannerWard", ward.name);
            BuffWard buffWard = ward.GetComponent<BuffWard>();
            Assert.Equal(BuffIndex.Warbanner, buffWard.buffType);
            // Comparing one tuple checks all five ward settings at once and shows both tuples on a
            // mismatch.
            Assert.Equal((0.5f, 0.2f, true, 60f, 16f), (buffWard.buffDuration, buffWard.interval, buffWard.expires, buffWard.expireDuration, buffWard.radius));
            Assert.NotNull(ward.GetComponent<TeamFilter>());
            Assert.NotNull(ward.GetComponent<NetworkIdentity>());
            Assert.NotNull(ward.transform.Find("ScannerWardBaseIndicator").GetComponent<MeshRenderer>().material);
        }
    }
}
