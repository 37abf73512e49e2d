/*
 * Checks fixes in add-on mods for menu and game-setup code: player followers, spotlight fades,
 * private room mode changes, theme colours, cyber card frames, the toggle and sandbox card menus,
 * Root category sorting, stat text, rarity lookup, curse drawing and effect toggles. Most tests
 * first call a patched method with a missing object or a null argument, where it must return
 * without throwing. They then supply the object and check the result. CardManager.cards,
 * categories and the menu dictionaries are static and shared, so tests that read them clear them
 * first.
 */
using System;
using System.Collections.Generic;
using CardsPlusPlugin.Cards.Cyberpunk;
using RarityLib.Utils;
using RootCore.Patches;
using RoundsMod.Patches;
using RoundsToggleEffectsMod;
using RWF.UI;
using SandboxImprovements.Utilities;
using ToggleCardsCategories;
using UnboundLib.GameModes;
using UnboundLib.Utils;
using UnboundLib.Utils.UI;
using UnityEngine;
using UnityEngine.UI;
using WillsWackyManagers.Utils;
using Xunit;
using Object = UnityEngine.Object;

namespace RoundsPatchworkPlus.Tests
{
    public class AddonMenuTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so TestHost.Start runs before each one.
        /// </summary>
        public AddonMenuTests() => TestHost.Start();

        /// <summary>
        /// Builds a bare CardInfo on its own GameObject, using the name for both the object and
        /// cardName, with the given categories.
        /// </summary>
        static CardInfo NewCard(string name, params CardCategory[] categories)
        {
            var card = new GameObject(name).AddComponent<CardInfo>();
            card.cardName = name;
            card.categories = categories;
            return card;
        }

        /// <summary>
        /// Minimal game mode handler that keeps the last GameSettings passed to it, so tests can
        /// use Assert.Same to check which settings object reached the mode.
        /// </summary>
        class Mode : IGameModeHandler
        {
            public string Name => "Test mode";
            public GameSettings Settings { get; private set; }
            public void SetSettings(GameSettings settings) => Settings = settings;
        }

        [Fact]
        public void FollowersOfUnsetOrDestroyedPlayersAreDestroyed()
        {
            var player = new GameObject("player").AddComponent<Player>();
            player.transform.position = new Vector3(3, 4);
            var rwf = new GameObject("rwf").AddComponent<FollowPlayer>();
            var wwc = new GameObject("wwc").AddComponent<WWC.UI.FollowPlayer>();
            rwf.player = player;
            wwc.player = player;
            // Each follower kind copies the player's position, (3, 4), on Update.
            rwf.Call("Update");
            wwc.Call("Update");
            Assert.Equal(player.transform.position, rwf.transform.position);
            Assert.Equal(player.transform.position, wwc.transform.position);

            // A follower whose player was never set, and followers whose player was destroyed,
            // remove themselves on their next Update. The final check relies on Unity's overloaded
            // == reporting destroyed objects as null.
            var unset = new GameObject("unset").AddComponent<FollowPlayer>();
            unset.Call("Update");
            Object.Destroy(player.gameObject);
            rwf.Call("Update");
            wwc.Call("Update");
            Assert.True(unset == null && rwf == null && wwc == null);
        }

        [Fact]
        public void SpotlightWaitsForItsBackgroundAndFadesQuickly()
        {
            // With BG null, SetShadowOpacity must return without effect. Once BG exists, the
            // opacity lands in the Image's alpha.
            PlayerSpotlight.BG = null;
            PlayerSpotlight.SetShadowOpacity(0.5f);
            PlayerSpotlight.BG = new GameObject("BG", typeof(Image));
            PlayerSpotlight.SetShadowOpacity(0.5f);
            Assert.Equal(0.5f, PlayerSpotlight.BG.GetComponent<Image>().color.a);

            // Both calls ask for a delay of 1, but the stored delay is 0. Neither stored time
            // equals its argument: 0.01 becomes 0.05 and 1 becomes 0.18.
            PlayerSpotlight.FadeIn(0.01f, 1f);
            Assert.Equal((0.05f, 0f), (PlayerSpotlight.fadeTime, PlayerSpotlight.fadeDelay));
            PlayerSpotlight.FadeOut(1f, 1f);
            Assert.Equal((0.18f, 0f), (PlayerSpotlight.fadeTime, PlayerSpotlight.fadeDelay));
        }

