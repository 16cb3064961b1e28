/*
 * Plays each gameplay feature through GameDriver and asserts on the components that the game
 * itself updated. Every test opens a driver with `using`, so Dispose resets the engine, restores
 * the shared Config and deletes the temp folders even when an assertion fails. Config edits and
 * host save or score calls come before Build or Restart, so that the scene is built with them. The
 * driver then feeds taps, held pointers, host commands and frame steps. HApi, Config, Engine and
 * EffectProbe.Copies are static, so the tests run one at a time.
 */
using System;
using System.IO;
using System.Linq;
using Assets.BravoVio.StackEyes.Gameplay.Output;
using BravoVio.StackEyes.Gameplay.Common.Utils;
using BravoVio.StackEyes.Gameplay.Game.Level;
using BravoVio.StackEyes.Gameplay.Game.Player;
using BravoVio.StackEyes.Gameplay.Game.Stack.Obstacles;
using BravoVio.StackEyes.Gameplay.Game.Stack.Spawners;
using BravoVio.StackEyes.Scripts.Gameplay.Controllers.SpeedStart;
using DeviseDisplay;
using HFramework.API;
using StackEyes.Example;
using UnityEngine;
using Xunit;
using static StackEyes.Tests.GameDriver;
using JumpState = BravoVio.StackEyes.Gameplay.Game.Player.JumpController.StateEnum;

namespace StackEyes.Tests
{
    /// <summary>
    /// One test for each feature: the scene built as the example builds it, driven by taps, keys, host
    /// commands and frames, checked against what the game's own code computed.
    /// </summary>
    public class FeatureTests
    {
        /// <summary>The height of the scene's stones (SceneBuilder).</summary>
        private const float StoneHeight = 0.6f;

        [Fact]
        public void FirstTapJumpsSlidesInTheStartStoneAndStartsTheRun()
        {
            // Disposing at the end of the method resets the engine and copies back every Config
            // field, so this test's edits do not reach the next test.
            using var driver = new GameDriver();
            var game = driver.Build();
            // Before the first tap the run has not started and GetCurrentStone returns null, so
            // Current is null.
            Assert.False(HApi.Gameplay.RunStarted);
            Assert.Null(driver.Current);

            // Tap costs two frames: a pointer down and a step, then a pointer up and another step.
            Tap();

            Assert.True(HApi.Gameplay.RunStarted);
            Assert.Equal(JumpState.Jumping, driver.Jump);
            Assert.True(game.Player.GetComponent<Rigidbody2D>().velocity.y > 0);
            var stone = driver.Current;
            Assert.NotNull(stone);
            Assert.Equal(0, game.Stack.CurrentIndex);
            // The distance from the tower's centre (x = 0) is recorded, and after 10 frames it
            // must have shrunk by more than 0.3. For example, 3.0 must fall below 2.7.
            var x = Mathf.Abs(stone.transform.position.x);
            Engine.Step(10);
            Assert.True(Mathf.Abs(stone.transform.position.x) < x - 0.3f, "the start stone slides toward the tower");

            // Each launch seeds its own random spawns.
            float Launch()
            {
                // Launch unloads and rebuilds directly, without driver.Build and its InitState(0).
                // Random.value therefore comes from the game's own seeding.
                Engine.UnloadScene();
                SceneBuilder.BuildGame();
                return UnityEngine.Random.value;
            }

            // Arguments are evaluated left to right, so the two launches run one after the other
            // and must draw different first values.
            Assert.NotEqual(Launch(), Launch());
        }

        [Fact]
        public void LandingOnTheMovingStoneStacksItAndTheCameraFollowsTheTower()
        {
            using var driver = new GameDriver();
            var game = driver.Build();
            // The starting zoom is kept so that the zoom-out can be checked after the tower grows.
            var zoom = game.Camera.orthographicSize;
            Tap();
            var stone = driver.Current;
            // StepUntilStanding throws if the player has not stood again within 600 frames.
            driver.StepUntilStanding();

            Assert.True(stone.StackedUp);
            Assert.Equal(1, game.Score.Score);
            // The tower height must equal the stacked stone's height, compared to 3 decimal
            // places.
            Assert.Equal(stone.GetHeight(), game.Height.Height, 3);
            Assert.Equal(1, game.Stack.CurrentIndex);
            Assert.NotSame(stone, driver.Current);
            Assert.False(driver.Current.StackedUp);
            // The camera follower keeps its top 3 units above the tower height.
            Assert.Equal(game.Height.Height + 3f, game.Follower.Top, 3);
            Assert.Equal(game.Stack.CurrentIndex, game.Zoomer.ZoomIndex);
            Engine.Step(30);
            Assert.True(game.Camera.orthographicSize > zoom, "the camera zooms out as the tower grows");
        }

