/*
 * Harmony-style patch methods with prefixes, postfixes and a finalizer, covering an EveryonePicks
 * simultaneous pick phase, bot card selection, card-menu category cleanup, menu-card visual
 * guards, null guards for third-party components, portal scanning and a bot pathfinding postfix.
 * IsBotPlayer is the shared test behind the pick hooks. The SeedPickers postfix clears the
 * intercept log and starts one pick coroutine per bot, the IsLocalPlayer prefix keeps bots out of
 * the local pick flow, and the ApplyRow prefix hands a bot's chosen card to AssignCardDirectly.
 * Static caches hold reflection members, logged bot IDs, menu-card sets and portal positions
 * across calls. Most steps wrap their reflection in try blocks, so a lookup that fails or throws
 * falls through to the next approach or to the original method.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using HarmonyLib;
using Photon.Pun;

namespace RoundsPatchworkPlus.Patches
{
    public static partial class ModSafetyFixesPatch
    {

        /// <summary>
        /// Runs up to seven checks in order, and the first positive one returns true. Each check
        /// has its own try, so an exception in one only moves on to the next. Step 4 returns false
        /// for player ID 0 or the first listed player before steps 5 to 7 run, but steps 1 to 3 can
        /// still mark that player as a bot.
        /// </summary>
        public static bool IsBotPlayer(Player p)
        {
            if (p == null || p.data == null) return false;
            try
            {
                // Reflection members used by steps 1, 2 and 6 are resolved through
                // InitBotReflection only while this flag is unset, rather than looked up on every
                // call.
                if (!_botReflectionInitialized)
                {
                    InitBotReflection();
                }

                // 1. Check CharacterData.GetAdditionalData().isBot via cached reflection
                try
                {
                    if (_charExtGetAddDataMethod != null && _charExtIsBotProp != null)
                    {
                        // The additional-data getter is a static method, so it is invoked with a
                        // null target and the CharacterData passed as its only argument. If the
                        // property is not a bool, the cast throws and the outer catch skips to
                        // step 2.
                        object additionalData = _charExtGetAddDataMethod.Invoke(null, new object[] { p.data });
                        if (additionalData != null && (bool)_charExtIsBotProp.GetValue(additionalData, null))
                        {
                            return true;
                        }
                    }
                }
                catch { }

                // 2. Safe native property-based check against active BotsManager registry
                try
                {
                    if (_botsManagerType != null && _botsManagerInstanceProp != null)
                    {
                        object bm = _botsManagerInstanceProp.GetValue(null, null);
                        if (bm != null)
                        {
                            // The bot registry is read both as a Player[] field and as an
                            // IEnumerable<Player> property, and a match in either one counts as a
                            // bot.
                            Player[] botArr = _botsManagerBotListField?.GetValue(bm) as Player[];
                            if (botArr != null)
                            {
                                for (int i = 0; i < botArr.Length; i++)
                                {
                                    if (botArr[i] == p) return true;
                                }
                            }

                            IEnumerable<Player> botList = _botsManagerBotListProp?.GetValue(bm, null) as IEnumerable<Player>;
                            if (botList != null)
                            {
                                foreach (Player bp in botList)
                                {
                                    if (bp == p) return true;
                                }
                            }
                        }
                    }
                }
                catch { }

                // 3. Check native RoundsWithBots input hook override flag
                try
                {
                    // A player whose input is flagged as controlled elsewhere counts as a bot even
                    // when the registry and additional data say nothing.
                    if (p.data.input != null && p.data.input.controlledElseWhere)
                    {
                        return true;
                    }
                }
                catch { }

                // 4. Exclude the local active human player
                try
                {
                    // Player ID 0, or whoever sits at index 0 of PlayerManager.players, is treated
                    // as the local human. This early false keeps the looser name-based checks
                    // below from matching that player.
                    if (p.playerID == 0 || (PlayerManager.instance != null && PlayerManager.instance.players != null && PlayerManager.instance.players.Count > 0 && PlayerManager.instance.players[0] == p))
                    {
                        return false;
                    }
                }
                catch { }

                // 5. Check BotController components dynamically (MonoBehaviour check)
                try
                {
                    // The true argument includes inactive children. Types are matched by simple
                    // name only, so no reference to the AI assemblies is needed.
                    MonoBehaviour[] behaviours = p.GetComponentsInChildren<MonoBehaviour>(true);
                    if (behaviours != null)
                    {
                        foreach (var b in behaviours)
                        {
                            if (b == null) continue;
                            string name = b.GetType().Name;

                            if (name == "PlayerAIBase" || name == "AdvancedBotAI" || name == "PlayerAIZorro" || 
                                name == "PlayerAIDavid" || name == "PlayerAIPhilip" || name == "PlayerAIWilhelm" || name == "PlayerAIPetter")
                            {
                                return true;
                            }
                        }
                    }
                }
                catch { }

                // 6. Safely resolve CharacterData.GetAdditionalData().IsMinion dynamically
                try
                {
                    if (_moddingCharExtGetAddDataMethod != null && _moddingCharExtIsMinionMember != null)
                    {
                        object moddingAdditionalData = _moddingCharExtGetAddDataMethod.Invoke(null, new object[] { p.data });
                        if (moddingAdditionalData != null)
                        {
                            // The minion flag may be cached as either a property or a field, so
                            // both member kinds are handled.
                            if (_moddingCharExtIsMinionMember is PropertyInfo pi)
                            {
                                if ((bool)pi.GetValue(moddingAdditionalData, null)) return true;
                            }
                            else if (_moddingCharExtIsMinionMember is FieldInfo fi)
                            {
                                if ((bool)fi.GetValue(moddingAdditionalData)) return true;
                            }
                        }
                    }
                }
                catch { }

                // 7. Check for [BOT] badge on PlayerName TextMeshPro labels
                try
                {
                    PlayerName pn = p.GetComponentInChildren<PlayerName>();
                    if (pn != null)
                    {
                        Component[] comps = pn.GetComponents<Component>();
                        foreach (Component comp in comps)
                        {
                            // Any component whose type name contains "TextMeshPro" is read through
                            // a reflected "text" property, and a "[BOT]" tag anywhere in that
                            // text, in any letter case, marks a bot.
                            if (comp == null || comp.GetType().Name.IndexOf("TextMeshPro", StringComparison.OrdinalIgnoreCase) < 0) continue;
                            PropertyInfo textProp = AccessTools.Property(comp.GetType(), "text");
                            string txt = textProp?.GetValue(comp, null) as string;
                            if (txt != null && txt.IndexOf("[BOT]", StringComparison.OrdinalIgnoreCase) >= 0) return true;
                        }
                    }
                }
                catch { }
            }
            catch { }

            return false;
        }

        /// <summary>
        /// When the player is a bot, this forces __result to false and skips the original
        /// IsLocalPlayer. _loggedBotIntercepts.Add returns true only the first time for a given
        /// playerID, so each bot is logged once until the SeedPickers postfix clears the set.
        /// Exceptions fall through to running the original.
        /// </summary>
        public static bool EveryonePicks_IsLocalPlayer_Prefix(Player p, ref bool __result)
        {
            try
            {
                if (p != null && IsBotPlayer(p))
                {
                    __result = false;
                    if (_loggedBotIntercepts.Add(p.playerID))
                    {
                        RoundsPatchworkPlusPlugin.Logger?.LogInfo($"[ROUNDS Patchwork Plus] IsLocalPlayer for bot {p.playerID} intercepted -> returned false (bypassing local interactive queue).");
                    }
                    return false; // Skip original, return false immediately!
                }
            }
            catch { }
            return true; // Run original for human players
        }

        /// <summary>
        /// The intercept log is cleared before the empty-order check, so every call resets logging
        /// even when no pickers were seeded. Each bot in the order gets its own
        /// BotSimultaneousPickRoutine coroutine hosted on the plugin instance, and none start if
        /// that instance is null.
        /// </summary>
        public static void EveryonePicks_SeedPickers_Postfix(List<Player> order)
        {
            try
            {
                // Clear caching set so bots are properly intercepted each round
                _loggedBotIntercepts.Clear();

                if (order == null || order.Count == 0) return;

                bool isOffline = PhotonNetwork.OfflineMode;
                // Only a client that is in an online room but is not master client stops here.
                // Offline play, the master client, and a client outside any room all go on to
                // start bot coroutines.
                if (!isOffline && PhotonNetwork.InRoom && !PhotonNetwork.IsMasterClient) return;

                foreach (Player p in order)
                {
                    if (p != null && IsBotPlayer(p))
                    {
                        if (RoundsPatchworkPlusPlugin.Instance != null)
                        {
                            RoundsPatchworkPlusPlugin.Instance.StartCoroutine(BotSimultaneousPickRoutine(p));
                        }
                    }
                }
            }
            catch (Exception ex) { RoundsPatchworkPlusPlugin.Logger?.LogWarning("[ROUNDS Patchwork Plus] SeedPickers bot coroutine error: " + ex.Message); }
        }

        // Custom random synchronous picker
        public static CardInfo ChooseCardForBot(Player bot, List<CardInfo> pool)
        {
            // Returns null for an empty pool. The catch below draws from the unfiltered pool, so
            // it may return a null entry if the pool holds one.
            if (pool == null || pool.Count == 0) return null;
            
            // Randomize seed
            System.Random rng = new System.Random(Guid.NewGuid().GetHashCode() ^ (bot != null ? bot.playerID : 0));
            
            try
            {
                // 1. Filter pool by exclusions (e.g. NotForBots)
                List<CardInfo> filteredPool = new List<CardInfo>();
                // Cards with a blacklisted category whose name contains "NotForBots", in any case,
                // are dropped along with null entries. For example, 12 cards with 3 tagged leave
                // 9.
                for (int i = 0; i < pool.Count; i++)
                {
                    CardInfo c = pool[i];
                    if (c == null) continue;
                    bool excluded = false;
                    if (c.blacklistedCategories != null)
                    {
                        for (int j = 0; j < c.blacklistedCategories.Length; j++)
                        {
                            var cat = c.blacklistedCategories[j];
                            if (cat != null && cat.name != null && cat.name.IndexOf("NotForBots", StringComparison.OrdinalIgnoreCase) >= 0)
                            {
                                excluded = true;
                                break;
                            }
                        }
                    }
                    if (!excluded) filteredPool.Add(c);
                }
                // If every card was excluded, the full original pool is used again so a card is
                // still chosen.
                if (filteredPool.Count == 0) filteredPool = pool;

                // 2. Build top 5 random candidates from pool
                int count = Math.Min(5, filteredPool.Count);
                // Ordering by random keys shuffles the pool, and the first five are kept. Using
                // the 9-card example, that gives 5 candidates, while a 3-card pool gives 3.
                List<CardInfo> candidates = filteredPool.OrderBy(_ => rng.Next()).Take(count).ToList();

                // 3. Integrate RoundsWithBots native simulation AI selector!
                Type brPickerType = AccessTools.TypeByName("RoundsWithBots.Handlers.BotCardPickerHandler");
                if (brPickerType != null && bot != null)
                {
                    object brInstance = AccessTools.Property(brPickerType, "Instance")?.GetValue(null, null);
                    if (brInstance != null)
                    {
                        object pickerAI = AccessTools.Field(brPickerType, "PickerAI")?.GetValue(brInstance);
                        if (pickerAI != null)
                        {
                            object cardPickerAI = AccessTools.Field(pickerAI.GetType(), "cardPickerAI")?.GetValue(pickerAI);
                            if (cardPickerAI != null)
                            {
                                // The lookup needs a public PickCard method with exactly one
                                // List<CardInfo> parameter, and any other signature leaves the
                                // random fallback in charge.
                                MethodInfo aiPickMethod = cardPickerAI.GetType().GetMethod("PickCard", new Type[] { typeof(List<CardInfo>) });
                                if (aiPickMethod != null)
                                {
                                    // CardChoice.pickrID is set to the bot's ID for the duration
                                    // of the AI call. The finally block puts the previous value
                                    // back even when the call returns a card early or throws.
                                    int originalPickrID = -1;
                                    bool pickrIDWasSet = false;
                                    try
                                    {
                                        if (CardChoice.instance != null)
                                        {
                                            originalPickrID = CardChoice.instance.pickrID;
                                            CardChoice.instance.pickrID = bot.playerID;
                                            pickrIDWasSet = true;
                                        }

                                        // The AI sees only the shuffled candidates, never the
                                        // whole pool. If it returns several cards, one of them is
                                        // picked at random.
                                        List<CardInfo> brResult = aiPickMethod.Invoke(cardPickerAI, new object[] { candidates }) as List<CardInfo>;
                                        if (brResult != null && brResult.Count > 0)
                                        {
                                            return brResult[rng.Next(0, brResult.Count)];
                                        }
                                    }
                                    catch (Exception aiEx)
                                    {
                                        RoundsPatchworkPlusPlugin.Logger?.LogWarning("[ROUNDS Patchwork Plus] Bot AI PickCard evaluation error: " + aiEx.Message);
                                    }
                                    finally
                                    {
                                        if (pickrIDWasSet && CardChoice.instance != null)
                                        {
                                            CardChoice.instance.pickrID = originalPickrID;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // 4. Fallback to random card from the 5 candidates
                if (candidates != null && candidates.Count > 0)
                {
                    // Used when the AI handler is not loaded or returns nothing.
                    return candidates[rng.Next(0, candidates.Count)];
                }
                return filteredPool[rng.Next(0, filteredPool.Count)];
            }
            catch (Exception ex)
            {
                RoundsPatchworkPlusPlugin.Logger?.LogWarning("[ROUNDS Patchwork Plus] ChooseCardForBot fallback error: " + ex.Message);
                return pool[rng.Next(0, pool.Count)];
            }
        }

        /// <summary>
        /// Expects rows shaped "playerID|turnIndex|x|cardName" and splits into at most four parts,
        /// so the card name may itself contain '|'. For example, "2|1|x|Big Bullet" gives player 2,
        /// turn 1 and card "Big Bullet". Rows that don't match this shape are ignored.
        /// </summary>
        public static void EveryonePicks_ApplyRow_Prefix(string row)
        {
            try
            {
                if (string.IsNullOrEmpty(row)) return;
                string[] parts = row.Split(new[] { '|' }, 4);
                if (parts.Length != 4) return;

                int playerID = -1;
                int turnIndex = -1;
                if (!int.TryParse(parts[0], out playerID) || !int.TryParse(parts[1], out turnIndex)) return;

                string cardName = parts[3];
                if (string.IsNullOrEmpty(cardName)) return;

                // Find player by ID
                Player player = null;
                if (PlayerManager.instance != null && PlayerManager.instance.players != null)
                {
                    for (int i = 0; i < PlayerManager.instance.players.Count; i++)
                    {
                        Player p = PlayerManager.instance.players[i];
                        if (p != null && p.playerID == playerID)
                        {
                            player = p;
                            break;
                        }
                    }
                }

                // Only bots are handled. Online, the card is assigned here only when the
                // "playerID|turnIndex" key, such as "2|1", appears in
                // EveryonePicks.State.locallyProduced. Offline, every bot row is assigned.
                if (player != null && IsBotPlayer(player))
                {
                    // Check if it's a pick that needs direct assignment (not produced locally)
                    HashSet<string> locallyProduced = AccessTools.Field(AccessTools.TypeByName("EveryonePicks.State"), "locallyProduced")?.GetValue(null) as HashSet<string>;
                    if (PhotonNetwork.OfflineMode || (locallyProduced != null && locallyProduced.Contains(playerID + "|" + turnIndex)))
                    {
                        AssignCardDirectly(player, cardName);
                    }
                }
            }
            catch (Exception ex) { RoundsPatchworkPlusPlugin.Logger?.LogWarning("[ROUNDS Patchwork Plus] ApplyRow bot card assignment error: " + ex.Message); }
        }

        /// <summary>
        /// Tries ModdingUtils' static RPCA_AssignCard, which needs this exact seven-parameter
        /// signature, and returns once it is invoked. If the type or method is not found, or the
        /// invoke throws, it instead applies the card's stats to the player's team and adds the
        /// card to the card bar.
        /// </summary>
        public static void AssignCardDirectly(Player player, string cardName)
        {
            if (player == null || string.IsNullOrEmpty(cardName)) return;

            try
            {
                // Standard ModdingUtils RPCA
                Type utilsCardsType = AccessTools.TypeByName("ModdingUtils.Utils.Cards");
                if (utilsCardsType != null)
                {
                    MethodInfo assignMethod = AccessTools.Method(utilsCardsType, "RPCA_AssignCard", new Type[] { typeof(string), typeof(int), typeof(bool), typeof(string), typeof(float), typeof(float), typeof(bool) });
                    if (assignMethod != null)
                    {
                        assignMethod.Invoke(null, new object[] { cardName, player.playerID, false, "", 0f, 0f, true });
                        return;
                    }
                }
            }
            catch { }

            try
            {
                // Direct ApplyCardStats fallback
                CardInfo cardInfo = FindCardInfo(cardName);
                if (cardInfo != null)
                {
                    ApplyCardStats stats = cardInfo.GetComponentInChildren<ApplyCardStats>();
                    if (stats != null)
                    {
                        stats.Pick(player.teamID, true, PickerType.Team);
                    }
                    
                    if (CardBarHandler.instance != null)
                    {
                        // The card bar is given the card's sourceCard when one is set, and
                        // otherwise the card itself.
                        CardBarHandler.instance.AddCard(player.teamID, cardInfo.sourceCard ?? cardInfo);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Looks first for an exact, case-sensitive object-name match in CardChoice.cards, then
        /// asks UnboundLib's CardManager.GetCardInfoWithName. Returns null when neither finds the
        /// card or the name is empty.
        /// </summary>
        public static CardInfo FindCardInfo(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (CardChoice.instance != null && CardChoice.instance.cards != null)
            {
                for (int i = 0; i < CardChoice.instance.cards.Length; i++)
                {
                    CardInfo c = CardChoice.instance.cards[i];
                    if (c != null && c.name == name) return c;
                }
            }
            
            try
            {
                Type cardManagerType = AccessTools.TypeByName("UnboundLib.Cards.CardManager");
                if (cardManagerType != null)
                {
                    MethodInfo getMethod = AccessTools.Method(cardManagerType, "GetCardInfoWithName", new Type[] { typeof(string) });
                    if (getMethod != null)
                    {
                        return getMethod.Invoke(null, new object[] { name }) as CardInfo;
                    }
                }
            }
            catch { }

            return null;
        }

        // Bot AI Picking Prefix override
        public static bool BotCardPickerHandler_AiPickCard_Prefix(ref IEnumerator __result)
        {
            try
            {
                Type epStateType = AccessTools.TypeByName("EveryonePicks.State");
                if (epStateType != null)
                {
                    FieldInfo phaseActiveField = AccessTools.Field(epStateType, "phaseActive");
                    if (phaseActiveField != null)
                    {
                        bool phaseActive = (bool)phaseActiveField.GetValue(null);
                        if (phaseActive)
                        {
                            // Skip original loop and return empty coroutine
                            __result = EmptyCoroutine();
                            return false;
                        }
                    }
                }
            }
            catch { }
            return true;
        }

        /// <summary>
        /// Finishes on its first MoveNext, so whatever waits on it continues on the next step.
        /// </summary>
        private static IEnumerator EmptyCoroutine()
        {
            yield break;
        }

        // ===========================================================
        // Fix Cards Menu categories order and blank category string (Patch 1.1.7)
        // ===========================================================
        private static void ToggleCardsMenuHandler_Start_Prefix()
        {
            try
            {
                // 1. Deduplicate and clean category registration
                Type cmType = AccessTools.TypeByName("UnboundLib.Utils.CardManager");
                if (cmType != null)
                {
                    var catField = AccessTools.Field(cmType, "categories");
                    if (catField != null)
                    {
                        List<string> catList = catField.GetValue(null) as List<string>;
                        if (catList != null)
                        {
                            HashSet<string> unique = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                            unique.Add("Vanilla");
                            unique.Add("Root");
                            List<string> finalCats = new List<string>() { "Vanilla", "Root" };
                            foreach (string c in catList)
                            {
                                if (string.IsNullOrWhiteSpace(c)) continue;
                                string name = c.Trim();
                                if (unique.Add(name))
                                    finalCats.Add(name);
                            }
                            catList.Clear();
                            catList.AddRange(finalCats);
                        }
                    }
                }

                // 2. Purge stale UI dictionaries so Start() is 100% clean on repeats
                Type toggleType = AccessTools.TypeByName("UnboundLib.Utils.UI.ToggleCardsMenuHandler");
                // Static UI dictionaries are emptied before Start runs again. All three steps
                // share one try, so an exception in an earlier step skips the later ones.
                if (toggleType != null)
                {
                    var svField = AccessTools.Field(toggleType, "scrollViews");
                    if (svField != null)
                    {
                        IDictionary dict = svField.GetValue(null) as IDictionary;
                        if (dict != null)
                            dict.Clear();
                    }
                    var cardField = AccessTools.Field(toggleType, "cardObjs");
                    if (cardField != null)
                    {
                        IDictionary dict = cardField.GetValue(null) as IDictionary;
                        if (dict != null)
                            dict.Clear();
                    }
                }

                // 3. Purge stale UI dictionaries for SandboxImprovements
                Type sbType = AccessTools.TypeByName("SandboxImprovements.Utilities.CardSpawnMenuHandler");
                if (sbType != null)
                {
                    var svField = AccessTools.Field(sbType, "ScrollViews");
                    if (svField != null)
                    {
                        IDictionary dict = svField.GetValue(null) as IDictionary;
                        if (dict != null)
                            dict.Clear();
                    }
                    var cardField = AccessTools.Field(sbType, "cardObjs");
                    if (cardField != null)
                    {
                        IDictionary dict = cardField.GetValue(null) as IDictionary;
                        if (dict != null)
                            dict.Clear();
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Starts the CardMenuCanvasWatchdog coroutine, then prunes registered categories that have
        /// no entry in the menu's cardObjectsInCategory or whose entry is null or empty. RemoveAll
        /// edits the manager's own list.
        /// </summary>
        private static void ToggleCardsMenuHandler_Start_Postfix()
        {
            try
            {
                if (RoundsPatchworkPlusPlugin.Instance != null)
                {
                    RoundsPatchworkPlusPlugin.Instance.StartCoroutine(CardMenuCanvasWatchdog());
                }

                // 4. Non-destructive removal of empty categories
                Type menuType = AccessTools.TypeByName("UnboundLib.Utils.UI.ToggleCardsMenuHandler");
                object menuInst = menuType != null ? AccessTools.Field(menuType, "instance")?.GetValue(null) : null;
                if (menuInst != null)
                {
                    Type catMgrType = AccessTools.TypeByName("ToggleCardsCategories.ToggleCardsCategoriesManager");
                    if (catMgrType != null)
                    {
                        object catMgrInst = AccessTools.Property(catMgrType, "instance")?.GetValue(null, null);
                        if (catMgrInst != null)
                        {
                            var regCatsField = AccessTools.Field(catMgrType, "registeredCategories");
                            List<string> registeredCategories = regCatsField?.GetValue(catMgrInst) as List<string>;

                            var cardObjsField = AccessTools.Field(menuType, "cardObjectsInCategory");
                            Dictionary<string, List<GameObject>> cardObjs = cardObjsField?.GetValue(menuInst) as Dictionary<string, List<GameObject>>;

                            if (registeredCategories != null && cardObjs != null)
                            {
                                // For example, with registered ["Vanilla", "Guns"] and only
                                // "Vanilla" holding objects, "Guns" is removed.
                                registeredCategories.RemoveAll(c => !cardObjs.ContainsKey(c) || cardObjs[c] == null || cardObjs[c].Count == 0);
                            }
                        }
                    }
                }
            }
            catch { }
        }

        // ===========================================================
        // Fix MenuCard black void-space blocking overlay (Patch 1.1.7)
        // ===========================================================
        private static bool MenuCard_SetupCardVisuals_Prefix(CardInfo cardInfo, GameObject parent)
        {
            // While _suppressLazyVisualGuard is set, the original SetupCardVisuals runs. In every
            // other path this prefix returns false, so the original visuals are never built here.
            if (_suppressLazyVisualGuard) return true;
            if (parent == null || cardInfo == null) return false;

            // A parent that already has three or more children is left unchanged.
            if (parent.transform.childCount >= 3) return false;

            // Adds an empty "CardVisual" child whose RectTransform stretches to fill the parent
            // with zero offsets and a centered pivot.
            GameObject visualObj = new GameObject("CardVisual", new Type[] { typeof(RectTransform) });
            visualObj.transform.SetParent(parent.transform, false);
            RectTransform rt = (RectTransform)visualObj.transform;
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;
            rt.pivot = new Vector2(0.5f, 0.5f);
            return false; 
        }

        /// <summary>
        /// Harmony runs postfixes even when a prefix skipped the original, so the parent is marked
        /// initialized and dropped from the pending set on every call, including calls where only
        /// the placeholder child was added.
        /// </summary>
        private static void MenuCard_SetupCardVisuals_Postfix(CardInfo cardInfo, GameObject parent)
        {
            if (parent != null)
            {
                _initializedMenuCards.Add(parent);
                _pendingMenuCardVisuals.Remove(parent);
            }
        }

        private static void MenuCard_UpdateVisualsCardObj_Prefix(GameObject cardObject)
        {
            if (cardObject == null) return;
            try
            {
                // Child index 2 is given a RectTransform if it has none, since later code on this
                // card object works with it as a UI rect. Adding one turns that child's plain
                // Transform into a RectTransform.
                if (cardObject.transform.childCount > 2)
                {
                    Transform rarityChild = cardObject.transform.GetChild(2);
                    if (rarityChild != null && rarityChild.GetComponent<RectTransform>() == null)
                    {
                        rarityChild.gameObject.AddComponent<RectTransform>();
                    }
                }
            }
            catch { }
        }
        // ===========================================================
        // Null-safety guards for third-party component errors
        // ===========================================================
        private static bool FixSoundEffect_Awake_Prefix(MonoBehaviour __instance)
        {
            try
            {
                if (__instance == null) return false;
                Gun gun = __instance.GetComponent<Gun>();
                if (gun == null) return false;

                if (gun.soundShotModifier == null || gun.soundImpactModifier == null)
                    return false;

                Type svmType = AccessTools.TypeByName("SoundVolumeManager");
                if (svmType != null)
                {
                    object inst = (AccessTools.Property(svmType, "Instance") ?? AccessTools.Property(svmType, "instance"))?.GetValue(null, null);
                    if (inst == null) return false;

                    object audioMixer = AccessTools.Field(svmType, "audioMixer")?.GetValue(inst);
                    if (audioMixer == null) return false;

                    Array matchingGroups = AccessTools.Method(audioMixer.GetType(), "FindMatchingGroups", new Type[] { typeof(string) })?.Invoke(audioMixer, new object[] { "SFX" }) as Array;
                    if (matchingGroups == null || matchingGroups.Length == 0)
                        return false;
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The original Start runs only when the parent carries a ProjectileHit whose ownPlayer and
        /// its data are set. Otherwise Start is skipped.
        /// </summary>
        private static bool DoubleViEffect_Start_Prefix(MonoBehaviour __instance)
        {
            try
            {
                if (__instance == null || __instance.transform == null || __instance.transform.parent == null)
                    return false;

                ProjectileHit ph = __instance.transform.parent.GetComponent<ProjectileHit>();
                if (ph == null || ph.ownPlayer == null || ph.ownPlayer.data == null)
                    return false;

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// With no card themes available, the color is set to white and the original is skipped,
        /// since there is no theme to read.
        /// </summary>
        private static bool CardChoice_GetCardColor_Prefix(CardChoice __instance, ref Color __result)
        {
            if (__instance == null || __instance.cardThemes == null || __instance.cardThemes.Length == 0)
            {
                __result = Color.white;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returning null suppresses any exception from GetCardColor, and the result becomes white
        /// whenever one was thrown.
        /// </summary>
        private static Exception CardChoice_GetCardColor_Finalizer(Exception __exception, ref Color __result)
        {
            if (__exception != null)
            {
                __result = Color.white;
            }
            return null;
        }

        /// <summary>
        /// Searches public and non-public, instance and static fields by name, and returns null for
        /// a null type.
        /// </summary>
        private static FieldInfo GetFieldSafe(Type t, string name)
        {
            if (t == null) return null;
            return t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static);
        }

        private static PropertyInfo GetPropSafe(Type t, string name)
        {
            if (t == null) return null;
            return t.GetProperty(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static);
        }

        /// <summary>
        /// Returns the first type with this full name across all loaded assemblies, in enumeration
        /// order. An assembly that throws while resolving is skipped.
        /// </summary>
        private static Type GetTypeSafe(string fullName)
        {
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                try
                {
                    Type t = asm.GetType(fullName, false);
                    if (t != null) return t;
                }
                catch { }
            }
            return null;
        }

        /// <summary>
        /// FindObjectsOfType(Type) is called through reflection because the portal type is only
        /// known at runtime. Only portals that are active in the hierarchy and whose Exit flag is
        /// false are added. Positions are appended to targetList without clearing it first.
        /// </summary>
        private static void ScanPortalsNative(Type portalType, FieldInfo exitField, List<Vector2> targetList)
        {
            try
            {
                MethodInfo findMethod = typeof(UnityEngine.Object).GetMethod("FindObjectsOfType", new Type[] { typeof(Type) });
                Array objs = findMethod?.Invoke(null, new object[] { portalType }) as Array;
                if (objs != null)
                {
                    foreach (object p in objs)
                    {
                        Component c = p as Component;
                        if (c != null && c.gameObject.activeInHierarchy && !(bool)exitField.GetValue(c))
                        {
                            targetList.Add(c.transform.position);
                        }
                    }
                }
            }
            catch { }
        }

        // ===========================================================
        // Root Maps portal position scanning
        // ===========================================================
        private static List<Vector2> GetActiveTeleporterPositions()
        {
            // Rescans at most once every 3000 ms. A stored tick of 0 means no scan has run yet.
            // Integer subtraction keeps the gap correct across TickCount wraparound. For example,
            // a last scan at 10000 and now at 11500 gives 1500, so the cached list is returned.
            try
            {
                int now = Environment.TickCount;
                if (now - _lastTeleportScanTicks < 3000 && _lastTeleportScanTicks != 0)
                    return _cachedTeleports;

                _lastTeleportScanTicks = now;
                // The same list instance is cleared and refilled, so callers holding it from an
                // earlier call see the new contents.
                _cachedTeleports.Clear();

                // The portal type is looked up only once. If Root Maps is not loaded, later calls
                // skip scanning and return an empty list.
                if (!_hasProbedPortalType)
                {
                    _hasProbedPortalType = true;
                    try
                    {
                        _cachedPortalType = GetTypeSafe("Root_Maps.Scripts.Portal");
                        if (_cachedPortalType != null)
                        {
                            _cachedExitField = GetFieldSafe(_cachedPortalType, "Exit");
                        }
                    }
                    catch { }
                }

                if (_cachedPortalType != null && _cachedExitField != null)
                {
                    ScanPortalsNative(_cachedPortalType, _cachedExitField, _cachedTeleports);
                }
            }
            catch { }
            return _cachedTeleports;
        }

        // ===========================================================
        // Simple Patchwork Bot Pathfinding Override (Postfix on PathfindPlayer)
        // ===========================================================
        private static void AIMovementModule_PathfindPlayer_Postfix(object __instance)
        {
            if (__instance == null) return;
            try
            {
                object pathfindingHandler = _fieldAIMovement_pathfindingHandler?.GetValue(__instance);
                object currentPathTargetNode = pathfindingHandler != null ? _fieldAIPathfind_TargetNode?.GetValue(pathfindingHandler) : null;

                PlayerAPI targetAPI = _fieldAIModule_playerAPI?.GetValue(__instance) as PlayerAPI;
                if (targetAPI == null || targetAPI.player == null || targetAPI.player.data == null || targetAPI.player.data.dead)
                    return;

                RunBotSmartFallbackNavigation(__instance, targetAPI, currentPathTargetNode == null);
            } catch {}
        }
    }
}
