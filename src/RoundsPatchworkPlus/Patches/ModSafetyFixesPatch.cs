/*
 * Holds the shared static state of the static partial class ModSafetyFixesPatch; no methods are
 * declared here. There are two kinds of state: boolean flags that all start false, and cached
 * reflection handles (Type, FieldInfo, MethodInfo, PropertyInfo, MemberInfo) that all start null.
 * Because every member is static, each holds a single value for the whole process, and every
 * partial declaration of the class shares it.
 */
using System;
using System.Reflection;
using UnityEngine;
using HarmonyLib;
using BepInEx.Bootstrap;
using UnboundLib;
using Photon.Pun;

namespace RoundsPatchworkPlus.Patches
{
    public static partial class ModSafetyFixesPatch
    {
        /// <summary>
        /// Starts false. It is a single static value, so any code that sets it is visible to every
        /// partial declaration of the class.
        /// </summary>
        private static bool _isApplying = false;
        /// <summary>
        /// Each flag in these groups starts false and stays false until some code assigns it.
        /// Nothing here resets them, so a flag that is set stays set for the rest of the process.
        /// </summary>
        private static bool _patchedRwfFollow = false;
        private static bool _patchedWwcFollow = false;
        private static bool _patchedRwfSpotlight = false;
        private static bool _patchedUnboundColor = false;
        private static bool _patchedGoBack = false;

        private static bool _patchedDeckCustomization = false;
        private static bool _patchedCardsPlus = false;
        private static bool _patchedDemonicPact = false;
        private static bool _patchedModdingUtils = false;

        private static bool _patchedPCE = false;
        private static bool _patchedWWCPlasma = false;
        private static bool _patchedRwfRoomHandler = false;
        private static bool _patchedClientSideBlock = false;
        private static bool _patchedToggleEffects = false;
        private static bool _patchedGravityPatch = false;
        private static bool _patchedPlayerManagerReset = false;
        private static bool _patchedPlayerFullReset = false;
        private static bool _patchedPerformanceImprovements = false;
        private static bool _patchedCosmicRounds = false;
        private static bool _patchedRayHitReflect = false;
        private static bool _patchedProjectileHit = false;
        private static bool _patchedPCESuperJump = false;
        private static bool _patchedExplosion = false;

        private static bool _patchedMapTransitionMove = false;
        private static bool _patchedPlayerManagerMove = false;
        private static bool _patchedSetPlayerSpriteLayer = false;
        private static bool _patchedOnDestroyCleanup = false;
        private static bool _patchedUnboundDisableCard = false;

        private static bool _patchedStatReveal = false;
        private static bool _patchedStarMono = false;
        private static bool _patchedRoundsWithBots = false;
        private static bool _patchedEveryonePicksBots = false;
        private static bool _patchedMenuLazyVisuals = false;
        private static bool _patchedSandboxLazyVisuals = false;
        private static bool _patchedFixSoundEffect = false;
        private static bool _patchedDoubleViEffect = false;
        private static bool _patchedCardChoiceTheme = false;
        private static bool _patchedBotSmartNavigation = false;
        private static bool _patchedFastTransitions = false;
        private static bool _patchedRwfFastTransitions = false;
        private static bool _patchedCpcHit = false;
        private static bool _patchedGameModeHooks = false;
        private static bool _patchedGauntletVisual = false;
        private static bool _patchedMenuDictionarySafety = false;
        private static bool _patchedCpcCoreHit = false;
        private static bool _patchedDuringReloadTrigger = false;
        private static bool _patchedTimeHandler = false;
        private static bool _patchedStickFightMaps = false;
        private static bool _patchedDeckCustomizationNewGUI = false;
        private static bool _patchedASKRarity = false;
        private static bool _patchedProjectileHitCoroutine = false;
        private static bool _patchedWwmCurseSpam = false;
        private static bool _patchedRwvOnDestroy = false;

        /// <summary>
        /// A null value means the field has not been looked up or was not found. Code that reads
        /// these must allow for null before calling GetValue or SetValue.
        /// </summary>
        private static FieldInfo _fieldWwmCurseCategory = null;
        private static FieldInfo _fieldWwmCountAsCurseCategory = null;
        private static FieldInfo _fieldWwmCanDrawCurses = null;

        /// <summary>
        /// These are stored as FieldInfo, so values are read per instance through reflection and
        /// not through direct member access.
        /// </summary>
        private static FieldInfo _fieldAIMovement_pathfindingHandler = null;
        private static FieldInfo _fieldAIMovement_isJumping = null;
        private static FieldInfo _fieldAIModule_playerAPI = null;
        private static FieldInfo _fieldAIPathfind_TargetNode = null;

        /// <summary>
        /// Cached MethodInfo handles start null. Any Invoke on them needs a null check first.
        /// </summary>
        private static MethodInfo _cachedUnboundSetupCardVisuals = null;
        private static MethodInfo _cachedSandboxSetupCardVisuals = null;

        /// <summary>
        /// This is kept apart from the handles below. Because a handle that was searched for and
        /// not found also stays null, a null handle alone cannot show whether a lookup was
        /// attempted.
        /// </summary>
        private static bool _botReflectionInitialized = false;
        
        /// <summary>
        /// Type, method and property handles are grouped per target type. Each starts null.
        /// </summary>
        private static Type _charExtType = null;
        private static MethodInfo _charExtGetAddDataMethod = null;
        private static PropertyInfo _charExtIsBotProp = null;

        private static Type _botsManagerType = null;
        private static PropertyInfo _botsManagerInstanceProp = null;
        /// <summary>
        /// The same member has both a FieldInfo and a PropertyInfo slot, so it can be resolved as
        /// either kind. At most one of them needs to be non-null for the member to be usable.
        /// </summary>
        private static FieldInfo _botsManagerBotListField = null;
        private static PropertyInfo _botsManagerBotListProp = null;

        private static Type _moddingCharExtType = null;
        private static MethodInfo _moddingCharExtGetAddDataMethod = null;
        /// <summary>
        /// This is typed as MemberInfo, the common base of FieldInfo and PropertyInfo. A reader
        /// must test which concrete type it holds before getting its value.
        /// </summary>
        private static MemberInfo _moddingCharExtIsMinionMember = null; 
    }
}
