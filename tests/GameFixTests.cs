/*
 * Covers player resets, colour IDs, move coroutines, sprite layers, destroy cleanups, time
 * restoration, game-mode hooks, bullet reflection and hits, explosions, card colours and the back
 * button. Each test builds only the objects it needs through Add and NewPlayer. It usually checks
 * first that a missing owner or a null argument causes no exception, then checks the result with
 * the owner present.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using InControl;
using UnboundLib.Extensions;
using UnboundLib.GameModes;
using UnityEngine;
using Xunit;
using static CardThemeColor.CardThemeColorType;

namespace RoundsPatchworkPlus.Tests
{
    /// <summary>The fixes on the game's own types, called the way the game calls them.</summary>
    public class GameFixTests
    {
        public GameFixTests() => TestHost.Start();

        /// <summary>
        /// Creates T on a new GameObject named after the type, optionally parented under another
        /// component's object.
        /// </summary>
        static T Add<T>(Component parent = null) where T : Component
        {
            var go = new GameObject(typeof(T).Name);
            if (parent != null) go.transform.SetParent(parent.transform);
            return go.AddComponent<T>();
        }

        /// <summary>
        /// Gives the player CharacterData at health 10, so a reset shows up as 100.
        /// </summary>
        static Player NewPlayer()
        {
            var p = Add<Player>();
            p.data = p.gameObject.AddComponent<CharacterData>();
            p.data.health = 10f;
            return p;
        }

        [Fact]
        public void FullResetSkipsBrokenPlayersAndSwallowsErrors()
        {
            // A player without data, a destroyed player and one with null currentCards must not
            // throw. The destroyed player's health stays 10, while the last player's health is
            // still reset to 100.
            Add<Player>().FullReset();
            var gone = NewPlayer();
            UnityEngine.Object.Destroy(gone.gameObject);
            gone.FullReset();
            Assert.Equal(10f, gone.data.health);
            var broken = NewPlayer();
            broken.data.currentCards = null;
            broken.FullReset();
            Assert.Equal(100f, broken.data.health);
        }

        [Fact]
        public void ResetCharactersResetsOnlyHealthyPlayers()
        {
            // ResetCharacters clears the card bar and resets the player that has data, skipping
            // the one without. It also accepts a null players list.
            var bar = CardBarHandler.instance = Add<CardBarHandler>();
            bar.AddCard(0, Add<CardInfo>());
            var manager = Add<PlayerManager>();
            var healthy = NewPlayer();
            manager.players = new List<Player> { healthy, Add<Player>() };
            manager.ResetCharacters();
            Assert.Empty(bar.cards);
            Assert.Equal(100f, healthy.data.health);
            manager.players = null;
            manager.ResetCharacters();
        }

        [Fact]
        public void AssignColorIDTurnsNegativeIdsToZero()
        {
            var player = Add<Player>();
            // Negative IDs become 0; other IDs are kept.
            player.AssignColorID(-2);
            Assert.Equal(0, player.colorID());
            player.AssignColorID(3);
            Assert.Equal(3, player.colorID());
        }

        [Fact]
        public void MoveCoroutinesEndOnAnError()
        {
            // With a null target, each Move coroutine yields once and then ends instead of
            // throwing.
            foreach (IEnumerator move in new[] { Add<MapTransition>().Move(null, Vector3.one), Add<PlayerManager>().Move(null, Vector3.one) })
            {
                Assert.True(move.MoveNext());
                Assert.False(move.MoveNext());
            }
        }

        [Fact]
        public void SetPlayerSpriteLayerStartsOnlyWithPlayerSkinAndHeldWeapon()
        {
            // Start on an object with no player above it does nothing.
            Add<SetPlayerSpriteLayer>().Call("Start");
            var player = Add<Player>();
            player.playerID = 2;
            var skin = player.gameObject.AddComponent<PlayerSkinHandler>();
            var holding = player.gameObject.AddComponent<Holding>();
            var layer = Add<SetPlayerSpriteLayer>(player);
            // The layer is set only once the player has a skin handler and holds something. Player
            // ID 2 then gives layer 3 on both the skin and the holdable.
            layer.Call("Start");
            Assert.Equal(0, skin.spriteLayer);
            holding.holdable = Add<Holdable>();
            layer.Call("Start");
            Assert.Equal(3, skin.spriteLayer);
            Assert.Equal(3, holding.holdable.spriteLayer);
        }

        [Fact]
        public void OnDestroyCleanupsNeedTheirOwnerAndSwallowErrors()
        {
            // Destroying these cleanup components when they have no owner must not throw.
            UnityEngine.Object.Destroy(Add<EmpowerStopBlockObjectFollow>());
            UnityEngine.Object.Destroy(Add<ReloadTigger>());
            var block = Add<Block>();
            var follow = Add<EmpowerStopBlockObjectFollow>(block);
            block.followers.Add(follow.gameObject);
            var stats = Add<CharacterStatModifiers>();
            var reload = Add<ReloadTigger>(stats);
            stats.reloadTriggers.Add(reload);
            // Destroying each child removes it from its owner's followers or reloadTriggers list.
            UnityEngine.Object.Destroy(follow.gameObject);
            UnityEngine.Object.Destroy(reload.gameObject);
            Assert.Empty(block.followers);
            Assert.Empty(stats.reloadTriggers);
            // With the owner's list set to null, destroying must not throw.
            block.followers = null;
            stats.reloadTriggers = null;
            UnityEngine.Object.Destroy(Add<EmpowerStopBlockObjectFollow>(block));
            UnityEngine.Object.Destroy(Add<ReloadTigger>(stats));
        }

        [Fact]
        public void TimeHandlerRestoresStuckTimeOnlyInBattle()
        {
            var game = GameManager.instance = Add<GameManager>();
            var time = Add<TimeHandler>();
            // Both time values start below 1, and every Update sees 0.25 s of unscaled time.
            time.timeStop = 0.1f;
            time.gameOverTime = 0.3f;
            Time.unscaledDeltaTime = 0.25f;
            try
            {
                // Nothing is restored out of battle, and one battle frame is not enough. Leaving
                // battle restarts the count, so after the off frame timeStop still reads 0.1.
                time.Call("Update");
                game.battleOngoing = true;
                time.Call("Update");
                game.battleOngoing = false;
                time.Call("Update");
                Assert.Equal((0.1f, 0.3f), (time.timeStop, time.gameOverTime));
                game.battleOngoing = true;
                // Two consecutive battle frames restore timeStop to 1, and a third restores
                // gameOverTime.
                time.Call("Update");
                Assert.Equal(0.1f, time.timeStop);
                time.Call("Update");
                Assert.Equal((1f, 0.3f), (time.timeStop, time.gameOverTime));
                time.Call("Update");
                Assert.Equal(1f, time.gameOverTime);
            }
            finally
            {
                // Resets the statics this test changes, timeScale included, so later tests run at
                // normal speed.
                game.battleOngoing = false;
                Time.unscaledDeltaTime = 1f / 60f;
                Time.timeScale = 1f;
            }
        }

        [Fact]
        public void DuringReloadTriggerTakesTheGunAbove()
        {
            // Without a WeaponHandler above it, Update must not throw. Under one that has a gun,
            // it sets reloading.
            Add<DuringReloadTrigger>().Call("Update");
            var weapon = Add<WeaponHandler>();
            weapon.gun = weapon.gameObject.AddComponent<Gun>();
            var trigger = Add<DuringReloadTrigger>(weapon);
            trigger.Call("Update");
            Assert.True(trigger.reloading);
        }

        [Fact]
        public void PointVisualizerStartsFast()
        {
            var points = Add<PointVisualizer>();
            // Start sets the move and scale times to 0.1 s and the gap between steps to 0.05 s.
            points.Call("Start");
            Assert.Equal((0.1f, 0.1f, 0.05f), (points.timeToMove, points.timeToScale, points.timeBetween));
        }

        [Fact]
        public void ThrowingOrNullGameModeHooksBecomeEmpty()
        {
            const string warning = "Handled exception in GameMode hook";
            int warnings = TestHost.LogCount(warning);
            bool ran = false;
            // Three hooks share one name. The throwing hook logs one warning, the null once-hook
            // is skipped, and the working hook still runs.
            GameModeManager.AddHook("GameFixHook", gm => throw new InvalidOperationException("broken hook"));
            GameModeManager.AddOnceHook("GameFixHook", null);
            GameModeManager.AddHook("GameFixHook", gm => { ran = true; return new object[0].GetEnumerator(); });
            Add<GameManager>().StartCoroutine(GameModeManager.TriggerHook("GameFixHook"));
            Assert.True(ran);
            Assert.Equal(warnings + 1, TestHost.LogCount(warning));
        }

        [Fact]
        public void RayHitReflectFindsItsPartsOrGivesUp()
        {
            var bullet = Add<ProjectileHit>();
            var move = bullet.gameObject.AddComponent<MoveTransform>();
            move.velocity = new Vector3(1, -1);
            var reflect = Add<RayHitReflect>(bullet);
            var wall = new HitInfo { collider = Add<Collider2D>(), normal = Vector2.up, point = new Vector2(2, 0) };
            // A null or empty hit returns hasToReturn and leaves the velocity alone.
            Assert.Equal(HasToReturn.hasToReturn, reflect.DoHitEffect(null));
            Assert.Equal(HasToReturn.hasToReturn, reflect.DoHitEffect(new HitInfo()));
            Assert.Equal(new Vector3(1, -1), move.velocity);
            // A wall with an upward normal reflects (1, -1) to (1, 1) and moves the bullet to the
            // hit point (2, 0).
            reflect.DoHitEffect(wall);
            Assert.Equal(new Vector3(1, 1), move.velocity);
            Assert.Equal(new Vector3(2, 0), bullet.transform.position);
            // A reflect component with no ProjectileHit above it gives up with hasToReturn.
            Assert.Equal(HasToReturn.hasToReturn, Add<RayHitReflect>().DoHitEffect(wall));
        }

        [Fact]
        public void ProjectileHitMissesGoneViewsAndSwallowsErrors()
        {
            var target = Add<Photon.Pun.PhotonView>();
            target.ViewID = 30301;
            var data = target.gameObject.AddComponent<CharacterData>();
            var bullet = Add<ProjectileHit>();
            // An unknown view ID still moves the bullet to the hit point but damages no one. The
            // known ID takes health from 100 to 90.
            bullet.RPCA_DoHit(Vector2.one, Vector2.up, Vector2.zero, 30302);
            Assert.Equal((Vector3)Vector2.one, bullet.transform.position);
            Assert.Equal(100f, data.health);
            bullet.RPCA_DoHit(Vector2.zero, Vector2.up, Vector2.zero, 30301);
            Assert.Equal(90f, data.health);
            // Once the CharacterData is gone, hitting the view, Hit(null) and Update must all run
            // without throwing.
            UnityEngine.Object.Destroy(data);
            bullet.RPCA_DoHit(Vector2.zero, Vector2.up, Vector2.zero, 30301);
            bullet.Hit(null);
            bullet.Call("Update");
            UnityEngine.Object.Destroy(target.gameObject);
        }

        [Fact]
        public void AddPlayerToHeldSkipsInactiveBulletsAndNullHealth()
        {
            var bullet = Add<ProjectileHit>();
            var health = Add<HealthHandler>();
            var player = health.gameObject.AddComponent<Player>();
            // A null health handler is ignored, and a second add while the bullet is inactive is
            // skipped, so only one held player remains.
            bullet.AddPlayerToHeld(null);
            bullet.AddPlayerToHeld(health);
            bullet.gameObject.SetActive(false);
            bullet.AddPlayerToHeld(health);
            Assert.Same(player, Assert.Single(bullet.heldPlayers));
        }

        [Fact]
        public void ExplosionFindsOrAddsItsSpawnedAttack()
        {
            var first = Add<Player>();
            PlayerManager.instance = Add<PlayerManager>();
            PlayerManager.instance.players = new List<Player> { first };
            // A lone explosion gains a SpawnedAttack whose spawner is the first player in
            // PlayerManager.
            var lone = Add<Explosion>();
            lone.Explode();
            Assert.Same(first, lone.GetComponent<SpawnedAttack>().spawner);
            var attack = Add<SpawnedAttack>();
            attack.spawner = Add<Player>();
            // Under an existing SpawnedAttack, the hit target drops from 100 to 75 health and
            // records that spawner as its last damage source. A null collider must not throw.
            var explosion = Add<Explosion>(attack);
            var target = Add<CharacterData>();
            explosion.DoExplosionEffects(target.gameObject.AddComponent<Collider2D>(), 1f, 1f);
            Assert.Equal(75f, target.health);
            Assert.Same(attack.spawner, target.lastSourceOfDamage);
            explosion.DoExplosionEffects(null, 1f, 1f);
        }

        [Fact]
        public void CardColorsFallBackToWhite()
        {
            var choice = Add<CardChoice>();
            // Without themes, both colours fall back to white. With a matching theme, GetCardColor
            // gives targetColor and GetCardColor2 gives bgColor; an unmatched type gives white.
            Assert.Equal(Color.white, choice.GetCardColor(DestructiveRed));
            Assert.Equal(Color.white, choice.GetCardColor2(DestructiveRed));
            var red = new Color(1, 0, 0);
            choice.cardThemes = new[] { new CardThemeColor { themeType = DestructiveRed, targetColor = red, bgColor = Color.black } };
            Assert.Equal(red, choice.GetCardColor(DestructiveRed));
            Assert.Equal(Color.black, choice.GetCardColor2(DestructiveRed));
            Assert.Equal(Color.white, choice.GetCardColor(ColdBlue));
        }

        [Fact]
        public void GoBackReactsOnceAndOnlyInTheSelectedPage()
        {
            ListMenu.instance = Add<ListMenu>();
            var page = Add<ListMenuPage>();
            var back = Add<GoBack>(page);
            back.target = Add<ListMenuPage>();
            int backs = 0;
            back.goBackEvent.AddListener(() => backs++);
            // Both the device's Action2 and Escape are pressed, yet one Update raises only one
            // back event.
            var device = new InputDevice();
            device.Action2.WasPressed = true;
            InputManager.ActiveDevices.Add(device);
            Input.pressedThisFrame.Add(KeyCode.Escape);
            try
            {
                // Nothing fires while the target page is selected, or while GoBack is inactive.
                back.target.Open();
                back.Call("Update");
                page.Open();
                back.gameObject.SetActive(false);
                back.Call("Update");
                Assert.Equal(0, backs);
                back.gameObject.SetActive(true);
                // When GoBack is active and its page is selected, one Update fires once and opens
                // the target page.
                back.Call("Update");
                Assert.Equal(1, backs);
                Assert.Same(back.target, ListMenu.instance.selectedPage);
                // Escape alone also triggers going back.
                device.Action2.WasPressed = false;
                page.Open();
                back.Call("Update");
                Assert.Equal(2, backs);
            }
            finally
            {
                // Removes the device and key added above, so later tests see no input.
                InputManager.ActiveDevices.Remove(device);
                Input.pressedThisFrame.Remove(KeyCode.Escape);
            }
        }
    }
}
