using System.Linq;
using BravoVio.StackEyes.Gameplay.Common;
using BravoVio.StackEyes.Gameplay.Game.Stack;
using BravoVio.StackEyes.Gameplay.Game.Stack.Containers;
using BravoVio.StackEyes.Gameplay.Game.Stack.Obstacles;
using BravoVio.StackEyes.Gameplay.Game.Stack.Spawners;
using UnityEngine;
using Xunit;
using static StackEyes.Example.Wiring;

namespace StackEyes.Tests
{
    /// <summary>
    /// The tower's rules: when a landing counts as a stack-up, the depth of each new piece, and the pools.
    /// </summary>
    public class StackRulesTests
    {
        [Fact]
        public void StackUpCountsWithinHalfTheWidthPlusTheMarginsOfTheCentreAndOfALivePreviousStone()
        {
            // The scene's stones are 1.6 wide; the centre margin ramps 0.3 -> 0.15 over 40 stones, the previous
            // stone's margin is 0.3.
            using var driver = new GameDriver();
            var scene = driver.Build();
            var stackUp = driver.Find<StackUpController>();
            bool? correct = null;
            stackUp.OnStackedUpCorrectly += _ => correct = true;
            stackUp.OnStackedUpWrongly += _ => correct = false;

            Stone Make(float x) => driver.Stone(x, 1f);

            // As in the game, the judged stone is the newest in the stack and the one before it is the previous.
            bool Judge(float x, int index, Stone previous = null)
            {
                var stone = Make(x);
                scene.Stack.Reset();
                if (previous != null)
                {
                    scene.Stack.AddStone(previous);
                }

                scene.Stack.AddStone(stone);
                scene.Stack.CurrentIndex = index;
                correct = null;
                // What PlayerController raises when the player lands on a loose stone.
                scene.Player.OnStackedUp(stone);
                return correct.Value;
            }

            // The centre check alone: within 0.8 + 0.3 at first, 0.8 + 0.15 from index 40.
            Assert.True(Judge(1.05f, 0));
            Assert.False(Judge(-1.15f, 0));
            Assert.True(Judge(0.9f, 40));
            Assert.False(Judge(1f, 40));

            // A live previous stone also counts: the new one must lie within 0.8 + 0.3 of it.
            var previous = Make(-0.6f);
            Assert.False(Judge(0.6f, 1, previous));
            Assert.True(Judge(0.45f, 1, previous));
            previous.Die();
            Assert.True(Judge(0.6f, 1, previous));
        }

        [Fact]
        public void StackDepthStepsAndWrapsToTheOtherEndOfItsRange()
        {
            using var driver = new GameDriver();
            var up = new GameObject("Up").Add<StackDepthController>("minDepth", 0f, "maxDepth", 1f, "dDepth", 0.4f);
            var down = new GameObject("Down").Add<StackDepthController>("minDepth", 0f, "maxDepth", 1f, "dDepth", -0.4f);

            Assert.Equal(new[] { 0.4f, 0.8f, 0f, 0.4f }, Enumerable.Range(0, 4).Select(_ => Round(up.GetNextDepth())));
            Assert.Equal(new[] { 1f, 0.6f, 0.2f, 1f }, Enumerable.Range(0, 4).Select(_ => Round(down.GetNextDepth())));
        }

        [Fact]
        public void PooledContainerWrapsEveryIndexIntoItsFixedItemsAndResetPutsThemBack()
        {
            using var driver = new GameDriver();
            var prefab = new GameObject("Piece");
            prefab.Add<TransformResettable>();
            Engine.MakePrefab(prefab);
            var pool = new GameObject("Pool").Add<PooledObjectContainer>("templates", new[] { prefab }, "poolSize", 3);
            Engine.ActivateScene();

            var items = Enumerable.Range(0, 3).Select(pool.Get).ToArray();
            Assert.Equal(3, items.Distinct().Count());
            Assert.All(items, item => Assert.False(item.activeSelf));
            Assert.Same(items[0], pool.Create(3));
            Assert.Same(items[1], pool.Create(7));
            Assert.Same(items[2], pool.Create(-1));
            Assert.Same(items[2], pool.Get(-4));
            Assert.Equal(3, pool.GetSize());

            items[1].SetActive(true);
            items[1].transform.position = new Vector3(4, 5, 0);
            pool.Reset();
            Assert.False(items[1].activeSelf);
            Assert.Equal(Vector3.zero, items[1].transform.position);
        }

        // Mended slip: Reset deactivated slot -1 (the last coin) once per coin instead of every coin.
        [Fact]
        public void CurrencyManagerResetDeactivatesEveryPooledCoin()
        {
            using var driver = new GameDriver();
            driver.Build();
            var coins = driver.Find<PooledObjectContainer>("Coins");
            for (var i = 0; i < coins.GetSize(); i++)
            {
                coins.Get(i).SetActive(true);
            }

            driver.Find<CurrencyManager>().Reset();

            Assert.All(Enumerable.Range(0, coins.GetSize()), i => Assert.False(coins.Get(i).activeSelf));
        }

        private static float Round(float value)
        {
            return (float)System.Math.Round(value, 4);
        }
    }
}
