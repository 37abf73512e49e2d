/*
 * Holds Harmony patch bodies for the game and several optional mods, plus a steering routine for
 * AI players. RunBotSmartFallbackNavigation picks the nearest living enemy, may route through a
 * nearby teleporter, and uses raycasts and a per-player stuck tracker to decide on movement and
 * jump input. Most other members are prefixes that return false when a reference the original
 * method needs is missing, and under Harmony that skips the original; the finalizers swallow
 * exceptions instead. Shared static state (_botTrackers, _cachedTeleports, the time-stuck timers
 * and the cached reflection fields) lives in this partial class and is cleared at round start. The
 * card-manager prefix replaces the library's startup, and the character-selection patches ready up
 * bots with no device input.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx;
using HarmonyLib;
using InControl;
using Photon.Pun;
using UnboundLib;
using UnboundLib.GameModes;
using UnityEngine;

namespace RoundsPatchworkPlus.Patches
{
    [HarmonyPatch]
    public static partial class ModSafetyFixesPatch
    {
        #region Smart Navigation & Combat Fallback

        /// <summary>
        /// Steers one AI player per call: finds the nearest enemy, picks a navigation point,
        /// derives a horizontal sign and a jump decision, then writes input. Movement goes through
        /// api.Move only when targetNodeIsNull is true, with a vertical of -1 when the target is
        /// more than 3.5 units below (diff.y -5 gives -1, -2 gives 0). The jump logic runs whether
        /// or not the node is null.
        /// </summary>
        public static void RunBotSmartFallbackNavigation(object movementInstance, PlayerAPI api, bool targetNodeIsNull)
        {
            // api.data is used later without its own check; a null there throws inside the try and
            // ends the call quietly.
            if (api == null || api.player == null || api.player.data == null)
            {
                return;
            }

            // Any exception is swallowed, so a failure costs only this call's steering and leaves
            // the game loop running.
            try
            {
                Player me = api.player;
                Vector2 currentPos = me.transform.position;

                // 1. Find nearest alive enemy player on map
                Player targetEnemy = null;
                // Starting at float.MaxValue lets the first valid enemy win. The strict < keeps
                // the earlier player in list order when two are equally far.
                float minDist = float.MaxValue;
                if (PlayerManager.instance != null && PlayerManager.instance.players != null)
                {
                    for (int i = 0; i < PlayerManager.instance.players.Count; i++)
                    {
                        Player p = PlayerManager.instance.players[i];
                        // Candidates must be someone else on another team, alive and active in the
                        // hierarchy; teammates and dead or disabled players are ignored.
                        if (p != null && p != me && p.teamID != me.teamID &&
                            p.data != null && !p.data.dead && p.gameObject.activeInHierarchy)
                        {
                            float d = Vector2.Distance(currentPos, p.transform.position);
                            if (d < minDist)
                            {
                                minDist = d;
                                targetEnemy = p;
                            }
                        }
                    }
                }

                // With no enemy the call returns before the tracker is touched, so stuck timing
                // does not advance while no one is left to chase.
                if (targetEnemy == null)
                {
                    return;
                }

                Vector2 enemyPos = targetEnemy.transform.position;

                // 2. Track stuck state per bot
                int pid = me.playerID;
                // Trackers are keyed by playerID and persist across calls until
                // RWFGameMode_DoRoundStart_Prefix clears the dictionary.
                if (!_botTrackers.TryGetValue(pid, out BotStuckTracker tracker))
                {
                    tracker = new BotStuckTracker();
                    _botTrackers[pid] = tracker;
                }

                // 3. Dynamic navigation target selection (prefer a nearby teleporter when the target node is missing)
                Vector2 navTargetPos = enemyPos;
                // The nearest teleporter is always computed, but it replaces the enemy as the
                // target only when the node is null and the teleporter is under 45 units away.
                List<Vector2> teleports = GetActiveTeleporterPositions();
                // With the node null, a teleporter 30 units off becomes the target; one 50 units
                // off leaves the bot heading for the enemy.
                if (teleports.Count > 0)
                {
                    Vector2 nearestTeleport = Vector2.zero;
                    float minTeleDist = float.MaxValue;
                    foreach (Vector2 tPos in teleports)
                    {
                        float tDist = Vector2.Distance(currentPos, tPos);
                        if (tDist < minTeleDist)
                        {
                            minTeleDist = tDist;
                            nearestTeleport = tPos;
                        }
                    }

                    // If target node is null and a teleporter is within range, route via teleporter
                    if (targetNodeIsNull && minTeleDist < 45.0f)
                    {
                        navTargetPos = nearestTeleport;
                    }
                }

                // 4. Basic X and Y directions
                Vector2 diff = navTargetPos - currentPos;
                // A 0.2 dead zone stops the bot from twitching when roughly level with its target:
                // diff.x 0.1 gives 0, -3 gives -1.
                float horizontalDir = Mathf.Abs(diff.x) < 0.2f ? 0.0f : Mathf.Sign(diff.x);

                // Smart Jump Check (ascending & obstacle clearing)
                bool shouldJump = false;

                // A. Jump if target is above
                if (diff.y > 0.8f)
                {
                    // Targets more than 0.8 above ask for a jump, e.g. a platform two units
                    // higher.
                    shouldJump = true;
                }

                // The casts need a nonzero direction; with horizontalDir 0 there is no forward to
                // probe, so wall and gap checks are skipped.
                if (horizontalDir != 0.0f)
                {
                    // B. Jump obstacles (waist-height cast at 1.35f range)
                    int mask = LayerMask.GetMask("Default", "IgnorePlayer");
                    // Casts 1.35 forward from 0.4 above the player's origin against the Default
                    // and IgnorePlayer layers; any hit is treated as a wall to clear.
                    RaycastHit2D hitWaist = Physics2D.Raycast(
                        currentPos + new Vector2(0, 0.4f),
                        new Vector2(horizontalDir, 0),
                        1.35f,
                        mask);

                    if (hitWaist.collider != null)
                    {
                        shouldJump = true;
                    }

                    // C. Jump gaps (forward point cast down)
                    RaycastHit2D hitFwdDown = Physics2D.Raycast(
                        currentPos + new Vector2(horizontalDir * 0.8f, 0),
                        Vector2.down,
                        1.8f,
                        mask);

                    // The cast starts 0.8 ahead and looks 1.8 down. No ground there counts as a
                    // gap only if the target is more than 1.2 away horizontally, so diff.x 5 jumps
                    // while diff.x 1.0 walks on.
                    if (hitFwdDown.collider == null && Mathf.Abs(diff.x) > 1.2f)
                    {
                        shouldJump = true;
                    }
                }

                // 5. Update structural tracker
                tracker.Update(currentPos, horizontalDir != 0.0f);

                // 6. Anti-stuck dynamic correction
                if (tracker.IsStuck)
                {
                    // Being stuck forces a jump whatever the raycasts found.
                    shouldJump = true;

                    // Reverse dir if stuck heavily for > 0.6s
                    if (tracker.StuckDuration > 0.6f)
                    {
                        // horizontalDir is recomputed from the target on each call, so the flip
                        // lasts only for this call: a bot pushing +1 that has been stuck 0.7 s
                        // sends -1 now and is re-evaluated next call.
                        horizontalDir = -horizontalDir;
                    }

                    // Jump physically
                    if (api.data.jump != null)
                    {
                        api.data.jump.Jump(false, 1.0f);
                    }
                }

                // 7. Apply physical inputs
                if (targetNodeIsNull)
                {
                    // Override channel for immediate input pass-through
                    api.Move(new Vector2(horizontalDir, diff.y < -3.5f ? -1.0f : 0.0f));
                }

                // 8. Set jump and ascend state (critical to allow upward navigation)
                if (shouldJump)
                {
                    // Set isJumping = true on AI to prevent it from aborting upward flight
                    if (movementInstance != null)
                    {
                        // The reflected field may be absent; the null-conditional then skips the
                        // write and only input and direct jumps are used.
                        _fieldAIMovement_isJumping?.SetValue(movementInstance, true);
                    }

                    // Inject continuous jump input
                    if (api.data.input != null)
                    {
                        // Both flags are set so checks for a held jump and for a just-pressed jump
                        // both see it.
                        api.data.input.jumpIsPressed = true;
                        api.data.input.jumpWasPressed = true;
                    }

                    // Immediate jump trigger if grounded or stuck
                    if (api.data.jump != null)
                    {
                        // Allow jumping if recently grounded or stuck
                        if (api.data.sinceGrounded < 0.15f || tracker.IsStuck)
                        {
                            // A 0.15 s window after leaving the ground still allows a jump:
                            // sinceGrounded 0.1 jumps, while 0.3 with no stuck state leaves only
                            // the input flags set.
                            api.data.jump.Jump(false, 1.0f);
                        }
                    }
                }
            }
            catch
            {
                // Hardened - no log spam
            }
        }

        #endregion

        #region Core Visual & Game State Fixes

        /// <summary>
        /// Void prefix, so the original still runs with the edited arguments: time 1.0 becomes
        /// 0.12, 0.01 becomes 0.05, and any delay is dropped.
        /// </summary>
        private static void PlayerSpotlight_FadeIn_Prefix(ref float time, ref float delay)
        {
            time = Mathf.Clamp(time, 0.05f, 0.12f);
            delay = 0f;
        }

        /// <summary>
        /// Same as the fade-in clamp but with a 0.18 ceiling, so a fade-out of 0.5 becomes 0.18.
        /// </summary>
        private static void PlayerSpotlight_FadeOut_Prefix(ref float time, ref float delay)
        {
            time = Mathf.Clamp(time, 0.05f, 0.18f);
            delay = 0f;
        }

        /// <summary>
        /// Clears per-round bot state so stuck durations and teleporter positions from the last map
        /// do not carry into the new round; the scan timestamp is reset together with the emptied
        /// cache.
        /// </summary>
        private static void RWFGameMode_DoRoundStart_Prefix()
        {
            try
            {
                _botTrackers.Clear();
                _cachedTeleports.Clear();
                _lastTeleportScanTicks = 0;
            }
            catch { }
        }

        /// <summary>
        /// Runs after the visualizer's own Start, so these shorter timings overwrite whatever Start
        /// set.
        /// </summary>
        private static void PointVisualizer_Start_Postfix(PointVisualizer __instance)
        {
            try
            {
                if (__instance != null)
                {
                    __instance.timeToMove = 0.1f;
                    __instance.timeToScale = 0.10f;
                    __instance.timeBetween = 0.05f;
                }
            }
            catch { }
        }

        private static void MapTransition_Start_Postfix(MapTransition __instance)
        {
        }

        #endregion

        #region CPCCrafter & Isolation Fixes

        /// <summary>
        /// Skips the patched method unless the projectile, the hit, its collider and a Player with
        /// data on that collider all exist; hits on non-player colliders never reach it.
        /// </summary>
        private static bool CPCCrafter_ProjHitPatch_Prefix(ProjectileHit __0, ref HitInfo hit)
        {
            // The patched Prefix is static, so its ProjectileHit comes as the first argument.
            if (__0 == null || hit == null || hit.collider == null)
            {
                return false;
            }

            Player p = hit.collider.GetComponent<Player>();
            if (p == null || p.data == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Replaces the hook before it is registered. A null hook becomes one that yields an empty
        /// coroutine, and any other hook is wrapped so both calling it and stepping its result are
        /// guarded.
        /// </summary>
        private static void GameModeManager_AddHook_Prefix(ref Func<IGameModeHandler, IEnumerator> action)
        {
            if (action == null)
            {
                action = (gm) => EmptyCoroutine();
                return;
            }

            // Copied to a local because a lambda cannot capture a ref parameter, and the wrapper
            // must call the hook as it was before reassignment.
            Func<IGameModeHandler, IEnumerator> originalAction = action;
            action = (gm) =>
            {
                IEnumerator result = null;
                try
                {
                    result = originalAction(gm);
                }
                catch (Exception ex)
                {
                    if (RoundsPatchworkPlusPlugin.Logger != null)
                    {
                        RoundsPatchworkPlusPlugin.Logger.LogWarning($"[ROUNDS Patchwork Plus] Handled exception in GameMode hook: {ex.Message}");
                    }
                }

                // A hook that threw or returned null gets an empty coroutine, so the caller always
                // receives something it can run.
                return result != null ? SafeHookCoroutine(result) : EmptyCoroutine();
            };
        }

        // An iterator hook throws while it is stepped, not when it is called, so each step is
        // guarded too; an error ends the hook.
        private static IEnumerator SafeHookCoroutine(IEnumerator hook)
        {
            while (true)
            {
                try
                {
                    if (!hook.MoveNext()) yield break;
                }
                catch (Exception ex)
                {
                    RoundsPatchworkPlusPlugin.Logger?.LogWarning($"[ROUNDS Patchwork Plus] Handled exception in GameMode hook: {ex.Message}");
                    yield break;
                }

                // C# forbids yield return inside a try that has a catch, so MoveNext is guarded
                // inside the try and the value is yielded outside it.
                yield return hook.Current;
            }
        }

        #endregion

        #region GauntletVisualEffect Start Prefix nullref prevention

        /// <summary>
        /// Lets Start run only when the card choice has a picker ID of 0 or above and that player
        /// has data and a card list. Any missing piece or exception skips Start.
        /// </summary>
        private static bool GauntletVisualEffect_Start_Prefix(Component __instance)
        {
            try
            {
                if (__instance == null || __instance.gameObject == null)
                {
                    return false;
                }

                if (CardChoice.instance == null || PlayerManager.instance == null)
                {
                    return false;
                }

                if (CardChoice.instance.pickrID < 0)
                {
                    return false;
                }

                // The method is looked up on every call; if it is not found, player stays null and
                // Start is skipped.
                MethodInfo miGetPlayer = AccessTools.Method(typeof(PlayerManager), "GetPlayerWithID");
                Player player = miGetPlayer?.Invoke(PlayerManager.instance, new object[] { CardChoice.instance.pickrID }) as Player;
                if (player == null || player.data == null || player.data.currentCards == null)
                {
                    return false;
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        #endregion

        #region RootCore deferred card menu category verification

        /// <summary>
        /// The menu toggle runs only when the static categories list contains "Root" with exact
        /// case. Unbound_CardManager_FirstTimeStart_Prefix always puts "Root" in that list, so
        /// after it runs this guard passes.
        /// </summary>
        private static bool RootCore_ToggleCardsMenuPatch_Prefix()
        {
            try
            {
                Type typeCardManager = AccessTools.TypeByName("UnboundLib.Utils.CardManager");
                List<string> categories = typeCardManager != null ? AccessTools.Field(typeCardManager, "categories")?.GetValue(null) as List<string> : null;
                if (categories == null || !categories.Contains("Root"))
                {
                    return false;
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        #endregion

        #region CPCCore Projectile Hit & RPC Prefixes

        /// <summary>
        /// A null hit throws on the collider access inside the try, and the catch turns that into a
        /// skip as well.
        /// </summary>
        private static bool CPCCore_ProjectileHitPatchHit_Prefix(ProjectileHit __0, ref HitInfo hit)
        {
            try
            {
                // No collider means there is nothing to apply the hit to, so the patched method is
                // skipped.
                if (hit.collider == null)
                {
                    return false;
                }

                // Safeguard against missing owner data
                if (__0 == null || __0.ownPlayer == null || __0.ownPlayer.data == null || __0.ownPlayer.data.stats == null)
                {
                    return false;
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        private static bool CPCCore_ProjectileHitPatchRPCA_DoHit_Prefix(int viewID, int colliderID)
        {
            try
            {
                // Skip if view is not found
                if (viewID != -1)
                {
                    // A view ID other than -1 must resolve to a live PhotonView; 1001 with no
                    // matching view skips the hit.
                    PhotonView pv = PhotonNetwork.GetPhotonView(viewID);
                    if (pv == null)
                    {
                        return false;
                    }
                }

                // Skip if a collider is referenced but no map is loaded
                if (colliderID != -1)
                {
                    if (MapManager.instance == null || MapManager.instance.currentMap == null || MapManager.instance.currentMap.Map == null)
                    {
                        return false;
                    }
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        #endregion

        #region Missing Reference Patch Hardeners

        /// <summary>
        /// ___gunAmmo is the instance's private field injected by Harmony; because it is by ref,
        /// assigning it here writes back into the component.
        /// </summary>
        private static bool DuringReloadTrigger_Update_Prefix(DuringReloadTrigger __instance, ref Gun ___gunAmmo)
        {
            try
            {
                if (__instance == null || __instance.gameObject == null)
                {
                    return false;
                }

                // Acquire target gun lazily if reference became null
                if (___gunAmmo == null)
                {
                    // The gun is re-acquired from the nearest WeaponHandler up the hierarchy. If
                    // none is found, Update is skipped this frame and retried next frame.
                    WeaponHandler weaponHandler = __instance.GetComponentInParent<WeaponHandler>();
                    if (weaponHandler != null && weaponHandler.gun != null)
                    {
                        ___gunAmmo = weaponHandler.gun;
                    }
                    else
                    {
                        return false;
                    }
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Watches time values during a battle and forces them back to 1 once they stay low too
        /// long. Unscaled time is used because scaled delta shrinks while time is slowed. The two
        /// timers are static, so all TimeHandler instances share them.
        /// </summary>
        private static void TimeHandler_Update_Postfix(TimeHandler __instance)
        {
            try
            {
                if (__instance == null)
                {
                    return;
                }

                // Force time restore if time is stuck below safe range during battle
                if (GameManager.instance != null && GameManager.instance.battleOngoing)
                {
                    if (__instance.timeStop < 0.2f)
                    {
                        // Example: timeStop held at 0.1 for more than 0.45 real seconds is set to
                        // 1 and the timer restarts; rising to 0.2 or above resets the timer first.
                        _hitStopStuckTimer += Time.unscaledDeltaTime;
                        if (_hitStopStuckTimer > 0.45f)
                        {
                            __instance.timeStop = 1.0f;
                            _hitStopStuckTimer = 0f;
                        }
                    }
                    else
                    {
                        _hitStopStuckTimer = 0f;
                    }

                    // The game-over value has its own threshold (0.5) and delay (0.6 s) but
                    // follows the same accumulate-then-restore pattern.
                    if (__instance.gameOverTime < 0.5f)
                    {
                        _gameOverStuckTimer += Time.unscaledDeltaTime;
                        if (_gameOverStuckTimer > 0.6f)
                        {
                            __instance.gameOverTime = 1.0f;
                            _gameOverStuckTimer = 0f;
                        }
                    }
                    else
                    {
                        _gameOverStuckTimer = 0f;
                    }
                }
                else
                {
                    _hitStopStuckTimer = 0f;
                    _gameOverStuckTimer = 0f;
                }
            }
            catch { }
        }

        /// <summary>
        /// OnDestroy runs only when both reflected fields exist and hold values; otherwise the
        /// original is skipped. Fields are looked up on the runtime type on each call.
        /// </summary>
        private static bool RoundsWithViewers_OnDestroy_Prefix(MonoBehaviour __instance)
        {
            try
            {
                if (__instance == null)
                {
                    return false;
                }

                Type t = __instance.GetType();
                FieldInfo fTwitchUser = AccessTools.Field(t, "TwitchUser");
                if (fTwitchUser == null || fTwitchUser.GetValue(__instance) == null)
                {
                    return false;
                }

                FieldInfo fBot = AccessTools.Field(t, "Bot");
                if (fBot == null || fBot.GetValue(__instance) == null)
                {
                    return false;
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        #endregion

        #region Deterministic Unbound CardManager & Bot Input Fixes

        /// <summary>
        /// Replaces the card manager's first-time start when its type can be found. It orders
        /// cards, normalizes categories, rebuilds category toggles, then runs start callbacks, and
        /// returns false so the original never runs. On an escaped exception it returns true so the
        /// original runs, with any changes already made still in place.
        /// </summary>
        private static bool Unbound_CardManager_FirstTimeStart_Prefix()
        {
            try
            {
                // Custom fallback exclusively for CardManager.FirstTimeStart
                Type cardManagerType = GetTypeSafe("UnboundLib.Utils.CardManager");
                // Without the type there is nothing to rebuild, so the original start runs
                // unchanged.
                if (cardManagerType == null)
                    return true;

                // 1. Sort cards for deterministic identity
                IDictionary dict = GetFieldSafe(cardManagerType, "cards")?.GetValue(null) as IDictionary;
                if (dict != null)
                {
                    List<string> sortedKeys = new List<string>();
                    foreach (var key in dict.Keys)
                    {
                        if (key is string s)
                            sortedKeys.Add(s);
                    }
                    // Ordinal order compares character codes, so a key "Zap" sorts before "apple".
                    sortedKeys.Sort(StringComparer.Ordinal);

                    // Entries are snapshotted before Clear because their values would otherwise be
                    // lost. The dictionary is then refilled in sorted key order.
                    List<DictionaryEntry> entries = new List<DictionaryEntry>();
                    foreach (string key in sortedKeys)
                    {
                        entries.Add(new DictionaryEntry(key, dict[key]));
                    }
                    dict.Clear();
                    foreach (var entry in entries)
                    {
                        dict[entry.Key] = entry.Value;
                    }
                }

                // 2. Deduplicate and cleanup categories safely
                FieldInfo categoriesField = GetFieldSafe(cardManagerType, "categories");
                List<string> categories = categoriesField?.GetValue(null) as List<string>;
                // A missing list is replaced and written back where the field allows it; later
                // steps always work on a non-null list.
                if (categories == null)
                {
                    categories = new List<string>();
                    try { categoriesField?.SetValue(null, categories); } catch { }
                }

                if (categories != null)
                {
                    // Matching ignores case and trims, with "Vanilla" and "Root" seeded first so
                    // they lead the list. Example: [" Root", "Guns", "guns ", ""] becomes
                    // [Vanilla, Root, Guns].
                    HashSet<string> catSet = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    List<string> normalizedCats = new List<string>();

                    catSet.Add("Vanilla");
                    normalizedCats.Add("Vanilla");
                    catSet.Add("Root");
                    normalizedCats.Add("Root");

                    foreach (string cat in categories)
                    {
                        if (!string.IsNullOrWhiteSpace(cat))
                        {
                            string trimmed = cat.Trim();
                            if (catSet.Add(trimmed))
                            {
                                normalizedCats.Add(trimmed);
                            }
                        }
                    }

                    // Each card's category is trimmed and written back, a blank one becomes
                    // "Vanilla", and categories not yet seen are appended after those already in
                    // the list.
                    if (dict != null)
                    {
                        foreach (var key in dict.Keys)
                        {
                            var cardInfo = dict[key];
                            if (cardInfo != null)
                            {
                                FieldInfo catFieldInfo = GetFieldSafe(cardInfo.GetType(), "category");
                                string c = catFieldInfo?.GetValue(cardInfo) as string;
                                if (string.IsNullOrWhiteSpace(c))
                                {
                                    c = "Vanilla";
                                    try { catFieldInfo?.SetValue(cardInfo, "Vanilla"); } catch { }
                                }
                                else
                                {
                                    c = c.Trim();
                                    try { catFieldInfo?.SetValue(cardInfo, c); } catch { }
                                }

                                if (catSet.Add(c))
                                {
                                    normalizedCats.Add(c);
                                }
                            }
                        }
                    }

                    // Refilled in place so anything holding this list object sees the normalized
                    // contents.
                    categories.Clear();
                    categories.AddRange(normalizedCats);

                    FieldInfo catBoolsField = GetFieldSafe(cardManagerType, "categoryBools");
                    IDictionary catBools = catBoolsField?.GetValue(null) as IDictionary;
                    if (catBools == null)
                    {
                        // If the field exists but is empty, a new instance of its declared type is
                        // created. Without the field, a plain dictionary is used locally and
                        // nothing is written back.
                        Type catBoolsType = catBoolsField?.FieldType ?? typeof(Dictionary<string, object>);
                        try
                        {
                            catBools = Activator.CreateInstance(catBoolsType) as IDictionary;
                            catBoolsField?.SetValue(null, catBools);
                        }
                        catch { }
                    }

                    if (catBools != null)
                    {
                        // Toggles are rebuilt from scratch so they match the normalized category
                        // list exactly.
                        catBools.Clear();
                        Type unboundType = GetTypeSafe("UnboundLib.Unbound");
                        // BindConfig is a non-public generic static method, closed over bool here;
                        // if it is not found, bindConfigBool is null and no toggles are added.
                        MethodInfo bindConfigMethod = unboundType?.GetMethod("BindConfig", BindingFlags.NonPublic | BindingFlags.Static);
                        MethodInfo bindConfigBool = bindConfigMethod?.MakeGenericMethod(typeof(bool));

                        foreach (string cat in normalizedCats)
                        {
                            try
                            {
                                if (!catBools.Contains(cat))
                                {
                                    // Each category is bound under a fixed section with a default
                                    // of true. A null binding leaves that category without an
                                    // entry, and a throwing one is skipped without stopping the
                                    // loop.
                                    object binding = bindConfigBool?.Invoke(null, new object[] { "Card categories", cat, true, null });
                                    if (binding != null)
                                    {
                                        catBools[cat] = binding;
                                    }
                                }
                            }
                            catch { }
                        }
                    }
                }

                // 3. Invoke FirstStartCallbacks safely without parameter mismatch
                FieldInfo callbacksField = GetFieldSafe(cardManagerType, "FirstStartCallbacks");
                // Callbacks are invoked through their reflected Invoke with the allCards value as
                // the only argument. If that value is null, no callback runs.
                PropertyInfo allCardsProp = GetPropSafe(cardManagerType, "allCards");

                object allCardsValue = null;
                try { allCardsValue = allCardsProp?.GetValue(null, null); } catch { }

                IEnumerable callbacks = callbacksField?.GetValue(null) as IEnumerable;
                // Each callback runs on its own; one that throws is logged and the remaining
                // callbacks still run.
                if (callbacks != null && allCardsValue != null)
                {
                    foreach (object cb in callbacks)
                    {
                        if (cb != null)
                        {
                            try
                            {
                                MethodInfo invokeMethod = cb.GetType().GetMethod("Invoke");
                                invokeMethod?.Invoke(cb, new object[] { allCardsValue });
                            }
                            catch (Exception cbEx)
                            {
                                if (RoundsPatchworkPlusPlugin.Logger != null)
                                {
                                    RoundsPatchworkPlusPlugin.Logger.LogWarning($"[ROUNDS Patchwork Plus] FirstStartCallback error suppressed: {cbEx.Message}");
                                }
                            }
                        }
                    }
                }

                if (RoundsPatchworkPlusPlugin.Logger != null)
                {
                    RoundsPatchworkPlusPlugin.Logger.LogInfo("[ROUNDS Patchwork Plus] CardManager.FirstTimeStart safely executed (duplicate categories deduplicated, 0 crashes).");
                }

                // False tells Harmony to skip the original start, which this prefix has replaced.
                return false;
            }
            catch (Exception ex)
            {
                if (RoundsPatchworkPlusPlugin.Logger != null)
                {
                    RoundsPatchworkPlusPlugin.Logger.LogWarning($"[ROUNDS Patchwork Plus] Unbound_CardManager_FirstTimeStart_Prefix fallback: {ex}");
                }
                // True falls back to the original start.
                return true;
            }
        }

        /// <summary>
        /// Detaches a character from physical input after it is switched to AI: a null device on
        /// its action set and a null input type. A missing action set is created first so the
        /// device can be assigned.
        /// </summary>
        [HarmonyPatch(typeof(CharacterData), "SetAI")]
        [HarmonyPostfix]
        public static void CharacterData_SetAI_Postfix(CharacterData __instance)
        {
            try
            {
                if (__instance == null) return;

                if (__instance.playerActions == null)
                {
                    __instance.playerActions = new PlayerActions();
                }

                // InputDevice.Null is an inert device, so the action set reads no controller or
                // keyboard state.
                __instance.playerActions.Device = InputDevice.Null;

                if (__instance.input != null)
                {
                    __instance.input.inputType = GeneralInput.InputType.Null;
                }
            }
            catch { }
        }

        /// <summary>
        /// Takes over character-selection updates for bots and leaves humans to the original. The
        /// priority and the before-ordering put it ahead of other prefixes, including the named
        /// one. For bots it returns false so the original Update never runs; an exception returns
        /// true so it does.
        /// </summary>
        [HarmonyPatch(typeof(CharacterSelectionInstance), "Update")]
        [HarmonyPrefix]
        [HarmonyPriority(Priority.First)]
        [HarmonyBefore("io.modauthor.rounds.rwf")]
        public static bool CharacterSelectionInstance_Update_Prefix(CharacterSelectionInstance __instance, ref float ___counter)
        {
            try
            {
                if (__instance == null || __instance.currentPlayer == null || __instance.currentPlayer.data == null)
                    return true;

                CharacterData data = __instance.currentPlayer.data;
                // Also counts as a bot any player whose input is controlled elsewhere, even if
                // IsBotPlayer says no.
                bool isBot = IsBotPlayer(__instance.currentPlayer) || (data.input != null && data.input.controlledElseWhere);

                if (!isBot)
                    return true;

                if (data.playerActions == null)
                {
                    data.playerActions = new PlayerActions();
                }
                data.playerActions.Device = InputDevice.Null;

                if (data.input != null)
                {
                    data.input.inputType = GeneralInput.InputType.Null;
                }

                // Key state is read globally, so pressing R or B readies every bot instance that
                // updates this frame.
                if (Input.GetKeyDown(KeyCode.R) || Input.GetKeyDown(KeyCode.B))
                {
                    __instance.ReadyUp();
                    return false;
                }

                ___counter += Time.deltaTime;
                // ___counter is the instance's private field written back through the ref; at 60
                // fps about 31 frames pass before it exceeds 0.5 and the bot readies itself.
                if (___counter > 0.5f && !__instance.isReady)
                {
                    __instance.ReadyUp();
                    return false;
                }

                HoverEvent[] faces = __instance.transform.GetComponentsInChildren<HoverEvent>(true);
                if (faces != null && faces.Length > 0)
                {
                    // Clamps the selection into range, so 7 with four faces shows face 3 and -1
                    // shows face 0; only that face stays active.
                    int currentFace = Mathf.Clamp(__instance.currentlySelectedFace, 0, faces.Length - 1);
                    for (int i = 0; i < faces.Length; i++)
                    {
                        if (faces[i] != null && faces[i].gameObject != null)
                        {
                            faces[i].gameObject.SetActive(i == currentFace);
                        }
                    }
                }

                // False skips the original Update, so its own selection input is never read for
                // bots.
                return false;
            }
            catch
            {
                return true;
            }
        }

        /// <summary>
        /// When a human readies, every other selection instance whose player is a bot and not yet
        /// ready is readied too.
        /// </summary>
        [HarmonyPatch(typeof(CharacterSelectionInstance), nameof(CharacterSelectionInstance.ReadyUp))]
        [HarmonyPostfix]
        public static void CharacterSelectionInstance_ReadyUp_Postfix(CharacterSelectionInstance __instance)
        {
            try
            {
                if (__instance == null || __instance.currentPlayer == null || __instance.currentPlayer.data == null)
                    return;

                bool isBot = IsBotPlayer(__instance.currentPlayer);
                // The nested ReadyUp calls run this postfix again, but for bots isBot is true, so
                // no further chain starts.
                if (!isBot && __instance.isReady)
                {
                    CharacterSelectionInstance[] allInstances = UnityEngine.Object.FindObjectsOfType<CharacterSelectionInstance>();
                    if (allInstances != null)
                    {
                        for (int i = 0; i < allInstances.Length; i++)
                        {
                            CharacterSelectionInstance csi = allInstances[i];
                            if (csi != null && csi != __instance && csi.currentPlayer != null && csi.currentPlayer.data != null && IsBotPlayer(csi.currentPlayer))
                            {
                                if (!csi.isReady)
                                {
                                    csi.ReadyUp();
                                }
                            }
                        }
                    }
                }
            }
            catch { }
        }

        #endregion

        #region Optional Content Isolation & BossUniverse fixes

        /// <summary>
        /// Every path returns false, so the original Start never runs. For a map object not yet
        /// spawned over the network, a spawn listener is registered through a reflected method that
        /// sends the recorded scale and any hinge or chain setup by RPC to all clients.
        /// </summary>
        private static bool BossSlothPhysicsObject_Start_Prefix(MonoBehaviour __instance)
        {
            if (__instance == null || __instance.gameObject == null)
            {
                return false;
            }

            try
            {
                PhotonMapObject photonObj = __instance.GetComponent<PhotonMapObject>();
                if (photonObj != null)
                {
                    FieldInfo fPhotonSpawned = typeof(PhotonMapObject).GetField("photonSpawned", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
                    // Objects whose private spawned flag is already set are left alone, so setup
                    // is not queued a second time.
                    if (fPhotonSpawned != null && (bool)fPhotonSpawned.GetValue(photonObj))
                    {
                        return false;
                    }

                    Vector3 lossyScale = __instance.transform.lossyScale;
                    bool isHinge = __instance.gameObject.name.Contains("Box(hinge");
                    bool isChain = __instance.gameObject.name.Contains("Chain2");

                    // Scale and name checks are captured now, while this object still exists, so
                    // the listener does not need it later.
                    Action<GameObject> onSpawnAction = (obj) =>
                    {
                        if (obj == null) return;
                        PhotonView pv = obj.GetComponent<PhotonView>();
                        if (pv == null) return;
                        pv.RPC("RPCA_DoScaling", RpcTarget.All, lossyScale);
                        if (isHinge)
                        {
                            // Names of eight characters or fewer count as not right-facing, so the
                            // index lookup cannot go out of range.
                            bool isRight = obj.name.Length > 8 && obj.name[8] == 'R';
                            pv.RPC("RPCA_SetupHinge", RpcTarget.All, isRight);
                        }
                        if (isChain)
                        {
                            pv.RPC("RPCA_SetupChain", RpcTarget.All, 2);
                        }
                    };

                    // Without that type or method nothing is registered, and Start is still
                    // skipped.
                    Type typeMapsExt = AccessTools.TypeByName("MapsExt.MapsExtended");
                    if (typeMapsExt != null)
                    {
                        MethodInfo miAdd = typeMapsExt.GetMethod("AddPhotonInstantiateListener", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                        if (miAdd != null)
                        {
                            miAdd.Invoke(null, new object[] { photonObj, onSpawnAction });
                            return false;
                        }
                    }
                }
            }
            catch { }

            return false;
        }

        /// <summary>
        /// Lets the GUI build run only with a menu object.
        /// </summary>
        private static bool DeckCustomization_NewGUI_Prefix(GameObject menu)
        {
            if (menu == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// A Harmony finalizer that returns null discards any exception the method threw, so
        /// callers continue as if it succeeded.
        /// </summary>
        private static Exception DeckCustomization_NewGUI_Finalizer(Exception __exception)
        {
            return null;
        }

        /// <summary>
        /// Same discard for exceptions thrown during Awake.
        /// </summary>
        private static Exception ASK_Main_Awake_Finalizer(Exception __exception)
        {
            return null;
        }

        /// <summary>
        /// Before Start runs, looks up a rarity by a fixed name and stores it in the static field.
        /// If either type, the method or the field is missing, or the lookup returns null, the
        /// field keeps its old value.
        /// </summary>
        private static void ASK_Main_Start_Prefix()
        {
            try
            {
                Type typeASKMain = AccessTools.TypeByName("ASK.Main");
                Type typeRarityUtils = AccessTools.TypeByName("RarityLib.Utils.RarityUtils");
                if (typeASKMain != null && typeRarityUtils != null)
                {
                    MethodInfo miGetRarity = typeRarityUtils.GetMethod("GetRarity", BindingFlags.Public | BindingFlags.Static, null, new Type[] { typeof(string) }, null);
                    FieldInfo fCodRarity = typeASKMain.GetField("CodRarity", BindingFlags.Public | BindingFlags.Static);
                    if (miGetRarity != null && fCodRarity != null)
                    {
                        object codRarity = miGetRarity.Invoke(null, new object[] { "Call of Duty" });
                        if (codRarity != null)
                        {
                            fCodRarity.SetValue(null, codRarity);
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Skips adding a held player when the projectile is gone, inactive in the hierarchy or has
        /// no health handler.
        /// </summary>
        private static bool ProjectileHit_AddPlayerToHeld_Prefix(ProjectileHit __instance, HealthHandler health)
        {
            if (__instance == null || __instance.gameObject == null)
            {
                return false;
            }

            if (!__instance.gameObject.activeInHierarchy)
            {
                return false;
            }

            if (health == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Decides the draw condition itself and returns false so the original never runs, except
        /// when an exception lets the original decide. A null card, a card in neither curse
        /// category, or a null player is allowed. A player listed in canDrawCurses gets the stored
        /// value, and anyone else is refused.
        /// </summary>
        private static bool CurseManager_CanDrawCursesCondition_Prefix(MonoBehaviour __instance, Player player, CardInfo card, ref bool __result)
        {
            if (card == null)
            {
                __result = true;
                return false;
            }

            try
            {
                // Reflected members are cached in statics on first use, taken from the first
                // instance's type. The cache is keyed on canDrawCurses, so if that field is never
                // found the lookup repeats on every call.
                if (_fieldWwmCanDrawCurses == null && __instance != null)
                {
                    Type curseManagerType = __instance.GetType();
                    PropertyInfo pCurseCat = curseManagerType.GetProperty("curseCategory", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                    // When the property does not yield a field, the auto-property backing-field
                    // name is tried.
                    _fieldWwmCurseCategory = pCurseCat?.GetGetMethod(true)?.ReturnParameter?.Member as FieldInfo ?? curseManagerType.GetField("<curseCategory>k__BackingField", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

                    PropertyInfo pCountAs = curseManagerType.GetProperty("countAsCurseCategory", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                    _fieldWwmCountAsCurseCategory = pCountAs?.GetGetMethod(true)?.ReturnParameter?.Member as FieldInfo ?? curseManagerType.GetField("<countAsCurseCategory>k__BackingField", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

                    _fieldWwmCanDrawCurses = curseManagerType.GetField("canDrawCurses", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                }

                Type moddingUtilsCardsType = AccessTools.TypeByName("ModdingUtils.Utils.Cards");
                if (moddingUtilsCardsType != null)
                {
                    object moddingUtilsCards = moddingUtilsCardsType.GetProperty("instance", BindingFlags.Static | BindingFlags.Public)?.GetValue(null);
                    MethodInfo miCardHasCategory = moddingUtilsCardsType.GetMethod("CardHasCategory", BindingFlags.Instance | BindingFlags.Public);
                    if (moddingUtilsCards != null && miCardHasCategory != null)
                    {
                        object curseCategory = _fieldWwmCurseCategory?.GetValue(__instance);
                        object countAsCategory = _fieldWwmCountAsCurseCategory?.GetValue(__instance);

                        bool cardHasCurseCat = curseCategory != null && (bool)miCardHasCategory.Invoke(moddingUtilsCards, new object[] { card, curseCategory });
                        bool cardHasCountAsCat = countAsCategory != null && (bool)miCardHasCategory.Invoke(moddingUtilsCards, new object[] { card, countAsCategory });

                        // A card in neither category is not a curse for this check and is always
                        // allowed, whoever the player is.
                        if (!cardHasCurseCat && !cardHasCountAsCat)
                        {
                            __result = true;
                            return false;
                        }
                    }
                }

                // If the helper type is missing, the category test is skipped and the decision
                // rests on the player checks below.
                if (player == null)
                {
                    __result = true;
                    return false;
                }

                // Example: a curse card and a player mapped to false returns false; a player
                // absent from the dictionary reaches the final refusal.
                if (_fieldWwmCanDrawCurses != null && __instance != null)
                {
                    Dictionary<Player, bool> canDrawDict = _fieldWwmCanDrawCurses.GetValue(__instance) as Dictionary<Player, bool>;
                    if (canDrawDict != null && canDrawDict.TryGetValue(player, out bool canDraw))
                    {
                        __result = canDraw;
                        return false;
                    }
                }
            }
            catch
            {
                return true;
            }

            // Falls through here when canDrawCurses could not be read or has no entry for this
            // player.
            __result = false;
            return false;
        }

        #endregion
    }
}