        [Fact]
        public void DeathEndsTheRunOnALateTapKeepingTheBestOrContinuesWhenCustomized()
        {
            using var driver = new GameDriver();
            var game = driver.Build();
            Tap();
            driver.StepUntilStanding();
            // Standing still: the next stone slides into the player.
            var sliding = driver.Current;
            // StepUntil returns false rather than throwing on timeout (600 frames by default), so
            // Assert.True turns a timeout into a failure.
            Assert.True(StepUntil(() => game.Player.Dead));
            Assert.True(sliding.Dead);

            // The first tap comes right after death. The run must survive it, and a tap 40 frames
            // later must end it.
            Tap();
            Assert.True(HApi.Gameplay.RunStarted, "a tap before minDuration does not end the run");
            Engine.Step(40);
            Tap();
            Assert.False(HApi.Gameplay.RunStarted);

            // Easy stacking ends above the first stone and perfect stacking is off: stones are judged where they are.
            Config.DisableEasyStackUpHeight = 1;
            Config.DisablePerfectStackUp = true;
            // Restart unloads and builds again, so the changed Config takes effect. The best score
            // kept from the ended run is the single stacked stone.
            game = driver.Restart();
            Assert.Equal(1, HApi.Gameplay.GetBestScore());
            Assert.Equal(1, game.Score.HighScore);
            // With alwaysContinue set, the run's end becomes a continue; this is checked at the
            // end of the test.
            game.Customizer.Set("alwaysContinue", true);
            var wrong = 0;
            game.Gameplay.OnWrongStackUp += () => wrong++;
            Tap();
            // The first landing uses the defaults: the stone at the tower's centre, give or take
            // 0.5.
            driver.LandNextStone();
            var stone = driver.Current;
            // The player comes down on the stone's edge: past the stacking margin (0.3), within its half width (0.5).
            driver.LandNextStone(stone.GetWidth() / 2 + 0.4f, 0.06f);
            Assert.True(game.Player.Dead);
            Assert.True(stone.Dead);
            Assert.Equal(1, wrong);
            // Idling past minIdleDuration ends the run, which the customizer turns into a continue.
            Assert.True(StepUntil(() => !game.Player.Dead, 400));
            Assert.True(HApi.Gameplay.RunStarted);
            Assert.Equal(JumpState.Standing, driver.Jump);
        }

        [Fact]
        public void HittingASpikyStoneKillsWithKnockBackAndAHitEffect()
        {
            using var driver = new GameDriver();
            // OnlyHazard runs before Build so that the spawners are created with only spiky stones
            // enabled.
            OnlyHazard(Config.SpikyStones);
            var game = driver.Build();
            // Watch must run before the hit, because only copies made after the probe is added to
            // the template are recorded.
            var hits = driver.Watch("Hit");
            var spiky = 0;
            game.Gameplay.OnSpikyStoneHit += () => spiky++;
            Tap();
            driver.LandNextStone();
            // Single also asserts that exactly one spiky stone exists in the scene, including
            // nested children.
            var obstacle = game.Root.GetComponentsInChildren<Obstacle>().Single(o => o.Type == Obstacle.TypeEnum.SpikyStone);

            // Standing still: the spiky stone slides into the player.
            Assert.True(StepUntil(() => game.Player.Dead));
            Assert.Equal(1, spiky);
            Assert.True(obstacle.Dead);
            var body = game.Player.GetComponent<Rigidbody2D>();
            // side is +1 when the obstacle is right of the player and -1 when left. A knock-back
            // away from it makes velocity.x times side negative. For example, with the obstacle at
            // x = 1 and the player at 0, velocity.x must be below 0.
            var side = Math.Sign(obstacle.transform.position.x - body.position.x);
            Assert.True(body.velocity.x * side < 0, "knocked away from the obstacle");
            Assert.True(body.velocity.y > 0, "knocked upward");
            var hit = Assert.Single(hits);
            // The hit effect copy must appear within 1 unit of the player.
            Assert.True(Distance(hit.transform.position, body.position) < 1f);
        }

        [Fact]
        public void AnObstaclePassingUnderTheJumpingPlayerDeactivatesAndTheNextPieceSpawns()
        {
            using var driver = new GameDriver();
            OnlyHazard(Config.Balls);
            var game = driver.Build();
            Tap();
            driver.LandNextStone();
            var ball = game.Root.GetComponentsInChildren<Obstacle>().Single(o => o.Type == Obstacle.TypeEnum.Ball);
            var deactivated = 0;
            // Counting OnDeactivated calls lets the wait below stop as soon as the ball has
            // passed.
            ball.OnDeactivated += o => deactivated++;
            var index = game.Stack.CurrentIndex;

            // Jumping lifts the player so that the ball slides underneath instead of hitting it.
            Tap();
            Assert.True(StepUntil(() => deactivated > 0));
            // Two more frames give the stack time to advance and spawn the next piece.
            Engine.Step(2);

            Assert.False(game.Player.Dead);
            Assert.False(ball.Dead);
            Assert.Equal(index + 1, game.Stack.CurrentIndex);
            Assert.False(driver.Current.StackedUp);
        }

