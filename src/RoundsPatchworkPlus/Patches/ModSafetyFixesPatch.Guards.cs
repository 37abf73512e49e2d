/*
 * Harmony patches that guard methods of the game and of several loaded mods against missing
 * references, and sometimes replace those methods outright. Most prefixes look up what the patched
 * instance needs, often by member name through reflection, and return false to skip the original
 * when something is absent. Some repair the gap first by finding or adding a component and writing
 * it back into the instance's field. Finalizers return null so a thrown exception is dropped,
 * setting a fallback result where the method has one. The methods share static reflection handles
 * of this class, such as RayHitReflect_move_field, Explosion_spawned_field and
 * PlayerFullResetMethod; InitBotReflection fills the bot-related handles once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using Photon.Pun;
using UnboundLib;
using UnboundLib.GameModes;
using InControl;

namespace RoundsPatchworkPlus.Patches
{
    public static partial class ModSafetyFixesPatch
    {
    #region RWF_UI

    /// <summary>
    /// Finds the follower's player through a "player" property, a "player" field or the
    /// auto-property backing field, in that order. It destroys the follower's own GameObject when
    /// that player is absent or destroyed. Returning false in those cases skips the original follow
    /// logic for that frame.
    /// </summary>
    private static bool FollowPlayer_Prefix(Component __instance)
    {
        if (__instance == null || __instance.gameObject == null) return false;
        try
        {
            var type = __instance.GetType();
            object playerObj = null;
            var prop = type.GetProperty("player", BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
            if (prop != null)
            {
                playerObj = prop.GetValue(__instance, null);
            }
            else
            {
                // Both instance field names are tried because an auto-property stores its value in
                // a compiler-named backing field rather than a field called "player".
                var field = type.GetField("player", BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic) ??
                            type.GetField("<player>k__BackingField", BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
                if (field != null)
                {
                    playerObj = field.GetValue(__instance);
                }
            }

            if (playerObj == null)
            {
                UnityEngine.Object.Destroy(__instance.gameObject);
                return false;
            }
            
            var uObj = playerObj as UnityEngine.Object;
            // A destroyed Unity object is still a live reference, but Unity's overloaded ==
            // reports it as null. The two checks together catch exactly that case.
            if (!ReferenceEquals(uObj, null) && uObj == null)
            {
                UnityEngine.Object.Destroy(__instance.gameObject);
                return false;
            }
            
            var playerRef = playerObj as Player;
            // A live Player whose GameObject or Transform is already gone counts as missing too.
            if (!ReferenceEquals(playerRef, null) && (playerRef == null || playerRef.gameObject == null || playerRef.transform == null))
            {
                UnityEngine.Object.Destroy(__instance.gameObject);
                return false;
            }
        }
        catch
        {
            // Any reflection or Unity error skips the original instead of letting it run on a
            // half-valid player.
            return false;
        }

        return true;
    }

    /// <summary>
    /// Skips the spotlight method only when the type exists, has a static BG property, and that
    /// property reads null. A missing type or property lets the original run.
    /// </summary>
    private static bool Spotlight_Prefix()
    {
        try
        {
            var spotlightType = AccessTools.TypeByName("RWF.UI.PlayerSpotlight");
            if (spotlightType != null)
            {
                var bgProp = AccessTools.Property(spotlightType, "BG");
                if (bgProp != null)
                {
                    var bg = bgProp.GetValue(null, null);
                    if (bg == null) return false;
                }
            }
        }
        catch { }
        return true;
    }

    #endregion

    #region RWF_GoBack

    /// <summary>
    /// Replaces GoBack.Update entirely, since every path ends in return false. It ignores inactive
    /// objects and pages that are not the selected one. It then fires goBackEvent and opens target
    /// on the first active device whose Action2 was pressed this frame, or else on the Escape key.
    /// </summary>
    private static bool GoBack_Update_Prefix(GoBack __instance)
    {
        try
        {
            if (__instance == null) return false;
            if (!__instance.gameObject.activeInHierarchy) return false;

            var parentPage = __instance.GetComponentInParent<ListMenuPage>();
            // When ListMenu has a selected page and this button sits under a different page, it
            // does nothing. Hidden pages therefore don't react to the same back press.
            if (ListMenu.instance != null && parentPage != null)
            {
                if (ListMenu.instance.selectedPage != null && ListMenu.instance.selectedPage != parentPage)
                {
                    return false;
                }
            }

            var activeDevices = InputManager.ActiveDevices;
            if (activeDevices != null)
            {
                // The first device with Action2 pressed triggers the action and returns. Several
                // devices pressing at once, or a device press plus Escape, still go back only once
                // per frame.
                for (int i = 0; i < activeDevices.Count; i++)
                {
                    var c = activeDevices[i];
                    if (c != null && c.Action2 != null && c.Action2.WasPressed)
                    {
                        __instance.goBackEvent?.Invoke();
                        __instance.target?.Open();
                        return false;
                    }
                }
            }

            if (UnityEngine.Input.GetKeyDown(KeyCode.Escape))
            {
                __instance.goBackEvent?.Invoke();
                __instance.target?.Open();
            }
        }
        catch
        {
        }

        return false; // Kill original Update
    }

    #endregion

    #region CardsPlusPlus

    /// <summary>
    /// Replaces the theme-colour lookup. It returns the targetColor of the first CardChoice theme
    /// whose themeType matches. When there is no instance, no theme array or no match, the result
    /// is Color.white.
    /// </summary>
    private static bool DeckCustomization_GetThemeColor_Prefix(CardThemeColor.CardThemeColorType theme, ref Color __result)
    {
        try
        {
            if (CardChoice.instance != null && CardChoice.instance.cardThemes != null)
            {
                for (int i = 0; i < CardChoice.instance.cardThemes.Length; i++)
                {
                    var t = CardChoice.instance.cardThemes[i];
                    if (t != null && t.themeType == theme)
                    {
                        __result = t.targetColor;
                        return false;
                    }
                }
            }
        }
        catch
        {
        }

        // Reached both when nothing matched and when the loop threw, so the caller always gets a
        // colour.
        __result = Color.white;
        return false;
    }

    /// <summary>
    /// Lets the font setter run only when the instance still has a transform with at least one
    /// child. With zero children the original is skipped.
    /// </summary>
    private static bool CyberCardEffect_SetFont_Prefix(Component __instance)
    {
        try
        {
            if (__instance == null || __instance.transform == null) return false;
            if (__instance.transform.childCount <= 0) return false;
        }
        catch
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Returning false stops the patched static Prefix for a player that is null or has lost its
    /// GameObject or CharacterData.
    /// </summary>
    private static bool DemonicPact_Prefix_Guard(Player __0)
    {
        // The patched Prefix is static, so its player comes as the first argument, not __instance.
        if (__0 == null || __0.gameObject == null || __0.data == null) return false;
        return true;
    }

    /// <summary>
    /// Reads the "gun" and "chargeImage" fields by name. A missing gun is borrowed from the
    /// weaponHandler of a CharacterData in the parents and written back, so later calls find it
    /// directly. The charge bar update is skipped while either reference is still missing.
    /// </summary>
    private static bool PlasmaWeapon_UpdateChargeBar_Prefix(MonoBehaviour __instance)
    {
        try
        {
            if (__instance == null) return false;
            var instanceType = __instance.GetType();
            var gunField = AccessTools.Field(instanceType, "gun");
            var chargeImageField = AccessTools.Field(instanceType, "chargeImage");

            Gun gun = gunField?.GetValue(__instance) as Gun;
            Image chargeImage = chargeImageField?.GetValue(__instance) as Image;

            if (gun == null)
            {
                CharacterData parentPlayer = __instance.GetComponentInParent<CharacterData>();
                if (parentPlayer != null && parentPlayer.weaponHandler != null && parentPlayer.weaponHandler.gun != null)
                {
                    // The write goes through gunField, so when the type has no "gun" field the gun
                    // is only used locally and is looked up again next call.
                    gunField?.SetValue(__instance, parentPlayer.weaponHandler.gun);
                    gun = parentPlayer.weaponHandler.gun;
                }
            }

            if (gun == null || chargeImage == null)
            {
                return false;
            }
        }
        catch
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// When the room handler type exists but its static instance or its gamemodeHeaderText is null,
    /// it sets the game mode itself through GameModeManager. It then applies the settings to the
    /// new handler and skips the original. Otherwise the original runs, including after an
    /// exception.
    /// </summary>
    private static bool PrivateRoomHandler_SetGameSettings_Prefix(string gameMode, GameSettings settings)
    {
        try
        {
            var type = AccessTools.TypeByName("RWF.PrivateRoomHandler");
            if (type != null)
            {
                var instanceField = AccessTools.Field(type, "instance");
                var roomInstance = instanceField?.GetValue(null);
                var headerText = roomInstance != null ? AccessTools.Field(type, "gamemodeHeaderText")?.GetValue(roomInstance) : null;
                if (roomInstance == null || headerText == null)
                {
                    UnboundLib.GameModes.GameModeManager.SetGameMode(gameMode);
                    // Settings are applied only when SetGameMode left a current handler and
                    // settings were given, so a null settings argument still changes the mode.
                    if (UnboundLib.GameModes.GameModeManager.CurrentHandler != null && settings != null)
                        UnboundLib.GameModes.GameModeManager.CurrentHandler.SetSettings(settings);
                    return false;
                }
            }
        }
        catch
        {
        }

        return true;
    }

    #endregion

    #region ModdingUtils

    /// <summary>
    /// For a coroutine's MoveNext, forcing false tells the caller the iterator is finished, so a
    /// throwing hit coroutine simply ends. Returning null on both branches drops the exception.
    /// </summary>
    private static Exception HitCoroutine_MoveNext_Finalizer(Exception __exception, ref bool __result)
    {
        if (__exception != null)
        {
            __result = false;
            return null;
        }
        return null;
    }

    /// <summary>
    /// Needs a Canvas somewhere in the children for the frame to attach to. When the
    /// CardsPlusPlugin.Assets type and its ElectricFrame field exist, that static value must also
    /// be non-null. An absent type or field lets the original run.
    /// </summary>
    private static bool CyberCardEffect_CreateFrame_Prefix(Component __instance)
    {
        try
        {
            if (__instance == null || __instance.gameObject == null) return false;
            if (__instance.GetComponentInChildren<Canvas>() == null) return false;
            var assetsType = AccessTools.TypeByName("CardsPlusPlugin.Assets");
            if (assetsType != null)
            {
                var frameField = AccessTools.Field(assetsType, "ElectricFrame");
                if (frameField != null)
                {
                    var frameObj = frameField.GetValue(null);
                    if (frameObj == null) return false;
                }
            }
        }
        catch
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Swallows every exception from CreateFrame, whatever the prefix allowed through.
    /// </summary>
    private static Exception CyberCardEffect_CreateFrame_Finalizer(Exception __exception)
    {
        return null;
    }

    /// <summary>
    /// Skips the toggle handler when the mod's static ChromaticAbberation property exists but holds
    /// null. An exception also skips it, unlike the spotlight guard, which lets the original run.
    /// </summary>
    private static bool OnChromaticAbberationToggled_Prefix()
    {
        try
        {
            var togType = AccessTools.TypeByName("RoundsToggleEffectsMod.ToggleEffectsMod");
            if (togType != null)
            {
                var prop = AccessTools.Property(togType, "ChromaticAbberation");
                if (prop != null)
                {
                    var tog = prop.GetValue(null, null);
                    if (tog == null) return false;
                }
            }
        }
        catch
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Replaces ResetCharacters when it succeeds. It resets the card bars, then invokes the stored
    /// PlayerFullResetMethod on each player that still has a GameObject and CharacterData, passing
    /// over broken entries instead of failing on them.
    /// </summary>
    private static bool PlayerManager_ResetCharacters_Prefix(PlayerManager __instance)
    {
        try
        {
            if (__instance == null || __instance.players == null) return false;
            
            CardBarHandler.instance?.ResetCardBards();
            for (int i = 0; i < __instance.players.Count; i++)
            {
                var p = __instance.players[i];
                if (p != null && p.gameObject != null && p.data != null)
                {
                    // Through ?. a null PlayerFullResetMethod silently resets nobody, while the
                    // original is still skipped.
                    PlayerFullResetMethod?.Invoke(p, null);
                }
            }
            return false;
        }
        catch
        {
            // Only an exception lets the original ResetCharacters run. Players reset before the
            // throw have already had FullReset invoked once.
            return true;
        }
    }

    /// <summary>
    /// Blocks FullReset for a player with no GameObject or CharacterData. The finalizer below drops
    /// anything that still throws.
    /// </summary>
    private static bool Player_FullReset_Prefix(Player __instance)
    {
        if (__instance == null || __instance.gameObject == null || __instance.data == null)
        {
            return false;
        }
        return true;
    }

    private static Exception Player_FullReset_Finalizer(Exception __exception)
    {
        return null;
    }

    /// <summary>
    /// Forces the patched method to report false and never run.
    /// </summary>
    private static bool DisablePlayerParticles_Prefix(ref bool __result)
    {
        __result = false;
        return false;
    }

    /// <summary>
    /// Skips the art-cycling method unconditionally.
    /// </summary>
    private static bool CycleArt_Prefix()
    {
        return false;
    }

    #endregion

    #region CosmicRounds
    
    // --- SAFE SETTERS ---
    public static void SafeSetSyncActive(SyncProjectile sync, bool val)
    {
        // This receives the same two stack values a stfld would consume, the object and then the
        // value. A null SyncProjectile therefore becomes a no-op instead of a field write on null.
        if (sync != null)
        {
            sync.active = val;
        }
    }

    /// <summary>
    /// Rewrites the Start method's IL, turning each store to a field named "active" on
    /// SyncProjectile into a call to SafeSetSyncActive. A static call with two parameters pops the
    /// same two stack entries that stfld pops, so the rest of the IL stays valid.
    /// </summary>
    private static IEnumerable<CodeInstruction> CosmicRounds_Start_Transpiler(IEnumerable<CodeInstruction> instructions)
    {
        var safeMethod = AccessTools.Method(typeof(ModSafetyFixesPatch), nameof(SafeSetSyncActive));
        foreach (var instruction in instructions)
        {
            if (instruction.opcode == OpCodes.Stfld)
            {
                var field = instruction.operand as FieldInfo;
                // The declaring type is matched by name as well as by Type, so a SyncProjectile
                // type loaded under another Type object still matches.
                if (field != null && field.Name == "active" && (field.DeclaringType == typeof(SyncProjectile) || field.DeclaringType?.Name == "SyncProjectile"))
                {
                    yield return new CodeInstruction(OpCodes.Call, safeMethod);
                    continue;
                }
            }
            yield return instruction;
        }
    }

    /// <summary>
    /// Adds a RayHitReflect to this object when none exists on it or its parents. The new
    /// component's move and projHit fields are filled from the parents through the stored
    /// reflection handles.
    /// </summary>
    private static void CareenMono_Start_Prefix(MonoBehaviour __instance)
    {
        if (__instance == null || __instance.gameObject == null) return;
        try
        {
            // GetComponentInParent also searches the object itself, so an existing reflector on
            // the same object prevents a duplicate.
            if (__instance.GetComponentInParent<RayHitReflect>() == null)
            {
                var reflect = __instance.gameObject.AddComponent<RayHitReflect>();
                var move = __instance.GetComponentInParent<MoveTransform>();
                var projHit = __instance.GetComponentInParent<ProjectileHit>();
                if (RayHitReflect_move_field != null) RayHitReflect_move_field.SetValue(reflect, move);
                if (RayHitReflect_projHit_field != null) RayHitReflect_projHit_field.SetValue(reflect, projHit);
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Makes sure the component's "proj" field points to a ProjectileHit, adding one to this
    /// GameObject as a last resort. "me" is set only when that ProjectileHit already knows its
    /// owning player, so a newly added one leaves "me" as it was.
    /// </summary>
    private static void MistletoeMono_Start_Prefix(MonoBehaviour __instance)
    {
        if (__instance == null || __instance.gameObject == null) return;
        try
        {
            var projHit = __instance.GetComponentInParent<ProjectileHit>() ?? __instance.GetComponent<ProjectileHit>();
            if (projHit == null)
            {
                projHit = __instance.gameObject.AddComponent<ProjectileHit>();
            }
            AccessTools.Field(__instance.GetType(), "proj")?.SetValue(__instance, projHit);

            var meField = AccessTools.Field(__instance.GetType(), "me");
            if (projHit != null && projHit.ownPlayer != null)
            {
                meField?.SetValue(__instance, projHit.ownPlayer);
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Lets Update run only once the component has a player with card data and a MoveTransform. A
    /// missing player is recovered from the ownPlayer of the "bullet" field's ProjectileHit, or
    /// from one found on the object or its parents. A missing MoveTransform is searched the same
    /// way. Each recovered value is written back to its field.
    /// </summary>
    private static bool FireballMono_Update_Prefix(MonoBehaviour __instance)
    {
        if (__instance == null || __instance.gameObject == null) return false;
        try
        {
            var playerField = AccessTools.Field(__instance.GetType(), "player");
            var player = playerField?.GetValue(__instance) as Player;

            if (player == null || player.data == null || player.data.currentCards == null)
            {
                var bulletField = AccessTools.Field(__instance.GetType(), "bullet");
                var projHit = bulletField?.GetValue(__instance) as ProjectileHit ??
                              __instance.GetComponent<ProjectileHit>() ??
                              __instance.GetComponentInParent<ProjectileHit>();
                
                if (projHit != null && projHit.ownPlayer != null)
                {
                    player = projHit.ownPlayer;
                    playerField?.SetValue(__instance, player);
                }

                // Checked again after recovery, since the recovered ownPlayer may itself lack data
                // or currentCards.
                if (player == null || player.data == null || player.data.currentCards == null)
                {
                    return false;
                }
            }

            var moveField = AccessTools.Field(__instance.GetType(), "move");
            var move = moveField?.GetValue(__instance) as MoveTransform;
            // A missing MoveTransform is looked up on the object, then its parents. Only when
            // neither has one is Update skipped.
            if (move == null)
            {
                move = __instance.GetComponent<MoveTransform>() ?? __instance.GetComponentInParent<MoveTransform>();
                if (move != null)
                {
                    moveField?.SetValue(__instance, move);
                }
                else
                {
                    return false;
                }
            }
        }
        catch
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Logs the message of any exception from the projectile Start and returns null, so it never
    /// reaches the caller.
    /// </summary>
    private static Exception CosmicRounds_Start_Finalizer(Exception __exception)
    {
        if (__exception != null)
        {
            RoundsPatchworkPlusPlugin.Logger?.LogWarning("[ROUNDS Patchwork Plus] Cleanly suppressed CosmicRounds projectile start exception: " + __exception.Message);
        }
        return null;
    }

    /// <summary>
    /// When the reflector or hit is null, or its move or projHit can't be resolved, it reports
    /// hasToReturn and skips the original. Missing references are searched on the object, then its
    /// parents, and written back. A later call then reads them straight from the fields.
    /// </summary>
    private static bool RayHitReflect_DoHitEffect_Prefix(RayHitReflect __instance, HitInfo hit, ref HasToReturn __result)
    {
        if (__instance == null || hit == null)
        {
            __result = HasToReturn.hasToReturn;
            return false;
        }
        try
        {
            var move = RayHitReflect_move_field?.GetValue(__instance) as MoveTransform;
            if (move == null)
            {
                move = __instance.GetComponent<MoveTransform>() ?? __instance.GetComponentInParent<MoveTransform>();
                // The lookup result is stored even when it is null, so the field is searched again
                // on the next hit.
                RayHitReflect_move_field?.SetValue(__instance, move);
            }

            var projHit = RayHitReflect_projHit_field?.GetValue(__instance) as ProjectileHit;
            if (projHit == null)
            {
                projHit = __instance.GetComponent<ProjectileHit>() ?? __instance.GetComponentInParent<ProjectileHit>();
                RayHitReflect_projHit_field?.SetValue(__instance, projHit);
            }

            if (move == null || projHit == null)
            {
                __result = HasToReturn.hasToReturn;
                return false;
            }
        }
        catch
        {
            __result = HasToReturn.hasToReturn;
            return false;
        }

        return true;
    }

    /// <summary>
    /// Turns any exception in DoHitEffect into a hasToReturn result rather than letting it
    /// propagate.
    /// </summary>
    private static Exception RayHitReflect_DoHitEffect_Finalizer(Exception __exception, ref HasToReturn __result)
    {
        if (__exception != null)
        {
            __result = HasToReturn.hasToReturn;
            return null;
        }
        return null;
    }

    /// <summary>
    /// The original still runs, since the prefix returns void. Any non-(-1) view ID that
    /// PhotonNetwork can't resolve to a view with a GameObject is rewritten to -1. For example, a
    /// hit on a view destroyed this frame arrives as -1.
    /// </summary>
    private static void ProjectileHit_RPCA_DoHit_Prefix(ref int viewID)
    {
        try
        {
            if (viewID != -1)
            {
                var view = PhotonNetwork.GetPhotonView(viewID);
                if (view == null || view.gameObject == null)
                {
                    viewID = -1;
                }
            }
        }
        catch
        {
            // A failed lookup is treated the same as a missing view.
            viewID = -1;
        }
    }

    /// <summary>
    /// Drops any exception thrown by RPCA_DoHit after the ID was rewritten.
    /// </summary>
    private static Exception ProjectileHit_RPCA_DoHit_Finalizer(Exception __exception)
    {
        return null;
    }

    /// <summary>
    /// Runs the super-jump update only while the effect has CharacterData with playerActions and a
    /// Down action. The character must be playing and not dead, and the effect must have a player.
    /// Both "data" and "player" are read as properties by name.
    /// </summary>
    private static bool SuperJumpEffect_OnUpdate_Prefix(Component __instance)
    {
        try
        {
            if (ReferenceEquals(__instance, null)) return false;
            var type = __instance.GetType();
            var dataProp = type.GetProperty("data", BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
            var data = dataProp?.GetValue(__instance, null) as CharacterData;
            // ReferenceEquals tests for a true null reference only, without Unity's
            // destroyed-object comparison.
            if (ReferenceEquals(data, null) || data.playerActions == null || data.playerActions.Down == null) return false;
            if (!data.isPlaying || data.dead) return false;

            var playerProp = type.GetProperty("player", BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
            var player = playerProp?.GetValue(__instance, null) as Player;
            if (ReferenceEquals(player, null)) return false;
        }
        catch
        {
            return false;
        }

        return true;
    
    }

    /// <summary>
    /// Makes sure the explosion's spawned field holds a SpawnedAttack before the effects run. It
    /// searches this object, then its parents, and adds a new component only when neither has one.
    /// </summary>
    private static void Explosion_DoExplosionEffects_Prefix(Explosion __instance, Collider2D hitCol)
    {
        if (__instance == null) return;
        try
        {
            var spawned = Explosion_spawned_field?.GetValue(__instance) as SpawnedAttack;
            if (spawned == null)
            {
                spawned = __instance.GetComponent<SpawnedAttack>() ?? __instance.GetComponentInParent<SpawnedAttack>();
                if (spawned == null)
                {
                    spawned = __instance.gameObject.AddComponent<SpawnedAttack>();
                }
                Explosion_spawned_field?.SetValue(__instance, spawned);
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Does the same SpawnedAttack repair as the effects prefix. It also gives an ownerless
    /// SpawnedAttack the first player in PlayerManager.players, so with players [A, B] the
    /// explosion is credited to A.
    /// </summary>
    private static void Explosion_Explode_Prefix(Explosion __instance)
    {
        if (__instance == null) return;
        try
        {
            var spawned = Explosion_spawned_field?.GetValue(__instance) as SpawnedAttack;
            if (spawned == null)
            {
                spawned = __instance.GetComponent<SpawnedAttack>() ?? __instance.GetComponentInParent<SpawnedAttack>();
                if (spawned == null)
                {
                    spawned = __instance.gameObject.AddComponent<SpawnedAttack>();
                }
                Explosion_spawned_field?.SetValue(__instance, spawned);
            }

            if (spawned != null && spawned.spawner == null && PlayerManager.instance != null && PlayerManager.instance.players != null && PlayerManager.instance.players.Count > 0)
            {
                spawned.spawner = PlayerManager.instance.players[0];
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Ends a throwing coroutine by making MoveNext return false, and drops the exception.
    /// </summary>
    private static Exception Coroutine_MoveNext_Finalizer(Exception __exception, ref bool __result)
    {
        if (__exception != null)
        {
            __result = false;
            return null;
        }
        return null;
    }

    /// <summary>
    /// Lets Start run only with a Player in the parents and a PlayerSkinHandler on this object or
    /// its parents. A Holding in the parents with a non-null holdable is also required.
    /// </summary>
    private static bool SetPlayerSpriteLayer_Start_Prefix(SetPlayerSpriteLayer __instance)
    {
        try
        {
            if (__instance == null) return false;
            var player = __instance.GetComponentInParent<Player>();
            if (player == null) return false;
            var skinHandler = __instance.GetComponent<PlayerSkinHandler>() ?? __instance.GetComponentInParent<PlayerSkinHandler>();
            if (skinHandler == null) return false;
            var holding = __instance.GetComponentInParent<Holding>();
            if (holding == null || holding.holdable == null) return false;
        }
        catch
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Skips OnDestroy when no Block is found on this object or its parents.
    /// </summary>
    private static bool EmpowerStopBlockObjectFollow_OnDestroy_Prefix(EmpowerStopBlockObjectFollow __instance)
    {
        try
        {
            if (__instance == null) return false;
            var block = __instance.GetComponentInParent<Block>();
            if (block == null) return false;
        }
        catch
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Skips OnDestroy when no CharacterStatModifiers is found on this object or its parents.
    /// </summary>
    private static bool ReloadTigger_OnDestroy_Prefix(ReloadTigger __instance)
    {
        try
        {
            if (__instance == null) return false;
            var stats = __instance.GetComponentInParent<CharacterStatModifiers>();
            if (stats == null) return false;
        }
        catch
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Lets DisableCard run for any non-null card and skips it for null.
    /// </summary>
    private static bool Unbound_DisableCard_Prefix(CardInfo cardInfo)
    {
        try
        {
            if (cardInfo == null) return false;
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Raises a negative colorID to 0, so -1 becomes 0. Non-negative values, however large, pass
    /// through unchanged.
    /// </summary>
    public static void AssignColorID_Prefix(Player instance, ref int colorID)
    {
        if (colorID < 0)
        {
            colorID = 0;
        }
    }

    #endregion

    #region BetterStats

    // --- BETTER STATS MATH & REFLECTION FIXES ---

    private static string FormatStatNumber(double val)
    {
        // Rounds to two places with halves away from zero, then drops the decimals when the
        // fraction is effectively zero. For example, 7.999 rounds to 8.00 and prints "8", while
        // 12.5 prints "12.5". The invariant culture keeps the decimal point a dot.
        double rounded = Math.Round(val, 2, MidpointRounding.AwayFromZero);
        if (Math.Abs(rounded % 1) > 0.0001)
            return rounded.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
        return rounded.ToString("0", System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Builds the stat-change text for the stats it knows and skips the original calculator for
    /// them. Names are matched by lower-case substring: "reload", then "ammo", then gun
    /// multipliers, then character multipliers, so the first match in that order wins. Changes
    /// below a small threshold give a null result.
    /// </summary>
    private static bool StatCalculator_GetStatValue_Prefix(string statName, Gun gun, CharacterStatModifiers charStats, ref string __result)
    {
        try
        {
            if (string.IsNullOrEmpty(statName))
            {
                __result = null;
                return false;
            }

            string lower = statName.ToLowerInvariant();

            if (gun != null && lower.Contains("reload"))
            {
                float reloadTime = gun.reloadTime;
                float reloadTimeAdd = gun.reloadTimeAdd;
                // A reloadTime of 1 and a reloadTimeAdd of 0 are the unchanged values. The
                // threshold keeps float noise such as 1.0000001 from showing as a change.
                bool reloadTimeChanged = Math.Abs(reloadTime - 1f) >= 0.0001f;
                bool reloadTimeAddChanged = Math.Abs(reloadTimeAdd) >= 0.0001f;

                if (reloadTimeChanged && reloadTimeAddChanged)
                {
                    // With reloadTime 1.25 and reloadTimeAdd 0.5 this gives 25, and the result
                    // reads "+25% (+0.5s)".
                    float reloadPercent = (reloadTime - 1f) * 100f;
                    string percentStr = (reloadPercent >= 0 ? "+" : "-") + FormatStatNumber(Math.Abs(reloadPercent)) + "%";
                    string secondsStr = (reloadTimeAdd >= 0 ? "+" : "-") + FormatStatNumber(Math.Abs(reloadTimeAdd)) + "s";
                    __result = $"{percentStr} ({secondsStr})";
                    return false;
                }
                else if (reloadTimeChanged)
                {
                    // With reloadTime 0.8 the float product is about -19.999998, which
                    // FormatStatNumber rounds to give "-20%".
                    float reloadPercent = (reloadTime - 1f) * 100f;
                    __result = (reloadPercent >= 0 ? "+" : "-") + FormatStatNumber(Math.Abs(reloadPercent)) + "%";
                    return false;
                }
                else if (reloadTimeAddChanged)
                {
                    __result = (reloadTimeAdd >= 0 ? "+" : "-") + FormatStatNumber(Math.Abs(reloadTimeAdd)) + "s";
                    return false;
                }
                else
                {
                    // A null result means there is no change worth showing; a matched stat
                    // returns false, so the original calculator does not run for it.
                    __result = null;
                    return false;
                }
            }
            else if (gun != null && lower.Contains("ammo"))
            {
                // Ammo is shown as a plain signed count, so an ammo of 3 reads "+3".
                float ammoAdd = gun.ammo;
                if (Math.Abs(ammoAdd) >= 0.0001f)
                {
                    __result = (ammoAdd >= 0 ? "+" : "-") + FormatStatNumber(Math.Abs(ammoAdd));
                    return false;
                }
                else
                {
                    __result = null;
                    return false;
                }
            }
            else if (gun != null)
            {
                float mult = 1f;
                bool found = false;

                // A gun stat outside these three names falls through to the character checks
                // below.
                if (lower.Contains("damage"))
                {
                    mult = gun.damage;
                    found = true;
                }
                else if (lower.Contains("attack speed"))
                {
                    mult = gun.attackSpeed;
                    found = true;
                }
                else if (lower.Contains("projectile speed"))
                {
                    mult = gun.projectielSimulatonSpeed;
                    found = true;
                }

                if (found)
                {
                    // A multiplier of 1.5 gives 50 and reads "+50%". A multiplier of 1 gives 0 and
                    // a null result.
                    float percent = (mult - 1f) * 100f;
                    if (Math.Abs(percent) >= 0.001f)
                    {
                        __result = (percent >= 0 ? "+" : "-") + FormatStatNumber(Math.Abs(percent)) + "%";
                        return false;
                    }
                    else
                    {
                        __result = null;
                        return false;
                    }
                }
            }

            if (charStats != null)
            {
                float mult = 1f;
                bool found = false;

                // The character stats use the same percent rule as the gun multipliers, and
                // "health" is tested first, so a name matching several keys uses health.
                if (lower.Contains("health"))
                {
                    mult = charStats.health;
                    found = true;
                }
                else if (lower.Contains("movement speed"))
                {
                    mult = charStats.movementSpeed;
                    found = true;
                }
                else if (lower.Contains("jump"))
                {
                    mult = charStats.jump;
                    found = true;
                }
                else if (lower.Contains("size"))
                {
                    mult = charStats.sizeMultiplier;
                    found = true;
                }

                if (found)
                {
                    float percent = (mult - 1f) * 100f;
                    if (Math.Abs(percent) >= 0.001f)
                    {
                        __result = (percent >= 0 ? "+" : "-") + FormatStatNumber(Math.Abs(percent)) + "%";
                        return false;
                    }
                    else
                    {
                        __result = null;
                        return false;
                    }
                }
            }

            // With both the gun and the character stats there, only a stat outside the names
            // above gets here, and the original calculator shows it.
            __result = null;
            return gun != null && charStats != null;
        }
        catch (Exception ex)
        {
            // An exception is logged to the console and skips the original with a null result.
            Console.WriteLine($"[ROUNDS Patchwork Plus] StatCalculator prefix ex: {ex}");
            __result = null;
            return false;
        }
    }

    // --- COSMIC ROUNDS PROJECTILE EXCEPTION FIXES ---

    private static bool StarMono_Attack_Lambda_Prefix(object __instance)
    {
        try
        {
            // Needs the closure's "projectile" field to hold a GameObject with a ProjectileHit
            // that has a MoveTransform on itself or its parents. Otherwise the lambda is skipped.
            if (__instance == null) return false;
            var projectileField = AccessTools.Field(__instance.GetType(), "projectile");
            var projectileObj = projectileField?.GetValue(__instance) as GameObject;

            if (projectileObj == null) return false;
            var projHit = projectileObj.GetComponent<ProjectileHit>();
            if (projHit == null) return false;

            var moveTrans = projHit.GetComponentInParent<MoveTransform>();
            if (moveTrans == null) return false;
        }
        catch
        {
            return false;
        }

        return true;
    }

    #endregion

    #region Shared_Finalizers_And_Bot_Reflection

    /// <summary>
    /// When pathfinding throws, the caller gets a null result instead of the exception.
    /// </summary>
    private static Exception AIPathfindModule_AttemptPathfindToTarget_Finalizer(Exception __exception, ref object __result)
    {
        if (__exception != null)
        {
            __result = null;
            return null;
        }
        return null;
    }

    /// <summary>
    /// Drops any exception from whichever method this is attached to, leaving its result as it
    /// stands.
    /// </summary>
    private static Exception Safe_Null_Finalizer(Exception __exception)
    {
        return null;
    }

    /// <summary>
    /// Resolves the bot and minion reflection handles on first use. The flag is set before the
    /// lookups, so a failed or partial lookup is never retried and missing members stay null.
    /// </summary>
    private static void InitBotReflection()
    {
        if (_botReflectionInitialized) return;
        _botReflectionInitialized = true;
        try
        {
            _charExtType = AccessTools.TypeByName("RoundsWithBots.Extensions.CharacterDataExtension");
            if (_charExtType != null)
            {
                _charExtGetAddDataMethod = AccessTools.Method(_charExtType, "GetAdditionalData", new[] { typeof(CharacterData) });
                var addDataType = _charExtGetAddDataMethod?.ReturnType;
                if (addDataType != null)
                {
                    _charExtIsBotProp = AccessTools.Property(addDataType, "IsBot");
                }
            }

            // BotsManager is looked up under two type names. Both a "botList" field and a
            // "BotList" property are stored, leaving readers free to use whichever exists.
            _botsManagerType = AccessTools.TypeByName("RoundsWithBots.Handlers.BotsManager") ?? 
                               AccessTools.TypeByName("RoundsWithBots.BotsManager");
            if (_botsManagerType != null)
            {
                _botsManagerInstanceProp = AccessTools.Property(_botsManagerType, "Instance");
                _botsManagerBotListField = AccessTools.Field(_botsManagerType, "botList");
                _botsManagerBotListProp = AccessTools.Property(_botsManagerType, "BotList");
            }

            _moddingCharExtType = AccessTools.TypeByName("ModdingUtils.Extensions.CharacterDataExtension");
            if (_moddingCharExtType != null)
            {
                _moddingCharExtGetAddDataMethod = AccessTools.Method(_moddingCharExtType, "GetAdditionalData", new[] { typeof(CharacterData) });
                var addDataType = _moddingCharExtGetAddDataMethod?.ReturnType;
                if (addDataType != null)
                {
                    // An isAIMinion property is preferred over a field of that name. The stored
                    // member can therefore be either kind, and readers must handle both.
                    var isAIMinionProp = AccessTools.Property(addDataType, "isAIMinion");
                    if (isAIMinionProp != null)
                    {
                        _moddingCharExtIsMinionMember = isAIMinionProp;
                    }
                    else
                    {
                        var isAIMinionField = AccessTools.Field(addDataType, "isAIMinion");
                        if (isAIMinionField != null)
                        {
                            _moddingCharExtIsMinionMember = isAIMinionField;
                        }
                    }
                }
            }
        }
        catch
        {
        }
    }

    #endregion
    }
}
