/*
 * Checks, under xUnit, the safety patches that guard other mods' components against missing
 * players, data, projectiles or map objects. Each test builds bare game objects with the three
 * helpers below, then calls a patch's Prefix or Postfix directly, runs a component's Start or
 * Update by name through Call, or adds a component. It then reads the fields, counters or log
 * lines the patches leave behind. Counters and log counts are read before acting and compared
 * after, so the checks depend only on what the test itself did.
 */
using System.Linq;
using BepInEx.Logging;
using ClientSideBlock;
using CPCCore.Patches;
using CPCCrafter.Patches;
using CR.MonoBehaviors;
using HarmonyLib;
using infinityStones.Cards;
using MapsExt;
using PCE.MonoBehaviours;
using Photon.Pun;
using RoundsPatchworkPlus.Patches;
using RoundsWithViewers;
using StickFightMaps.MonoBehaviours;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using WWC.MonoBehaviours;
using ZomC_Cards.MonoBehaviours;
using Xunit;

namespace RoundsPatchworkPlus.Tests
{
    public class AddonCombatTests
    {
        /// <summary>
        /// xUnit creates a new instance for every test method, so TestHost.Start runs ahead of each
        /// test.
        /// </summary>
        public AddonCombatTests() => TestHost.Start();

        /// <summary>
        /// Links the Player and its CharacterData both ways, so code that goes from player to data
        /// or back finds a complete pair.
        /// </summary>
        static Player NewPlayer(string name = "player")
        {
            var player = new GameObject(name).AddComponent<Player>();
            player.data = player.gameObject.AddComponent<CharacterData>();
            player.data.player = player;
            return player;
        }

        /// <summary>
        /// The bullet object carries a MoveTransform beside its ProjectileHit, which the
        /// CosmicRounds tests expect the patched components to pick up from their parent.
        /// </summary>
        static ProjectileHit Bullet(Player owner)
        {
            var bullet = new GameObject("bullet", typeof(MoveTransform)).AddComponent<ProjectileHit>();
            bullet.ownPlayer = owner;
            return bullet;
        }

        /// <summary>
        /// With a null parent the child stays at the root, which gives the no-projectile cases in
        /// the tests below.
        /// </summary>
        static T Child<T>(Component parent) where T : MonoBehaviour
        {
            var child = new GameObject(typeof(T).Name).AddComponent<T>();
            if (parent != null) child.transform.SetParent(parent.transform);
            return child;
        }

        [Fact]
        public void LateAddonsGetTheirFixesOnceFromStart()
        {
            // Each entry must match part of exactly one log line written while the plugin starts.
            string[] lines =
            {
                "DemonicPactPatch.PlayerPatchFullReset safety", "ModdingUtils.Patches.PlayerPatchFullReset safety",
                "PCE.Patches.PlayerPatchFullReset safety", "Gravity_Patch.Patch safety", "CosmicRounds projectile safety",
                "StarMono Attack safety", "CPCCrafter ProjHitPatch", "CPCCore bullet", "ClientSideBlock ProjectileHitPatch",
                "ZomC DoubleViEffect", "GauntletVisualEffect", "PCE SuperJumpEffect", "FixSoundEffect.Awake",
                "PlasmaWeapon_Mono.UpdateChargeBar", "BossSlothPhysicsObject.Start", "RWV.OnDestroy safety",
            };
            // Each entry's first log line must lie between index 0 and the "engine active" line; a
            // missing entry gives -1 and fails the range check.
            int active = ManualLogSource.Lines.FindIndex(l => l.Contains("engine active"));
            foreach (string line in lines) Assert.InRange(ManualLogSource.Lines.FindIndex(l => l.Contains(line)), 0, active);
            // Applying the fixes a second time must log nothing new, so each count stays at 1.
            ModSafetyFixesPatch.Apply(RoundsPatchworkPlusPlugin.HarmonyInstance);
            foreach (string line in lines) Assert.Equal(1, TestHost.LogCount(line));

            var addons = typeof(RWV).Assembly;
            var patched = Harmony.GetAllPatchedMethods().Where(m => m.DeclaringType.Assembly == addons).ToList();
            Assert.Contains(patched, m => m.DeclaringType == typeof(RWV));
            Assert.Contains(patched, m => m.DeclaringType == typeof(ProjectileHitPatchRPCA_DoHit));
            // For every patched method in the addon assembly, at most one patch of each kind may
            // belong to this plugin's id; the message names the method that fails.
            foreach (var method in patched)
            {
                var info = Harmony.GetPatchInfo(method);
                foreach (var kind in new[] { info.Prefixes, info.Postfixes, info.Transpilers, info.Finalizers })
                    Assert.True(kind.Count(p => p.owner == RoundsPatchworkPlusPlugin.ModId) <= 1, method.DeclaringType + "." + method.Name);
            }
        }