        [Fact]
        public void APerfectStackRaisesTheMultiplierAndAtTheMaximumSlowsTimeForExtraStonesAndTheExtraJumpBonus()
        {
            using var driver = new GameDriver();
            // Without easy stacking the start stone is checked for a perfect stack-up; a cap of 2 makes it the last.
            Config.DisableEasyStackUp = true;
            Config.MaxPerfectMultiplier = 2;
            var game = driver.Build();
            // The Firework1 copies are recorded from here on, so the maximum-multiplier effect can
            // be awaited.
            var fireworks = driver.Watch("Firework1");
            Tap();
            var stone = driver.Current;
            driver.StepUntilStanding();

            Assert.True(stone.ShouldStackUpPerfectly);
            // With the cap at 2, the first perfect stack already reaches the maximum multiplier.
            // It scores 2 points instead of 1.
            Assert.Equal(2, game.Score.Multiplier);
            Assert.Equal(2, game.Score.Score);
            Assert.True(game.Score.MaxMultiplierReached);
            // Several PerfectStar objects may exist, inactive ones included (true). The one shown
            // is the one with non-empty text.
            var star = game.Root.GetComponentsInChildren<PerfectStar>(true).Single(s => s.GetComponentsInChildren<TextMesh>(true).Single().text != "");
            Assert.Equal("x2", star.GetComponentsInChildren<TextMesh>(true).Single().text);
            // The star sits on the stone's right edge, at its centre x plus half its width.
            Assert.Equal(stone.transform.position.x + stone.GetWidth() / 2, star.transform.position.x, 3);
            Assert.True(StepUntil(() => fireworks.Count > 0, 40));
            // The game's time scale drops below 1 once the maximum multiplier is reached.
            Assert.True(Time.timeScale < 1f, "slow motion");

            // A tap while the maximum multiplier holds starts an extra jump, not a normal jump.
            Tap();
            Assert.Equal(JumpState.ExtraJumping, driver.Jump);
            // The extra jump spawns three stones marked Extra; the wait stops once all three
            // exist.
            Assert.True(StepUntil(() => game.Root.GetComponentsInChildren<Stone>().Count(s => s.Extra) == 3));
            driver.StepUntilStanding();
            // The extra jump adds five points to the two already scored, and the multiplier falls
            // back to 1.
            Assert.Equal(2 + 5, game.Score.Score);
            Assert.Equal(1, game.Score.Multiplier);
            var extras = game.Root.GetComponentsInChildren<Stone>().Where(s => s.Extra).ToArray();
            Assert.All(extras, s => Assert.True(s.StackedUp));
            // Stacked extra stones shine.
            Assert.True(StepUntil(() => extras.Any(s => s.GetComponentsInChildren<Star>().Single().State == Star.StateEnum.Shown), 300));

            // Reset for reuse, as a spawner does, a stone is plain again.
            stone.ResetWithChildren();
            extras[0].ResetWithChildren();
            // After the reset the stone shows the first sprite of its collection again.
            Assert.Same(stone.GetSpriteCollection().Sprites[0], stone.GetComponent<SpriteRenderer>().sprite);
            Assert.False(extras[0].Extra);
        }

