/*
 * Installs Harmony handlers around methods of the game and of optional mods, so that null
 * references and thrown exceptions are checked or absorbed there. A few further hooks shorten
 * transitions, defer menu card visuals and route bot card picks. Apply runs a fixed series of
 * independent blocks. Each block resolves its target by name through AccessTools, finds its static
 * handler on ModSafetyFixesPatch by nameof, calls harmony.Patch and then sets its own static
 * _patched flag. Since a flag stays false until its block succeeds, later calls install only what
 * is still missing. _isApplying keeps one pass from overlapping another.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;
using UnityEngine;
using UnboundLib;

namespace RoundsPatchworkPlus.Patches
{
    public static partial class ModSafetyFixesPatch
    {
        /// <summary>
        /// Entry point for every patch in this class. It takes the Harmony instance that will own
        /// the patches and returns nothing. Whether a block succeeded shows only in its _patched
        /// flag and in the log. Calling it several times is expected. A block whose flag is already
        /// true is skipped, so a repeat call costs one flag check per finished block, plus the
        /// lookups for blocks that are still pending.
        /// </summary>
        public static void Apply(Harmony harmony)
        {
            // Returns at once for a null harmony, since every block below needs it. It also
            // returns for a call that arrives while a pass is still running. _isApplying is raised
            // right after this check and lowered only in the finally at the end. Any call that
            // reaches Apply before the current pass finishes therefore stops here and never starts
            // a second walk over the same blocks.
            if (harmony == null || _isApplying) return;
            _isApplying = true;
            // Every block below has its own try/catch, so a failing lookup or Patch call in one
            // block never stops the blocks after it. The outer try exists mainly for its finally,
            // which clears _isApplying even if something escapes. Without it, a single throw would
            // leave the guard raised, and every later Apply would return at the first check.
            try
            {
                // ==========================================
                // RWF FOLLOWPLAYER & WWC FOLLOWPLAYER UPDATE NRE PREFIXES
                // ==========================================
                try
                {
                    // Single-target blocks share this shape: test the flag, resolve the type by
                    // its namespace-qualified name, resolve the target and the handler, patch, and
                    // only then set the flag and log. If the mod is absent, TypeByName returns
                    // null and the block does nothing. If Patch throws, the empty catch swallows
                    // the exception and the flag stays false, so the next Apply tries again.
                    if (!_patchedRwfFollow)
                    {
                        // TypeByName needs the exact full name, namespace included. Any difference
                        // in spelling or namespace yields null, and the block quietly waits for a
                        // later pass that will never succeed either.
                        Type type = AccessTools.TypeByName("RWF.UI.FollowPlayer");
                        if (type != null)
                        {
                            MethodInfo targetUpdate = AccessTools.Method(type, "Update");
                            // The handler is found by nameof plus BindingFlags, and those flags
                            // must match how the handler is declared. With NonPublic | Static, a
                            // handler declared public would not be found. GetMethod would then
                            // return null and the block would be skipped without any log line to
                            // show it.
                            MethodInfo prefixUpdate = typeof(ModSafetyFixesPatch).GetMethod(nameof(FollowPlayer_Prefix), BindingFlags.NonPublic | BindingFlags.Static);
                            if (targetUpdate != null && prefixUpdate != null)
                            {
                                // Only the prefix slot is filled. A Harmony prefix that returns
                                // false keeps Update from running; otherwise Update runs after it.
                                // The effect on FollowPlayer is therefore decided entirely inside
                                // FollowPlayer_Prefix.
                                harmony.Patch(targetUpdate, prefix: new HarmonyMethod(prefixUpdate));
                                _patchedRwfFollow = true;
                                RoundsPatchworkPlusPlugin.Logger?.LogInfo("[ROUNDS Patchwork Plus] RWF FollowPlayer NRE safety patch applied.");
                            }
                        }
                    }
                }
                catch { }

                // The WWC copy of FollowPlayer receives the very same FollowPlayer_Prefix. Because
                // one handler serves two declaring types, every parameter it takes must bind on
                // both targets, and a signature change made for one mod affects the other. The two
                // blocks keep separate flags, so whichever mod is present gets patched even if the
                // other one never loads.
                try
                {
                    if (!_patchedWwcFollow)
                    {
                        Type type = AccessTools.TypeByName("WWC.UI.FollowPlayer");
                        if (type != null)
                        {
                            // Update is found by name alone. With no parameter list given,
                            // AccessTools picks the method by its name on WWC.UI.FollowPlayer.
                            MethodInfo targetUpdate = AccessTools.Method(type, "Update");
                            MethodInfo prefixUpdate = typeof(ModSafetyFixesPatch).GetMethod(nameof(FollowPlayer_Prefix), BindingFlags.NonPublic | BindingFlags.Static);
                            if (targetUpdate != null && prefixUpdate != null)
                            {
                                harmony.Patch(targetUpdate, prefix: new HarmonyMethod(prefixUpdate));
                                _patchedWwcFollow = true;
                                RoundsPatchworkPlusPlugin.Logger?.LogInfo("[ROUNDS Patchwork Plus] WWC FollowPlayer NRE safety patch applied.");
                            }
                        }
                    }
                }
                catch { }

                // ==========================================
                // RWF PLAYERSPOTLIGHT SHADOWOPACITY PREFIX (NRE FIX IN END ROUND SCREEN)
                // ==========================================
                try
                {
                    if (!_patchedRwfSpotlight)
                    {
                        // RWF.UI.PlayerSpotlight is resolved here for SetShadowOpacity only. The
                        // transition block later in Apply resolves the same type again for FadeIn
                        // and FadeOut under separate flags, and neither lookup reuses the other's
                        // result.
                        Type type = AccessTools.TypeByName("RWF.UI.PlayerSpotlight");
                        if (type != null)
                        {
                            MethodInfo targetMethod = AccessTools.Method(type, "SetShadowOpacity");
                            MethodInfo prefixMethod = typeof(ModSafetyFixesPatch).GetMethod(nameof(Spotlight_Prefix), BindingFlags.NonPublic | BindingFlags.Static);
                            if (targetMethod != null && prefixMethod != null)
                            {
                                harmony.Patch(targetMethod, prefix: new HarmonyMethod(prefixMethod));
                                _patchedRwfSpotlight = true;
                                RoundsPatchworkPlusPlugin.Logger?.LogInfo("[ROUNDS Patchwork Plus] RWF PlayerSpotlight NRE safety patch applied.");
                            }
                        }
                    }
                }
                catch { }

                // ==========================================
                // UNBOUNDLIB PLAYEREXTENSIONS ASSIGNCOLORID PREFIX (CHARACTERDATA CRASH FIX IN END ROUND SCREEN)
                // ==========================================
                try
                {
                    if (!_patchedUnboundColor)
                    {
                        // PlayerExtensions belongs to UnboundLib, which this file also references
                        // at compile time, yet it is resolved by name here. If the name does not
                        // resolve, the result is just a disabled block.
                        Type type = AccessTools.TypeByName("UnboundLib.Extensions.PlayerExtensions");
                        if (type != null)
                        {
                            MethodInfo targetMethod = AccessTools.Method(type, "AssignColorID");
                            // Unlike most handlers in this method, AssignColorID_Prefix is
                            // searched for with BindingFlags.Public. If its declared access were
                            // made private, this lookup would return null and the block would stop
                            // installing, with no log line.
                            MethodInfo prefixMethod = typeof(ModSafetyFixesPatch).GetMethod(nameof(AssignColorID_Prefix), BindingFlags.Public | BindingFlags.Static);
                            if (targetMethod != null && prefixMethod != null)
                            {
                                harmony.Patch(targetMethod, prefix: new HarmonyMethod(prefixMethod));
                                _patchedUnboundColor = true;
                                RoundsPatchworkPlusPlugin.Logger?.LogInfo("[ROUNDS Patchwork Plus] UnboundLib AssignColorID safety patch applied.");
                            }
                        }
                    }
                }
                catch { }

                // ==========================================
                // RWF GOBACK.UPDATE PREFIX (ZOMBIESCARDS COLOR IN END ROUND SCREEN FIX)
                // ==========================================
                try
                {
                    if (!_patchedGoBack)
                    {
                        // GoBack is referenced with typeof, so it is bound at compile time against
                        // the game assembly and needs no name lookup. Only the method name Update
                        // is resolved at runtime. If that method cannot be found,
                        // AccessTools.Method returns null and the flag stays false.
                        MethodInfo targetMethod = AccessTools.Method(typeof(GoBack), "Update");
                        MethodInfo prefixMethod = typeof(ModSafetyFixesPatch).GetMethod(nameof(GoBack_Update_Prefix), BindingFlags.NonPublic | BindingFlags.Static);
                        if (targetMethod != null && prefixMethod != null)
                        {
                            harmony.Patch(targetMethod, prefix: new HarmonyMethod(prefixMethod));
                            _patchedGoBack = true;
                            RoundsPatchworkPlusPlugin.Logger?.LogInfo("[ROUNDS Patchwork Plus] GoBack.Update NRE safety patch applied.");
                        }
                    }
                }
                catch { }

                // ==========================================
                // DECKCUSTOMIZATION GETTHEMECOLOR PREFIX (RWF PLAYERSPOTLIGHT/GOBACK COLOR FIX)
                // ==========================================
                try
                {
                    if (!_patchedDeckCustomization)
                    {
                        // RarityUtils.GetThemeColor is looked up by name alone.
                        // DeckCustomization_GetThemeColor_Prefix therefore has to bind on whatever
                        // parameter list that method declares.
                        Type type = AccessTools.TypeByName("DeckCustomization.RarityUtils");
                        if (type != null)
                        {
                            MethodInfo targetMethod = AccessTools.Method(type, "GetThemeColor");
                            MethodInfo prefixMethod = typeof(ModSafetyFixesPatch).GetMethod(nameof(DeckCustomization_GetThemeColor_Prefix), BindingFlags.NonPublic | BindingFlags.Static);
                            if (targetMethod != null && prefixMethod != null)
                            {
                                harmony.Patch(targetMethod, prefix: new HarmonyMethod(prefixMethod));
                                _patchedDeckCustomization = true;
                                RoundsPatchworkPlusPlugin.Logger?.LogInfo("[ROUNDS Patchwork Plus] DeckCustomization GetThemeColor safety patch applied.");
                            }
                        }
                    }
                }
                catch { }

                // ==========================================
                // CARDSPLUS CYBERCARDEFFECT SETFONT / CREATEFRAME PATCHES (SANDBOX LOADING SCREEN FIX)
                // ==========================================
                try
                {
                    if (!_patchedCardsPlus)
                    {
                        // CyberCardEffect is patched in two independent steps. SetFont gets only a
                        // prefix, and CreateFrame gets a prefix plus a finalizer. Each step runs
                        // only when its own target is found, and neither step depends on the
                        // other.
                        Type type = AccessTools.TypeByName("CardsPlusPlugin.Cards.Cyberpunk.CyberCardEffect");
                        if (type != null)
                        {
                            MethodInfo targetSetFont = AccessTools.Method(type, "SetFont");
                            if (targetSetFont != null)
                            {
                                MethodInfo prefixSetFont = typeof(ModSafetyFixesPatch).GetMethod(nameof(CyberCardEffect_SetFont_Prefix), BindingFlags.NonPublic | BindingFlags.Static);
                                if (prefixSetFont != null)
                                {
                                    harmony.Patch(targetSetFont, prefix: new HarmonyMethod(prefixSetFont));
                                }
                            }

                            MethodInfo targetCreateFrame = AccessTools.Method(type, "CreateFrame");
                            if (targetCreateFrame != null)
                            {
                                MethodInfo prefixCreateFrame = typeof(ModSafetyFixesPatch).GetMethod(nameof(CyberCardEffect_CreateFrame_Prefix), BindingFlags.NonPublic | BindingFlags.Static);
                                MethodInfo finalizerCreateFrame = typeof(ModSafetyFixesPatch).GetMethod(nameof(CyberCardEffect_CreateFrame_Finalizer), BindingFlags.NonPublic | BindingFlags.Static);

                                // Each handler slot on CreateFrame is optional, and a null
                                // argument leaves that slot empty. With both handlers found, the
                                // prefix runs before CreateFrame and the finalizer runs after it,
                                // whether or not CreateFrame threw.
                                harmony.Patch(targetCreateFrame,
                                    prefix: prefixCreateFrame != null ? new HarmonyMethod(prefixCreateFrame) : null,
                                    finalizer: finalizerCreateFrame != null ? new HarmonyMethod(finalizerCreateFrame) : null);
                            }

                            // The flag is set as soon as the type exists, even if SetFont,
                            // CreateFrame or one of the handlers was not found. A piece that is
                            // missing on this pass is therefore never retried on later Apply
                            // calls.
                            _patchedCardsPlus = true;
                            RoundsPatchworkPlusPlugin.Logger?.LogInfo("[ROUNDS Patchwork Plus] CardsPlus CyberCardEffect safety patch applied.");
                        }
                    }
                }
                catch { }

                // ==========================================
                // DEMONIC PACT / MODDINGUTILS / PCE PLAYERPATCHFULLRESET PATCH (PREVENTS TRUCE MOD / LOADING SCREEN CRASH)
                // ==========================================
                try
                {
                    if (!_patchedDemonicPact)
                    {
                        // The target here is not game code but another mod's own Harmony prefix
                        // method, named Prefix. Patching it places DemonicPact_Prefix_Guard in
                        // front of that prefix's body. Whenever the game calls the method that mod
                        // patches, the guard runs first, and by returning false it could keep the
                        // mod's prefix body from running.
                        Type type = AccessTools.TypeByName("DemonicPactPatch.PlayerPatchFullReset");
                        if (type != null)
                        {
                            MethodInfo targetMethod = AccessTools.Method(type, "Prefix");
                            MethodInfo prefixMethod = typeof(ModSafetyFixesPatch).GetMethod(nameof(DemonicPact_Prefix_Guard), BindingFlags.NonPublic | BindingFlags.Static);
                            if (targetMethod != null && prefixMethod != null)
                            {
                                harmony.Patch(targetMethod, prefix: new HarmonyMethod(prefixMethod));
                                _patchedDemonicPact = true;
                                RoundsPatchworkPlusPlugin.Logger?.LogInfo("[ROUNDS Patchwork Plus] DemonicPactPatch.PlayerPatchFullReset safety patch applied.");
                            }
                        }
                    }
                }
                catch { }

                try
                {
                    if (!_patchedModdingUtils)
                    {
                        // ModdingUtils has its own PlayerPatchFullReset.Prefix, and it receives
                        // the same DemonicPact_Prefix_Guard. Four targets share this one guard:
                        // this one, DemonicPactPatch, PCE and Gravity_Patch. Its parameters must
                        // therefore bind on every one of their signatures, and changing it affects
                        // all four mods at once.
                        Type type = AccessTools.TypeByName("ModdingUtils.Patches.PlayerPatchFullReset");
                        if (type != null)
                        {
                            MethodInfo targetMethod = AccessTools.Method(type, "Prefix");
                            MethodInfo prefixMethod = typeof(ModSafetyFixesPatch).GetMethod(nameof(DemonicPact_Prefix_Guard), BindingFlags.NonPublic | BindingFlags.Static);
                            if (targetMethod != null && prefixMethod != null)
                            {
                                harmony.Patch(targetMethod, prefix: new HarmonyMethod(prefixMethod));
                                _patchedModdingUtils = true;
                                RoundsPatchworkPlusPlugin.Logger?.LogInfo("[ROUNDS Patchwork Plus] ModdingUtils.Patches.PlayerPatchFullReset safety patch applied.");
                            }
                        }
                    }
                }
                catch { }

                // ==========================================
                // WWC PLASMAWEAPON_MONO.UPDATECHARGEBAR PREFIX (SANDBOX NRE FIX)
                // ==========================================
                try
                {
                    if (!_patchedWWCPlasma)
                    {
                        // Both the type name and the method name UpdateChargeBar must match
                        // exactly. There is no fallback lookup, so a mismatch just leaves the flag
                        // false on every pass.
                        Type type = AccessTools.TypeByName("WWC.MonoBehaviours.PlasmaWeapon_Mono");
                        if (type != null)
                        {
                            MethodInfo targetMethod = AccessTools.Method(type, "UpdateChargeBar");
                            MethodInfo prefixMethod = typeof(ModSafetyFixesPatch).GetMethod(nameof(PlasmaWeapon_UpdateChargeBar_Prefix), BindingFlags.NonPublic | BindingFlags.Static);
                            if (targetMethod != null && prefixMethod != null)
                            {
                                harmony.Patch(targetMethod, prefix: new HarmonyMethod(prefixMethod));
                                _patchedWWCPlasma = true;
                                RoundsPatchworkPlusPlugin.Logger?.LogInfo("[ROUNDS Patchwork Plus] WWC PlasmaWeapon_Mono.UpdateChargeBar safety patch applied.");
                            }
                        }
                    }
                }
                catch { }

                // ==========================================
                // RWF PRIVATEROOMHANDLER SETGAMESETTINGS PREFIX (INFINITE CARD / MARAUDER FLICKER FIX)
                // ==========================================
                try
                {
                    if (!_patchedRwfRoomHandler)
                    {
                        // SetGameSettings on RWF.PrivateRoomHandler is found by name only. Once
                        // installed, PrivateRoomHandler_SetGameSettings_Prefix runs before it on
                        // every call.
                        Type type = AccessTools.TypeByName("RWF.PrivateRoomHandler");
                        if (type != null)
                        {
                            MethodInfo targetMethod = AccessTools.Method(type, "SetGameSettings");
                            MethodInfo prefixMethod = typeof(ModSafetyFixesPatch).GetMethod(nameof(PrivateRoomHandler_SetGameSettings_Prefix), BindingFlags.NonPublic | BindingFlags.Static);
                            if (targetMethod != null && prefixMethod != null)
                            {
                                harmony.Patch(targetMethod, prefix: new HarmonyMethod(prefixMethod));
                                _patchedRwfRoomHandler = true;
                                RoundsPatchworkPlusPlugin.Logger?.LogInfo("[ROUNDS Patchwork Plus] RWF PrivateRoomHandler.SetGameSettings safety patch applied.");
                            }
                        }
                    }
                }
                catch { }

                // ==========================================
                // CLIENTSIDEBLOCK PROJECTILEHITPATCH COROUTINE FINALIZER PATCH (COROUTINE NRE FIX)
                // ==========================================
                try
                {
                    if (!_patchedClientSideBlock)
                    {
                        // A '+' in the name selects a nested type. <HitCoroutine>d__1 is the
                        // iterator type behind the HitCoroutine coroutine, and its MoveNext
                        // executes one step each time the coroutine resumes. Patching MoveNext,
                        // rather than HitCoroutine itself, puts the handler around the code of
                        // every step. HitCoroutine itself only builds and returns the iterator.
                        Type type = AccessTools.TypeByName("ClientSideBlock.ProjectileHitPatch+<HitCoroutine>d__1");
                        if (type != null)
                        {
                            MethodInfo targetMethod = AccessTools.Method(type, "MoveNext");
                            MethodInfo finalizerMethod = typeof(ModSafetyFixesPatch).GetMethod(nameof(HitCoroutine_MoveNext_Finalizer), BindingFlags.NonPublic | BindingFlags.Static);
                            if (targetMethod != null && finalizerMethod != null)
                            {
                                // Only a finalizer is installed. A Harmony finalizer runs after
                                // every MoveNext call, whether it threw or not, and it can absorb
                                // the exception. What it does with that exception is decided in
                                // HitCoroutine_MoveNext_Finalizer.
                                harmony.Patch(targetMethod, finalizer: new HarmonyMethod(finalizerMethod));
                                _patchedClientSideBlock = true;
                                RoundsPatchworkPlusPlugin.Logger?.LogInfo("[ROUNDS Patchwork Plus] ClientSideBlock ProjectileHitPatch safety patch applied.");
                            }
                        }
                    }
                }
                catch { }

                // ==========================================
                // PCE PATCHFULLRESET REDIRECT PATCH (TRUCE MOD INCOMPATIBILITY LOADING SCREEN FIX)
                // ==========================================
                try
                {
                    if (!_patchedPCE)
                    {
                        // PCE keeps yet another PlayerPatchFullReset.Prefix, and it gets the same
                        // guard under its own flag. The copies in DemonicPactPatch, ModdingUtils
                        // and PCE are therefore patched independently of which of those mods are
                        // installed.
                        Type type = AccessTools.TypeByName("PCE.Patches.PlayerPatchFullReset");
                        if (type != null)
                        {
                            MethodInfo targetMethod = AccessTools.Method(type, "Prefix");
                            MethodInfo prefixMethod = typeof(ModSafetyFixesPatch).GetMethod(nameof(DemonicPact_Prefix_Guard), BindingFlags.NonPublic | BindingFlags.Static);
                            if (targetMethod != null && prefixMethod != null)
                            {
                                harmony.Patch(targetMethod, prefix: new HarmonyMethod(prefixMethod));
                                _patchedPCE = true;
                                RoundsPatchworkPlusPlugin.Logger?.LogInfo("[ROUNDS Patchwork Plus] PCE.Patches.PlayerPatchFullReset safety patch applied.");
                            }
                        }
                    }
                }
                catch { }

                // ==========================================
                // ROUNDSTOGGLEEFFECTSMOD MATERIAL NRE FIX
                // ==========================================
                try
                {
                    if (!_patchedToggleEffects)
                    {
                        Type type = AccessTools.TypeByName("RoundsToggleEffectsMod.ToggleEffectsMod");
                        if (type != null)
                        {
                            // OnChromaticAbberationToggled is matched by name alone, with the
                            // exact spelling the mod declares.
                            MethodInfo targetMethod = AccessTools.Method(type, "OnChromaticAbberationToggled");
                            MethodInfo prefixMethod = typeof(ModSafetyFixesPatch).GetMethod(nameof(OnChromaticAbberationToggled_Prefix), BindingFlags.NonPublic | BindingFlags.Static);
                            if (targetMethod != null && prefixMethod != null)
                            {
                                harmony.Patch(targetMethod, prefix: new HarmonyMethod(prefixMethod));
                                _patchedToggleEffects = true;
                                RoundsPatchworkPlusPlugin.Logger?.LogInfo("[ROUNDS Patchwork Plus] RoundsToggleEffectsMod chromatic aberration safety patch applied.");
                            }
                        }
                    }
                }
                catch { }

                // ==========================================
                // GRAVITY_PATCH.PATCH PREFIX (CHARACTER FULLRESET LOADING SCREEN FIX)
                // ==========================================
                try
                {
                    if (!_patchedGravityPatch)
                    {
                        // Gravity_Patch.Patch is one more mod type with a Harmony method named
                        // Prefix. It receives the same DemonicPact_Prefix_Guard as the three
                        // PlayerPatchFullReset targets, so it is the fourth target that guard's
                        // signature must fit.
                        Type type = AccessTools.TypeByName("Gravity_Patch.Patch");
                        if (type != null)
                        {
                            MethodInfo targetMethod = AccessTools.Method(type, "Prefix");
                            MethodInfo prefixMethod = typeof(ModSafetyFixesPatch).GetMethod(nameof(DemonicPact_Prefix_Guard), BindingFlags.NonPublic | BindingFlags.Static);
                            if (targetMethod != null && prefixMethod != null)
                            {
                                harmony.Patch(targetMethod, prefix: new HarmonyMethod(prefixMethod));
                                _patchedGravityPatch = true;
                                RoundsPatchworkPlusPlugin.Logger?.LogInfo("[ROUNDS Patchwork Plus] Gravity_Patch.Patch safety patch applied.");
                            }
                        }
                    }
                }
                catch { }

                // ==========================================
                // PLAYERMANAGER.RESETCHARACTERS STATIC CLEANUP (INFINITE CARD FUSION FREEZE FIX)
                // ==========================================
                try
                {
                    if (!_patchedPlayerManagerReset)
                    {
                        // PlayerManager is a compile-time game type, so only the method name
                        // ResetCharacters is resolved at runtime. Its prefix runs before the
                        // game's own body on every call.
                        MethodInfo targetMethod = AccessTools.Method(typeof(PlayerManager), "ResetCharacters");
                        MethodInfo prefixMethod = typeof(ModSafetyFixesPatch).GetMethod(nameof(PlayerManager_ResetCharacters_Prefix), BindingFlags.NonPublic | BindingFlags.Static);
                        if (targetMethod != null && prefixMethod != null)
                        {
                            harmony.Patch(targetMethod, prefix: new HarmonyMethod(prefixMethod));
                            _patchedPlayerManagerReset = true;
                            RoundsPatchworkPlusPlugin.Logger?.LogInfo("[ROUNDS Patchwork Plus] PlayerManager.ResetCharacters cleanup safety patch applied.");
                        }
                    }
                }
                catch { }

                // ==========================================
                // PLAYER.FULLRESET ROOT GUARD (INFINITE CARD / SLOTH COLOR FREEZE FIX)
                // ==========================================
                try
                {
                    if (!_patchedPlayerFullReset)
                    {
                        // FullReset gets a prefix and a finalizer, and both are optional. The flag
                        // is set as soon as the target itself is found. If either handler failed
                        // to resolve, that half is never added on a later pass.
                        MethodInfo targetMethod = AccessTools.Method(typeof(Player), "FullReset");
                        MethodInfo prefixMethod = typeof(ModSafetyFixesPatch).GetMethod(nameof(Player_FullReset_Prefix), BindingFlags.NonPublic | BindingFlags.Static);
                        MethodInfo finalizerMethod = typeof(ModSafetyFixesPatch).GetMethod(nameof(Player_FullReset_Finalizer), BindingFlags.NonPublic | BindingFlags.Static);
                        if (targetMethod != null)
                        {
                            // Priority.First makes this prefix run before other mods' prefixes on
                            // FullReset. If it skips the original, their later prefixes still run
                            // unless they check __runOriginal.
                            harmony.Patch(targetMethod,
                                prefix: prefixMethod != null ? new HarmonyMethod(prefixMethod, Priority.First) : null,
                                postfix: null,
                                transpiler: null,
                                finalizer: finalizerMethod != null ? new HarmonyMethod(finalizerMethod) : null);
                            _patchedPlayerFullReset = true;
                            RoundsPatchworkPlusPlugin.Logger?.LogInfo("[ROUNDS Patchwork Plus] Player.FullReset root guard and finalizer applied.");
                        }
                    }
                }
                catch { }

                // ==========================================
                // PERFORMANCEIMPROVEMENTS UDESTROYMOVER PATCH (LOADING SCREEN & SLOTH FREEZE FIXES)
                // ==========================================
                try
                {
                    if (!_patchedPerformanceImprovements)
                    {
                        Type type = AccessTools.TypeByName("PerformanceImprovements.PerformanceImprovements");
                        if (type != null)
                        {
                            // DisablePlayerParticles is a property, so PropertyGetter returns its
                            // get accessor. The prefix then runs each time the property is read,
                            // and never when the property is assigned.
                            MethodInfo targetPlayerParticles = AccessTools.PropertyGetter(type, "DisablePlayerParticles");
                            if (targetPlayerParticles != null)
                            {
                                MethodInfo prefixPlayerParticles = typeof(ModSafetyFixesPatch).GetMethod(nameof(DisablePlayerParticles_Prefix), BindingFlags.NonPublic | BindingFlags.Static);
                                if (prefixPlayerParticles != null)
                                {
                                    harmony.Patch(targetPlayerParticles, prefix: new HarmonyMethod(prefixPlayerParticles));
                                }
                            }

                            // CycleArt is patched independently of the property getter, so either
                            // one may be missing without stopping the other.
                            MethodInfo targetCycleArt = AccessTools.Method(type, "CycleArt");
                            if (targetCycleArt != null)
                            {
                                MethodInfo prefixCycleArt = typeof(ModSafetyFixesPatch).GetMethod(nameof(CycleArt_Prefix), BindingFlags.NonPublic | BindingFlags.Static);
                                if (prefixCycleArt != null)
                                {
                                    harmony.Patch(targetCycleArt, prefix: new HarmonyMethod(prefixCycleArt));
                                }
                            }

                            // The flag is set once the PerformanceImprovements type is found,
                            // whether zero, one or both targets were patched.
                            _patchedPerformanceImprovements = true;
                            RoundsPatchworkPlusPlugin.Logger?.LogInfo("[ROUNDS Patchwork Plus] PerformanceImprovements player model and art glitch protection applied.");
                        }
                    }
                }
                catch { }

                // ==========================================
                // COSMICROUNDS PROJECTILE OFFLINE EXCEPTION SAFETY PATCHES (SANDBOX MAP & ME FLIGHT MODE FIX)
                // ==========================================
                try
                {
                    if (!_patchedCosmicRounds)
                    {
                        // The same transpiler and finalizer are applied to every Start method
                        // in CosmicRoundsProjectileTypes.
                        MethodInfo transpilerCosmicStart = typeof(ModSafetyFixesPatch).GetMethod(nameof(CosmicRounds_Start_Transpiler), BindingFlags.NonPublic | BindingFlags.Static);
                        // The handler lookups happen once, before the loops, and every target
                        // reuses the same MethodInfo objects. finalizerCosmicStart serves both the
                        // Start methods here and the Update methods of the two fire types in the
                        // second loop.
                        MethodInfo finalizerCosmicStart = typeof(ModSafetyFixesPatch).GetMethod(nameof(CosmicRounds_Start_Finalizer), BindingFlags.NonPublic | BindingFlags.Static);
                        
                        MethodInfo prefixCareenStart = typeof(ModSafetyFixesPatch).GetMethod(nameof(CareenMono_Start_Prefix), BindingFlags.NonPublic | BindingFlags.Static);
                        MethodInfo prefixMistletoeStart = typeof(ModSafetyFixesPatch).GetMethod(nameof(MistletoeMono_Start_Prefix), BindingFlags.NonPublic | BindingFlags.Static);
                        MethodInfo finalizerRayHit = typeof(ModSafetyFixesPatch).GetMethod(nameof(RayHitReflect_DoHitEffect_Finalizer), BindingFlags.NonPublic | BindingFlags.Static);
                        MethodInfo prefixFireballUpdate = typeof(ModSafetyFixesPatch).GetMethod(nameof(FireballMono_Update_Prefix), BindingFlags.NonPublic | BindingFlags.Static);
                        
                        // applied counts only the Start and Update patches. For example, suppose
                        // four types in CosmicRoundsProjectileTypes resolve with a Start method,
                        // and both FireballMono and HolyFireMono have Update. Then applied ends at
                        // 4 + 2 = 6. The MistletoeMono.DoHitEffect finalizer adds nothing to the
                        // count.
                        int applied = 0;

                        // Patch all CosmicRounds projectile MonoBehaviors (Start method)
                        foreach (string typeName in CosmicRoundsProjectileTypes)
                        {
                            // A type that does not resolve is skipped without logging. The rest of
                            // the list is still processed in the same pass.
                            Type type = AccessTools.TypeByName(typeName);
                            if (type != null)
                            {
                                MethodInfo targetMethod = AccessTools.Method(type, "Start");
                                if (targetMethod != null)
                                {
                                    HarmonyMethod prefixPatch = null;
                                    // The extra prefixes are chosen by exact full type name.
                                    // CareenMono and MistletoeMono each get their own Start
                                    // prefix. Every other type keeps prefixPatch null, so its
                                    // Start receives only the transpiler and the finalizer.
                                    if (typeName == "CR.MonoBehaviors.CareenMono" && prefixCareenStart != null)
                                        prefixPatch = new HarmonyMethod(prefixCareenStart);
                                    else if (typeName == "CR.MonoBehaviors.MistletoeMono" && prefixMistletoeStart != null)
                                        prefixPatch = new HarmonyMethod(prefixMistletoeStart);

                                    // The shared transpiler is applied to each Start separately,
                                    // so it must handle the code of every listed type, not just
                                    // one. A null transpiler or finalizer leaves that slot empty
                                    // on every target in the list.
                                    harmony.Patch(targetMethod, 
                                        prefix: prefixPatch, 
                                        transpiler: transpilerCosmicStart != null ? new HarmonyMethod(transpilerCosmicStart) : null, 
                                        finalizer: finalizerCosmicStart != null ? new HarmonyMethod(finalizerCosmicStart) : null);
                                    applied++;
                                }

                                // Patch MistletoeMono.DoHitEffect
                                if (typeName == "CR.MonoBehaviors.MistletoeMono")
                                {
                                    // DoHitEffect is matched by its single HitInfo parameter,
                                    // which selects that overload only. It gets just
                                    // RayHitReflect_DoHitEffect_Finalizer. It is patched whether
                                    // or not MistletoeMono had a Start method, because this check
                                    // sits outside the Start branch.
                                    MethodInfo doHit = AccessTools.Method(type, "DoHitEffect", new Type[] { typeof(HitInfo) });
                                    if (doHit != null && finalizerRayHit != null)
                                    {
                                        harmony.Patch(doHit, finalizer: new HarmonyMethod(finalizerRayHit));
                                    }
                                }
                            }
                        }

                        // Patch FireballMono & HolyFireMono Update methods
                        string[] updateTypes = new string[] { "CR.MonoBehaviors.FireballMono", "CR.MonoBehaviors.HolyFireMono" };
                        // FireballMono and HolyFireMono get their own loop because their target is
                        // Update, not Start. Both receive FireballMono_Update_Prefix, so that
                        // handler must bind on both types. Both also reuse
                        // CosmicRounds_Start_Finalizer as their finalizer.
                        foreach (string typeNameUpdate in updateTypes)
                        {
                            Type typeUpdate = AccessTools.TypeByName(typeNameUpdate);
                            if (typeUpdate != null)
                            {
                                MethodInfo targetUpdate = AccessTools.Method(typeUpdate, "Update");
                                if (targetUpdate != null && prefixFireballUpdate != null)
                                {
                                    harmony.Patch(targetUpdate, 
                                        prefix: new HarmonyMethod(prefixFireballUpdate), 
                                        finalizer: finalizerCosmicStart != null ? new HarmonyMethod(finalizerCosmicStart) : null);
                                    applied++;
                                }
                            }
                        }
                        
                        // The flag requires at least one counted patch. When no CR types are
                        // loaded, applied stays 0 and the next Apply scans the list again. Once
                        // anything is counted, the section is closed for good, including any
                        // listed type that had not loaded yet.
                        if (applied > 0)
                        {
                            _patchedCosmicRounds = true;
                            RoundsPatchworkPlusPlugin.Logger?.LogInfo($"[ROUNDS Patchwork Plus] CosmicRounds projectile safety patches applied ({applied} cards/effects protected).");
                        }
                    }
                }
                catch { }

                // ==========================================
                // COSMICROUNDS RAYHITREFLECT DOHITEFFECT PATCH (SCYTHE/SOW RICOCHET NRE FIX)
                // ==========================================
                try
                {
                    if (!_patchedRayHitReflect)
                    {
                        // RayHitReflect is a game type, so no name lookup is needed. The target
                        // and the prefix are required, and the finalizer is optional.
                        // RayHitReflect_DoHitEffect_Finalizer is the same handler put on
                        // MistletoeMono.DoHitEffect, so it must bind on both declaring types.
                        MethodInfo targetMethod = AccessTools.Method(typeof(RayHitReflect), "DoHitEffect", new Type[] { typeof(HitInfo) });
                        MethodInfo prefixMethod = typeof(ModSafetyFixesPatch).GetMethod(nameof(RayHitReflect_DoHitEffect_Prefix), BindingFlags.NonPublic | BindingFlags.Static);
                        MethodInfo finalizerMethod = typeof(ModSafetyFixesPatch).GetMethod(nameof(RayHitReflect_DoHitEffect_Finalizer), BindingFlags.NonPublic | BindingFlags.Static);
                        
                        if (targetMethod != null && prefixMethod != null)
                        {
                            harmony.Patch(targetMethod, 
                                prefix: new HarmonyMethod(prefixMethod, Priority.First), 
                                postfix: null, 
                                transpiler: null, 
                                finalizer: finalizerMethod != null ? new HarmonyMethod(finalizerMethod) : null);
                            _patchedRayHitReflect = true;
                            RoundsPatchworkPlusPlugin.Logger?.LogInfo("[ROUNDS Patchwork Plus] RayHitReflect.DoHitEffect safety patch applied.");
                        }
                    }
                }
                catch { }

                // ==========================================
                // PROJECTILEHIT.RPCA_DOHIT NETWORK-ORDER NRE FIX (SANDBOX MAP TEST PATCH)
                // ==========================================
                // FIXES: NRE in ProjectileHit.RPCA_DoHit when TargetCollision is missing on remote player
                // ==========================================
                try
                {
                    if (!_patchedProjectileHit)
                    {
                        // RPCA_DoHit is found by name only. Unlike most blocks, the prefix and the
                        // finalizer are both optional here, and the flag depends on the target
                        // alone.
                        MethodInfo targetRpc = AccessTools.Method(typeof(ProjectileHit), "RPCA_DoHit");
                        MethodInfo prefixRpc = typeof(ModSafetyFixesPatch).GetMethod(nameof(ProjectileHit_RPCA_DoHit_Prefix), BindingFlags.NonPublic | BindingFlags.Static);
                        MethodInfo finalizerRpc = typeof(ModSafetyFixesPatch).GetMethod(nameof(ProjectileHit_RPCA_DoHit_Finalizer), BindingFlags.NonPublic | BindingFlags.Static);
                        
                        if (targetRpc != null)
                        {
                            // Priority.First makes this null check run ahead of other mods'
                            // prefixes on RPCA_DoHit.
                            harmony.Patch(targetRpc, 
                                prefix: prefixRpc != null ? new HarmonyMethod(prefixRpc, Priority.First) : null, 
                                finalizer: finalizerRpc != null ? new HarmonyMethod(finalizerRpc) : null);
                            // The flag is set once RPCA_DoHit exists. The Hit and Update
                            // finalizers are added in that same pass, so if either of those
                            // targets is missing at that point, it is not retried.
                            _patchedProjectileHit = true;
                            RoundsPatchworkPlusPlugin.Logger?.LogInfo("[ROUNDS Patchwork Plus] ProjectileHit.RPCA_DoHit network safety patch applied.");
                        }

                        // Hit is matched by (HitInfo, bool). Hit and Update receive only
                        // ProjectileHit_RPCA_DoHit_Finalizer. That one finalizer therefore wraps
                        // three ProjectileHit methods with different parameter lists, and it must
                        // bind on each of them.
                        MethodInfo targetHit = AccessTools.Method(typeof(ProjectileHit), "Hit", new Type[] { typeof(HitInfo), typeof(bool) });
                        if (targetHit != null && finalizerRpc != null)
                        {
                            harmony.Patch(targetHit, prefix: null, postfix: null, transpiler: null, finalizer: new HarmonyMethod(finalizerRpc));
                        }

                        MethodInfo targetUpdate = AccessTools.Method(typeof(ProjectileHit), "Update");
                        if (targetUpdate != null && finalizerRpc != null)
                        {
                            harmony.Patch(targetUpdate, prefix: null, postfix: null, transpiler: null, finalizer: new HarmonyMethod(finalizerRpc));
                        }
                    }
                }
                catch { }

                // ==========================================
                // PCE SUPERJUMPEFFECT ONUPDATE PATCH (TPOSE/SANDBOX MAP NRE FIX)
                // ==========================================
                // FIXES: NullReferenceException in PCE.MonoBehaviours.SuperJumpEffect.OnUpdate
                // thrown for remote players without local CharacterData
                // ==========================================
                try
                {
                    if (!_patchedPCESuperJump)
                    {
                        Type type = AccessTools.TypeByName("PCE.MonoBehaviours.SuperJumpEffect");
                        if (type != null)
                        {
                            // OnUpdate is found by name on PCE.MonoBehaviours.SuperJumpEffect. The
                            // block needs both the target and the prefix, while the finalizer is
                            // optional.
                            MethodInfo targetMethod = AccessTools.Method(type, "OnUpdate");
                            MethodInfo prefixMethod = typeof(ModSafetyFixesPatch).GetMethod(nameof(SuperJumpEffect_OnUpdate_Prefix), BindingFlags.NonPublic | BindingFlags.Static);
                            // Safe_Null_Finalizer is the shared catch-all finalizer. From this
                            // block on it is attached to many methods of unrelated types, so its
                            // signature must bind on every one of them.
                            MethodInfo finalizerMethod = typeof(ModSafetyFixesPatch).GetMethod(nameof(Safe_Null_Finalizer), BindingFlags.NonPublic | BindingFlags.Static);
                            if (targetMethod != null && prefixMethod != null)
                            {
                                // The prefix runs first (Priority.First) so that remote players
                                // without local CharacterData can be skipped. Safe_Null_Finalizer
                                // covers anything the prefix misses.
                                harmony.Patch(targetMethod, 
                                    prefix: new HarmonyMethod(prefixMethod, Priority.First), 
                                    postfix: null, 
                                    transpiler: null, 
                                    finalizer: finalizerMethod != null ? new HarmonyMethod(finalizerMethod) : null);
                                _patchedPCESuperJump = true;
                                RoundsPatchworkPlusPlugin.Logger?.LogInfo("[ROUNDS Patchwork Plus] PCE SuperJumpEffect safety patch applied.");
                            }
                        }
                    }
                }
                catch { }

                // ==========================================
                // GAME EXPLOSION COMMAND BLOCK NRE SAFETY PATCH (MAP FIX)
                // ==========================================
                // FIXES: NullReferenceException in Explosion.DoExplosionEffects and Explode
                // ==========================================
                try
                {
                    if (!_patchedExplosion)
                    {
                        // DoExplosionEffects is matched by (Collider2D, float, float), so only
                        // that overload is wrapped. DoExplosionEffects and Explode each get their
                        // own prefix at Priority.First plus the shared Safe_Null_Finalizer. A
                        // handler that is missing only leaves its own slot empty.
                        MethodInfo targetExpEffect = AccessTools.Method(typeof(Explosion), "DoExplosionEffects", new Type[] { typeof(Collider2D), typeof(float), typeof(float) });
                        if (targetExpEffect != null)
                        {
                            MethodInfo prefix = typeof(ModSafetyFixesPatch).GetMethod(nameof(Explosion_DoExplosionEffects_Prefix), BindingFlags.NonPublic | BindingFlags.Static);
                            MethodInfo finalizer = typeof(ModSafetyFixesPatch).GetMethod(nameof(Safe_Null_Finalizer), BindingFlags.NonPublic | BindingFlags.Static);
                            harmony.Patch(targetExpEffect, 
                                prefix: prefix != null ? new HarmonyMethod(prefix, Priority.First) : null, 
                                postfix: null, 
                                transpiler: null, 
                                finalizer: finalizer != null ? new HarmonyMethod(finalizer) : null);
                        }

                        // Explode is looked up by name alone and handled independently of
                        // DoExplosionEffects.
                        MethodInfo targetExplode = AccessTools.Method(typeof(Explosion), "Explode");
                        if (targetExplode != null)
                        {
                            MethodInfo prefix = typeof(ModSafetyFixesPatch).GetMethod(nameof(Explosion_Explode_Prefix), BindingFlags.NonPublic | BindingFlags.Static);
                            MethodInfo finalizer = typeof(ModSafetyFixesPatch).GetMethod(nameof(Safe_Null_Finalizer), BindingFlags.NonPublic | BindingFlags.Static);
                            harmony.Patch(targetExplode, 
                                prefix: prefix != null ? new HarmonyMethod(prefix, Priority.First) : null, 
                                postfix: null, 
                                transpiler: null, 
                                finalizer: finalizer != null ? new HarmonyMethod(finalizer) : null);
                        }

                        // The flag is set even if neither Explosion method was found. After one
                        // pass reaches this line, the block never runs again.
                        _patchedExplosion = true;
                        RoundsPatchworkPlusPlugin.Logger?.LogInfo("[ROUNDS Patchwork Plus] Explosion.DoExplosionEffects and Explode safety patches applied.");
                    }
                }
                catch { }

                // ==========================================
                // COROUTINE NRE FINALIZERS FOR MAP TRANSITIONS & PLAYER SPAWNING
                // ==========================================
                // FIXES: NRE inside MapTransition.Move and PlayerManager moving coroutines at round draws/game over
                // ==========================================
                try
                {
                    if (!_patchedMapTransitionMove)
                    {
                        // GetNestedTypes with Public | NonPublic returns the types declared inside
                        // MapTransition. Every one whose name contains Move gets the finalizer on
                        // its MoveNext. A matching type with no instance MoveNext is skipped.
                        var nestedTypes = typeof(MapTransition).GetNestedTypes(BindingFlags.NonPublic | BindingFlags.Public);
                        foreach (var type in nestedTypes)
                        {
                            if (type.Name.Contains("Move"))
                            {
                                MethodInfo targetMethod = type.GetMethod("MoveNext", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                                MethodInfo finalizerMethod = typeof(ModSafetyFixesPatch).GetMethod(nameof(Coroutine_MoveNext_Finalizer), BindingFlags.NonPublic | BindingFlags.Static);
                                if (targetMethod != null && finalizerMethod != null)
                                {
                                    harmony.Patch(targetMethod, finalizer: new HarmonyMethod(finalizerMethod));
                                    // The flag goes true on the first successful patch, but the
                                    // loop keeps going. Every matching nested type is therefore
                                    // covered in this same pass.
                                    _patchedMapTransitionMove = true;
                                    RoundsPatchworkPlusPlugin.Logger?.LogInfo("[ROUNDS Patchwork Plus] MapTransition.Move coroutine safety patch applied.");
                                }
                            }
                        }
                    }
                }
                catch { }

                try
                {
                    if (!_patchedPlayerManagerMove)
                    {
                        // The same scan runs over PlayerManager's nested types, with the same name
                        // test and the same Coroutine_MoveNext_Finalizer, under a separate flag.
                        var nestedTypes = typeof(PlayerManager).GetNestedTypes(BindingFlags.NonPublic | BindingFlags.Public);
                        foreach (var type in nestedTypes)
                        {
                            if (type.Name.Contains("Move"))
                            {
                                MethodInfo targetMethod = type.GetMethod("MoveNext", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                                MethodInfo finalizerMethod = typeof(ModSafetyFixesPatch).GetMethod(nameof(Coroutine_MoveNext_Finalizer), BindingFlags.NonPublic | BindingFlags.Static);
                                if (targetMethod != null && finalizerMethod != null)
                                {
                                    harmony.Patch(targetMethod, finalizer: new HarmonyMethod(finalizerMethod));
                                    _patchedPlayerManagerMove = true;
                                    RoundsPatchworkPlusPlugin.Logger?.LogInfo("[ROUNDS Patchwork Plus] PlayerManager.Move coroutine safety patch applied.");
                                }
                            }
                        }
                    }
                }
                catch { }

                try
                {
                    if (!_patchedSetPlayerSpriteLayer)
                    {
                        // SetPlayerSpriteLayer is a game type. Its Start gets a Priority.First
                        // prefix, which is required, and the shared finalizer, which is optional.
                        MethodInfo targetMethod = AccessTools.Method(typeof(SetPlayerSpriteLayer), "Start");
                        MethodInfo prefixMethod = typeof(ModSafetyFixesPatch).GetMethod(nameof(SetPlayerSpriteLayer_Start_Prefix), BindingFlags.NonPublic | BindingFlags.Static);
                        MethodInfo finalizerMethod = typeof(ModSafetyFixesPatch).GetMethod(nameof(Safe_Null_Finalizer), BindingFlags.NonPublic | BindingFlags.Static);
                        if (targetMethod != null && prefixMethod != null)
                        {
                            // The prefix runs at Priority.First and the null finalizer absorbs what
                            // remains of Start's exceptions.
                            harmony.Patch(targetMethod, 
                                prefix: new HarmonyMethod(prefixMethod, Priority.First), 
                                postfix: null, 
                                transpiler: null, 
                                finalizer: finalizerMethod != null ? new HarmonyMethod(finalizerMethod) : null);
                            _patchedSetPlayerSpriteLayer = true;
                            RoundsPatchworkPlusPlugin.Logger?.LogInfo("[ROUNDS Patchwork Plus] SetPlayerSpriteLayer.Start safety patch applied.");
                        }
                    }
                }
                catch { }

                // ==========================================
                // COMMANDBLOCKS ONDESTROY NULL NRE PREVENTION (LOADING SCREEN FIX)
                // ==========================================
                try
                {
                    if (!_patchedOnDestroyCleanup)
                    {
                        // EmpowerStopBlockObjectFollow is a game type. Its OnDestroy gets its own
                        // prefix and the shared Safe_Null_Finalizer, and the block needs only the
                        // target and the prefix.
                        MethodInfo targetBlockFollow = AccessTools.Method(typeof(EmpowerStopBlockObjectFollow), "OnDestroy");
                        MethodInfo prefixBlockFollow = typeof(ModSafetyFixesPatch).GetMethod(nameof(EmpowerStopBlockObjectFollow_OnDestroy_Prefix), BindingFlags.NonPublic | BindingFlags.Static);
                        MethodInfo finalizerMethod = typeof(ModSafetyFixesPatch).GetMethod(nameof(Safe_Null_Finalizer), BindingFlags.NonPublic | BindingFlags.Static);
                        if (targetBlockFollow != null && prefixBlockFollow != null)
                        {
                            // Positional arguments run prefix, postfix, transpiler, finalizer,
                            // then IL manipulator. finalizerMethod is passed in the finalizer slot.
                            harmony.Patch(targetBlockFollow, new HarmonyMethod(prefixBlockFollow), null, null, new HarmonyMethod(finalizerMethod), null);
                        }

                        // The second game target is patched the same way, independently of whether
                        // the first one was found.
                        MethodInfo targetReloadTrigger = AccessTools.Method(typeof(ReloadTigger), "OnDestroy");
                        MethodInfo prefixReloadTrigger = typeof(ModSafetyFixesPatch).GetMethod(nameof(ReloadTigger_OnDestroy_Prefix), BindingFlags.NonPublic | BindingFlags.Static);
                        if (targetReloadTrigger != null && prefixReloadTrigger != null)
                        {
                            harmony.Patch(targetReloadTrigger, new HarmonyMethod(prefixReloadTrigger), null, null, new HarmonyMethod(finalizerMethod), null);
                        }

                        // Set regardless of which of the two game OnDestroy targets were found, so
                        // a missing one is not retried. RoundsWithViewers has its own flag below, so
                        // an Apply after it loads still reaches it.
                        _patchedOnDestroyCleanup = true;
                        RoundsPatchworkPlusPlugin.Logger?.LogInfo("[ROUNDS Patchwork Plus] EmpowerStopBlock, ReloadTigger & RoundsWithViewers OnDestroy safety patches applied.");
                    }

                    // RoundsWithViewers is checked on every Apply until it is found, separately
                    // from the two game targets.
                    if (!_patchedRwvOnDestroy)
                    {
                        Type rwvType = AccessTools.TypeByName("RoundsWithViewers.RWV");
                        if (rwvType != null)
                        {
                            MethodInfo targetRwv = AccessTools.Method(rwvType, "OnDestroy");
                            MethodInfo prefixRwv = typeof(ModSafetyFixesPatch).GetMethod(nameof(RoundsWithViewers_OnDestroy_Prefix), BindingFlags.NonPublic | BindingFlags.Static);
                            MethodInfo finalizerMethod = typeof(ModSafetyFixesPatch).GetMethod(nameof(Safe_Null_Finalizer), BindingFlags.NonPublic | BindingFlags.Static);
                            // Here the finalizer is required and the prefix optional, the reverse
                            // of most blocks. If RoundsWithViewers_OnDestroy_Prefix cannot be
                            // found, OnDestroy still gets Safe_Null_Finalizer.
                            if (targetRwv != null && finalizerMethod != null)
                            {
                                harmony.Patch(targetRwv, prefixRwv != null ? new HarmonyMethod(prefixRwv) : null, null, null, new HarmonyMethod(finalizerMethod), null);
                                _patchedRwvOnDestroy = true;
                                RoundsPatchworkPlusPlugin.Logger?.LogInfo("[ROUNDS Patchwork Plus] RoundsWithViewers RWV.OnDestroy safety patch applied.");
                            }
                        }
                    }
                }
                catch { }

                // ==========================================
                // UNBOUNDLIB CARD MANAGER DISABLECARD NULL NRE GUARD (MODDED CARD CRASH SHIELD)
                // ==========================================
                try
                {
                    if (!_patchedUnboundDisableCard)
                    {
                        Type cardMgrType = AccessTools.TypeByName("UnboundLib.Utils.CardManager");
                        if (cardMgrType != null)
                        {
                            // DisableCard is matched by (CardInfo, bool), so only that overload is
                            // patched. Its prefix runs at Priority.First, ahead of other mods'
                            // prefixes on the same method, with Safe_Null_Finalizer after it.
                            MethodInfo targetDisableCard = AccessTools.Method(cardMgrType, "DisableCard", new Type[] { typeof(CardInfo), typeof(bool) });
                            MethodInfo prefixDisableCard = typeof(ModSafetyFixesPatch).GetMethod(nameof(Unbound_DisableCard_Prefix), BindingFlags.NonPublic | BindingFlags.Static);
                            MethodInfo finalizerMethod = typeof(ModSafetyFixesPatch).GetMethod(nameof(Safe_Null_Finalizer), BindingFlags.NonPublic | BindingFlags.Static);
                            if (targetDisableCard != null && prefixDisableCard != null)
                            {
                                harmony.Patch(targetDisableCard, new HarmonyMethod(prefixDisableCard, Priority.First), null, null, new HarmonyMethod(finalizerMethod), null);
                                _patchedUnboundDisableCard = true;
                                RoundsPatchworkPlusPlugin.Logger?.LogInfo("[ROUNDS Patchwork Plus] UnboundLib CardManager.DisableCard safety patch applied.");
                            }

                            // FirstTimeStart has no flag of its own. It is handled whenever this
                            // block runs, under the DisableCard flag.
                            MethodInfo targetFirstTimeStart = AccessTools.Method(cardMgrType, "FirstTimeStart");
                            MethodInfo prefixFirstTimeStart = typeof(ModSafetyFixesPatch).GetMethod(nameof(Unbound_CardManager_FirstTimeStart_Prefix), BindingFlags.NonPublic | BindingFlags.Static);
                            if (targetFirstTimeStart != null && prefixFirstTimeStart != null)
                            {
                                harmony.Patch(targetFirstTimeStart, new HarmonyMethod(prefixFirstTimeStart, Priority.First), null, null, new HarmonyMethod(finalizerMethod), null);
                            }
                        }
                    }
                }
                catch { }

                // ==========================================
                // STATREVEALMOD 0.5% DECIMAL TRUNCATION PATCH
                // ==========================================
                try
                {
                    if (!_patchedStatReveal)
                    {
                        Type calcType = AccessTools.TypeByName("RoundsMod.Patches.StatCalculator");
                        if (calcType != null)
                        {
                            // Only the GetStatValue overload with exactly (string, Gun,
                            // CharacterStatModifiers) is patched. Gun and CharacterStatModifiers
                            // are compile-time game types, while the declaring class is resolved
                            // by name.
                            MethodInfo targetCalc = AccessTools.Method(calcType, "GetStatValue", new Type[] { typeof(string), typeof(Gun), typeof(CharacterStatModifiers) });
                            MethodInfo prefixCalc = typeof(ModSafetyFixesPatch).GetMethod(nameof(StatCalculator_GetStatValue_Prefix), BindingFlags.NonPublic | BindingFlags.Static);
                            if (targetCalc != null && prefixCalc != null)
                            {
                                // Priority.High is below the Priority.First used elsewhere, so a
                                // First-priority prefix from another patch on GetStatValue would
                                // still run earlier.
                                harmony.Patch(targetCalc, new HarmonyMethod(prefixCalc, Priority.High), null, null, null, null);
                                _patchedStatReveal = true;
                                RoundsPatchworkPlusPlugin.Logger?.LogInfo("[ROUNDS Patchwork Plus] StatRevealMod 0.5% decimal truncation patch applied.");
                            }
                        }
                    }
                }
                catch { }

                // ==========================================
                // COSMICROUNDS STARMONO ATTACK CLOSURE NRE SAFETY PREFIX (SANDBOX/GAMEMODE FIX)
                // ==========================================
                try
                {
                    if (!_patchedStarMono)
                    {
                        Type starType = AccessTools.TypeByName("CR.MonoBehaviors.StarMono");
                        if (starType != null)
                        {
                            // The targets are found by name fragments rather than by exact names.
                            // The scan takes nested types of StarMono whose names contain
                            // DisplayClass. Inside each, it takes every instance method whose name
                            // contains both Attack and b__.
                            Type[] nestedTypes = starType.GetNestedTypes(BindingFlags.NonPublic | BindingFlags.Public);
                            MethodInfo prefixMethod = typeof(ModSafetyFixesPatch).GetMethod(nameof(StarMono_Attack_Lambda_Prefix), BindingFlags.NonPublic | BindingFlags.Static);
                            MethodInfo finalizerMethod = typeof(ModSafetyFixesPatch).GetMethod(nameof(Safe_Null_Finalizer), BindingFlags.NonPublic | BindingFlags.Static);
                            bool applyStar = false;

                            foreach (Type nested in nestedTypes)
                            {
                                if (nested.Name.Contains("DisplayClass"))
                                {
                                    MethodInfo[] methods = nested.GetMethods(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                                    foreach (MethodInfo m in methods)
                                    {
                                        if (m.Name.Contains("Attack") && m.Name.Contains("b__"))
                                        {
                                            // Each match receives the same optional prefix and
                                            // Safe_Null_Finalizer, and a null handler leaves its
                                            // slot empty.
                                            harmony.Patch(m, prefix: prefixMethod != null ? new HarmonyMethod(prefixMethod) : null, postfix: null, transpiler: null, finalizer: finalizerMethod != null ? new HarmonyMethod(finalizerMethod) : null);
                                            applyStar = true;
                                        }
                                    }
                                }
                            }
                            // applyStar records that at least one method matched, and the flag is
                            // set only then. If StarMono exists but nothing matches, the scan
                            // repeats on the next Apply.
                            if (applyStar)
                            {
                                _patchedStarMono = true;
                                RoundsPatchworkPlusPlugin.Logger?.LogInfo("[ROUNDS Patchwork Plus] CosmicRounds StarMono Attack safety patch applied.");
                            }
                        }
                    }
                }
                catch { }

                // ==========================================
                // ROUNDSWITHBOTS AI PATHFIND OFFLINE EXCEPTION SAFETY PATCHES (GAMEMODE FREEZE FIX)
                // ==========================================
                try
                {
                    if (!_patchedRoundsWithBots)
                    {
                        Type aiPathType = AccessTools.TypeByName("RoundsWithBots.AI.Movement.AIPathfindModule");
                        if (aiPathType != null)
                        {
                            // Update gets only Safe_Null_Finalizer, which runs after every Update
                            // call. A missing Update does not hold back the flag.
                            MethodInfo targetUpdate = AccessTools.Method(aiPathType, "Update");
                            MethodInfo finalizerMethod = typeof(ModSafetyFixesPatch).GetMethod(nameof(Safe_Null_Finalizer), BindingFlags.NonPublic | BindingFlags.Static);
                            if (targetUpdate != null && finalizerMethod != null)
                            {
                                harmony.Patch(targetUpdate, 
                                    prefix: null, 
                                    postfix: null, 
                                    transpiler: null, 
                                    finalizer: new HarmonyMethod(finalizerMethod));
                            }

                            // AttemptPathfindToTarget is matched by its Vector2 parameter. It gets
                            // a dedicated finalizer,
                            // AIPathfindModule_AttemptPathfindToTarget_Finalizer, instead of the
                            // shared one.
                            MethodInfo targetFindPath = AccessTools.Method(aiPathType, "AttemptPathfindToTarget", new Type[] { typeof(Vector2) });
                            MethodInfo finalizerPath = typeof(ModSafetyFixesPatch).GetMethod(nameof(AIPathfindModule_AttemptPathfindToTarget_Finalizer), BindingFlags.NonPublic | BindingFlags.Static);
                            if (targetFindPath != null && finalizerPath != null)
                            {
                                harmony.Patch(targetFindPath, 
                                    prefix: null, 
                                    postfix: null, 
                                    transpiler: null, 
                                    finalizer: new HarmonyMethod(finalizerPath));
                            }

                            // The flag is set once AIPathfindModule exists, whichever of its two
                            // targets were found.
                            _patchedRoundsWithBots = true;
                            RoundsPatchworkPlusPlugin.Logger?.LogInfo("[ROUNDS Patchwork Plus] RoundsWithBots AIPathfindModule safety patches applied.");

                            // ==========================================
                            // ROUNDSWITHBOTS SMART FALLBACK & TARGET TELEPORT NAVIGATION (GRAPPLING & WALKING)
                            // ==========================================
                            try
                            {
                                // The navigation postfix sits inside the pathfind block. It is
                                // attempted only on the pass that first finds AIPathfindModule,
                                // and it also checks its own _patchedBotSmartNavigation flag.
                                Type aiMovType = AccessTools.TypeByName("RoundsWithBots.AI.Movement.AIMovementModule");
                                if (!_patchedBotSmartNavigation && aiMovType != null)
                                {
                                    MethodInfo targetPath = AccessTools.Method(aiMovType, "PathfindPlayer");
                                    MethodInfo postfixPath = typeof(ModSafetyFixesPatch).GetMethod(nameof(AIMovementModule_PathfindPlayer_Postfix), BindingFlags.NonPublic | BindingFlags.Static);
                                    if (targetPath != null && postfixPath != null)
                                    {
                                        // The call is positional: a null prefix, then the postfix,
                                        // then empty transpiler, finalizer and IL-manipulator
                                        // slots. A postfix runs after PathfindPlayer returns
                                        // normally.
                                        harmony.Patch(targetPath, null, new HarmonyMethod(postfixPath), null, null, null);

                                        // The field lookups run right after the postfix is
                                        // installed, and they store FieldInfo objects in static
                                        // fields. A name that AccessTools cannot find leaves its
                                        // cache null, so any code reading these caches has to
                                        // allow for null.
                                        _fieldAIMovement_pathfindingHandler = AccessTools.Field(aiMovType, "pathfindingHandler");
                                        _fieldAIMovement_isJumping = AccessTools.Field(aiMovType, "isJumping");
                                        Type aiBaseType = AccessTools.TypeByName("RoundsWithBots.AI.AIModuleBase");
                                        // playerAPI is looked for on AIMovementModule first. If
                                        // that returns null, the ?? falls back to the type named
                                        // RoundsWithBots.AI.AIModuleBase.
                                        _fieldAIModule_playerAPI = AccessTools.Field(aiMovType, "playerAPI") ?? AccessTools.Field(aiBaseType, "playerAPI");
                                        // TargetNode is read from AIPathfindModule, the type
                                        // resolved in the enclosing block, not from
                                        // AIMovementModule.
                                        _fieldAIPathfind_TargetNode = AccessTools.Field(aiPathType, "TargetNode");

                                        _patchedBotSmartNavigation = true;
                                        RoundsPatchworkPlusPlugin.Logger?.LogInfo("[ROUNDS Patchwork Plus] RoundsWithBots AIMovementModule smart fallback & teleport navigation applied.");
                                    }
                                }
                            }
                            catch { }
                        }
                    }
                }
                catch { }

                // ==========================================
                // EVERYONEPICKS & ROUNDSWITHBOTS UNIVERSAL BOT PICK SIMULTANEOUS SELECTION PIPELINE (STANDALONE CASEBOOK MOD COMPATIBILITY)
                // ==========================================
                try
                {
                    if (!_patchedEveryonePicksBots)
                    {
                        // Three of the four hooks are on EveryonePicks.State. The fourth is on a
                        // RoundsWithBots type and is added only if that mod is also loaded. The
                        // handlers are searched for with Public | NonPublic | Static, so they are
                        // found whatever their declared access.
                        Type epType = AccessTools.TypeByName("EveryonePicks.State");
                        if (epType != null)
                        {
                            // ======================================
                            // HOOK 1: IsLocalPlayer
                            // ======================================
                            MethodInfo targetIsLocal = AccessTools.Method(epType, "IsLocalPlayer", new Type[] { typeof(Player) });
                            MethodInfo prefixIsLocal = typeof(ModSafetyFixesPatch).GetMethod(nameof(EveryonePicks_IsLocalPlayer_Prefix), BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
                            if (targetIsLocal != null && prefixIsLocal != null)
                            {
                                harmony.Patch(targetIsLocal, prefix: new HarmonyMethod(prefixIsLocal));
                                RoundsPatchworkPlusPlugin.Logger?.LogInfo("[ROUNDS Patchwork Plus] Patched EveryonePicks.State.IsLocalPlayer.");
                            }
                            else
                            {
                                // Unlike the silent blocks, a miss here is logged with both lookup
                                // results. For example, a present target with a missing handler
                                // logs (True) and (False), because bools format as True and False.
                                RoundsPatchworkPlusPlugin.Logger?.LogWarning($"[ROUNDS Patchwork Plus] Failed to find IsLocalPlayer method ({targetIsLocal != null}) or prefix ({prefixIsLocal != null}).");
                            }

                            // ======================================
                            // HOOK 2: SeedPickers
                            // ======================================
                            MethodInfo targetSeed = AccessTools.Method(epType, "SeedPickers", new Type[] { typeof(List<Player>) });
                            MethodInfo postfixSeed = typeof(ModSafetyFixesPatch).GetMethod(nameof(EveryonePicks_SeedPickers_Postfix), BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
                            if (targetSeed != null && postfixSeed != null)
                            {
                                harmony.Patch(targetSeed, postfix: new HarmonyMethod(postfixSeed));
                                RoundsPatchworkPlusPlugin.Logger?.LogInfo("[ROUNDS Patchwork Plus] Patched EveryonePicks.State.SeedPickers.");
                            }
                            else
                            {
                                RoundsPatchworkPlusPlugin.Logger?.LogWarning($"[ROUNDS Patchwork Plus] Failed to find SeedPickers method ({targetSeed != null}) or postfix ({postfixSeed != null}).");
                            }

                            // ======================================
                            // HOOK 3: ApplyRow
                            // ======================================
                            MethodInfo targetApply = AccessTools.Method(epType, "ApplyRow", new Type[] { typeof(string) });
                            MethodInfo prefixApply = typeof(ModSafetyFixesPatch).GetMethod(nameof(EveryonePicks_ApplyRow_Prefix), BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
                            if (targetApply != null && prefixApply != null)
                            {
                                harmony.Patch(targetApply, prefix: new HarmonyMethod(prefixApply));
                                RoundsPatchworkPlusPlugin.Logger?.LogInfo("[ROUNDS Patchwork Plus] Patched EveryonePicks.State.ApplyRow.");
                            }

                            // ======================================
                            // HOOK 4: RoundsWithBots BotCardPickerHandler.AiPickCard
                            // ======================================
                            Type bcpType = AccessTools.TypeByName("RoundsWithBots.Handlers.BotCardPickerHandler");
                            if (bcpType != null)
                            {
                                // AiPickCard is found by name alone on BotCardPickerHandler.
                                MethodInfo targetAiPick = AccessTools.Method(bcpType, "AiPickCard");
                                MethodInfo prefixAiPick = typeof(ModSafetyFixesPatch).GetMethod(nameof(BotCardPickerHandler_AiPickCard_Prefix), BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
                                if (targetAiPick != null && prefixAiPick != null)
                                {
                                    harmony.Patch(targetAiPick, prefix: new HarmonyMethod(prefixAiPick));
                                    RoundsPatchworkPlusPlugin.Logger?.LogInfo("[ROUNDS Patchwork Plus] Patched RoundsWithBots BotCardPickerHandler.AiPickCard.");
                                }
                            }

                            // The flag is set once EveryonePicks.State exists, whichever hooks
                            // went in. A hook that was missing on this pass is not retried. That
                            // includes AiPickCard when RoundsWithBots loads after EveryonePicks.
                            _patchedEveryonePicksBots = true;
                            RoundsPatchworkPlusPlugin.Logger?.LogInfo("[ROUNDS Patchwork Plus] EveryonePicks + RoundsWithBots simultaneous bot pick pipeline applied successfully.");
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Unlike the empty catches elsewhere, this one logs the whole exception
                    // object, so the stack trace appears in the warning.
                    RoundsPatchworkPlusPlugin.Logger?.LogWarning($"[ROUNDS Patchwork Plus] EveryonePicks bot patching note: {ex}");
                }

                // ==========================================
                // LAZY CARD VISUAL RENDERING (PREVENTS 5-6 SECOND MAIN MENU STARTUP FREEZE)
                // ==========================================
                try
                {
                    // Each of the two menu types has its own flag. The block runs until both flags
                    // are set, and each half below checks its own flag again.
                    if (!_patchedMenuLazyVisuals || !_patchedSandboxLazyVisuals)
                    {
                        Type unboundMenuType = AccessTools.TypeByName("UnboundLib.Utils.UI.ToggleCardsMenuHandler");
                        Type sandboxMenuType = AccessTools.TypeByName("SandboxImprovements.Utilities.CardSpawnMenuHandler");

                        // The three handlers are looked up once and shared by both menu types: the
                        // SetupCardVisuals prefix and postfix, and the UpdateVisualsCardObj
                        // prefix.
                        MethodInfo patchSetupCardVisuals = typeof(ModSafetyFixesPatch).GetMethod(nameof(MenuCard_SetupCardVisuals_Prefix), BindingFlags.NonPublic | BindingFlags.Static);
                        MethodInfo postSetupCardVisuals = typeof(ModSafetyFixesPatch).GetMethod(nameof(MenuCard_SetupCardVisuals_Postfix), BindingFlags.NonPublic | BindingFlags.Static);
                        MethodInfo patchUpdateVisualsCardObj = typeof(ModSafetyFixesPatch).GetMethod(nameof(MenuCard_UpdateVisualsCardObj_Prefix), BindingFlags.NonPublic | BindingFlags.Static);

                        // totalPatches counts the hooks installed across both menus in this pass.
                        int totalPatches = 0;

                        if (unboundMenuType != null && !_patchedMenuLazyVisuals)
                        {
                            // SetupCardVisuals is matched by (CardInfo, GameObject). It is kept in
                            // a static field rather than a local, so the MethodInfo outlives this
                            // call.
                            _cachedUnboundSetupCardVisuals = AccessTools.Method(unboundMenuType, "SetupCardVisuals", new Type[] { typeof(CardInfo), typeof(GameObject) });
                            // typeof(bool?) is Nullable<bool>. Only the UpdateVisualsCardObj
                            // overload whose second parameter is a nullable bool matches.
                            MethodInfo targetUpdateVisuals = AccessTools.Method(unboundMenuType, "UpdateVisualsCardObj", new Type[] { typeof(GameObject), typeof(bool?) });
                            MethodInfo targetStart = AccessTools.Method(unboundMenuType, "Start");

                            MethodInfo patchStartPrefix = typeof(ModSafetyFixesPatch).GetMethod(nameof(ToggleCardsMenuHandler_Start_Prefix), BindingFlags.NonPublic | BindingFlags.Static);
                            MethodInfo patchStartPostfix = typeof(ModSafetyFixesPatch).GetMethod(nameof(ToggleCardsMenuHandler_Start_Postfix), BindingFlags.NonPublic | BindingFlags.Static);
                            if (targetStart != null)
                            {
                                // Start gets an optional prefix and an optional postfix. It counts
                                // as a hook whenever Start exists, even if both handlers were
                                // missing and nothing was attached.
                                harmony.Patch(targetStart, prefix: patchStartPrefix != null ? new HarmonyMethod(patchStartPrefix) : null, postfix: patchStartPostfix != null ? new HarmonyMethod(patchStartPostfix) : null);
                                totalPatches++;
                            }

                            if (_cachedUnboundSetupCardVisuals != null && patchSetupCardVisuals != null)
                            {
                                // SetupCardVisuals takes the prefix at Priority.First together with
                                // an optional postfix. The postfix runs even when the prefix skips
                                // the original.
                                harmony.Patch(_cachedUnboundSetupCardVisuals, prefix: new HarmonyMethod(patchSetupCardVisuals, Priority.First), postfix: postSetupCardVisuals != null ? new HarmonyMethod(postSetupCardVisuals) : null);
                                totalPatches++;
                            }
                            if (targetUpdateVisuals != null && patchUpdateVisualsCardObj != null)
                            {
                                // UpdateVisualsCardObj gets only a prefix at Priority.First.
                                harmony.Patch(targetUpdateVisuals, prefix: new HarmonyMethod(patchUpdateVisualsCardObj, Priority.First));
                                totalPatches++;
                            }
                        }

                        // unboundPatches snapshots the count before the sandbox menu is handled,
                        // so the two halves can be told apart afterwards.
                        int unboundPatches = totalPatches;
                        if (sandboxMenuType != null && !_patchedSandboxLazyVisuals)
                        {
                            // The sandbox menu gets the same SetupCardVisuals and
                            // UpdateVisualsCardObj hooks as the Unbound menu, but no Start hook.
                            // Its SetupCardVisuals goes into its own static field.
                            _cachedSandboxSetupCardVisuals = AccessTools.Method(sandboxMenuType, "SetupCardVisuals", new Type[] { typeof(CardInfo), typeof(GameObject) });
                            MethodInfo targetSandboxUpdateVisuals = AccessTools.Method(sandboxMenuType, "UpdateVisualsCardObj", new Type[] { typeof(GameObject), typeof(bool?) });

                            if (_cachedSandboxSetupCardVisuals != null && patchSetupCardVisuals != null)
                            {
                                harmony.Patch(_cachedSandboxSetupCardVisuals, prefix: new HarmonyMethod(patchSetupCardVisuals, Priority.First), postfix: postSetupCardVisuals != null ? new HarmonyMethod(postSetupCardVisuals) : null);
                                totalPatches++;
                            }
                            if (targetSandboxUpdateVisuals != null && patchUpdateVisualsCardObj != null)
                            {
                                harmony.Patch(targetSandboxUpdateVisuals, prefix: new HarmonyMethod(patchUpdateVisualsCardObj, Priority.First));
                                totalPatches++;
                            }
                        }

                        // Each menu's flag is set only if one of its hooks went in, so a later Apply
                        // can retry a menu type that loads after the other.
                        if (totalPatches > 0)
                        {
                            // Worked example: Unbound installs 3 hooks and the sandbox menu
                            // installs 2, so unboundPatches is 3 and totalPatches is 5, and both
                            // flags become true. If only the sandbox menu is present,
                            // unboundPatches is 0 and totalPatches is 2, so only
                            // _patchedSandboxLazyVisuals is set. The |= keeps a flag that is
                            // already true from being cleared.
                            _patchedMenuLazyVisuals |= unboundPatches > 0;
                            _patchedSandboxLazyVisuals |= totalPatches > unboundPatches;
                            RoundsPatchworkPlusPlugin.Logger?.LogInfo($"[ROUNDS Patchwork Plus] Main menu lazy card visual engine applied ({totalPatches} hooks active, eliminates startup freeze).");
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Only ex.Message is logged here, without the stack trace.
                    RoundsPatchworkPlusPlugin.Logger?.LogWarning("[ROUNDS Patchwork Plus] Menu visual optimization note: " + ex.Message);
                }

                // ==========================================
                // GEARUPCARDS FIXSOUNDEFFECT NRE PATCH
                // ==========================================
                try
                {
                    if (!_patchedFixSoundEffect)
                    {
                        // FixSoundEffect is resolved by a name that has no namespace part.
                        Type type = AccessTools.TypeByName("FixSoundEffect");
                        if (type != null)
                        {
                            // Awake gets a Priority.First prefix and the shared finalizer. The
                            // flag needs only the target and the prefix.
                            MethodInfo targetMethod = AccessTools.Method(type, "Awake");
                            MethodInfo prefixMethod = typeof(ModSafetyFixesPatch).GetMethod(nameof(FixSoundEffect_Awake_Prefix), BindingFlags.NonPublic | BindingFlags.Static);
                            MethodInfo finalizerMethod = typeof(ModSafetyFixesPatch).GetMethod(nameof(Safe_Null_Finalizer), BindingFlags.NonPublic | BindingFlags.Static);
                            if (targetMethod != null && prefixMethod != null)
                            {
                                harmony.Patch(targetMethod, 
                                    prefix: new HarmonyMethod(prefixMethod, Priority.First), 
                                    postfix: null, 
                                    transpiler: null, 
                                    finalizer: finalizerMethod != null ? new HarmonyMethod(finalizerMethod) : null);
                                _patchedFixSoundEffect = true;
                                RoundsPatchworkPlusPlugin.Logger?.LogInfo("[ROUNDS Patchwork Plus] GearUpCards FixSoundEffect.Awake safety patch applied.");
                            }
                        }
                    }
                }
                catch { }

                // ==========================================
                // ZOMCARDS DOUBLEVIEFFECT STACK OVERFLOW & NRE PATCH
                // ==========================================
                try
                {
                    if (!_patchedDoubleViEffect)
                    {
                        Type type = AccessTools.TypeByName("ZomC_Cards.MonoBehaviours.DoubleViEffect");
                        if (type != null)
                        {
                            // DoubleViEffect.Start follows the same pattern: a required prefix at
                            // Priority.First and an optional Safe_Null_Finalizer.
                            MethodInfo targetMethod = AccessTools.Method(type, "Start");
                            MethodInfo prefixMethod = typeof(ModSafetyFixesPatch).GetMethod(nameof(DoubleViEffect_Start_Prefix), BindingFlags.NonPublic | BindingFlags.Static);
                            MethodInfo finalizerMethod = typeof(ModSafetyFixesPatch).GetMethod(nameof(Safe_Null_Finalizer), BindingFlags.NonPublic | BindingFlags.Static);
                            if (targetMethod != null && prefixMethod != null)
                            {
                                harmony.Patch(targetMethod, 
                                    prefix: new HarmonyMethod(prefixMethod, Priority.First), 
                                    postfix: null, 
                                    transpiler: null, 
                                    finalizer: finalizerMethod != null ? new HarmonyMethod(finalizerMethod) : null);
                                _patchedDoubleViEffect = true;
                                RoundsPatchworkPlusPlugin.Logger?.LogInfo("[ROUNDS Patchwork Plus] ZomC DoubleViEffect.Start safety patch applied.");
                            }
                        }
                    }
                }
                catch { }

                // ==========================================
                // CARDCHOICE GETCARDCOLOR NULL NRE PATCH (GAMEMODE CARD VOTING FREEZE FIX)
                // ==========================================
                try
                {
                    if (!_patchedCardChoiceTheme)
                    {
                        Type type = typeof(CardChoice);
                        // GetCardColor and GetCardColor2 are matched by the nested enum
                        // CardThemeColor.CardThemeColorType. They share one prefix and one
                        // finalizer, so both handlers must bind on both methods.
                        MethodInfo targetColor1 = AccessTools.Method(type, "GetCardColor", new Type[] { typeof(CardThemeColor.CardThemeColorType) });
                        MethodInfo targetColor2 = AccessTools.Method(type, "GetCardColor2", new Type[] { typeof(CardThemeColor.CardThemeColorType) });
                        MethodInfo prefixColor = typeof(ModSafetyFixesPatch).GetMethod(nameof(CardChoice_GetCardColor_Prefix), BindingFlags.NonPublic | BindingFlags.Static);
                        MethodInfo finalizerColor = typeof(ModSafetyFixesPatch).GetMethod(nameof(CardChoice_GetCardColor_Finalizer), BindingFlags.NonPublic | BindingFlags.Static);
                        
                        if (targetColor1 != null && prefixColor != null)
                        {
                            harmony.Patch(targetColor1, 
                                prefix: new HarmonyMethod(prefixColor, Priority.First), 
                                postfix: null, 
                                transpiler: null, 
                                finalizer: finalizerColor != null ? new HarmonyMethod(finalizerColor) : null);
                        }
                        if (targetColor2 != null && prefixColor != null)
                        {
                            harmony.Patch(targetColor2, 
                                prefix: new HarmonyMethod(prefixColor, Priority.First), 
                                postfix: null, 
                                transpiler: null, 
                                finalizer: finalizerColor != null ? new HarmonyMethod(finalizerColor) : null);
                        }
                        // The flag is set whether or not either method was found, so this block's
                        // lookups run only once to completion.
                        _patchedCardChoiceTheme = true;
                        RoundsPatchworkPlusPlugin.Logger?.LogInfo("[ROUNDS Patchwork Plus] CardChoice theme color null guards applied.");
                    }
                }
                catch { }

                // ==========================================
                // FAST ROUND & POINT TRANSITIONS (REMOVES 1 SECOND WAITING DELAYS)
                // ==========================================
                try
                {
                    // The game-side and RWF-side halves have separate flags. The block runs until
                    // both are set, which means it runs on every pass while RWF is absent and
                    // repeats its lookups each time.
                    if (!_patchedFastTransitions || !_patchedRwfFastTransitions)
                    {
                        // RWF PlayerSpotlight fade speed override (eliminates 1s spotlight wait & slow visual transitions)
                        Type spotlightType = AccessTools.TypeByName("RWF.UI.PlayerSpotlight");
                        if (spotlightType != null && !_patchedRwfFastTransitions)
                        {
                            // FadeIn and FadeOut are matched by (float, float), and each gets its
                            // own prefix.
                            MethodInfo targetFadeIn = AccessTools.Method(spotlightType, "FadeIn", new Type[] { typeof(float), typeof(float) });
                            MethodInfo prefixFadeIn = typeof(ModSafetyFixesPatch).GetMethod(nameof(PlayerSpotlight_FadeIn_Prefix), BindingFlags.NonPublic | BindingFlags.Static);
                            if (targetFadeIn != null && prefixFadeIn != null)
                            {
                                harmony.Patch(targetFadeIn, prefix: new HarmonyMethod(prefixFadeIn));
                            }

                            MethodInfo targetFadeOut = AccessTools.Method(spotlightType, "FadeOut", new Type[] { typeof(float), typeof(float) });
                            MethodInfo prefixFadeOut = typeof(ModSafetyFixesPatch).GetMethod(nameof(PlayerSpotlight_FadeOut_Prefix), BindingFlags.NonPublic | BindingFlags.Static);
                            if (targetFadeOut != null && prefixFadeOut != null)
                            {
                                harmony.Patch(targetFadeOut, prefix: new HarmonyMethod(prefixFadeOut));
                            }
                        }

                        // RWF GameMode round start delay zeroing (eliminates 1s post-player pick & scoreboard wait)
                        Type rwfType = AccessTools.TypeByName("RWF.GameModes.RWFGameMode") ?? AccessTools.TypeByName("RWF.RWFGameMode");
                        if (rwfType != null && !_patchedRwfFastTransitions)
                        {
                            MethodInfo targetDoRoundStart = AccessTools.Method(rwfType, "DoRoundStart");
                            MethodInfo targetDoPointStart = AccessTools.Method(rwfType, "DoPointStart");
                            // One prefix, RWFGameMode_DoRoundStart_Prefix, is placed on both
                            // DoRoundStart and DoPointStart, so it must bind on both methods.
                            MethodInfo prefixRwfStart = typeof(ModSafetyFixesPatch).GetMethod(nameof(RWFGameMode_DoRoundStart_Prefix), BindingFlags.NonPublic | BindingFlags.Static);
                            if (targetDoRoundStart != null && prefixRwfStart != null)
                            {
                                harmony.Patch(targetDoRoundStart, prefix: new HarmonyMethod(prefixRwfStart));
                            }
                            if (targetDoPointStart != null && prefixRwfStart != null)
                            {
                                harmony.Patch(targetDoPointStart, prefix: new HarmonyMethod(prefixRwfStart));
                            }
                        }

                        // PointVisualizer animation speed acceleration
                        MethodInfo targetStartPoint = AccessTools.Method(typeof(PointVisualizer), "Start");
                        MethodInfo postfixStartPoint = typeof(ModSafetyFixesPatch).GetMethod(nameof(PointVisualizer_Start_Postfix), BindingFlags.NonPublic | BindingFlags.Static);
                        // The game-side postfixes check !_patchedFastTransitions themselves. They
                        // are added only on the first pass, even though the block keeps running
                        // for RWF.
                        if (targetStartPoint != null && postfixStartPoint != null && !_patchedFastTransitions)
                        {
                            harmony.Patch(targetStartPoint, postfix: new HarmonyMethod(postfixStartPoint));
                        }

                        // MapTransition fast finish
                        MethodInfo targetMapTrans = AccessTools.Method(typeof(MapTransition), "Start");
                        MethodInfo postfixMapTrans = typeof(ModSafetyFixesPatch).GetMethod(nameof(MapTransition_Start_Postfix), BindingFlags.NonPublic | BindingFlags.Static);
                        if (targetMapTrans != null && postfixMapTrans != null && !_patchedFastTransitions)
                        {
                            harmony.Patch(targetMapTrans, postfix: new HarmonyMethod(postfixMapTrans));
                        }

                        // Set even when RWF is absent, because the PointVisualizer and
                        // MapTransition postfixes are game types and apply on their own; the RWF
                        // parts have their own flag, so a later Apply reaches RWF when it loads
                        // after this plugin. Only a pass that installed something logs.
                        _patchedRwfFastTransitions = spotlightType != null || rwfType != null;
                        // installedFastTransitions reads the old value of _patchedFastTransitions
                        // and the newly computed RWF value. On the first pass without RWF, the old
                        // value is false, so the pass logs. On a later pass with RWF still absent,
                        // the old value is true and RWF is false, so nothing logs. On the pass
                        // where RWF is found, RWF is true, so it logs again.
                        bool installedFastTransitions = !_patchedFastTransitions || _patchedRwfFastTransitions;
                        _patchedFastTransitions = true;
                        if (installedFastTransitions)
                        {
                            RoundsPatchworkPlusPlugin.Logger?.LogInfo("[ROUNDS Patchwork Plus] Fast round & point transition patches applied.");
                        }
                    }
                }
                catch { }

                // ==========================================
                // CPCCRAFTER PROJHITPATCH PREFIX (SANDBOX NRE FIX)
                // ==========================================
                try
                {
                    if (!_patchedCpcHit)
                    {
                        // The target is CPCCrafter's own Harmony method named Prefix on
                        // ProjHitPatch. The guard therefore runs ahead of that mod's prefix body,
                        // with Safe_Null_Finalizer behind it.
                        Type type = AccessTools.TypeByName("CPCCrafter.Patches.ProjHitPatch");
                        if (type != null)
                        {
                            MethodInfo targetMethod = AccessTools.Method(type, "Prefix");
                            MethodInfo prefixMethod = typeof(ModSafetyFixesPatch).GetMethod(nameof(CPCCrafter_ProjHitPatch_Prefix), BindingFlags.NonPublic | BindingFlags.Static);
                            MethodInfo finalizerMethod = typeof(ModSafetyFixesPatch).GetMethod(nameof(Safe_Null_Finalizer), BindingFlags.NonPublic | BindingFlags.Static);
                            if (targetMethod != null && prefixMethod != null)
                            {
                                harmony.Patch(targetMethod, 
                                    prefix: new HarmonyMethod(prefixMethod, Priority.First), 
                                    postfix: null, 
                                    transpiler: null, 
                                    finalizer: finalizerMethod != null ? new HarmonyMethod(finalizerMethod) : null);
                                _patchedCpcHit = true;
                                RoundsPatchworkPlusPlugin.Logger?.LogInfo("[ROUNDS Patchwork Plus] CPCCrafter ProjHitPatch NRE safety guard applied.");
                            }
                        }
                    }
                }
                catch { }

                // ==========================================
                // COSMICROUNDS & SANDBOX MAP GAMEMODE HOOK NULL-SAFETY WRAPPER (HOTLAP / SANDBOX CRASH FIX)
                // ==========================================
                try
                {
                    if (!_patchedGameModeHooks)
                    {
                        // GameModeManager comes from UnboundLib and is referenced at compile time.
                        // AddHook and AddOnceHook are matched by (string, Func<IGameModeHandler,
                        // IEnumerator>) and share one prefix, which must therefore bind on both.
                        Type type = typeof(UnboundLib.GameModes.GameModeManager);
                        MethodInfo targetAdd = AccessTools.Method(type, "AddHook", new Type[] { typeof(string), typeof(Func<UnboundLib.GameModes.IGameModeHandler, IEnumerator>) });
                        MethodInfo targetAddOnce = AccessTools.Method(type, "AddOnceHook", new Type[] { typeof(string), typeof(Func<UnboundLib.GameModes.IGameModeHandler, IEnumerator>) });
                        MethodInfo prefixAdd = typeof(ModSafetyFixesPatch).GetMethod(nameof(GameModeManager_AddHook_Prefix), BindingFlags.NonPublic | BindingFlags.Static);
                        if (targetAdd != null && prefixAdd != null)
                        {
                            harmony.Patch(targetAdd, prefix: new HarmonyMethod(prefixAdd));
                        }
                        if (targetAddOnce != null && prefixAdd != null)
                        {
                            harmony.Patch(targetAddOnce, prefix: new HarmonyMethod(prefixAdd));
                        }
                        // The flag is set whether or not either method was found.
                        _patchedGameModeHooks = true;
                        RoundsPatchworkPlusPlugin.Logger?.LogInfo("[ROUNDS Patchwork Plus] GameModeManager hook null-safety wrapper applied.");
                    }
                }
                catch { }

                // ==========================================
                // INFINITYSTONES GAUNTLET VISUAL EFFECT DICTIONARY NRE BYPASS (SANDBOX NRE FIX)
                // ==========================================
                try
                {
                    if (!_patchedGauntletVisual)
                    {
                        // The '+' selects GauntletVisualEffect nested inside
                        // infinityStones.Cards.InfinityStone. The lowercase namespace must match
                        // exactly.
                        Type type = AccessTools.TypeByName("infinityStones.Cards.InfinityStone+GauntletVisualEffect");
                        if (type != null)
                        {
                            MethodInfo targetMethod = AccessTools.Method(type, "Start");
                            MethodInfo prefixMethod = typeof(ModSafetyFixesPatch).GetMethod(nameof(GauntletVisualEffect_Start_Prefix), BindingFlags.NonPublic | BindingFlags.Static);
                            MethodInfo finalizer = typeof(ModSafetyFixesPatch).GetMethod(nameof(Safe_Null_Finalizer), BindingFlags.NonPublic | BindingFlags.Static);
                            if (targetMethod != null && prefixMethod != null)
                            {
                                harmony.Patch(targetMethod, 
                                    prefix: new HarmonyMethod(prefixMethod, Priority.First), 
                                    postfix: null, 
                                    transpiler: null, 
                                    finalizer: finalizer != null ? new HarmonyMethod(finalizer) : null);
                                _patchedGauntletVisual = true;
                                RoundsPatchworkPlusPlugin.Logger?.LogInfo("[ROUNDS Patchwork Plus] InfinityStones GauntletVisualEffect NRE safety guard applied.");
                            }
                        }
                    }
                }
                catch { }

                // ==========================================
                // ROOTCORE & RARITYMENU DICTIONARY KEYNOTFOUND SAFETY PATCH (SANDBOX NRE FIX)
                // ==========================================
                try
                {
                    if (!_patchedMenuDictionarySafety)
                    {
                        // RootCore is looked up under two type names. Each type that exists has
                        // its Postfix method wrapped with the same prefix and Safe_Null_Finalizer.
                        // The targets are again another mod's Harmony methods rather than game
                        // code.
                        Type rootCoreType = AccessTools.TypeByName("RootCore.Patches.ToggleCardsMenuPatch");
                        Type rootCoreNewType = AccessTools.TypeByName("RootCore.Patches.ToggleCardsMenuPatchNew");
                        MethodInfo prefixDict = typeof(ModSafetyFixesPatch).GetMethod(nameof(RootCore_ToggleCardsMenuPatch_Prefix), BindingFlags.NonPublic | BindingFlags.Static);
                        MethodInfo finalizerDict = typeof(ModSafetyFixesPatch).GetMethod(nameof(Safe_Null_Finalizer), BindingFlags.NonPublic | BindingFlags.Static);
                        
                        if (rootCoreType != null && prefixDict != null)
                        {
                            MethodInfo targetPostfix = AccessTools.Method(rootCoreType, "Postfix");
                            if (targetPostfix != null)
                            {
                                harmony.Patch(targetPostfix, 
                                    prefix: new HarmonyMethod(prefixDict), 
                                    postfix: null, 
                                    transpiler: null, 
                                    finalizer: new HarmonyMethod(finalizerDict));
                            }
                        }
                        if (rootCoreNewType != null && prefixDict != null)
                        {
                            MethodInfo targetPostfix = AccessTools.Method(rootCoreNewType, "Postfix");
                            if (targetPostfix != null)
                            {
                                harmony.Patch(targetPostfix, 
                                    prefix: new HarmonyMethod(prefixDict), 
                                    postfix: null, 
                                    transpiler: null, 
                                    finalizer: new HarmonyMethod(finalizerDict));
                            }
                        }
                        Type rarityMenuType = AccessTools.TypeByName("RarntyMenu.Patch");
                        if (rarityMenuType != null)
                        {
                            Type[] nested = rarityMenuType.GetNestedTypes(BindingFlags.NonPublic | BindingFlags.Public);
                            // Every nested type of RarntyMenu.Patch is scanned. Each method,
                            // static or instance, whose name contains Prefix or b__ gets only the
                            // finalizer. GetMethods without DeclaredOnly also lists inherited
                            // public members, but the ones from object contain neither string.
                            foreach (Type t in nested)
                            {
                                MethodInfo[] mList = t.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
                                foreach (MethodInfo m in mList)
                                {
                                    if (m.Name.Contains("Prefix") || m.Name.Contains("b__"))
                                    {
                                        harmony.Patch(m, 
                                            prefix: null, 
                                            postfix: null, 
                                            transpiler: null, 
                                            finalizer: new HarmonyMethod(finalizerDict));
                                    }
                                }
                            }
                        }
                        // Set once a RootCore or RarityMenu type was found, so a later Apply reaches
                        // them when they load after this plugin.
                        _patchedMenuDictionarySafety = rootCoreType != null || rootCoreNewType != null || rarityMenuType != null;
                        if (_patchedMenuDictionarySafety)
                            RoundsPatchworkPlusPlugin.Logger?.LogInfo("[ROUNDS Patchwork Plus] RootCore & RarityMenu KeyNotFoundException safety applied.");
                    }
                }
                catch { }

                // ==========================================
                // CPCCORE BULLET COLLISION & DAMAGE EXCEPTION SAFETY PATCHES (LATENCY DROPS FIX)
                // ==========================================
                try
                {
                    if (!_patchedCpcCoreHit)
                    {
                        // CPCCore has two patch types, each with a Harmony method named Postfix.
                        // Each type that exists gets its own prefix at Priority.First plus the
                        // shared finalizer, independently of the other.
                        Type hitPatchType = AccessTools.TypeByName("CPCCore.Patches.ProjectileHitPatchHit");
                        if (hitPatchType != null)
                        {
                            MethodInfo targetHit = AccessTools.Method(hitPatchType, "Postfix");
                            if (targetHit != null)
                            {
                                MethodInfo prefixHit = typeof(ModSafetyFixesPatch).GetMethod(nameof(CPCCore_ProjectileHitPatchHit_Prefix), BindingFlags.NonPublic | BindingFlags.Static);
                                MethodInfo finalizerHit = typeof(ModSafetyFixesPatch).GetMethod(nameof(Safe_Null_Finalizer), BindingFlags.NonPublic | BindingFlags.Static);
                                if (prefixHit != null)
                                    harmony.Patch(targetHit, new HarmonyMethod(prefixHit, Priority.First), null, null, new HarmonyMethod(finalizerHit), null);
                            }
                        }

                        Type rpcPatchType = AccessTools.TypeByName("CPCCore.Patches.ProjectileHitPatchRPCA_DoHit");
                        if (rpcPatchType != null)
                        {
                            MethodInfo targetRpc = AccessTools.Method(rpcPatchType, "Postfix");
                            if (targetRpc != null)
                            {
                                MethodInfo prefixRpc = typeof(ModSafetyFixesPatch).GetMethod(nameof(CPCCore_ProjectileHitPatchRPCA_DoHit_Prefix), BindingFlags.NonPublic | BindingFlags.Static);
                                MethodInfo finalizerRpc = typeof(ModSafetyFixesPatch).GetMethod(nameof(Safe_Null_Finalizer), BindingFlags.NonPublic | BindingFlags.Static);
                                if (prefixRpc != null)
                                    harmony.Patch(targetRpc, new HarmonyMethod(prefixRpc, Priority.First), null, null, new HarmonyMethod(finalizerRpc), null);
                            }
                        }
                        // Set once a CPCCore type is present, so a later Apply reaches CPCCore when
                        // it loads after this plugin.
                        if (hitPatchType != null || rpcPatchType != null)
                        {
                            _patchedCpcCoreHit = true;
                            RoundsPatchworkPlusPlugin.Logger?.LogInfo("[ROUNDS Patchwork Plus] CPCCore bullet collision & damage safety guards applied.");
                        }
                    }
                }
                catch { }

                // ==========================================
                // DURINGRELOADTRIGGER NRE EXCEPTION SAFETY PATCH (LATENCY DROPS & ONLINE CRASHES FIX)
                // ==========================================
                try
                {
                    if (!_patchedDuringReloadTrigger)
                    {
                        // DuringReloadTrigger is a game type. Its Update gets a required prefix
                        // and the shared finalizer.
                        MethodInfo targetUpdate = AccessTools.Method(typeof(DuringReloadTrigger), "Update");
                        MethodInfo prefixUpdate = typeof(ModSafetyFixesPatch).GetMethod(nameof(DuringReloadTrigger_Update_Prefix), BindingFlags.NonPublic | BindingFlags.Static);
                        MethodInfo finalizerUpdate = typeof(ModSafetyFixesPatch).GetMethod(nameof(Safe_Null_Finalizer), BindingFlags.NonPublic | BindingFlags.Static);
                        if (targetUpdate != null && prefixUpdate != null)
                        {
                            // Positional form again: prefix at Priority.First, then null postfix and
                            // transpiler, then the finalizer.
                            harmony.Patch(targetUpdate, new HarmonyMethod(prefixUpdate, Priority.First), null, null, new HarmonyMethod(finalizerUpdate), null);
                            _patchedDuringReloadTrigger = true;
                            RoundsPatchworkPlusPlugin.Logger?.LogInfo("[ROUNDS Patchwork Plus] DuringReloadTrigger.Update NRE safety patch applied.");
                        }
                    }
                }
                catch { }

                // ==========================================
                // TIMEHANDLER SLOW MOTION COORDINATOR RECOVERY POSTFIX (PREVENTS SANDBOX STUCK SLOW-MO)
                // ==========================================
                try
                {
                    if (!_patchedTimeHandler)
                    {
                        MethodInfo targetUpdate = AccessTools.Method(typeof(TimeHandler), "Update");
                        MethodInfo postfixUpdate = typeof(ModSafetyFixesPatch).GetMethod(nameof(TimeHandler_Update_Postfix), BindingFlags.NonPublic | BindingFlags.Static);
                        if (targetUpdate != null && postfixUpdate != null)
                        {
                            // In this positional call the first null fills the prefix slot, so the
                            // HarmonyMethod lands in the postfix slot and runs after
                            // TimeHandler.Update returns normally.
                            harmony.Patch(targetUpdate, null, new HarmonyMethod(postfixUpdate));
                            _patchedTimeHandler = true;
                            RoundsPatchworkPlusPlugin.Logger?.LogInfo("[ROUNDS Patchwork Plus] TimeHandler auto-recovery slow-motion prevention active.");
                        }
                    }
                }
                catch { }

                // ==========================================
                // STICKFIGHTMAPS ASSET EXCEPTION PATCH (SANDBOX NRE FIX)
                // ==========================================
                try
                {
                    if (!_patchedStickFightMaps)
                    {
                        Type type = AccessTools.TypeByName("StickFightMaps.MonoBehaviours.BossSlothPhysicsObject");
                        if (type != null)
                        {
                            // BossSlothPhysicsObject.Start gets only a prefix, with no finalizer
                            // behind it.
                            MethodInfo targetStart = AccessTools.Method(type, "Start");
                            MethodInfo prefixStart = typeof(ModSafetyFixesPatch).GetMethod(nameof(BossSlothPhysicsObject_Start_Prefix), BindingFlags.NonPublic | BindingFlags.Static);
                            if (targetStart != null && prefixStart != null)
                            {
                                harmony.Patch(targetStart, prefix: new HarmonyMethod(prefixStart));
                                _patchedStickFightMaps = true;
                                RoundsPatchworkPlusPlugin.Logger?.LogInfo("[ROUNDS Patchwork Plus] StickFightMaps BossSlothPhysicsObject.Start compatibility patch applied.");
                            }
                        }
                    }
                }
                catch { }

                // ==========================================
                // DECKCUSTOMIZATION NEWGUI NRE PATCH (GAMEMODE SETTINGS MENU FIX)
                // ==========================================
                try
                {
                    if (!_patchedDeckCustomizationNewGUI)
                    {
                        Type type = AccessTools.TypeByName("DeckCustomization.DeckCustomization");
                        if (type != null)
                        {
                            // NewGUI is matched by its GameObject parameter. It gets a prefix and
                            // a dedicated finalizer, DeckCustomization_NewGUI_Finalizer.
                            MethodInfo targetNewGUI = AccessTools.Method(type, "NewGUI", new Type[] { typeof(GameObject) });
                            MethodInfo prefixNewGUI = typeof(ModSafetyFixesPatch).GetMethod(nameof(DeckCustomization_NewGUI_Prefix), BindingFlags.NonPublic | BindingFlags.Static);
                            MethodInfo finalizerNewGUI = typeof(ModSafetyFixesPatch).GetMethod(nameof(DeckCustomization_NewGUI_Finalizer), BindingFlags.NonPublic | BindingFlags.Static);
                            if (targetNewGUI != null && prefixNewGUI != null)
                            {
                                harmony.Patch(targetNewGUI, prefix: new HarmonyMethod(prefixNewGUI), finalizer: new HarmonyMethod(finalizerNewGUI));
                                _patchedDeckCustomizationNewGUI = true;
                                RoundsPatchworkPlusPlugin.Logger?.LogInfo("[ROUNDS Patchwork Plus] DeckCustomization NewGUI NRE menu safety patch applied.");
                            }
                        }
                    }
                }
                catch { }

                // ==========================================
                // ASK.MAIN RARITYEXCEPTION PATCH (LOCATION MODS FIX)
                // ==========================================
                try
                {
                    if (!_patchedASKRarity)
                    {
                        Type type = AccessTools.TypeByName("ASK.Main");
                        if (type != null)
                        {
                            // Awake and Start are patched independently: Awake only with a
                            // finalizer, Start only with a prefix. The flag is set once ASK.Main
                            // exists, whichever of them went in.
                            MethodInfo targetAwake = AccessTools.Method(type, "Awake");
                            MethodInfo targetStart = AccessTools.Method(type, "Start");
                            // The finalizer runs after Awake even when Awake throws.
                            MethodInfo finalizerAwake = typeof(ModSafetyFixesPatch).GetMethod(nameof(ASK_Main_Awake_Finalizer), BindingFlags.NonPublic | BindingFlags.Static);
                            MethodInfo prefixStart = typeof(ModSafetyFixesPatch).GetMethod(nameof(ASK_Main_Start_Prefix), BindingFlags.NonPublic | BindingFlags.Static);

                            if (targetAwake != null && finalizerAwake != null)
                            {
                                harmony.Patch(targetAwake, finalizer: new HarmonyMethod(finalizerAwake));
                            }
                            if (targetStart != null && prefixStart != null)
                            {
                                harmony.Patch(targetStart, prefix: new HarmonyMethod(prefixStart));
                            }
                            _patchedASKRarity = true;
                            RoundsPatchworkPlusPlugin.Logger?.LogInfo("[ROUNDS Patchwork Plus] ASK (Avery Sloan Kent) RarityException safety patch applied.");
                        }
                    }
                }
                catch { }

                // ==========================================
                // PROJECTILEHIT.ADDPLAYERTOHELD INACTIVE GAMEOBJECT NRE PATCH (SLUGGER LATENCY FIX)
                // ==========================================
                try
                {
                    if (!_patchedProjectileHitCoroutine)
                    {
                        // AddPlayerToHeld is matched by its single HealthHandler parameter, and it
                        // gets a prefix only.
                        MethodInfo targetMethod = AccessTools.Method(typeof(ProjectileHit), "AddPlayerToHeld", new Type[] { typeof(HealthHandler) });
                        MethodInfo prefixMethod = typeof(ModSafetyFixesPatch).GetMethod(nameof(ProjectileHit_AddPlayerToHeld_Prefix), BindingFlags.NonPublic | BindingFlags.Static);
                        if (targetMethod != null && prefixMethod != null)
                        {
                            harmony.Patch(targetMethod, prefix: new HarmonyMethod(prefixMethod));
                            _patchedProjectileHitCoroutine = true;
                            RoundsPatchworkPlusPlugin.Logger?.LogInfo("[ROUNDS Patchwork Plus] ProjectileHit inactive bullet coroutine safety patch applied.");
                        }
                    }
                }
                catch { }

                // ==========================================
                // WILLSWACKYMANAGERS CURSEMANAGER LOG SPAM & GAMEMODE OVERRIDE PATCH
                // ==========================================
                try
                {
                    if (!_patchedWwmCurseSpam)
                    {
                        Type type = AccessTools.TypeByName("WillsWackyManagers.Utils.CurseManager");
                        if (type != null)
                        {
                            // extremeDebugging is looked up as a static field, public or not.
                            // SetValue with a null target writes a static field. The write happens
                            // only on the pass that first finds CurseManager, because the flag is
                            // set in that same pass.
                            FieldInfo extremeDebugField = type.GetField("extremeDebugging", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                            if (extremeDebugField != null)
                            {
                                extremeDebugField.SetValue(null, false);
                            }

                            // CanDrawCursesCondition is matched by (Player, CardInfo) and gets a
                            // prefix. A miss here stops neither the field write above nor the
                            // flag.
                            MethodInfo targetMethod = AccessTools.Method(type, "CanDrawCursesCondition", new Type[] { typeof(Player), typeof(CardInfo) });
                            MethodInfo prefixMethod = typeof(ModSafetyFixesPatch).GetMethod(nameof(CurseManager_CanDrawCursesCondition_Prefix), BindingFlags.NonPublic | BindingFlags.Static);
                            if (targetMethod != null && prefixMethod != null)
                            {
                                harmony.Patch(targetMethod, prefix: new HarmonyMethod(prefixMethod));
                            }
                            _patchedWwmCurseSpam = true;
                            RoundsPatchworkPlusPlugin.Logger?.LogInfo("[ROUNDS Patchwork Plus] WillsWackyManagers CurseManager log throttle applied.");
                        }
                    }
                }
                catch { }
            }
            catch (Exception ex)
            {
                // Reached only when something escapes the per-block catches. It logs the message
                // and lets the finally run.
                RoundsPatchworkPlusPlugin.Logger?.LogWarning("[ROUNDS Patchwork Plus] Mod safety fixes note: " + ex.Message);
            }
            finally
            {
                // Runs whether the pass ends normally or through the catch, so the next Apply can
                // get past the reentrancy check.
                _isApplying = false;
            }
        }
    }
}