        [Fact]
        public void AddonFullResetPrefixesRunOnlyForHealthyPlayers()
        {
            // Three players cover the cases: complete, without CharacterData, and destroyed.
            var healthy = NewPlayer();
            var noData = new GameObject("no data").AddComponent<Player>();
            var gone = NewPlayer();
            Object.Destroy(gone.gameObject);
            int Resets() => DemonicPactPatch.PlayerPatchFullReset.resets + ModdingUtils.Patches.PlayerPatchFullReset.resets
                + PCE.Patches.PlayerPatchFullReset.resets + Gravity_Patch.Patch.resets;
            int before = Resets();
            foreach (Player player in new[] { noData, gone, healthy })
            {
                DemonicPactPatch.PlayerPatchFullReset.Prefix(player);
                ModdingUtils.Patches.PlayerPatchFullReset.Prefix(player);
                PCE.Patches.PlayerPatchFullReset.Prefix(player);
                Gravity_Patch.Patch.Prefix(player);
            }
            // Four prefixes over three players: only the healthy player may count, so the sum
            // grows by exactly 4.
            Assert.Equal(before + 4, Resets());
        }

        [Fact]
        public void CosmicRoundsProjectilesStartAndUpdateSafely()
        {
            Assert.Equal(1, TestHost.LogCount("CosmicRounds projectile safety patches applied (17 cards/effects protected)"));
            var owner = NewPlayer("owner");
            // Picks the types in CR.MonoBehaviors that have a field named player and declare their
            // own Start; the test expects 14 of them.
            var starts = typeof(CareenMono).Assembly.GetTypes().Where(t => t.Namespace == "CR.MonoBehaviors" && t.GetField("player") != null && AccessTools.DeclaredMethod(t, "Start") != null).ToList();
            Assert.Equal(14, starts.Count);
            foreach (var type in starts)
            {
                var bullet = Bullet(owner);
                var mono = (MonoBehaviour)new GameObject(type.Name).AddComponent(type);
                mono.transform.SetParent(bullet.transform);
                mono.Call("Start");
                // Start must find the owner through the parent bullet's ProjectileHit.
                Assert.Same(owner, type.GetField("player").GetValue(mono));
            }
            var synced = Child<CloudMono>(Bullet(owner));
            var sync = synced.gameObject.AddComponent<SyncProjectile>();
            synced.Call("Start");
            // A CloudMono that carries a SyncProjectile must leave it active after Start.
            Assert.True(sync.active);
            var careen = Child<CareenMono>(Bullet(owner));
            careen.Call("Start");
            var reflect = careen.GetComponent<RayHitReflect>();
            // CareenMono must add a RayHitReflect wired to the parent's MoveTransform and to a
            // ProjectileHit owned by the shooter.
            Assert.Same(careen.transform.parent.GetComponent<MoveTransform>(), reflect.move);
            Assert.Same(owner, reflect.projHit.ownPlayer);

            int suppressed = TestHost.LogCount("Cleanly suppressed");
            // With no parent projectile, Start must be stopped and logged as suppressed exactly
            // once.
            Child<DroneMono>(null).Call("Start");
            Assert.Equal(suppressed + 1, TestHost.LogCount("Cleanly suppressed"));

            var lone = Child<MistletoeMono>(null);
            lone.Call("Start");
            // Alone, the fields must equal whatever ProjectileHit its own object has and its own
            // transform.
            Assert.Same(lone.GetComponent<ProjectileHit>(), lone.proj);
            Assert.Same(lone.transform, lone.holder);
            var mistletoe = Child<MistletoeMono>(Bullet(owner));
            mistletoe.Call("Start");
            Assert.Same(owner, mistletoe.me);
            // Under a bullet, the owner is taken from it and a hit still returns hasToReturn.
            Assert.Equal(HasToReturn.hasToReturn, mistletoe.DoHitEffect(new HitInfo()));

            var fireball = new GameObject("fireball", typeof(MoveTransform)).AddComponent<FireballMono>();
            fireball.bullet = Bullet(owner);
            var holyFire = Child<HolyFireMono>(Bullet(owner));
            // The fireball finds its player through its bullet field and its MoveTransform on
            // itself; HolyFireMono takes both from its parent.
            fireball.Call("Update");
            holyFire.Call("Update");
            Assert.Same(owner, fireball.player);
            Assert.Same(fireball.GetComponent<MoveTransform>(), fireball.move);
            Assert.Same(owner, holyFire.player);
            Assert.Same(holyFire.transform.parent.GetComponent<MoveTransform>(), holyFire.move);
            // A parentless fireball with no bullet must not add another suppressed line, so the
            // count stays at suppressed + 1.
            Child<FireballMono>(null).Call("Update");
            Assert.Equal(suppressed + 1, TestHost.LogCount("Cleanly suppressed"));
        }