        [Fact]
        public void HoldFliesSoftlyAndAQuickSecondTapFallsHardDamagingShakingAndCrashingFragiles()
        {
            using var driver = new GameDriver();
            OnlyHazard(Config.SlowStones);
            var game = driver.Build();
            var crashes = 0;
            game.Gameplay.OnFragileCrash += () => crashes++;

            // Down holds the pointer; holding it through the jump must reach SoftFlying within 30
            // frames.
            Down();
            Assert.True(StepUntil(() => driver.Jump == JumpState.SoftFlying, 30));
            // Held, the player hovers at the top of the jump; released there, it falls softly.
            var body = game.Player.GetComponent<Rigidbody2D>();
            // A vertical speed below 0.15 means the player is near the top of the jump. The state
            // must still be SoftFlying there.
            Assert.True(StepUntil(() => body.velocity.y < 0.15f, 60));
            Assert.Equal(JumpState.SoftFlying, driver.Jump);
            // The release is applied on the same frame Up steps, so the state is SoftFalling right
            // away.
            Up();
            Assert.Equal(JumpState.SoftFalling, driver.Jump);
            driver.StepUntilStanding();
            // GetStone(1) is the stone stacked by the soft fall, kept to check its damaged sprite
            // later.
            var first = game.Stack.GetStone(1);

            // FallHard times a jump onto the approaching stone and taps again at its top, which
            // starts a strong fall.
            var second = FallHard(driver);
            Assert.Equal(JumpState.StrongFalling, driver.Jump);
            var shaken = false;
            // The `|=` sits left of `&&`, so it runs every frame. Any frame with a non-zero shaker
            // offset sets shaken, and stepping stops only when the player stands.
            StepUntil(() => (shaken |= game.Shaker.localPosition != Vector3.zero) && driver.Jump == JumpState.Standing);
            Assert.True(second.StackedUp);
            Assert.True(shaken, "the ground shakes");
            foreach (var stone in new[] { first, second })
            {
                // Both stones hit by falls now show sprite 1 of their collection.
                Assert.Same(stone.GetSpriteCollection().Sprites[1], stone.GetComponent<SpriteRenderer>().sprite);
            }

            // With only slow stones enabled, the next stone is fragile; a hard fall on it crashes
            // it and kills the player.
            var fragile = FallHard(driver);
            Assert.NotNull(fragile.GetComponent<FragileStone>());
            Assert.True(StepUntil(() => game.Player.Dead));
            Assert.Equal(1, crashes);
            // The crashed fragile stone shows the last sprite of its collection.
            Assert.Same(fragile.GetSpriteCollection().Sprites.Last(), fragile.GetComponent<SpriteRenderer>().sprite);
        }

        [Fact]
        public void CoinsOnStonesAreCollectedIntoSoftCurrencyWithAFlashAndDropWhenThePlayerDies()
        {
            using var driver = new GameDriver();
            // A range of 1 to 1 gives every spawn probability 1, so stones always carry coins.
            Config.CurrencyProbability.FromValue = 1;
            Config.CurrencyProbability.ToValue = 1;
            var game = driver.Build();
            var flashes = driver.Watch("Flash");
            Transform collected = null;
            // The collected coin's transform is kept to place the expected flash.
            driver.Find<CurrencyManager>().OnCurrencyCollected += coin => collected = coin;
            Tap();
            driver.StepUntilStanding();
            // Ten more frames let the coin reach the player and be counted.
            Engine.Step(10);

            Assert.Equal(1, HApi.Economy.SoftCurrency);
            var flash = Assert.Single(flashes);
            // At the collected coin, raised by the scene's offset.
            AssertNear(collected.position + Vector3.up * 0.3f, flash.transform.position);

            var stone = driver.Current;
            // Coins riding the current stone are the active ones within 1 unit of its position.
            var riding = Coins(game).Where(c => c.gameObject.activeSelf && Distance(c.transform.position, stone.transform.position) < 1f).ToArray();
            Assert.NotEmpty(riding);
            Assert.True(StepUntil(() => game.Player.Dead));
            // Heights are recorded at death. After 20 frames each coin must be more than 0.1 lower
            // and solid, no longer a trigger.
            var y = riding.Select(c => c.transform.position.y).ToArray();
            Engine.Step(20);
            for (var i = 0; i < riding.Length; i++)
            {
                Assert.False(riding[i].GetComponent<Collider2D>().isTrigger);
                Assert.True(riding[i].transform.position.y < y[i] - 0.1f, "the dropped coin falls");
            }

            // Dropped coins do not add to the soft currency.
            Assert.Equal(1, HApi.Economy.SoftCurrency);

            // A new coin keeps its own layer through its first Init, which comes before its Start.
            var coin = UnityEngine.Object.Instantiate(Coins(game).First(c => !c.gameObject.activeSelf).gameObject);
            // Layer 10 is set before activation and Init. Init runs before Start, and the layer
            // must survive both.
            coin.layer = 10;
            coin.SetActive(true);
            coin.GetComponent<CurrencyController>().Init(stone, Vector3.up);
            Assert.Equal(10, coin.layer);
        }