        [Fact]
        public void RoomWithoutHeaderSetsTheGameModeDirectly()
        {
            // The handler is registered under its Name and the current mode is cleared, so
            // SetGameSettings has to select the mode itself.
            var mode = new Mode();
            GameModeManager.handlers[mode.Name] = mode;
            GameModeManager.SetGameMode(null);
            var room = new GameObject("room").AddComponent<RWF.PrivateRoomHandler>();
            var settings = new GameSettings();
            // With no room instance, SetGameSettings still switches the current mode and hands
            // this same settings object to the handler.
            RWF.PrivateRoomHandler.instance = null;
            room.SetGameSettings(mode.Name, settings);
            Assert.Equal(mode.Name, GameModeManager.CurrentHandlerID);
            Assert.Same(settings, mode.Settings);

            // With an instance but no header text, the settings still reach the handler. Once a
            // header exists, its text is set to the mode name.
            RWF.PrivateRoomHandler.instance = room;
            var noHeader = new GameSettings();
            room.SetGameSettings(mode.Name, noHeader);
            Assert.Same(noHeader, mode.Settings);

            room.gamemodeHeaderText = new GameObject("header").AddComponent<Text>();
            room.SetGameSettings(mode.Name, settings);
            Assert.Equal(mode.Name, room.gamemodeHeaderText.text);
        }

        [Fact]
        public void ThemeColorsFallBackToWhiteAndSettingsPageNeverThrows()
        {
            var red = new Color(1, 0, 0);
            // GetThemeColor returns the targetColor of the matching theme entry, and white for a
            // type with no entry.
            CardChoice.instance = new GameObject("choice").AddComponent<CardChoice>();
            CardChoice.instance.cardThemes = new[] { new CardThemeColor { themeType = CardThemeColor.CardThemeColorType.DestructiveRed, targetColor = red } };
            Assert.Equal(red, DeckCustomization.RarityUtils.GetThemeColor(CardThemeColor.CardThemeColorType.DestructiveRed));
            Assert.Equal(Color.white, DeckCustomization.RarityUtils.GetThemeColor(CardThemeColor.CardThemeColorType.ColdBlue));

            // NewGUI must accept a null menu. With CardChoice.instance gone, it still adds exactly
            // one child to a real menu.
            DeckCustomization.DeckCustomization.NewGUI(null);
            CardChoice.instance = null;
            var menu = new GameObject("menu");
            DeckCustomization.DeckCustomization.NewGUI(menu);
            Assert.Equal(1, menu.transform.childCount);
        }

        [Fact]
        public void CyberCardEffectSkipsMissingPartsAndSwallowsFrameErrors()
        {
            // SetFont and CreateFrame are first called on an object with no canvas, where they
            // must not throw.
            var effect = new GameObject("effect").AddComponent<CyberCardEffect>();
            effect.SetFont();
            CardsPlusPlugin.Assets.ElectricFrame = new GameObject("Electric Frame");
            effect.CreateFrame();

            // With a child Canvas, CreateFrame adds nothing while the ElectricFrame asset is null,
            // and adds one child once the asset is set.
            var canvas = new GameObject("canvas").AddComponent<Canvas>();
            canvas.transform.SetParent(effect.transform);
            CardsPlusPlugin.Assets.ElectricFrame = null;
            effect.CreateFrame();
            Assert.Equal(0, canvas.transform.childCount);

            CardsPlusPlugin.Assets.ElectricFrame = new GameObject("Electric Frame");
            effect.CreateFrame();
            Assert.Equal(1, canvas.transform.childCount);
        }