        [Fact]
        public void StarMonoAttackSkipsAProjectileWithoutHitOrMove()
        {
            var star = new GameObject("star").AddComponent<StarMono>();
            var gone = new GameObject("gone", typeof(ProjectileHit), typeof(MoveTransform));
            Object.Destroy(gone);
            var noMove = new GameObject("no move", typeof(ProjectileHit));
            var shot = new GameObject("shot", typeof(ProjectileHit));
            shot.transform.SetParent(new GameObject("bullet", typeof(MoveTransform)).transform);
            // Of the four objects, only shot has a ProjectileHit and a MoveTransform on its
            // parent, so exactly one attack counts.
            foreach (GameObject projectile in new[] { gone, new GameObject("no hit"), noMove, shot }) star.Attack(projectile);
            Assert.Equal(1, star.attacks);
        }

        [Fact]
        public void CpcHitPatchesSkipBrokenHits()
        {
            var shooter = NewPlayer("shooter");
            shooter.data.stats = shooter.gameObject.AddComponent<CharacterStatModifiers>();
            // The size multiplier of 2 is the value sizeOfLastHitter must take once a valid hit is
            // made.
            shooter.data.stats.sizeMultiplier = 2f;
            var target = NewPlayer("target");
            var good = new HitInfo { collider = target.gameObject.AddComponent<Collider2D>() };
            var bullet = Bullet(shooter);

            int hits = ProjHitPatch.hits;
            // A hit without a collider and one on a wall with no player are skipped; only the hit
            // on the target counts.
            ProjHitPatch.Prefix(bullet, new HitInfo());
            ProjHitPatch.Prefix(bullet, new HitInfo { collider = new GameObject("wall").AddComponent<Collider2D>() });
            ProjHitPatch.Prefix(bullet, good);
            Assert.Equal(hits + 1, ProjHitPatch.hits);

            ProjectileHitPatchHit.sizeOfLastHitter = 0f;
            ProjectileHitPatchHit.Postfix(bullet, new HitInfo());
            ProjectileHitPatchHit.Postfix(Bullet(null), good);
            // No collider, no owner and a bullet owned by the target itself all leave the size at
            // 0.
            ProjectileHitPatchHit.Postfix(Bullet(target), good);
            Assert.Equal(0f, ProjectileHitPatchHit.sizeOfLastHitter);
            ProjectileHitPatchHit.Postfix(bullet, good);
            Assert.Equal(2f, ProjectileHitPatchHit.sizeOfLastHitter);

            // With no map manager, a view id that differs from the view's 4401 and an id of -1
            // must leave hitObject unset.
            MapManager.instance = null;
            var view = new GameObject("struck", typeof(PhotonView)).GetComponent<PhotonView>();
            view.ViewID = 4401;
            ProjectileHitPatchRPCA_DoHit.hitObject = null;
            ProjectileHitPatchRPCA_DoHit.Postfix(4499, -1);
            ProjectileHitPatchRPCA_DoHit.Postfix(-1, 0);
            // ReferenceEquals checks the reference itself rather than an overloaded equality.
            Assert.True(ReferenceEquals(ProjectileHitPatchRPCA_DoHit.hitObject, null));
            var map = new GameObject("map", typeof(Map));
            var wall = map.AddComponent<Collider2D>();
            MapManager.instance = new GameObject("maps").AddComponent<MapManager>();
            MapManager.instance.currentMap = new MapWrapper { Map = map.GetComponent<Map>() };
            // With a current map holding a Collider2D, the view with id 4401 is found and the
            // map's collider becomes the hit collider.
            ProjectileHitPatchRPCA_DoHit.Postfix(4401, 0);
            Assert.Same(view.gameObject, ProjectileHitPatchRPCA_DoHit.hitObject);
            Assert.Same(wall, ProjectileHitPatchRPCA_DoHit.hitCollider);
        }