        [Fact]
        public void TheHighscoreMarkerSitsAtTheBestHeightAndFireworksFireWhenItIsBeaten()
        {
            using var driver = new GameDriver();
            // Scoring 2 and losing before Build makes 2 the best score the new scene reads.
            HApi.Gameplay.SetCurrentScore(2);
            HApi.Gameplay.LoseGame();
            var game = driver.Build();
            var fireworks = driver.Watch("Firework2");
            // One frame runs the start-up placement of the marker.
            Engine.Step();
            // Placed at once on start: two stones above the empty tower.
            Assert.Equal(game.Height.Height + StoneHeight * 2, game.HighscoreMarker.position.y, 3);

            Tap();
            driver.StepUntilStanding();
            // The marker moves while the player is in the air again.
            Tap();
            // After 35 frames in the air the score is still 1. The marker then sits (2 - 1)
            // stones, or 0.6 units, above the tower height.
            Engine.Step(35);
            Assert.Equal(1, game.Score.Score);
            Assert.Equal(game.Height.Height + StoneHeight * (2 - 1), game.HighscoreMarker.position.y, 3);
            driver.StepUntilStanding();
            Assert.Equal(2, game.Score.Score);
            // A score of 2 only equals the best, so no Firework2 copy has appeared yet.
            Assert.Empty(fireworks);
            // The third stone beats the best of 2. Within 40 frames fireworks fire, within 3 units
            // of the player.
            driver.LandNextStone();
            Assert.Equal(3, game.Score.Score);
            Engine.Step(40);
            Assert.NotEmpty(fireworks);
            Assert.True(Distance(fireworks[0].transform.position, game.Player.transform.position) < 3f);
        }

        [Fact]
        public void ContinuePutsThePlayerBackOnTheTowerAndTheNextJumpBringsAContinueStone()
        {
            using var driver = new GameDriver();
            // Faster than the continue spawner's own speed (1).
            Config.MinContinueStoneSpeed = 2.5f;
            var game = driver.Build();
            Tap();
            driver.StepUntilStanding();
            Assert.True(StepUntil(() => game.Player.Dead));

            // Continue is a host command. One frame applies it before the checks.
            HApi.Gameplay.Continue();
            Engine.Step();

            Assert.False(game.Player.Dead);
            // The player is put back 0.5 above the tower height, compared to 2 decimal places.
            Assert.Equal(game.Height.Height + 0.5f, game.Player.transform.position.y, 2);
            // The tutorial animator's phase is 8 while the continue is pending; the next jump
            // moves it on.
            Assert.Equal(8, game.Tutorial.GetInteger("phase"));
            Engine.Step(30);
            Assert.Equal(JumpState.Standing, driver.Jump);
            var before = driver.Current;

            Tap();
            var stone = driver.Current;
            Assert.NotSame(before, stone);
            // The continue stone runs at MinContinueStoneSpeed, both as Speed and as the magnitude
            // of its velocity.
            Assert.Equal(2.5f, stone.Speed);
            Assert.Equal(2.5f, stone.Velocity.magnitude, 3);
            Assert.NotEqual(8, game.Tutorial.GetInteger("phase"));
        }

        [Fact]
        public void PauseFreezesTimeAndPositionsAndResumeRestoresThem()
        {
            using var driver = new GameDriver();
            var game = driver.Build();
            Tap();
            Engine.Step(5);

            // Pausing takes effect after one step. From then on positions must not change over 30
            // frames.
            HApi.Gameplay.Pause(true);
            Engine.Step();
            Assert.Equal(0f, Time.timeScale);
            var player = game.Player.transform.position;
            var stone = driver.Current.transform.position;
            Engine.Step(30);
            Assert.Equal(player, game.Player.transform.position);
            Assert.Equal(stone, driver.Current.transform.position);

            HApi.Gameplay.Pause(false);
            Engine.Step(5);
            Assert.Equal(1f, Time.timeScale);
            // After resuming, five frames move the stone again at full time scale.
            Assert.NotEqual(stone, driver.Current.transform.position);
        }

        [Fact]
        public void SpeedStartShowsForAGoodAverageStartsHighAndSavesTheNewAverage()
        {
            using var driver = new GameDriver();
            // Without a custom save the speed start button stays hidden.
            Assert.False(driver.Build().SpeedStartButton.gameObject.activeInHierarchy);
            HApi.Gameplay.SetCustomSave(new SpeedStartData { gamesPlayed = 3, avarageScore = 5.5f });
            // The save is read when the scene is built, so the scene is rebuilt after it is set.
            var game = driver.Restart();
            Assert.True(game.SpeedStartButton.gameObject.activeInHierarchy);

            game.SpeedStartButton.Click();
            Engine.Step(30);

            Assert.False(game.SpeedStartButton.gameObject.activeInHierarchy);
            Assert.True(HApi.Gameplay.RunStarted);
            // With 3 games at an average of 5.5, the speed start begins at a score of 5.
            Assert.Equal(5, game.Score.Score);
            // Five stones of 0.6 plus the 0.5 standing offset put the player at y = 3.5.
            Assert.Equal(5 * StoneHeight + 0.5f, game.Player.transform.position.y, 2);
            Assert.False(game.Player.Dead);
            // The speed start counts as the game's start: the platform's pause now holds.
            HApi.Gameplay.Pause(true);
            Assert.Equal(0f, Time.timeScale);
            HApi.Gameplay.Pause(false);

            // Unloading the scene stores the updated average: the games become 4, and (3 × 5.5 +
            // 5) / 4 = 5.375.
            Engine.UnloadScene();
            var saved = HApi.Gameplay.GetCustomSave<SpeedStartData>();
            Assert.Equal(4, saved.gamesPlayed);
            Assert.Equal((3 * 5.5f + 5) / 4, saved.avarageScore, 3);
        }