        [Fact]
        public void CardManagerSkipsNullCardsAndStartsInOrder()
        {
            // DisableCard with a null card must return quietly.
            CardManager.DisableCard(null, true);

            // The keys differ only by case and one card has a blank category, so this setup shows
            // both the key ordering and the blank-category fallback.
            CardManager.cards.Clear();
            CardManager.cards["b"] = new Card(" ", NewCard("b"));
            CardManager.cards["B"] = new Card("Zed", NewCard("B"));
            CardManager.cards["a"] = new Card("Extra", NewCard("a"));
            CardManager.categories.Clear();
            // Trace: " Extra " trims to Extra, "" is dropped, "extra" duplicates Extra and goes,
            // Vanilla moves first, Root is inserted after it, and the card category Zed is
            // appended. The result is Vanilla, Root, Extra, Other, Zed.
            CardManager.categories.AddRange(new[] { " Extra ", "", "extra", "Other", "Vanilla" });
            CardManager.categoryBools.Clear();
            CardManager.FirstStartCallbacks.Clear();
            var seen = new List<int>();
            // The first callback throws. The second must still run and receive all three cards,
            // and exactly one suppression message is logged.
            CardManager.FirstStartCallbacks.Add(cards => throw new InvalidOperationException("bad callback"));
            CardManager.FirstStartCallbacks.Add(cards => seen.Add(cards.Length));
            int errors = TestHost.LogCount("FirstStartCallback error suppressed");

            CardManager.FirstTimeStart();

            var expected = new[] { "Vanilla", "Root", "Extra", "Other", "Zed" };
            // Ordinal order puts uppercase B before a and b. The card with category " " ends up in
            // Vanilla, and every category gets an enabled entry in categoryBools.
            Assert.Equal(new[] { "B", "a", "b" }, CardManager.cards.Keys);
            Assert.Equal(expected, CardManager.categories);
            Assert.Equal("Vanilla", CardManager.cards["b"].category);
            Assert.Equal(expected, CardManager.categoryBools.Keys);
            Assert.All(CardManager.categoryBools.Values, entry => Assert.True(entry.Value));
            Assert.Equal(new[] { 3 }, seen);
            Assert.Equal(errors + 1, TestHost.LogCount("FirstStartCallback error suppressed"));
        }

        [Fact]
        public void CardMenuStartCleansCategoriesAndHidesStuckCanvases()
        {
            // Stale entries are placed in both menus' static dictionaries, to show that Start
            // rebuilds or empties them.
            CardManager.cards.Clear();
            CardManager.cards["x"] = new Card("Extra", NewCard("x"));
            CardManager.categories.Clear();
            // This is the same cleanup as FirstTimeStart: the padded and case-only copies of Extra
            // collapse into one Extra, and Root follows Vanilla. Empty stays, although no card
            // uses it.
            CardManager.categories.AddRange(new[] { " Extra ", "", "extra", "Empty", "Vanilla" });
            ToggleCardsMenuHandler.scrollViews["stale"] = null;
            ToggleCardsMenuHandler.cardObjs["x"] = null;
            CardSpawnMenuHandler.ScrollViews["stale"] = null;
            CardSpawnMenuHandler.cardObjs["stale"] = null;
            // After Start, the categories manager's own list holds only Extra, so Empty, which no
            // card uses, is dropped there while it stays in CardManager.categories.
            var registered = new GameObject("categories").AddComponent<ToggleCardsCategoriesManager>().registeredCategories;
            registered.AddRange(new[] { "Extra", "Empty" });
            ToggleCardsMenuHandler.cardMenuCanvas = new GameObject("canvas");
            CardSpawnMenuHandler.cardMenuCanvas = new GameObject("sandbox canvas");
            // With menuOpenFromOutside set, Start keeps the toggle menu canvas active and hides
            // the sandbox canvas. Once the flag is cleared, the toggle canvas is hidden too.
            ToggleCardsMenuHandler.menuOpenFromOutside = true;
            var menu = new GameObject("menu").AddComponent<ToggleCardsMenuHandler>();

            menu.Call("Start");
            Assert.Equal(new[] { "Vanilla", "Root", "Extra", "Empty" }, CardManager.categories);
            // The scrollViews keys end up equal to the cleaned category list, with the stale key
            // gone. The sandbox's ScrollViews and cardObjs are emptied.
            Assert.Equal(CardManager.categories, ToggleCardsMenuHandler.scrollViews.Keys);
            Assert.Empty(CardSpawnMenuHandler.ScrollViews);
            Assert.Empty(CardSpawnMenuHandler.cardObjs);
            Assert.Equal(new[] { "Extra" }, registered);
            Assert.True(ToggleCardsMenuHandler.cardMenuCanvas.activeSelf);
            Assert.False(CardSpawnMenuHandler.cardMenuCanvas.activeSelf);

            ToggleCardsMenuHandler.menuOpenFromOutside = false;
            menu.Call("Start");
            Assert.False(ToggleCardsMenuHandler.cardMenuCanvas.activeSelf);
        }

