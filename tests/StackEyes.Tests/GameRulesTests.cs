using BravoVio.StackEyes.Gameplay.Controllers.Misc;
using BravoVio.StackEyes.Scripts.Gameplay.Controllers.SpeedStart;
using HFramework.API;
using UnityEngine;
using Xunit;

namespace StackEyes.Tests
{
    /// <summary>
    /// The rules of the game-wide controllers: score and multiplier, the ending's timing, pause, slow motion and
    /// the speed-start average.
    /// </summary>
    public class GameRulesTests
    {
        [Fact]
        public void ScoreMultiplierRisesToTheConfiguredMaxAndClearsBackToOne()
        {
            using var driver = new GameDriver();
            // The config's max overrides the scene's (3).
            GameDriver.Config.MaxPerfectMultiplier = 4;
            var scene = driver.Build();
            var score = scene.Score;
            // The multiplier rises on a perfect stack-up, so the tower has a stacked stone.
            var stone = driver.Stone(2f, 0.3f);
            stone.StackUp();
            scene.Stack.AddStone(stone);
            for (var i = 0; i < 5; i++)
            {
                score.IncreaseMultiplier();
            }

            Assert.Equal(4, score.Multiplier);
            Assert.True(score.MaxMultiplierReached);

            score.ClearMultiplier();
            Assert.Equal(1, score.Multiplier);
            Assert.False(score.MaxMultiplierReached);
            score.IncreaseMultiplier();
            Assert.Equal(2, score.Multiplier);

            // So does a new round's reset after the max.
            score.IncreaseMultiplier();
            score.IncreaseMultiplier();
            score.Reset();
            score.IncreaseMultiplier();
            Assert.Equal(2, score.Multiplier);

            // A max of 1 turns the multiplier off.
            GameDriver.Config.MaxPerfectMultiplier = 1;
            score = driver.Restart().Score;
            score.IncreaseMultiplier();
            Assert.Equal(1, score.Multiplier);
        }

        [Fact]
        public void HighScoreIsReachedOnceWhenTheScoreGoesAboveAnEarlierBest()
        {
            using var driver = new GameDriver();
            HApi.Gameplay.SetCurrentScore(3);
            HApi.Gameplay.LoseGame();
            var score = driver.Build().Score;
            var reached = 0;
            score.OnHighScoreReached += () => reached++;

            Assert.Equal(3, score.HighScore);
            score.IncreaseScoreByAmount(3);
            Assert.Equal(0, reached);
            score.IncreaseScore();
            score.IncreaseScore();
            Assert.Equal(1, reached);

            // Without an earlier best, no score counts as a new high score.
            using var fresh = new GameDriver();
            score = fresh.Build().Score;
            score.OnHighScoreReached += () => reached++;
            score.IncreaseScoreByAmount(10);
            Assert.Equal(1, reached);
        }

        [Fact]
        public void EndingLosesTheGameOnceThePlayerHasIdledLongerThanMinIdleDuration()
        {
            using var driver = new GameDriver();
            var scene = driver.Build();
            HApi.Gameplay.StartGame();
            scene.EndGame.StartGameEnding();

            // The scene's minIdleDuration is 2 s; the player stands still on the ground.
            Engine.Step(115);
            Assert.True(HApi.Gameplay.RunStarted);
            Engine.Step(10);
            Assert.False(HApi.Gameplay.RunStarted);
        }

        [Fact]
        public void PauseFreezesTimeOnlyAfterTheStartAndRestoresTheSlowedScale()
        {
            using var driver = new GameDriver();
            driver.Build();
            var time = driver.Find<TimeController>();

            // Before the first press the platform's pause is ignored.
            HApi.Gameplay.Pause(true);
            Assert.Equal(1f, Time.timeScale);
            HApi.Gameplay.Pause(false);

            GameDriver.Tap();
            time.SlowDown();
            Engine.Step(4);
            var slowed = Time.timeScale;
            Assert.InRange(slowed, 0.5f, 0.9f);

            // A second pause must not save 0 as the scale to restore, and the ramp must not run on while paused.
            HApi.Gameplay.Pause(true);
            HApi.Gameplay.Pause(true);
            Engine.Step(5);
            Assert.Equal(0f, Time.timeScale);

            HApi.Gameplay.Pause(false);
            Assert.Equal(slowed, Time.timeScale);

            // Nor may the speed-up ramp raise the scale while paused; it goes on after the pause.
            time.SpeedUp();
            Engine.Step(2);
            HApi.Gameplay.Pause(true);
            Engine.Step(5);
            Assert.Equal(0f, Time.timeScale);
            HApi.Gameplay.Pause(false);
            Engine.Step(10);
            Assert.Equal(1f, Time.timeScale, 3);
        }

        [Fact]
        public void SlowDownRampsTimeScaleToItsFloorAndSpeedUpBackWithPhysicsInStep()
        {
            // The scene steps 0.05 a frame both ways, down to 0.3.
            using var driver = new GameDriver();
            driver.Build();
            var time = driver.Find<TimeController>();

            time.SlowDown();
            Assert.Equal(0.95f, Time.timeScale, 3);
            Engine.Step(4);
            Assert.Equal(0.75f, Time.timeScale, 3);
            Assert.Equal(0.015f, Time.fixedDeltaTime, 4);
            Engine.Step(30);
            Assert.Equal(0.3f, Time.timeScale, 3);
            Assert.Equal(0.006f, Time.fixedDeltaTime, 4);

            // A slow-down started while slowed still returns to the normal scale.
            time.SlowDown();
            time.SpeedUp();
            Engine.Step(4);
            Assert.Equal(0.55f, Time.timeScale, 3);
            Engine.Step(30);
            Assert.Equal(1f, Time.timeScale, 3);
            Assert.Equal(0.02f, Time.fixedDeltaTime, 4);
        }

        [Fact]
        public void SpeedStartAverageLeavesOutASessionWithoutScore()
        {
            using var driver = new GameDriver();
            driver.Build();
            Engine.UnloadScene();

            Assert.Equal(0, HApi.Gameplay.GetCustomSave<SpeedStartData>().gamesPlayed);
        }
    }
}
