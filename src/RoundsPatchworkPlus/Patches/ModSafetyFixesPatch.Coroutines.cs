/*
 * Holds shared static state and coroutines that let the patch recover when play or menus stay
 * blocked. BotStuckTracker turns a bot's per-frame position and move intent into an IsStuck flag,
 * and these trackers are kept per int key in _botTrackers. BotSimultaneousPickRoutine reads the
 * EveryonePicks phase state by reflection and waits. It then checks that the phase is still the
 * same, stores each bot pick, marks the session done and sets the status, sending each step to
 * other clients when online. CardMenuCanvasWatchdog hides card menu canvases still open after a
 * short real-time delay.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using HarmonyLib;
using Photon.Pun;
using UnboundLib;
using UnityEngine;

namespace RoundsPatchworkPlus.Patches
{
    public static partial class ModSafetyFixesPatch
    {
        // Track prolonged hit-stop stucking
        private static float _hitStopStuckTimer = 0f;

        // Track prolonged GameOver stucking
        private static float _gameOverStuckTimer = 0f;

        /// <summary>
        /// Weak-keyed table: an entry does not keep its GameObject key alive, so records drop away
        /// with the objects instead of piling up.
        /// </summary>
        private static readonly ConditionalWeakTable<GameObject, CardInfo> _pendingMenuCardVisuals
            = new ConditionalWeakTable<GameObject, CardInfo>();

        // Track which card menu canvases have already been properly initialized with their visuals array
        private static readonly HashSet<GameObject> _initializedMenuCards = new HashSet<GameObject>();

        private static bool _suppressLazyVisualGuard = false;

        // Cache reflection methods for performance
        private static readonly MethodInfo PlayerFullResetMethod = typeof(Player).GetMethod(
            "FullReset",
            BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);

        // Cosmic Rounds (CR) — CR.MonoBehaviors
        private static readonly string[] CosmicRoundsProjectileTypes = new string[]
        {
            "CR.MonoBehaviors.DroneMono",
            "CR.MonoBehaviors.CloudMono",
            "CR.MonoBehaviors.PulseMono",
            "CR.MonoBehaviors.DriveMono",
            "CR.MonoBehaviors.SunMono",
            "CR.MonoBehaviors.MeteorMono",
            "CR.MonoBehaviors.CometMono",
            "CR.MonoBehaviors.CareenMono",
            "CR.MonoBehaviors.AsteroidMono",
            "CR.MonoBehaviors.ShootingStarMono",
            "CR.MonoBehaviors.SatelliteMono",
            "CR.MonoBehaviors.BeeMono",
            "CR.MonoBehaviors.SquidMono",
            "CR.MonoBehaviors.MoonMono",
            "CR.MonoBehaviors.MistletoeMono",
        };

        /// <summary>
        /// Reflection handles for instance fields of RayHitReflect and Explosion, looked up once;
        /// GetField returns null when no such field exists, so any reader of these must check for
        /// null.
        /// </summary>
        private static readonly FieldInfo RayHitReflect_move_field =
            typeof(RayHitReflect).GetField("move", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
        private static readonly FieldInfo RayHitReflect_projHit_field =
            typeof(RayHitReflect).GetField("projHit", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
        private static readonly FieldInfo Explosion_spawned_field =
            typeof(Explosion).GetField("spawned", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);

        private static readonly HashSet<int> _loggedBotIntercepts = new HashSet<int>();

        // Tracks bot movement history to detect progressive/subtle pathing stucking
        private static readonly Dictionary<int, BotStuckTracker> _botTrackers = new Dictionary<int, BotStuckTracker>();

        private static int _lastTeleportScanTicks = 0;
        private static readonly List<Vector2> _cachedTeleports = new List<Vector2>();
        /// <summary>
        /// Kept as a separate flag because a null _cachedPortalType alone can't tell a type not
        /// looked up yet from one looked up and not found.
        /// </summary>
        private static bool _hasProbedPortalType = false;
        private static Type _cachedPortalType = null;
        private static FieldInfo _cachedExitField = null;

        /// <summary>
        /// Flags a bot as stuck when it keeps trying to move but stays within 0.08 units of an
        /// anchor position for more than 0.35 seconds of accumulated frame time.
        /// </summary>
        public class BotStuckTracker
        {
            public Vector2 LastPos;
            public float StuckDuration;
            public bool IsStuck;

            public void Update(Vector2 currentPos, bool attemptingMove)
            {
                // Not trying to move resets the timer and re-anchors, so a bot standing still on
                // purpose never counts as stuck.
                if (!attemptingMove)
                {
                    StuckDuration = 0f;
                    IsStuck = false;
                    LastPos = currentPos;
                    return;
                }

                // Distance is taken from the anchor, not the previous frame, so slow creep still
                // counts as progress: at 0.03 units per frame the bot is 0.09 from the anchor
                // after three frames, which clears the threshold and re-anchors.
                float dist = Vector2.Distance(currentPos, LastPos);
                // Block-tuned threshold: only counted as moving if they clear at least ~8% of a block
                if (dist < 0.08f)
                {
                    StuckDuration += Time.deltaTime;
                    // Strictly greater than 0.35: with frames of 0.1 s the third stalled frame
                    // gives 0.3 and stays unstuck, while the fourth gives 0.4 and sets IsStuck.
                    if (StuckDuration > 0.35f)
                        IsStuck = true;
                }
                else
                {
                    StuckDuration = 0f;
                    IsStuck = false;
                    LastPos = currentPos;
                }
            }
        }

        /// <summary>
        /// Submits a bot's picks for the EveryonePicks simultaneous phase without any UI, after a
        /// random delay; it quits silently if the State type or its phaseToken field can't be
        /// found.
        /// </summary>
        private static IEnumerator BotSimultaneousPickRoutine(Player bot)
        {
            if (bot == null)
                yield break;

            Type stateType = AccessTools.TypeByName("EveryonePicks.State");
            if (stateType == null)
                yield break;

            FieldInfo tokenField = AccessTools.Field(stateType, "phaseToken");
            if (tokenField == null)
                yield break;

            // The token is read before the wait and compared after it, so a phase that ended or
            // restarted during the delay gets no stale result.
            int token = (int)tokenField.GetValue(null);
            float delay = UnityEngine.Random.Range(1f, 1.8f);
            // Real-time wait, so a lowered Time.timeScale doesn't stretch the 1 to 1.8 second
            // delay.
            yield return new WaitForSecondsRealtime(delay);

            FieldInfo activeField = AccessTools.Field(stateType, "phaseActive");
            // If phaseActive can't be found, only the token check guards the submission.
            if (activeField != null && !(bool)activeField.GetValue(null))
                yield break;
            if ((int)tokenField.GetValue(null) != token)
                yield break;

            // TryGetValue writes 0 when the bot has no entry, so the fallback below is needed: no
            // entry gives 0 and then 1 pick, an entry of 3 gives 3 picks, and a missing
            // entitlements field leaves the default of 1.
            int picks = 1;
            Dictionary<int, int> entitlements = AccessTools.Field(stateType, "entitlements")?.GetValue(null) as Dictionary<int, int>;
            if (entitlements != null)
            {
                entitlements.TryGetValue(bot.playerID, out picks);
                if (picks <= 0)
                    picks = 1;
            }

            // Candidate cards come from CardChoice's list with nulls skipped; only if that yields
            // nothing are all cards registered with UnboundLib's CardManager used, and any failure
            // there leaves the pool empty.
            List<CardInfo> pool = new List<CardInfo>();
            if (CardChoice.instance != null && CardChoice.instance.cards != null)
            {
                for (int i = 0; i < CardChoice.instance.cards.Length; i++)
                {
                    CardInfo card = CardChoice.instance.cards[i];
                    if (card != null)
                        pool.Add(card);
                }
            }

            if (pool.Count == 0)
            {
                try
                {
                    Dictionary<string, CardInfo> registered = AccessTools.Property(AccessTools.TypeByName("UnboundLib.Cards.CardManager"), "cards")?.GetValue(null, null) as Dictionary<string, CardInfo>;
                    if (registered != null)
                    {
                        foreach (CardInfo card in registered.Values)
                        {
                            if (card != null)
                                pool.Add(card);
                        }
                    }
                }
                catch
                {
                }
            }

            MethodInfo storeResult = AccessTools.Method(stateType, "StoreResult");
            MethodInfo storeSessionDone = AccessTools.Method(stateType, "StoreSessionDone");
            MethodInfo storeStatus = AccessTools.Method(stateType, "StoreStatus");
            Type pluginType = AccessTools.TypeByName("EveryonePicks.EveryonePicksPlugin");

            for (int pickIndex = 0; pickIndex < picks; pickIndex++)
            {
                // A null choice is stored as an empty card name rather than skipping the pick
                // index.
                CardInfo chosen = ChooseCardForBot(bot, pool);
                string cardName = chosen != null ? chosen.name : "";
                storeResult?.Invoke(null, new object[] { token, bot.playerID, pickIndex, cardName, false });

                // Only in a networked room is each stored result also sent to the other clients
                // through UnboundLib's RPC_Others with the same arguments; errors from that call
                // are ignored.
                if (!PhotonNetwork.OfflineMode && PhotonNetwork.InRoom && pluginType != null)
                {
                    try
                    {
                        AccessTools.Method(AccessTools.TypeByName("UnboundLib.Networking.NetworkingManager"), "RPC_Others", new Type[] { typeof(Type), typeof(string), typeof(object[]) })
                            ?.Invoke(null, new object[] { pluginType, "RPCA_SimulResult", new object[] { token, bot.playerID, pickIndex, cardName, false } });
                    }
                    catch
                    {
                    }
                }
            }

            // Session completion and status are stored only after every pick index has been
            // stored, then mirrored to other clients in the same order.
            storeSessionDone?.Invoke(null, new object[] { token, bot.playerID, picks });
            storeStatus?.Invoke(null, new object[] { token, bot.playerID, 0, true, 30f });

            if (!PhotonNetwork.OfflineMode && PhotonNetwork.InRoom && pluginType != null)
            {
                try
                {
                    MethodInfo rpcOthers = AccessTools.Method(AccessTools.TypeByName("UnboundLib.Networking.NetworkingManager"), "RPC_Others", new Type[] { typeof(Type), typeof(string), typeof(object[]) });
                    rpcOthers?.Invoke(null, new object[] { pluginType, "RPCA_SimulSessionDone", new object[] { token, bot.playerID, picks } });
                    rpcOthers?.Invoke(null, new object[] { pluginType, "RPCA_SimulStatus", new object[] { token, bot.playerID, 0, true, 30f } });
                }
                catch
                {
                }
            }

            // The logged time is the wait before submitting, not the time spent storing.
            RoundsPatchworkPlusPlugin.Logger?.LogInfo(string.Format("[ROUNDS Patchwork Plus] Bot {0} completed simultaneous card pick in {1:F1}s.", bot.playerID, delay));
        }

        /// <summary>
        /// After 1.2 real seconds, hides the ToggleCardsMenuHandler canvas if it is active and
        /// wasn't opened from outside, and hides the SandboxImprovements card spawn canvas if it is
        /// active; reflection failures are swallowed.
        /// </summary>
        private static IEnumerator CardMenuCanvasWatchdog()
        {
            yield return new WaitForSecondsRealtime(1.2f);

            try
            {
                Type handlerType = AccessTools.TypeByName("UnboundLib.Utils.UI.ToggleCardsMenuHandler");
                FieldInfo canvasField = AccessTools.Field(handlerType, "cardMenuCanvas");
                FieldInfo openFromOutsideField = AccessTools.Field(handlerType, "menuOpenFromOutside");
                // A missing menuOpenFromOutside field counts as false, so the canvas is still
                // hidden.
                bool openFromOutside = openFromOutsideField != null && (bool)openFromOutsideField.GetValue(null);
                GameObject canvas = canvasField?.GetValue(null) as GameObject;
                if (canvas != null && !openFromOutside && canvas.activeSelf)
                {
                    canvas.SetActive(false);
                    RoundsPatchworkPlusPlugin.Logger?.LogInfo("[ROUNDS Patchwork Plus] CardMenuCanvasWatchdog: safely dismissed stuck ToggleCardsMenuHandler canvas.");
                }

                GameObject sandboxCanvas = AccessTools.Field(AccessTools.TypeByName("SandboxImprovements.Utilities.CardSpawnMenuHandler"), "cardMenuCanvas")?.GetValue(null) as GameObject;
                // This canvas is hidden whenever it is active, with no opened-from-outside check.
                if (sandboxCanvas != null && sandboxCanvas.activeSelf)
                {
                    sandboxCanvas.SetActive(false);
                    RoundsPatchworkPlusPlugin.Logger?.LogInfo("[ROUNDS Patchwork Plus] CardMenuCanvasWatchdog: safely dismissed stuck SandboxImprovements canvas.");
                }
            }
            catch
            {
            }
        }
    }
}
