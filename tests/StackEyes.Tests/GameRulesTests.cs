using System.IO;
using System.Linq;
using System.Reflection;
using BravoVio.StackEyes.Gameconfig;
using BravoVio.StackEyes.Gameplay.Controllers.Misc;
using BravoVio.StackEyes.Gameplay.Game.Stack.Containers;
using BravoVio.StackEyes.Gameplay.Game.Stack.Obstacles;
using BravoVio.StackEyes.Scripts.Gameplay.Controllers.SpeedStart;
using HFramework.API;
using StackEyes.Example;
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
        public void ScoreMultiplierRisesToTheConfiguredMaxAndScoresByMultiplierAndBonus()
        {
            var config = HApi.Utils.GetConfig<StackEyesCustomConfig>();
            var configured = config.MaxPerfectMultiplier;
            try
            {
                // The config's max overrides the scene's (3).
                config.MaxPerfectMultiplier = 4;
                var scene = RuleScene.Game();
                var score = scene.Score;
                // The multiplier rises on a perfect stack-up, so the tower has a stacked stone.
                var stone = RuleScene.Stone(scene, 2f, 0.3f);
                stone.StackUp();
                scene.Stack.AddStone(stone);
                for (var i = 0; i < 5; i++)
                {
                    score.IncreaseMultiplayer();
                }

                Assert.Equal(4, score.Multiplier);
                Assert.True(score.MaxMultiplierReached);

                score.IncreaseScoreByMultiplier();
                score.IncreaseScore();
                score.IncreaseScoreByBonusMultiplier();
                Assert.Equal(4 + 1 + 5, score.Score);
                Assert.Equal(10, HApi.Gameplay.CurrentScore);

                score.ClearMultiplier();
                Assert.Equal(1, score.Multiplier);
                Assert.False(score.MaxMultiplierReached);
                score.IncreaseMultiplayer();
                Assert.Equal(2, score.Multiplier);

                // A max of 1 turns the multiplier off.
                config.MaxPerfectMultiplier = 1;
                score = RuleScene.Game().Score;
                score.IncreaseMultiplayer();
                Assert.Equal(1, score.Multiplier);
            }
            finally
            {
                config.MaxPerfectMultiplier = configured;
            }
        }

        [Fact]
        public void HighScoreIsReachedOnceWhenTheScoreGoesAboveAnEarlierBest()
        {
            RuleScene.Fresh();
            HApi.Gameplay.SetCurrentScore(3);
            HApi.Gameplay.LoseGame();
            var score = RuleScene.Build().Score;
            var reached = 0;
            score.OnHighScoreReached += () => reached++;

            Assert.Equal(3, score.HighScore);
            score.IncreaseScoreByAmount(3);
            Assert.Equal(0, reached);
            score.IncreaseScore();
            score.IncreaseScore();
            Assert.Equal(1, reached);

            // Without an earlier best, no score counts as a new high score.
            score = RuleScene.Game().Score;
            score.OnHighScoreReached += () => reached++;
            score.IncreaseScoreByAmount(10);
            Assert.Equal(1, reached);
        }

        [Fact]
        public void EndingIgnoresTapsBeforeMinDurationThenATapLosesTheGame()
        {
            var scene = RuleScene.Game();
            HApi.Gameplay.StartGame();
            scene.EndGame.StartGameEnding();

            // The scene's minDuration is 0.5 s.
            Engine.Step(15);
            GameDriver.Tap();
            Assert.True(HApi.Gameplay.RunStarted);

            Engine.Step(20);
            GameDriver.Tap();
            Assert.False(HApi.Gameplay.RunStarted);
        }

        [Fact]
        public void EndingLosesTheGameOnceThePlayerHasIdledLongerThanMinIdleDuration()
        {
            var scene = RuleScene.Game();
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
            var scene = RuleScene.Game();
            var time = RuleScene.Find<TimeController>(scene);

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
        }

        [Fact]
        public void SlowDownRampsTimeScaleToItsFloorAndSpeedUpBackWithPhysicsInStep()
        {
            // The scene steps 0.05 a frame both ways, down to 0.3.
            var time = RuleScene.Find<TimeController>(RuleScene.Game());

            time.SlowDown();
            Assert.Equal(0.95f, Time.timeScale, 3);
            Engine.Step(4);
            Assert.Equal(0.75f, Time.timeScale, 3);
            Assert.Equal(0.015f, Time.fixedDeltaTime, 4);
            Engine.Step(30);
            Assert.Equal(0.3f, Time.timeScale, 3);
            Assert.Equal(0.006f, Time.fixedDeltaTime, 4);

            time.SpeedUp();
            Engine.Step(4);
            Assert.Equal(0.55f, Time.timeScale, 3);
            Engine.Step(30);
            Assert.Equal(1f, Time.timeScale, 3);
            Assert.Equal(0.02f, Time.fixedDeltaTime, 4);
        }

        [Fact]
        public void SpeedStartKeepsARunningAverageOfScoringSessions()
        {
            RuleScene.Fresh();
            HApi.Gameplay.SetCustomSave(new SpeedStartData { gamesPlayed = 4, avarageScore = 10 });
            RuleScene.Build().Score.IncreaseScoreByAmount(20);
            Engine.UnloadScene();

            var saved = HApi.Gameplay.GetCustomSave<SpeedStartData>();
            Assert.Equal(5, saved.gamesPlayed);
            Assert.Equal(12f, saved.avarageScore, 4);

            // A session without score does not count.
            Engine.Reset();
            RuleScene.Build();
            Engine.UnloadScene();
            saved = HApi.Gameplay.GetCustomSave<SpeedStartData>();
            Assert.Equal(5, saved.gamesPlayed);
            Assert.Equal(12f, saved.avarageScore, 4);
        }
    }

    /// <summary>
    /// Shared set-up of the rule tests: a fresh engine and save folder, the game scene and a few look-ups.
    /// </summary>
    internal static class RuleScene
    {
        private static string folder;

        /// <summary>Resets the engine and points the saves at a new empty folder (the previous one is removed).</summary>
        public static void Fresh()
        {
            Engine.Reset();
            if (folder != null && Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }

            folder = Directory.CreateTempSubdirectory("StackEyesRules").FullName;
            Application.persistentDataPath = folder;
            Application.dataPath = folder;
        }

        /// <summary>Builds the game scene and runs its first frame (the Starts).</summary>
        public static GameScene Build()
        {
            var scene = SceneBuilder.BuildGame();
            Engine.Step();
            return scene;
        }

        public static GameScene Game()
        {
            Fresh();
            return Build();
        }

        /// <summary>A loose stone of the scene's stone pool at (x, y), as the spawners hand them out.</summary>
        public static Stone Stone(GameScene scene, float x, float y)
        {
            var stone = Find<ListStoneContainer>(scene, "Stones").Create(0);
            stone.SetActive(true);
            stone.transform.position = new Vector3(x, y, 0);
            return stone.GetComponent<Stone>();
        }

        public static T Find<T>(GameScene scene, string name = null) where T : Component
        {
            return scene.Root.GetComponentsInChildren<T>(true).First(c => name == null || c.name == name);
        }

        public static T Field<T>(object target, string name)
        {
            var type = target.GetType();
            FieldInfo field = null;
            for (; field == null && type != null; type = type.BaseType)
            {
                field = type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            }

            return (T)field.GetValue(target);
        }
    }
}
