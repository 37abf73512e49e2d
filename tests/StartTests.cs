/*
 * Checks that the plugin, started once through TestHost, logs its startup messages once and that a
 * repeated Apply adds no second FullReset prefix.
 */
using HarmonyLib;
using RoundsPatchworkPlus.Patches;
using UnityEngine;
using Xunit;

namespace RoundsPatchworkPlus.Tests
{
    public class StartTests
    {
        /// <summary>
        /// Runs for every test, but only the first call starts the plugin, so log counts reflect
        /// one startup.
        /// </summary>
        public StartTests() => TestHost.Start();

        [Fact]
        public void StartedPluginLogsAndGuardsFullReset()
        {
            Assert.Equal(1, TestHost.LogCount("initializing stability"));
            Assert.Equal(1, TestHost.LogCount("engine active"));
            var player = new GameObject("p").AddComponent<Player>();
            // Passes unless FullReset throws.
            player.FullReset();
        }

        [Fact]
        public void ApplyAgainInstallsNothingTwice()
        {
            int applied = TestHost.LogCount("applied");
            ModSafetyFixesPatch.Apply(RoundsPatchworkPlusPlugin.HarmonyInstance);
            // An unchanged total means the second Apply logged no line containing "applied".
            Assert.Equal(applied, TestHost.LogCount("applied"));
            var info = Harmony.GetPatchInfo(AccessTools.Method(typeof(Player), nameof(Player.FullReset)));
            Assert.Single(info.Prefixes, p => p.owner == RoundsPatchworkPlusPlugin.ModId);
        }
    }
}