        [Fact]
        public void MenuCardVisualsAreStretchedPlaceholders()
        {
            // Both menu handlers expose the same setup and update pair, so one loop runs the same
            // checks on each through delegates.
            var toggle = new GameObject("toggle").AddComponent<ToggleCardsMenuHandler>();
            var sandbox = new GameObject("sandbox").AddComponent<CardSpawnMenuHandler>();
            var card = NewCard("card");
            var handlers = new (Action<CardInfo, GameObject> setup, Action<GameObject, bool?> update)[]
            {
                (toggle.SetupCardVisuals, toggle.UpdateVisualsCardObj),
                (sandbox.SetupCardVisuals, sandbox.UpdateVisualsCardObj),
            };
            foreach (var (setup, update) in handlers)
            {
                var parent = new GameObject("parent", typeof(RectTransform));
                // A null card or a null parent adds nothing.
                setup(null, parent);
                setup(card, null);
                Assert.Equal(0, parent.transform.childCount);
                // On an empty RectTransform parent, setup adds one child named CardVisual that
                // fills it: anchors from 0 to 1 and zero offsets.
                setup(card, parent);
                var visual = Assert.IsType<RectTransform>(parent.transform.GetChild(0));
                Assert.Equal("CardVisual", visual.gameObject.name);
                Assert.Equal((Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero), (visual.anchorMin, visual.anchorMax, visual.offsetMin, visual.offsetMax));

                // A parent that already has three children gets no new one. After update, its
                // third child is a RectTransform with zero sizeDelta.
                var built = new GameObject("built");
                for (int i = 0; i < 3; i++) new GameObject("part").transform.SetParent(built.transform);
                setup(card, built);
                Assert.Equal(3, built.transform.childCount);
                update(built, false);
                Assert.Equal(Vector2.zero, Assert.IsType<RectTransform>(built.transform.GetChild(2)).sizeDelta);
            }
        }

        [Fact]
        public void RootCoreNeedsRootAndRarityMenuErrorsAreSwallowed()
        {
            // The two Root patches sort the Root list, here b then a, into a then b, but only when
            // CardManager.categories contains Root.
            var menu = new GameObject("menu").AddComponent<ToggleCardsMenuHandler>();
            var b = new GameObject("b");
            var a = new GameObject("a");
            menu.cardObjectsInCategory["Root"] = new List<GameObject> { b, a };
            CardManager.categories.Clear();
            // With Root missing from categories, both postfixes leave the order as b, a.
            ToggleCardsMenuPatch.Postfix(menu);
            ToggleCardsMenuPatchNew.Postfix(menu);
            Assert.Equal(new[] { b, a }, menu.cardObjectsInCategory["Root"]);

            CardManager.categories.Add("Root");
            ToggleCardsMenuPatch.Postfix(menu);
            Assert.Equal(new[] { a, b }, menu.cardObjectsInCategory["Root"]);
            // Reversing the list back to b, a shows that the second patch sorts on its own,
            // without relying on the first.
            menu.cardObjectsInCategory["Root"].Reverse();
            ToggleCardsMenuPatchNew.Postfix(menu);
            Assert.Equal(new[] { a, b }, menu.cardObjectsInCategory["Root"]);
            // With no Root entry in the dictionary, both postfixes must return without throwing.
            menu.cardObjectsInCategory.Clear();
            ToggleCardsMenuPatch.Postfix(menu);
            ToggleCardsMenuPatchNew.Postfix(menu);

            // A card object with an unknown name must not make the rarity prefix or showByRarity
            // throw.
            ToggleCardsMenuHandler.cardObjs.Clear();
            ToggleCardsMenuHandler.cardObjs["unknown"] = new GameObject("unknown");
            RarntyMenu.Patch.ToggleCardsMenuHandlerStart.Prefix(menu);
            RarntyMenu.Patch.showByRarity(new GameObject("unknown"));
        }