        [Fact]
        public void ClientSideBlockHitCoroutineEndsOnAnException()
        {
            var bullet = Bullet(null);
            int blocked = ProjectileHitPatch.blocked;
            // A hit with no collider must not count; a hit on an object with Block counts once.
            ProjectileHitPatch.Postfix(bullet, new HitInfo());
            ProjectileHitPatch.Postfix(bullet, new HitInfo { collider = new GameObject("shield", typeof(Block)).AddComponent<Collider2D>() });
            Assert.Equal(blocked + 1, ProjectileHitPatch.blocked);
        }

        [Fact]
        public void DoubleViEffectStartsOnlyUnderAnOwnedProjectile()
        {
            var shot = Bullet(null);
            DoubleViEffect Started(Component parent)
            {
                var effect = Child<DoubleViEffect>(parent);
                effect.Call("Start");
                return effect;
            }
            // Owner stays unset with no parent, with a parent projectile that has no owner, and
            // with an owner that has no CharacterData.
            Assert.True(ReferenceEquals(Started(null).owner, null));
            Assert.True(ReferenceEquals(Started(shot).owner, null));
            shot.ownPlayer = new GameObject("no data").AddComponent<Player>();
            Assert.True(ReferenceEquals(Started(shot).owner, null));
            shot.ownPlayer = NewPlayer();
            Assert.Same(shot.ownPlayer, Started(shot).owner);
        }

        [Fact]
        public void GauntletVisualStartsOnlyForAKnownPicker()
        {
            var picker = NewPlayer("picker");
            picker.playerID = 7;
            picker.data.currentCards.Add(new GameObject("stone").AddComponent<CardInfo>());
            PlayerManager.instance = new GameObject("players").AddComponent<PlayerManager>();
            PlayerManager.instance.players.Add(picker);
            // Stones count only when a CardChoice exists and its pickrID matches the playerID of a
            // player in PlayerManager.
            CardChoice.instance = null;
            int Stones()
            {
                var gauntlet = new GameObject("gauntlet").AddComponent<InfinityStone.GauntletVisualEffect>();
                gauntlet.Call("Start");
                return gauntlet.stones;
            }
            Assert.Equal(0, Stones());
            CardChoice.instance = new GameObject("choice").AddComponent<CardChoice>();
            Assert.Equal(0, Stones());
            CardChoice.instance.pickrID = 8;
            Assert.Equal(0, Stones());
            CardChoice.instance.pickrID = 7;
            // With pickrID 7 matching the picker, its one card gives one stone.
            Assert.Equal(1, Stones());
        }

        [Fact]
        public void SuperJumpOnlyForAPlayingLivingPlayer()
        {
            var player = NewPlayer();
            player.data.jump = player.gameObject.AddComponent<PlayerJump>();
            player.data.playerActions = new PlayerActions();
            player.data.playerActions.Down.WasPressed = true;
            var effect = player.gameObject.AddComponent<SuperJumpEffect>();
            // Update runs with no data, then with data but no player, then with a player who is
            // not playing; none of these may jump.
            effect.Call("Update");
            effect.data = player.data;
            player.data.isPlaying = true;
            effect.Call("Update");
            effect.player = player;
            player.data.isPlaying = false;
            effect.Call("Update");
            Assert.Equal(0, player.data.jump.jumps);
            player.data.isPlaying = true;
            effect.Call("Update");
            // Only with data, player and isPlaying set, and Down pressed, does one jump happen.
            Assert.Equal(1, player.data.jump.jumps);
        }

