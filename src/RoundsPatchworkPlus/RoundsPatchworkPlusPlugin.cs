/*
 * Runs as a BepInEx plugin only in the Rounds process and exposes itself and its logger through
 * static properties. On Awake it applies every Harmony patch in its assembly under the mod id,
 * then runs the safety patch step. Start runs that step a second time with the same Harmony
 * instance.
 */
using BepInEx;
using HarmonyLib;
using System;
using UnityEngine;
using RoundsPatchworkPlus.Patches;

namespace RoundsPatchworkPlus {
    [BepInPlugin(ModId, ModName, ModVersion)]
    [BepInDependency("com.redredrain.rounds.simulpicks", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("com.aalund13.rounds.roundswithbots", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInProcess("Rounds.exe")]
    public class RoundsPatchworkPlusPlugin : BaseUnityPlugin {
        public const string ModId = "com.ralbenix.rounds.patchworkplus";
        public const string ModName = "ROUNDS Patchwork Plus";
        public const string ModVersion = "1.1.7";

        public static RoundsPatchworkPlusPlugin Instance { get; private set; }
        public static BepInEx.Logging.ManualLogSource Logger { get; private set; }
        public static Harmony HarmonyInstance { get; private set; }

        void Awake() {
            Instance = this;
            // Set before the try block so the catch can log through it.
            Logger = base.Logger;
            Logger.LogInfo($"[{ModName}] v{ModVersion} initializing stability and compatibility pipeline...");

            try {
                // The Harmony id is ModId, so all these patches are grouped under one owner.
                HarmonyInstance = new Harmony(ModId);
                HarmonyInstance.PatchAll();
                
                // Apply core integration safety fixes
                ModSafetyFixesPatch.Apply(HarmonyInstance);
            } catch (Exception ex) {
                Logger.LogError($"[{ModName}] Error applying Harmony patches: {ex}");
            }
        }

        void Start() {
            // Re-apply integration safety fixes
            try {
                ModSafetyFixesPatch.Apply(HarmonyInstance);
            } catch (Exception ex) {
                // A failure here only logs a warning, so the active message below is still
                // written.
                Logger.LogWarning($"[{ModName}] Late-stage safety patch check: {ex.Message}");
            }

            Logger.LogInfo($"[{ModName}] Patchwork Plus engine active and protecting game session.");
        }
    }
}
