/*
 * Reads the custom game config once at Start and uses it to rescale and re-index the scene's
 * stone, obstacle, slow-stone, spiky-stone and ball spawners, plus the spawn bounds and camera
 * zoom. Default stones get their speed changed from index 1. Group spawners get probability,
 * interval and speed changes from index 0. The last active instance is kept in a static field so
 * other code can call SetIndexes, which jumps the spawn bounds, zoom and every group spawner to
 * one stack index together.
 */
using BravoVio.StackEyes.Gameconfig;
using BravoVio.StackEyes.Common;
using BravoVio.StackEyes.Gameplay.Cameras;
using HFramework.API;
using BravoVio.StackEyes.Gameplay.Game.Stack.Spawners;
using UnityEngine;

namespace BravoVio.StackEyes.Gameplay.Game.Stack
{
    public class SpawnerCustomConfig : MonoBehaviour
    {
        [SerializeField]
        private Spawner defaultStonesSpawner;
        [SerializeField]
        private Spawner continueSpawner;
        [SerializeField]
        private ExtraSpawner extraSpawner;
        [SerializeField]
        private GroupSpawner obstaclesSpawner;
        [SerializeField]
        private GroupSpawner slowStonesSpawner;
        [SerializeField]
        private GroupSpawner spikyStonesSpawner;
        [SerializeField]
        private GroupSpawner ballSpawner;
        [SerializeField]
        private SpawnController spawnController;
        [SerializeField]
        private Zoomer zoomer;

        /// <summary>
        /// Set in Awake, so GetInstance returns null until some SpawnerCustomConfig has awoken, and
        /// it returns the most recently awoken one if there are several.
        /// </summary>
        private static SpawnerCustomConfig instance;

        private void Awake()
        {
            instance = this;
        }

        public static SpawnerCustomConfig GetInstance()
        {
            return instance;
        }

    	private void Start()
    	{
            var customConfig = HApi.Utils.GetConfig<StackEyesCustomConfig>();

            ModifySpawner(defaultStonesSpawner, customConfig.DefaultStones, 1);
            // Continue and extra spawners only have their indices moved, and they pass
            // FirstHardIndex first and the start index second, the reverse of the order
            // ModifySpawner uses.
            ModifyContinueSpawner(continueSpawner, customConfig.DefaultStones, 1);
            ModifyExtraSpawner(extraSpawner, customConfig.DefaultStones, 1);
            // Spawn bounds and zoom are shifted by the same FirstHardIndex as the default stones,
            // so their index-based steps stay in line with the stone speeds.
            spawnController.MoveSpawnBoundsIndices(customConfig.DefaultStones.FirstHardIndex);
            zoomer.MoveZoomIndex(customConfig.DefaultStones.FirstHardIndex);

            ModifyGroupSpawner(obstaclesSpawner, customConfig.Obstacles, 0);
            ModifyGroupSpawner(slowStonesSpawner, customConfig.SlowStones, 0);
            ModifyGroupSpawner(spikyStonesSpawner, customConfig.SpikyStones, 0);
            ModifyGroupSpawner(ballSpawner, customConfig.Balls, 0);
    	}

        /// <summary>
        /// Does not touch the default, continue or extra spawners. Each group spawner's SetIndex
        /// also sets its last spawn to index - 1, which restarts its spacing from this point.
        /// </summary>
        public void SetIndexes(int index)
        {
            spawnController.MoveSpawnBoundsIndices(index);
            zoomer.MoveZoomIndex(index);
            obstaclesSpawner.SetIndex(index);
            slowStonesSpawner.SetIndex(index);
            spikyStonesSpawner.SetIndex(index);
            ballSpawner.SetIndex(index);
        }

        private void ModifyGroupSpawner(GroupSpawner spawner, GroupSpawnerData data, int fromIndex)
        {
            // A disabled group gets a probability multiplier of 0 and keeps its interval
            // unchanged. Its speed and indices are still modified below.
            if (data.Disabled)
            {
                spawner.ModifySpawnProbability(0, GetAllowedProbability(), 0);
            }
            else
            {
                spawner.ModifySpawnProbability(data.ProbabilityMultiplier, GetAllowedProbability(), 0);
                spawner.ModifySpawnInterval(data.IntervalMultiplier, GetAllowedInterval(), 0);
            }

            ModifySpawner(spawner, data, fromIndex);
        }

        private void ModifySpawner(Spawner spawner, SpawnerData data, int fromIndex)
        {
            spawner.ModifySpeed(data.SpeedMultiplier, data.SpeedRange, fromIndex);
            spawner.MoveAllIndices(fromIndex, data.FirstHardIndex);
        }

        private void ModifyContinueSpawner(Spawner spawner, SpawnerData data, int fromIndex)
        {
            spawner.MoveAllIndices(data.FirstHardIndex, fromIndex);
        }

        private void ModifyExtraSpawner(ExtraSpawner spawner, SpawnerData data, int fromIndex)
        {
            spawner.MoveAllIndices(data.FirstHardIndex, fromIndex);
        }

        /// <summary>
        /// Probabilities are modified within 0 to 1 and intervals within 0 to 10 stack indices.
        /// </summary>
        private FloatRange GetAllowedProbability()
        {
            return new FloatRange { Min = 0, Max = 1 };
        }

        private FloatRange GetAllowedInterval()
        {
            return new FloatRange { Min = 0f, Max = 10f };
        }
    }
}