        [Fact]
        public void TutorialPhasesAdvanceAndTheSoftFallHintSlowsTimeWithAFade()
        {
            using var driver = new GameDriver();
            var game = driver.Build();
            // The hint starts inactive, so it is found among inactive children by its name.
            var hint = game.Tutorial.GetComponentsInChildren<Transform>(true).Single(t => t.name == "SoftFallTextNew").gameObject;
            Assert.Equal(0, game.Tutorial.GetInteger("phase"));
            Tap();
            Assert.Equal(1, game.Tutorial.GetInteger("phase"));
            driver.StepUntilStanding();
            Assert.False(hint.activeSelf);

            // Stones are landed until the score reaches MinSoftFallTutorial + 2; by then the soft
            // fall hint is shown.
            while (game.Score.Score < Config.MinSoftFallTutorial + 2)
            {
                driver.LandNextStone();
            }

            Assert.True(hint.activeSelf);
            Tap();
            Assert.Equal(2, game.Tutorial.GetInteger("phase"));
            Engine.Step(10);
            Assert.True(Time.timeScale < 1f);
            // The tutorial slows time and fades in an overlay, seen as a non-zero alpha.
            Assert.True(game.Fade.color.a > 0f);

            Down();
            // Holding the pointer moves the tutorial past phase 2 within 60 frames. After the
            // release, time and fade return to normal within 120.
            Assert.True(StepUntil(() => game.Tutorial.GetInteger("phase") > 2, 60));
            Up();
            Assert.True(StepUntil(() => Time.timeScale == 1f && game.Fade.color.a == 0f, 120));
        }

        [Fact]
        public void LooksFollowTheHeightTheJumpAndTheApproachingPieces()
        {
            using var driver = new GameDriver();
            OnlyHazard(Config.Balls);
            // A speed start puts the player high up at once.
            HApi.Gameplay.SetCustomSave(new SpeedStartData { gamesPlayed = 3, avarageScore = 30 });
            var game = driver.Build();
            var animator = game.Player.GetComponent<Animator>();
            var trail = game.Player.GetComponent<TrailRenderer>();
            game.SpeedStartButton.Click();
            // 120 frames let the speed start finish and the camera reach the new height.
            Engine.Step(120);

            // Sky: above the first band the background blends from its colour towards the next band's.
            var bands = Config.SkyColors;
            var camera = game.Camera.transform.position;
            Assert.True(camera.y > bands[0].Height);
            // The blend fraction is the camera's height above the first band divided by the second
            // band's Height. For example, heights 10 and 40 with the camera at 30 give (30 - 10) /
            // 40 = 0.5.
            var sky = Color.Lerp(bands[0].SkyColor, bands[1].SkyColor, (camera.y - bands[0].Height) / bands[1].Height);
            var background = game.Camera.backgroundColor;
            // Only red, green and blue are compared, each within 0.01; alpha is ignored.
            Assert.Equal(new[] { sky.r, sky.g, sky.b }, new[] { background.r, background.g, background.b }, (a, b) => Math.Abs(a - b) < 0.01f);
            // Stars: shown in the sky above their minimum height.
            Assert.Contains(game.Stars.GetComponentsInChildren<Star>(), s => s.State == Star.StateEnum.Shown);
            // Trail: cleared while the player stands still.
            var cleared = trail.ClearCount;
            Engine.Step(10);
            Assert.True(trail.ClearCount > cleared);

            Tap();
            // Shroud: in the configured height band, shown at the right edge of the view at the camera's height.
            var shroud = game.Shrouds[1];
            Assert.True(shroud.IsDisplayed() && shroud.gameObject.activeSelf);
            camera = game.Camera.transform.position;
            // The right edge of an orthographic view lies orthographicSize × aspect to the right
            // of the camera; x is compared to 1 decimal place and y to whole units.
            Assert.Equal(camera.x + game.Camera.orthographicSize * game.Camera.aspect, shroud.transform.position.x, 1);
            Assert.Equal(camera.y, shroud.transform.position.y, 0);
            // Player animator: the jump state.
            Assert.Equal((int)JumpState.Jumping, animator.GetInteger("jumpState"));

            // The continue stone comes at the standing player: fear, and the eyes turn to it.
            driver.StepUntilStanding();
            Engine.Step();
            var stone = driver.Current;
            var eye = game.Player.GetComponentsInChildren<EyeTracker>()[0].transform;
            Assert.Equal((int)FearController.StateEnum.InDanger, animator.GetInteger("fearState"));
            // The eye's x is measured from a point 0.2 left of the player. Multiplying by the
            // stone's side gives a positive value when the eye is displaced toward the stone.
            var look = eye.position.x - (game.Player.transform.position.x - 0.2f);
            Assert.True(look * Math.Sign(stone.transform.position.x) > 0.01f, "the eyes look at the stone");

            // Obstacle warning: shown above the ball that comes next.
            driver.LandNextStone();
            var ball = game.Root.GetComponentsInChildren<Obstacle>().Single(o => o.Type == Obstacle.TypeEnum.Ball);
            // The warning appears within 30 frames, 3 units above the ball.
            Assert.True(StepUntil(() => game.Warning.activeSelf, 30));
            Assert.Equal(ball.transform.position.y + 3f, game.Warning.transform.position.y, 3);
        }

