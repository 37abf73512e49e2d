/*
 * Starts the plugin once per test run and counts captured log lines by substring.
 */
using System;
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using BepInEx.Logging;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RoundsPatchworkPlus.Tests
{
    /// <summary>Starts the plugin once for the whole run, as the game's loader does.</summary>
    public static class TestHost
    {
        static bool started;

        public static void Start()
        {
            // The flag has no lock; the assembly-wide setting that disables parallel tests keeps
            // two tests from both passing this check.
            if (started) return;
            started = true;
            string dir = AppContext.BaseDirectory;
            Chainloader.Start(new[] { Path.Combine(dir, "RoundsPatchworkPlus.dll") }, new[] { Path.Combine(dir, "Addons.dll") });
        }

        public static int LogCount(string text)
        {
            // Counts lines containing the text anywhere, not only exact matches.
            lock (ManualLogSource.Lines) return ManualLogSource.Lines.Count(l => l.Contains(text));
        }
    }
}
