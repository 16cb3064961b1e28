using BravoVio.StackEyes.Gameplay.Common.Math;
using BravoVio.StackEyes.Gameplay.Game.Stack.Containers;
using BravoVio.StackEyes.Gameplay.Game.Stack.Movings;
using BravoVio.StackEyes.Gameplay.Game.Stack.Obstacles;
using BravoVio.StackEyes.Gameplay.Game.Stack.Spawners;
using UnityEngine;
using Xunit;
using static StackEyes.Example.Wiring;

namespace StackEyes.Tests
{
    /// <summary>
    /// Which spawner spawns at a tower index, where its piece's path lies, and how SpawnController paces and
    /// speeds the stones it hands out. Spawners are built as the game scene builds them, each with its own pool.
    /// </summary>
    public class SpawnerRulesTests
    {
        [Fact]
        public void GroupSpawnerIsBlockedWithinItsIntervalOfTheLastSpawnAndElseGivesItsProbabilityByIndex()
        {
            using var driver = new GameDriver();
            var group = Group("Group", 2, Keys(0, 0f, 10, 1f));
            Engine.ActivateScene();
            Engine.Step();

            // After a reset the last spawn counts as index -1.
            Assert.Equal(0f, group.GetSpawnProbability(0));
            Assert.Equal(0f, group.GetSpawnProbability(1));
            Assert.Equal(0.2f, group.GetSpawnProbability(2), 4);

            group.Spawn(-3, 3, 0, 2, false);
            Assert.Equal(0f, group.GetSpawnProbability(3));
            Assert.Equal(0f, group.GetSpawnProbability(4));
            Assert.Equal(0.5f, group.GetSpawnProbability(5), 4);

            // SetIndex counts the interval from the index before it, as a speed start does.
            group.SetIndex(8);
            Assert.Equal(0f, group.GetSpawnProbability(9));
            Assert.Equal(1f, group.GetSpawnProbability(10));
        }

        [Fact]
        public void DominantSpawnerPicksAnOptionalGroupByCumulativeProbabilityElseItsMainSpawner()
        {
            using var driver = new GameDriver();
            var never = Group("Never", 0, Keys(0, 0f));
            var sometimes = Group("Sometimes", 1, Keys(0, 1f));
            var main = new GameObject("Main").Add<SimpleSpawner>("spawner", Config(Pool("MainPool"), 0.5f));
            var dominant = new GameObject("Dominant").Add<DominantGroupSpawner>("mainSpawner", main,
                "optionalSpawners", new GroupSpawner[] { never, sometimes }, "spawnInterval", Keys(0, 0f), "spawnProbability", Keys(0, 1f));
            Engine.ActivateScene();
            Engine.Step();

            Assert.Equal("SometimesPool", Source(dominant.Spawn(-3, 3, 0, 5, false)));
            // Within its interval the optional group has probability 0, so the main spawner takes over.
            Assert.Equal("MainPool", Source(dominant.Spawn(-3, 3, 0, 6, false)));
            Assert.Equal("SometimesPool", Source(dominant.Spawn(-3, 3, 0, 7, false)));
            // A forced standard spawn skips the optional groups.
            Assert.Equal("MainPool", Source(dominant.Spawn(-3, 3, 0, 9, true)));
        }

        [Fact]
        public void UniformSpawnerPicksAmongItsGroupsByWeightsThatNeedNotSumToOne()
        {
            using var driver = new GameDriver();
            var first = Group("First", 0, Keys(0, 0.2f));
            var second = Group("Second", 0, Keys(0, 0.2f));
            var uniform = new GameObject("Uniform").Add<UniformGroupSpawner>("spawners", new GroupSpawner[] { first, second },
                "spawnInterval", Keys(0, 0f), "spawnProbability", Keys(0, 1f));
            Engine.ActivateScene();
            Engine.Step();

            var firsts = 0;
            for (var index = 1; index <= 20; index++)
            {
                firsts += Source(uniform.Spawn(-3, 3, 0, index, false)) == "FirstPool" ? 1 : 0;
            }

            Assert.InRange(firsts, 1, 19);
            // A forced standard spawn takes the first group, whatever its weight.
            first.ModifySpawnProbability(0f, Floats(0f, 1f), 0);
            Assert.Equal("FirstPool", Source(uniform.Spawn(-3, 3, 0, 30, true)));
            Assert.Equal("SecondPool", Source(uniform.Spawn(-3, 3, 0, 31, false)));
        }

        // Mended slip: GetYRadius gave the diameter, lifting every ball a radius too high.
        [Fact]
        public void SpawnerConfigPutsThePathAtTowerHeightPlusHalfTheBoxHeightOrTheBallRadius()
        {
            using var driver = new GameDriver();
            var boxes = new GameObject("Boxes").Add<SimpleSpawner>("spawner", Config(Pool("BoxPool"), 1f));
            var balls = new GameObject("Balls").Add<SimpleSpawner>("spawner", Config(Pool("BallPool", 0.4f), 0f));
            Engine.ActivateScene();
            Engine.Step();

            var box = boxes.Spawn(-3, 3, 5, 0, false);
            var ball = balls.Spawn(-3, 3, 5, 0, false);

            // A leftToRightRatio of 1 always starts at the left bound, 0 at the right one.
            Assert.Equal(-3f, box.transform.position.x, 4);
            Assert.Equal(5.3f, box.transform.position.y, 4);
            Assert.Equal(3f, ball.transform.position.x, 4);
            Assert.Equal(5.4f, ball.transform.position.y, 4);
        }