        [Fact]
        public void TheGameMusicStarts()
        {
            using var driver = new GameDriver();
            // The scene is built without driver.Build, so no frame has run yet and no music is
            // playing.
            SceneBuilder.BuildGame();
            Assert.Null(HApi.Gameplay.CurrentMusic);
            Engine.Step();
            Assert.Equal("StackEyesTheme", HApi.Gameplay.CurrentMusic.name);
        }

        [Fact]
        public void KeyKWritesAScreenshotForEachDeviceSize()
        {
            using var driver = new GameDriver();
            driver.Build();
            Engine.PressKey(KeyCode.K);
            Engine.Step();

            // The driver points dataPath at a temp Game/Assets folder, so screenshots land in the
            // temp Game/Screenshots folder and are deleted on Dispose.
            var folder = Path.Combine(Directory.GetParent(Application.dataPath).FullName, "Screenshots");
            foreach (var (type, width, height) in new[] { ("iPhone", 1242, 2208), ("iPad", 2048, 2732), ("iPhoneX", 1125, 2436), ("GP", 1242, 2208) })
            {
                // Exactly one file per device type must exist, named with a two-digit suffix.
                var file = Assert.Single(Directory.GetFiles(folder, $"Screen_{type}_*.png"));
                Assert.Matches(@"Screen_\w+_\d\d\.png$", file);
                var bytes = File.ReadAllBytes(file);
                // In a PNG, the 8-byte signature and the 4-byte chunk length come before the first
                // chunk type at offset 12. IHDR's width and height follow, big-endian, at offsets
                // 16 and 20.
                Assert.Equal("IHDR", System.Text.Encoding.ASCII.GetString(bytes, 12, 4));
                Assert.Equal(width, BigEndian(bytes, 16));
                Assert.Equal(height, BigEndian(bytes, 20));
            }
        }

        [Fact]
        public void BasicsAndSequencesTweenTheirTargets()
        {
            using var driver = new GameDriver();
            var cubes = SceneBuilder.BuildBasics();
            Engine.Step(60);
            // After 60 frames both cubes are at their halfway points; after another 60 they are at
            // their end positions.
            AssertNear(new Vector3(-2, 2, 0), cubes[0].position);
            AssertNear(new Vector3(-2, 0, 0), cubes[1].position);
            Engine.Step(60);
            AssertNear(Vector3.zero, cubes[0].position);
            AssertNear(new Vector3(0, -2, 0), cubes[1].position);

            Engine.UnloadScene();
            var target = SceneBuilder.BuildSequences()[0];
            Engine.Step(60);
            // After the first 60 frames the sequence has raised the target and turned it. The
            // later steps move it, squash it and finally return it to the origin at full scale.
            Assert.Equal(2f, target.position.y, 1);
            Assert.Equal(135f, target.eulerAngles.y, 0);
            Engine.Step(60);
            Assert.Equal(4f, target.position.x, 1);
            Assert.Equal(0.2f, target.localScale.y, 1);
            Engine.Step(120);
            AssertNear(Vector3.zero, target.position);
            Assert.Equal(1f, target.localScale.y, 1);
        }

        [Fact]
        public void TheDeviceScaleFactorIsTheDisplayDensity()
        {
            using var driver = new GameDriver();
            // At 480 dpi the display's scale factor is 3, the density over the 160 dpi baseline.
            DisplayMetricsAndroid.Dpi = 480;
            driver.Build();
            Assert.Equal(3f, DeviceDisplay.ScaleFactor);
        }