        [Fact]
        public void StatTextShowsReloadSecondsAndUntruncatedPercents()
        {
            var gun = new GameObject("gun").AddComponent<Gun>();
            var stats = gun.gameObject.AddComponent<CharacterStatModifiers>();
            gun.reloadTime = 0.75f;
            gun.reloadTimeAdd = 0.5f;
            gun.ammo = 3;
            gun.numberOfProjectiles = 3;
            gun.damage = 1.35f;
            stats.health = 0.8f;
            // Reload 0.75 gives (0.75 - 1) * 100 = -25%, with the flat 0.5 add shown in seconds.
            // Ammo 3 shows +3, three projectiles show +2, and damage 1.35 gives +35%.
            Assert.Equal("-25% (+0.5s)", StatCalculator.GetStatValue("Reload time", gun, stats));
            Assert.Equal("+3", StatCalculator.GetStatValue("Ammo", gun, stats));
            Assert.Equal("+2", StatCalculator.GetStatValue("Bullets", gun, stats));
            Assert.Equal("+35%", StatCalculator.GetStatValue("Damage", gun, stats));
            // In single precision, 0.8f minus 1 is slightly above -0.2, so -20% needs rounding;
            // truncation would print -19%.
            Assert.Equal("-20%", StatCalculator.GetStatValue("Health", gun, stats));
            // A stat name the calculator does not handle, and an empty one, both give null.
            Assert.Null(StatCalculator.GetStatValue("Attack speed", gun, stats));
            Assert.Null(StatCalculator.GetStatValue("", gun, stats));
        }

        [Fact]
        public void AskMainTakesTheExistingCallOfDutyRarity()
        {
            // AddRarity runs only when the rarity is absent. Start must then adopt that same
            // object and copy its 0.3 into cardRarity.
            if (RarityUtils.GetRarity("Call of Duty") == null) RarityUtils.AddRarity("Call of Duty", 0.3f);
            ASK.Main.CodRarity = null;
            var main = new GameObject("ask").AddComponent<ASK.Main>();
            main.Call("Start");
            Assert.Same(RarityUtils.GetRarity("Call of Duty"), ASK.Main.CodRarity);
            Assert.Equal(0.3f, main.cardRarity);
        }

        [Fact]
        public void CurseConditionAnswersWithoutThrowing()
        {
            // Extreme debugging must be off by default.
            Assert.False(CurseManager.extremeDebugging);
            var curses = new GameObject("curses").AddComponent<CurseManager>();
            var player = new GameObject("player").AddComponent<Player>();
            var curse = NewCard("curse", curses.countAsCurseCategory);
            // The draw is allowed without a card, with a non-curse card, or with no player. A
            // curse card for a player is refused until canDrawCurses marks that player true.
            Assert.True(curses.CanDrawCursesCondition(player, null));
            Assert.True(curses.CanDrawCursesCondition(player, NewCard("plain")));
            Assert.True(curses.CanDrawCursesCondition(null, curse));
            Assert.False(curses.CanDrawCursesCondition(player, curse));
            curses.canDrawCurses[player] = true;
            Assert.True(curses.CanDrawCursesCondition(player, curse));
        }

        [Fact]
        public void PerformanceImprovementsKeepsParticlesAndCardArt()
        {
            // Player particles must stay enabled by default, and CycleArt on a fresh object must
            // not throw.
            Assert.False(PerformanceImprovements.PerformanceImprovements.DisablePlayerParticles);
            new GameObject("performance").AddComponent<PerformanceImprovements.PerformanceImprovements>().CycleArt();
        }

        [Fact]
        public void ChromaticAberrationToggleWaitsForItsEffect()
        {
            // With no aberration object, the toggle changes nothing, not even the toggles counter.
            // Once the object exists, it is renamed "on".
            ToggleEffectsMod.ChromaticAbberation = null;
            int toggles = ToggleEffectsMod.toggles;
            ToggleEffectsMod.OnChromaticAbberationToggled(true);
            Assert.Equal(toggles, ToggleEffectsMod.toggles);
            ToggleEffectsMod.ChromaticAbberation = new GameObject("aberration");
            ToggleEffectsMod.OnChromaticAbberationToggled(true);
            Assert.Equal("on", ToggleEffectsMod.ChromaticAbberation.name);
        }
    }
}