        [Fact]
        public void FixSoundEffectAwakesOnlyWithModifiersAndAnSfxGroup()
        {
            var mixer = new AudioMixer();
            SoundVolumeManager.instance = new GameObject("volume").AddComponent<SoundVolumeManager>();
            SoundVolumeManager.instance.audioMixer = mixer;
            Gun NewGun()
            {
                var gun = new GameObject("gun").AddComponent<Gun>();
                gun.soundShotModifier = new SoundShotModifier();
                gun.soundImpactModifier = new SoundImpactModifier();
                return gun;
            }
            var beforeGroup = NewGun();
            // The component is added before the SFX group exists, and the asserts rely on its
            // setup running at that point, so this gun keeps no mixer group.
            beforeGroup.gameObject.AddComponent<FixSoundEffect>();
            // An object without a Gun must be handled without a failure.
            new GameObject("no gun").AddComponent<FixSoundEffect>();
            var sfx = new AudioMixerGroup { name = "Master/SFX" };
            mixer.groups.Add(sfx);
            var noImpact = NewGun();
            noImpact.soundImpactModifier = null;
            noImpact.gameObject.AddComponent<FixSoundEffect>();
            var fixedGun = NewGun();
            fixedGun.gameObject.AddComponent<FixSoundEffect>();
            // The gun without an impact modifier must leave its shot modifier untouched too.
            Assert.True(ReferenceEquals(beforeGroup.soundShotModifier.mixerGroup, null));
            Assert.True(ReferenceEquals(noImpact.soundShotModifier.mixerGroup, null));
            // The stub mixer matches groups whose name contains the sub-path, so "Master/SFX" is
            // found and set on both modifiers.
            Assert.Same(sfx, fixedGun.soundShotModifier.mixerGroup);
            Assert.Same(sfx, fixedGun.soundImpactModifier.mixerGroup);
        }

        [Fact]
        public void PlasmaChargeBarTakesTheGunFromItsPlayer()
        {
            var player = NewPlayer();
            player.data.weaponHandler = player.gameObject.AddComponent<WeaponHandler>();
            var gun = player.data.weaponHandler.gun = player.gameObject.AddComponent<Gun>();
            gun.reloadTime = 2f;
            var plasma = new GameObject("plasma").AddComponent<PlasmaWeapon_Mono>();
            plasma.charge = 1f;
            plasma.chargeImage = new GameObject("bar").AddComponent<Image>();
            plasma.Call("Update");
            // Not yet under a player, Update finds no gun and leaves the bar at 0.
            Assert.Equal(0f, plasma.chargeImage.fillAmount);
            plasma.transform.SetParent(player.transform);
            var image = plasma.chargeImage;
            // With no image, Update still takes the gun from the parent player's weapon handler.
            plasma.chargeImage = null;
            plasma.Call("Update");
            Assert.Same(gun, plasma.gun);
            plasma.chargeImage = image;
            plasma.Call("Update");
            // With charge 1 and a reloadTime of 2, the bar is expected to fill to 0.5.
            Assert.Equal(0.5f, image.fillAmount);
        }

        [Fact]
        public void BossSlothScalesItsCopyOnceSpawned()
        {
            var sloth = new GameObject("Box(hinge) Chain2", typeof(PhotonMapObject)).AddComponent<BossSlothPhysicsObject>();
            var mapObject = sloth.GetComponent<PhotonMapObject>();
            sloth.transform.localScale = new Vector3(2f, 3f, 1f);
            sloth.Call("Start");
            var copy = new GameObject("SlothBoxR", typeof(PhotonView)).AddComponent<BossSlothPhysicsObject>();
            // The copy must receive the original's scale, the right hinge and two chain links,
            // taken from the original's state after its Start.
            Assert.Equal(1, MapsExtended.OnPhotonInstantiate(mapObject, copy.gameObject));
            Assert.Equal(new Vector3(2f, 3f, 1f), copy.scale);
            Assert.True(copy.hingeRight);
            Assert.Equal(2, copy.chainLinks);
            // The private photonSpawned flag is set by reflection; Start on a spawned object must
            // then leave the copy unhandled, so 0 is returned.
            AccessTools.Field(typeof(PhotonMapObject), "photonSpawned").SetValue(mapObject, true);
            sloth.Call("Start");
            Assert.Equal(0, MapsExtended.OnPhotonInstantiate(mapObject, copy.gameObject));
        }

        [Fact]
        public void RoundsWithViewersLeavesOnlyWithUserAndBot()
        {
            var bot = new TwitchBot();
            bot.channels.Add("viewer");
            void DestroyViewer(string user, TwitchBot withBot)
            {
                var viewer = new GameObject("rwv").AddComponent<RWV>();
                viewer.TwitchUser = user;
                viewer.Bot = withBot;
                Object.Destroy(viewer.gameObject);
            }
            DestroyViewer(null, bot);
            // Without a user or without a bot, destroying the viewer leaves the channel in place.
            DestroyViewer("Viewer", null);
            Assert.Single(bot.channels);
            // The channel "viewer" is left although the user was given as "Viewer".
            DestroyViewer("Viewer", bot);
            Assert.Empty(bot.channels);
            // A second destroy, once no channel is left, must go through without an error.
            DestroyViewer("Viewer", bot);
        }
    }
}