        [Fact]
        public void SpawnerConfigMakesLiftedPathsFasterAlongTheLineFromMinToMaxHeightSpeeds()
        {
            using var driver = new GameDriver();
            var config = Config(Pool("Pool"), 1f).Set("extraHeightRange", Range(Keys(0, 0f), Keys(0, 2f)))
                .Set("maxHeightSpeedRange", Range(Keys(0, 3f), Keys(0, 3f)));
            var spawner = new GameObject("Lifted").Add<SimpleSpawner>("spawner", config);
            Engine.ActivateScene();
            Engine.Step();

            for (var i = 0; i < 5; i++)
            {
                var piece = spawner.Spawn(-3, 3, 0, 0, false);
                var lift = piece.transform.position.y - 0.3f;
                Assert.InRange(lift, 0.001f, 2f);
                // Speed 1 at no lift, 3 at the top of the lift range.
                Assert.Equal(1f + lift, piece.Speed, 3);
            }
        }

        // Mended slip: a slow continue stone got min / speed instead of the minimum.
        [Fact]
        public void ContinueStoneSlowerThanTheConfiguredMinimumIsRaisedToExactlyThatMinimum()
        {
            using var driver = new GameDriver();
            var scene = driver.Build();
            var continueSpawner = driver.Find<SimpleSpawner>("Continue");
            var min = GameDriver.Config.MinContinueStoneSpeed;
            Stone created = null;
            scene.Spawn.OnStoneCreated += stone => created = stone;

            var config = Field<SpawnerConfig>(continueSpawner, "spawner");
            config.Set("minHeightSpeedRange", Range(Keys(0, 0.5f), Keys(0, 0.5f)));
            scene.Spawn.SpawnContinueStone();
            Assert.Equal(min, created.Speed);
            Assert.Equal(min, created.Velocity.magnitude, 4);
            Assert.Equal(min, created.GetComponent<Rigidbody2D>().velocity.magnitude, 4);

            // A faster one keeps its speed.
            config.Set("minHeightSpeedRange", Range(Keys(0, 3f), Keys(0, 3f)));
            scene.Spawn.SpawnContinueStone();
            Assert.Equal(3f, created.Speed);
        }

        // Mended slip: extra stones were spaced by speedStoneSpawnInterval (0.1 s in the scene), not 0.4 s.
        [Fact]
        public void ExtraStonesComeOneExtraStoneSpawnIntervalApart()
        {
            using var driver = new GameDriver();
            var scene = driver.Build();
            var extras = driver.Find<ListStoneContainer>("ExtraStones");

            scene.Spawn.SpawnExtraStones();
            Assert.Equal(1, extras.GetSize());
            Engine.Step(20);
            Assert.Equal(1, extras.GetSize());
            Engine.Step(8);
            Assert.Equal(2, extras.GetSize());
            Engine.Step(24);
            Assert.Equal(3, extras.GetSize());
            Assert.All(extras.GetComponentsInChildren<Stone>(), stone => Assert.True(stone.Extra));
        }

        private static SimpleGroupSpawner Group(string name, float interval, ExtendedValueController probability)
        {
            return new GameObject(name).Add<SimpleGroupSpawner>("spawner", Config(Pool(name + "Pool"), 0.5f),
                "spawnInterval", Keys(0, interval), "spawnProbability", probability);
        }

        private static SpawnerConfig Config(ObjectContainer container, float leftToRightRatio)
        {
            return new SpawnerConfig().Set("leftToRightRatio", leftToRightRatio)
                .Set("minHeightSpeedRange", Range(Keys(0, 1f), Keys(0, 1f))).Set("maxHeightSpeedRange", Range(Keys(0, 1f), Keys(0, 1f)))
                .Set("extraHeightRange", Range(Keys(0, 0f), Keys(0, 0f))).Set("container", container);
        }

        /// <summary>A pool of obstacles as the scene's: a 1.2 x 0.6 box, or a ball of the given radius.</summary>
        private static PooledObjectContainer Pool(string name, float ballRadius = 0f)
        {
            var prefab = new GameObject(name + "Piece");
            prefab.Add<Rigidbody2D>("bodyType", RigidbodyType2D.Kinematic, "constraints", RigidbodyConstraints2D.FreezeRotation);
            if (ballRadius > 0f)
            {
                prefab.Add<CircleCollider2D>("radius", ballRadius);
            }
            else
            {
                prefab.Add<BoxCollider2D>("size", new Vector2(1.2f, 0.6f));
            }

            prefab.Add<Movable>("reversible", false);
            prefab.Add<Obstacle>();
            Engine.MakePrefab(prefab);
            return new GameObject(name).Add<PooledObjectContainer>("templates", new[] { prefab }, "poolSize", 4);
        }

        private static string Source(Obstacle piece)
        {
            return piece.transform.parent.name;
        }
    }
}
