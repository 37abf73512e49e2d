/*
 * Checks the handling of computer-controlled players: input setup, character selection, the rules
 * that tell bots from humans, simultaneous card picks, bot card choice and the movement AI. The
 * constructor builds a PlayerManager holding human 0 and bot 5. Dispose puts back the static
 * Photon, time, input and phase state that tests change. Pick tests drive the shared State
 * directly, then read its results and the NetworkingManager.sent list to see what a round
 * produced.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using EveryonePicks;
using InControl;
using Photon.Pun;
using RoundsPatchworkPlus.Patches;
using RoundsWithBots.AI.Movement;
using RoundsWithBots.Handlers;
using RWF.GameModes;
using UnboundLib.Networking;
using UnityEngine;
using Xunit;

namespace RoundsPatchworkPlus.Tests
{
    public class BotTests : IDisposable
    {
        /// <summary>
        /// Player 0 is a human and player 5 is flagged as a bot. Some tests add more players with
        /// other IDs.
        /// </summary>
        readonly Player human, bot;

        /// <summary>
        /// Each test starts with a fresh PlayerManager and no bot manager or card picker handler,
        /// so bots from one test do not reach another.
        /// </summary>
        public BotTests()
        {
            TestHost.Start();
            PlayerManager.instance = new GameObject("players").AddComponent<PlayerManager>();
            BotsManager.Instance = null;
            BotCardPickerHandler.Instance = null;
            human = NewPlayer(0, false);
            bot = NewPlayer(5, true);
        }

        /// <summary>
        /// Restores the static flags tests change: offline master client, a 60 fps frame time, no
        /// pressed keys and no active pick phase.
        /// </summary>
        public void Dispose()
        {
            PhotonNetwork.OfflineMode = true;
            PhotonNetwork.InRoom = false;
            PhotonNetwork.IsMasterClient = true;
            Time.deltaTime = 1f / 60f;
            Input.pressedThisFrame.Clear();
            State.phaseActive = false;
        }

        /// <summary>
        /// Builds a player with CharacterData and GeneralInput, using id as both player and team
        /// ID. It sets the bot flag through the mod's extension data and registers the player with
        /// PlayerManager.
        /// </summary>
        static Player NewPlayer(int id, bool isBot)
        {
            var go = new GameObject("player" + id);
            Player p = go.AddComponent<Player>();
            p.playerID = p.teamID = id;
            p.data = go.AddComponent<CharacterData>();
            p.data.player = p;
            p.data.input = go.AddComponent<GeneralInput>();
            RoundsWithBots.Extensions.CharacterDataExtension.GetAdditionalData(p.data).IsBot = isBot;
            PlayerManager.instance.players.Add(p);
            return p;
        }

        /// <summary>
        /// Adds a child object with the given components, used to give a player an AI script or a
        /// name label.
        /// </summary>
        static Player WithChild(Player p, params Type[] components)
        {
            new GameObject("child", components).transform.SetParent(p.transform);
            return p;
        }

        /// <summary>
        /// Builds a character selection for p with three HoverEvent face children.
        /// </summary>
        static CharacterSelectionInstance Selection(Player p)
        {
            var selection = new GameObject("selection").AddComponent<CharacterSelectionInstance>();
            selection.currentPlayer = p;
            for (int i = 0; i < 3; i++) new GameObject("face", typeof(HoverEvent)).transform.SetParent(selection.transform);
            return selection;
        }

        static CardInfo Card(string name)
        {
            CardInfo card = new GameObject(name).AddComponent<CardInfo>();
            card.name = card.cardName = name;
            return card;
        }

        /// <summary>
        /// Replaces CardChoice.instance with one whose cards array is the given offer.
        /// </summary>
        static void Offer(params CardInfo[] cards)
        {
            CardChoice.instance = new GameObject("choice").AddComponent<CardChoice>();
            CardChoice.instance.cards = cards;
        }

        [Fact]
        public void PatchAllInstallsSetAIPostfix()
        {
            // SetAI must leave the bot with the Null device and the Null input type, and no
            // Harmony patch error may be logged.
            bot.data.input.inputType = GeneralInput.InputType.Keyboard;
            bot.data.SetAI();
            Assert.Same(InputDevice.Null, bot.data.playerActions.Device);
            Assert.Equal(GeneralInput.InputType.Null, bot.data.input.inputType);
            Assert.Equal(0, TestHost.LogCount("Error applying Harmony patches"));
        }

        [Fact]
        public void BotSelectionShowsItsFaceAndReadiesUp()
        {
            // The human moves from face 0 to face 1 by pressing down.
            human.data.playerActions = new PlayerActions();
            human.data.playerActions.Down.WasPressed = true;
            CharacterSelectionInstance humanSelection = Selection(human);
            humanSelection.Call("Update");
            Assert.Equal(1, humanSelection.currentlySelectedFace);

            CharacterSelectionInstance botSelection = Selection(bot);
            botSelection.currentlySelectedFace = 1;
            // A bot takes time to ready up. After one 0.3 s frame, only its chosen face is shown
            // and it is still unready; a second frame readies it.
            Time.deltaTime = 0.3f;
            botSelection.Call("Update");
            Assert.False(botSelection.isReady);
            Assert.Same(InputDevice.Null, bot.data.playerActions.Device);
            Assert.Equal(GeneralInput.InputType.Null, bot.data.input.inputType);
            Assert.Equal(new[] { false, true, false }, botSelection.GetComponentsInChildren<HoverEvent>(true).Select(f => f.gameObject.activeSelf));
            botSelection.Call("Update");
            Assert.True(botSelection.isReady);

            // Pressing R readies a bot selection in that same Update.
            CharacterSelectionInstance keyed = Selection(NewPlayer(6, true));
            Input.pressedThisFrame.Add(KeyCode.R);
            keyed.Call("Update");
            Assert.True(keyed.isReady);
        }

        [Fact]
        public void HumanReadyUpReadiesBots()
        {
            // Readying the human readies every bot selection, but not another human's.
            CharacterSelectionInstance botSelection = Selection(bot);
            CharacterSelectionInstance otherHuman = Selection(NewPlayer(1, false));
            Selection(human).ReadyUp();
            Assert.True(botSelection.isReady);
            Assert.False(otherHuman.isReady);
        }

        [Fact]
        public void IsBotPlayerRules()
        {
            // Each of these counts as a bot for a different reason: the IsBot flag, a place in
            // botList or BotList, input controlled elsewhere, a PlayerAIPhilip child, the AI
            // minion flag, or "[bot]" in the name text.
            Player listed = NewPlayer(7, false), inList = NewPlayer(8, false), remote = NewPlayer(9, false);
            BotsManager.Instance = new BotsManager { botList = new[] { listed }, BotList = new List<Player> { inList } };
            remote.data.input.controlledElseWhere = true;
            Player minion = NewPlayer(11, false);
            ModdingUtils.Extensions.CharacterDataExtension.GetAdditionalData(minion.data).isAIMinion = true;
            Player named = WithChild(NewPlayer(12, false), typeof(PlayerName), typeof(TMPro.TextMeshProUGUI));
            named.GetComponentInChildren<TMPro.TextMeshProUGUI>().text = "Ann [bot]";
            foreach (Player p in new[] { bot, listed, inList, remote, WithChild(NewPlayer(10, false), typeof(PlayerAIPhilip)), minion, named })
                Assert.True(ModSafetyFixesPatch.IsBotPlayer(p), "player " + p.playerID);

            // A PlayerAIPhilip child does not make a bot of the human with ID 0, or of a player
            // placed first in the players list. A plain player is not a bot either.
            Player first = WithChild(NewPlayer(13, false), typeof(PlayerAIPhilip));
            PlayerManager.instance.players.Insert(0, first);
            foreach (Player p in new[] { WithChild(human, typeof(PlayerAIPhilip)), first, NewPlayer(14, false) })
                Assert.False(ModSafetyFixesPatch.IsBotPlayer(p), "player " + p.playerID);
        }

        [Fact]
        public void IsLocalPlayerIsFalseForBotsLoggedOnceARound()
        {
            // The interception is logged once per round: two calls for the bot add one line. A new
            // SeedPickers call starts a new round, which logs again.
            string line = "IsLocalPlayer for bot 5 intercepted";
            State.SeedPickers(new List<Player>());
            int logs = TestHost.LogCount(line);
            Assert.False(State.IsLocalPlayer(bot));
            Assert.False(State.IsLocalPlayer(bot));
            Assert.True(State.IsLocalPlayer(human));
            Assert.Equal(logs + 1, TestHost.LogCount(line));
            State.SeedPickers(new List<Player>());
            State.IsLocalPlayer(bot);
            Assert.Equal(logs + 2, TestHost.LogCount(line));
        }

        [Fact]
        public void SeedPickersPicksForBots()
        {
            Offer(Card("A"));
            State.entitlements.Clear();
            State.results.Clear();
            NetworkingManager.sent.Clear();
            // Offline, with two entitlements for the bot, both picks are stored as
            // token|player|index|card rows and the bot's session count and status are recorded.
            // Nothing is sent.
            State.phaseActive = true;
            int t = State.phaseToken;
            State.entitlements[5] = 2;
            State.SeedPickers(new List<Player> { human, bot });
            Assert.Equal(new[] { t + "|5|0|A", t + "|5|1|A" }, State.results);
            Assert.Equal(2, State.sessionsDone[5]);
            Assert.True(State.statuses[5]);
            Assert.Empty(NetworkingManager.sent);

            // Online as master, an entitlement of 0 still yields one pick. The result,
            // session-done and status RPCs go out in that order.
            PhotonNetwork.OfflineMode = false;
            PhotonNetwork.InRoom = true;
            State.entitlements[5] = 0;
            State.results.Clear();
            State.SeedPickers(new List<Player> { bot });
            Assert.Equal(new[] { t + "|5|0|A" }, State.results);
            string p = "EveryonePicksPlugin.RPCA_Simul";
            Assert.Equal(new[] { p + $"Result({t},5,0,A,False)", p + $"SessionDone({t},5,1)", p + $"Status({t},5,0,True,30)" }, NetworkingManager.sent);

            // No picks result when not master, when the phase is inactive, or when the phase token
            // changes while the bot's pick routine is running. The final empty check covers all
            // three cases.
            PhotonNetwork.IsMasterClient = false;
            State.results.Clear();
            State.SeedPickers(new List<Player> { bot });
            PhotonNetwork.OfflineMode = true;
            State.phaseActive = false;
            State.SeedPickers(new List<Player> { bot });
            State.phaseActive = true;
            // The private routine is fetched by reflection and advanced one step. The token is
            // then bumped before the routine is drained.
            var routine = (IEnumerator)typeof(ModSafetyFixesPatch).GetMethod("BotSimultaneousPickRoutine", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { bot });
            routine.MoveNext();
            State.phaseToken++;
            while (routine.MoveNext()) { }
            Assert.Empty(State.results);
        }

        [Fact]
        public void ChooseCardForBotSkipsNotForBotsAndAsksTheBotAI()
        {
            CardInfo a = Card("A"), b = Card("B"), banned = Card("Banned");
            banned.blacklistedCategories = new[] { new CardCategory { name = "NotForBots" } };
            Offer(a, b);
            // Ten tries guard against a random pick. A NotForBots card is avoided while another
            // option exists and taken when it is the only one; an empty list gives null.
            for (int i = 0; i < 10; i++) Assert.Same(a, ModSafetyFixesPatch.ChooseCardForBot(bot, new List<CardInfo> { a, banned }));
            Assert.Same(banned, ModSafetyFixesPatch.ChooseCardForBot(bot, new List<CardInfo> { banned }));
            Assert.Null(ModSafetyFixesPatch.ChooseCardForBot(bot, new List<CardInfo>()));

            // With the bot card picker present, the bot that already holds A gets B every time,
            // and CardChoice.pickrID is still 2 afterwards.
            BotCardPickerHandler.Instance = new BotCardPickerHandler();
            CardChoice.instance.pickrID = 2;
            bot.data.currentCards.Add(a);
            for (int i = 0; i < 10; i++) Assert.Same(b, ModSafetyFixesPatch.ChooseCardForBot(bot, new List<CardInfo> { a, b }));
            Assert.Equal(2, CardChoice.instance.pickrID);
        }

        [Fact]
        public void ApplyRowAssignsBotPicks()
        {
            CardInfo a = Card("A"), b = Card("B"), source = Card("Source");
            b.cardName = "Bee";
            b.sourceCard = source;
            b.gameObject.AddComponent<ApplyCardStats>();
            Offer(a, b);
            CardBarHandler.instance = new GameObject("bar").AddComponent<CardBarHandler>();
            // Offline, row 5|0 gives the bot A. Online, 5|1, which is listed in locallyProduced,
            // is applied, while 5|2 is not.
            State.ApplyRow("5|0|x|A");
            PhotonNetwork.OfflineMode = false;
            State.locallyProduced.Add("5|1");
            State.ApplyRow("5|1|x|B");
            State.ApplyRow("5|2|x|A");
            PhotonNetwork.OfflineMode = true;
            // Rows with three fields, a non-numeric player, an empty card name, or player 0 as
            // target add no cards.
            foreach (string row in new[] { "5|0|A", "x|0|x|A", "5|0|x|", "0|0|x|A" }) State.ApplyRow(row);
            Assert.Equal(new[] { a, b }, bot.data.currentCards);
            Assert.Empty(human.data.currentCards);
            // The card bar receives B's sourceCard rather than B itself.
            Assert.Equal(new[] { a, source }, CardBarHandler.instance.cards);
        }

        [Fact]
        public void AiPickCardWaitsOutTheSimultaneousPhase()
        {
            CardInfo a = Card("A");
            Offer(a);
            // pickrID 5 points the pick at the bot. No card is added while the simultaneous phase
            // is active, and A is added once the phase has ended.
            CardChoice.instance.pickrID = 5;
            var handler = new BotCardPickerHandler();
            State.phaseActive = true;
            human.StartCoroutine(handler.AiPickCard());
            Assert.Empty(bot.data.currentCards);
            State.phaseActive = false;
            human.StartCoroutine(handler.AiPickCard());
            Assert.Equal(new[] { a }, bot.data.currentCards);
        }

        [Fact]
        public void PathfindErrorsAreSwallowed()
        {
            // On a bare object, Update and a pathfind attempt must not throw, and the attempt
            // returns null.
            var module = new GameObject("path").AddComponent<AIPathfindModule>();
            module.Call("Update");
            Assert.Null(module.AttemptPathfindToTarget(Vector2.one));
        }

        [Fact]
        public void BotWithoutTargetNodeWalksJumpsAndTurnsWhenStuck()
        {
            // Putting the human on the bot's team leaves player 6 as the only enemy.
            human.teamID = bot.teamID;
            Player enemy = NewPlayer(6, false);
            enemy.transform.position = new Vector3(0, 5);
            bot.data.jump = bot.gameObject.AddComponent<PlayerJump>();
            var move = new GameObject("move").AddComponent<AIMovementModule>();
            move.pathfindingHandler = move.gameObject.AddComponent<AIPathfindModule>();
            move.playerAPI = bot.gameObject.AddComponent<PlayerAPI>();
            move.playerAPI.player = bot;
            move.playerAPI.data = bot.data;
            GeneralInput input = bot.data.input;
            Time.deltaTime = 0.25f;

            // An enemy straight above makes the bot jump once, with no horizontal input.
            move.PathfindPlayer();
            Assert.True(move.isJumping && input.jumpIsPressed && input.jumpWasPressed);
            Assert.Equal(1, bot.data.jump.jumps);
            Assert.Equal(0f, input.direction.x);

            move.isJumping = false;
            // With the enemy to the right, the bot walks right. The next call adds a jump while
            // still walking right, and the call after that turns the bot left.
            enemy.transform.position = new Vector3(1, 0);
            move.PathfindPlayer();
            Assert.Equal(1f, input.direction.x);
            Assert.False(move.isJumping);
            move.PathfindPlayer();
            Assert.True(move.isJumping);
            Assert.Equal(1f, input.direction.x);
            move.PathfindPlayer();
            Assert.Equal(-1f, input.direction.x);

            var rwf = new GameObject("rwf").AddComponent<RWFGameMode>();
            // Round start clears the turned direction, so the bot walks right again.
            rwf.DoRoundStart();
            move.PathfindPlayer();
            Assert.Equal(1f, input.direction.x);
            // With an exit portal at x 0.5 and an entry portal at x -10, a point start sends the
            // bot left, away from the enemy at x 1.
            var exit = new GameObject("exit").AddComponent<Root_Maps.Scripts.Portal>();
            exit.Exit = true;
            exit.transform.position = new Vector3(0.5f, 0);
            var entry = new GameObject("entry").AddComponent<Root_Maps.Scripts.Portal>();
            entry.transform.position = new Vector3(-10, 0);
            rwf.DoPointStart();
            move.PathfindPlayer();
            Assert.Equal(-1f, input.direction.x);
            UnityEngine.Object.Destroy(exit.gameObject);
            UnityEngine.Object.Destroy(entry.gameObject);

            // A dead enemy, a dead bot or a missing playerAPI all leave input.direction at the (9,
            // 9) marker.
            input.direction = new Vector3(9, 9);
            enemy.data.dead = true;
            move.PathfindPlayer();
            enemy.data.dead = false;
            bot.data.dead = true;
            move.PathfindPlayer();
            move.playerAPI = null;
            move.PathfindPlayer();
            Assert.Equal(9f, input.direction.x);
        }
    }
}