        [Fact]
        public void TheTreeFallsWhenTouchedAndTheStoneRemoverDestroysIt()
        {
            using var driver = new GameDriver();
            var game = driver.Build();
            var tree = game.Tree.GetComponent<Rigidbody2D>();
            // Another tree beside it does not release it.
            var neighbour = new GameObject("Neighbour");
            neighbour.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            neighbour.AddComponent<BoxCollider2D>().isTrigger = true;
            neighbour.AddComponent<Tree>();
            neighbour.transform.position = game.Tree.transform.position + Vector3.right * 0.5f;
            Engine.Step(10);
            Assert.Equal(RigidbodyType2D.Kinematic, tree.bodyType);

            // A dynamic rock 3 units above falls onto the tree, which must turn dynamic within 120
            // frames.
            var rock = new GameObject("Rock");
            rock.AddComponent<Rigidbody2D>();
            rock.AddComponent<BoxCollider2D>();
            rock.transform.position = game.Tree.transform.position + Vector3.up * 3f;

            Assert.True(StepUntil(() => tree.bodyType == RigidbodyType2D.Dynamic, 120));
            // The tree, a trigger, falls through the island into the stone remover, which destroys it.
            Assert.True(StepUntil(() => game.Tree == null, 600));
        }

        [Fact]
        public void ConfigTurnsOffSoftAndStrongFallsAndSpeedsUpTheStones()
        {
            using var driver = new GameDriver();
            Config.AllowSoftFall = false;
            Config.AllowStrongFall = false;
            // Doubling the default stones' speed and starting their hard speeds at index 1 makes
            // the second stone fast.
            Config.DefaultStones.SpeedMultiplier = 2;
            Config.DefaultStones.FirstHardIndex = 1;
            var game = driver.Build();

            Down();
            Engine.Step(30);
            // With soft falls off, holding the pointer for 30 frames leaves the player in a plain
            // jump.
            Assert.Equal(JumpState.Jumping, driver.Jump);
            Up();
            // The return value is ignored; the check that follows is that a tap while falling does
            // not start a strong fall.
            StepUntil(() => driver.Jump == JumpState.FreeFalling);
            Tap();
            Assert.NotEqual(JumpState.StrongFalling, driver.Jump);
            driver.StepUntilStanding();
            Assert.Equal(1, game.Score.Score);
            // The stone spawned at index 1, the first hard index, runs at the hard speeds doubled.
            driver.LandNextStone();
            Assert.Equal(2, game.Stack.CurrentIndex);
            // The speed is included in the failure message to show how far below 5 it came.
            Assert.True(driver.Current.Speed > 5f, $"the default stones run at twice their hard speed: {driver.Current.Speed}");
        }

        /// <summary>Leaves one hazard group, spawning from the second stone on.</summary>
        private static void OnlyHazard(BravoVio.StackEyes.Common.GroupSpawnerData hazard)
        {
            // The Config property fetches the cached object, so the edits below change the same
            // object that Build reads.
            var config = Config;
            foreach (var group in new[] { config.SlowStones, config.SpikyStones, config.Balls })
            {
                // Every group except the chosen one is disabled. The comparison is by reference,
                // so hazard must be one of these same objects.
                group.Disabled = group != hazard;
            }

            foreach (var group in new[] { config.Obstacles, hazard })
            {
                // The general obstacle group and the chosen hazard start at index 0, spawn ten
                // times as often and have no interval between spawns.
                group.FirstHardIndex = 0;
                group.ProbabilityMultiplier = 10;
                group.IntervalMultiplier = 0;
            }
        }

        /// <summary>Jumps when the approaching stone is due, taps again at the top, returns the stone.</summary>
        private static Stone FallHard(GameDriver driver)
        {
            var stone = driver.Current;
            // FramesTo returns null while the stone is not moving toward x = 0, so `is float f`
            // fails and stepping continues until it is under 70 frames away.
            StepUntil(() => FramesTo(stone) is float f && f < 70);
            Tap();
            Assert.True(StepUntil(() => driver.Jump == JumpState.FreeFalling));
            // A second tap during the free fall turns it into a strong fall; the caller checks for
            // StrongFalling.
            Tap();
            return stone;
        }

        private static CurrencyController[] Coins(GameScene game)
        {
            // Inactive coins are included (true), so pooled and dropped coins are found too.
            return game.Root.GetComponentsInChildren<CurrencyController>(true);
        }

        private static float Distance(Vector2 a, Vector2 b)
        {
            // Vector3 arguments convert to Vector2 and lose their z.
            return (a - b).magnitude;
        }

        private static int BigEndian(byte[] bytes, int at)
        {
            // Four bytes are read most significant first. For example, 00 00 04 DA gives 4 × 256 +
            // 218 = 1242.
            return (bytes[at] << 24) | (bytes[at + 1] << 16) | (bytes[at + 2] << 8) | bytes[at + 3];
        }

        private static void AssertNear(Vector3 expected, Vector3 actual)
        {
            // The tolerance is 0.05 units in x and y only, because Distance drops z.
            Assert.True(Distance(expected, actual) < 0.05f, $"expected {expected}, got {actual}");
        }
    }
}
