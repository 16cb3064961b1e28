/*
 * Spawns the moving stones and obstacles the player stacks on, using one of four spawners per
 * call, and places each at the stack's current height between left and right bounds looked up by
 * the stack's current index. Each spawned object gets the next depth from the depth controller,
 * starts moving, and is announced through OnStoneCreated or OnObstacleCreated. Non-stone obstacles
 * from StartNextObstacle are watched until they deactivate, which queues the next
 * StartNextObstacle one frame later while the player is alive, so normal play runs as a chain.
 * Extra stones are spawned in a timed burst or all at once; when one deactivates it stops at
 * centerX and freezes three seconds later.
 */
using System.Collections;
using BravoVio.StackEyes.Extensions;
using BravoVio.StackEyes.Gameplay.Common.Math;
using BravoVio.StackEyes.Gameplay.Common.Utils;
using BravoVio.StackEyes.Gameplay.Game.Player;
using BravoVio.StackEyes.Gameplay.Game.Stack.Movings;
using BravoVio.StackEyes.Gameplay.Game.Stack.Obstacles;
using HFramework.API;
using UnityEngine;
using UnityEngine.Events;

namespace BravoVio.StackEyes.Gameplay.Game.Stack.Spawners
{
    public class SpawnController : MonoBehaviour
    {
        /// <summary>
        /// Raised for each stone spawned by StartNextObstacle, SpawnStartStone and
        /// SpawnContinueStone, and for every extra stone of a batch except the last;
        /// StackController adds the non-extra ones to its list from here.
        /// </summary>
        public UnityAction<Stone> OnStoneCreated;
        public UnityAction<Obstacle> OnObstacleCreated;
        /// <summary>
        /// Raised once per SpawnExtraStones call, after the first extra stone is spawned but before
        /// the rest of the timed burst.
        /// </summary>
        public UnityAction OnExtraStonesCreated;
        
        [Header("Settings")]
        [SerializeField] private float centerX;
        /// <summary>
        /// Evaluated at the stack index to get the horizontal range a new obstacle moves across;
        /// both are initialized in Start and again by MoveSpawnBoundsIndices.
        /// </summary>
        [SerializeField] private ValueController leftBound;
        [SerializeField] private ValueController rightBound;
        
        [Header("Extra Stones")]
        [SerializeField] private int numOfExtraStones;
        [SerializeField] private int numOfStandardStones;
        [SerializeField] private float extraStoneSpawnInterval;
        [SerializeField] private float speedStoneSpawnInterval;
        
        [Header("Spawners")]
        [SerializeField] private Spawner objectSpawner;
        [SerializeField] private SimpleSpawner startSpawner;
        [SerializeField] private SimpleSpawner continueSpawner;
        [SerializeField] private ExtraSpawner extraSpawner;

        [Header("Dependencies")]
        [SerializeField] private StackHeightController heightController;
        [SerializeField] private StackDepthController depthController;
        [SerializeField] private PlayerController playerController;
        [SerializeField] private StackController stackController;
        [SerializeField] private JumpController jumpController;

        /// <summary>
        /// Counts StartNextObstacle calls since the last reset; while it stays at or below
        /// numOfStandardStones the spawn is forced standard. Example with numOfStandardStones 3:
        /// after SpawnExtraStones sets it to 0, the next calls reach 1, 2, 3 (standard) and then 4
        /// (not standard). Start sets it to 3, so the first call in normal play reaches 4 and is
        /// not standard.
        /// </summary>
        private int standardStonesCount;
        
        /// <summary>
        /// Consumed by the next Jumping state change, which spawns one continue stone and clears
        /// the flag, so each setting yields at most one continue stone.
        /// </summary>
        [HideInInspector] public bool ShouldSpawnContinueStone;

        private void Start()
        {
            leftBound.Init();
            rightBound.Init();
            
            standardStonesCount = numOfStandardStones;
        }

        private void OnEnable()
        {
            // Unsubscribed in OnDisable, where the null checks skip components that are already
            // destroyed.
            playerController.OnCollided += ProcessPlayerCollided;
            jumpController.OnStateChanged += ProcessJumpStateChanged;
        }

        private void OnDisable()
        {
            if (playerController != null)
            {
                playerController.OnCollided -= ProcessPlayerCollided;
            }

            if (jumpController != null)
            {
                jumpController.OnStateChanged -= ProcessJumpStateChanged;
            }
        }

        /// <summary>
        /// Removing the deactivation handler means an obstacle the player collided with does not
        /// start the next spawn when it later deactivates.
        /// </summary>
        private void ProcessPlayerCollided(Obstacle obstacle)
        {
            obstacle.OnDeactivated -= ProcessObstacleDeactivated;
        }

        private void ProcessJumpStateChanged(JumpController.StateEnum state)
        {
            // Only the Jumping state is acted on; every other state is ignored.
            switch (state)
            {
                case JumpController.StateEnum.Jumping:
                {
                    if (ShouldSpawnContinueStone)
                    {
                        SpawnContinueStone();
                        ShouldSpawnContinueStone = false;
                    }
                    
                    break;
                }
            }
        }
        
        /// <summary>
        /// A stone result is only announced; any other obstacle is also subscribed to
        /// OnDeactivated, which is how ProcessObstacleDeactivated calls this method again and keeps
        /// the chain going.
        /// </summary>
        public void StartNextObstacle()
        {
            var index = stackController.CurrentIndex;
            var height = heightController.Height;

            standardStonesCount++;
            // Incrementing before the comparison means the counter value stored by
            // SpawnExtraStones or SpawnSpeedStartStones counts as already used.
            var isStandard = standardStonesCount <= numOfStandardStones;
            
            var obstacle = objectSpawner.Spawn(leftBound.GetValue(index), rightBound.GetValue(index), 
                height, index, isStandard);
            // Depth is set before StartMoving, so the obstacle moves on its assigned z from the
            // start.
            SetDepth(obstacle.transform);
            
            obstacle.StartMoving();

            var stone = obstacle.GetComponent<Stone>();
            if (stone != null)
            {
                OnStoneCreated(stone);
            }
            else
            {
                SubscribeTo(obstacle);
                OnObstacleCreated(obstacle);
            }
        }
        
        private void SubscribeTo(Obstacle obstacle)
        {
            obstacle.OnDeactivated += ProcessObstacleDeactivated;
        }

        private void ProcessObstacleDeactivated(Obstacle obstacle)
        {
            // Unsubscribing first keeps each obstacle to at most one follow-up spawn.
            obstacle.OnDeactivated -= ProcessObstacleDeactivated;

            if (!playerController.Dead)
            {
                var stone = obstacle.GetComponent<Stone>();
                // A dead player ends the chain, and an extra stone never continues it, only a
                // normal obstacle or non-extra stone.
                if (stone == null || !stone.Extra)
                {
                    StartCoroutine(StartNextObstacleCoroutine());
                }
            }
        }
        
        private IEnumerator StartNextObstacleCoroutine()
        {
            // Waiting one frame puts the next spawn after the deactivation callback instead of
            // inside it.
            yield return null;
            
            StartNextObstacle();
        }
        
        public void SpawnExtraStones()
        {
            // Resetting to zero makes the next numOfStandardStones calls to StartNextObstacle
            // standard spawns.
            standardStonesCount = 0;
            StartCoroutine(SpawnExtraStonesCoroutine());

            OnExtraStonesCreated?.Invoke();
        }

        /// <summary>
        /// Spawns stonesToSpawn extra stones at once; all but the last raise the height and are
        /// announced. Returns the current height plus the last stone's height, without adding that
        /// stone to the height controller. With 0 stones the loop never runs and 0 is returned.
        /// </summary>
        public float SpawnSpeedStartStones(int stonesToSpawn)
        {
            var smallStonesHeight = 0f;
            // Next StartNextObstacle is standard only if stonesToSpawn is below
            // numOfStandardStones: with 5 allowed and 2 spawned, the next three calls (counts 3,
            // 4, 5) are standard.
            standardStonesCount = stonesToSpawn;

            for (var i = 0; i < stonesToSpawn; i++)
            {
                var stone = FastStartExtraStone(i);

                if (i < stonesToSpawn - 1)
                {
                    heightController.IncreaseHeight(stone);
                    OnStoneCreated(stone);
                }
                else
                {
                    smallStonesHeight = heightController.Height;
                    smallStonesHeight += stone.GetHeight();
                }
            }

            // Overwrites the index outright, replacing whatever AddStone calls made of it during
            // the loop.
            stackController.CurrentIndex = stonesToSpawn;

            return smallStonesHeight;
        }
        
        private IEnumerator SpawnExtraStonesCoroutine()
        {
            for (var i = 0; i < numOfExtraStones; i++)
            {
                var stone = StartExtraStone(i);

                if (i < numOfExtraStones - 1)
                {
                    heightController.IncreaseHeight(stone);
                    OnStoneCreated(stone);
                }

                // The wait comes after each stone, including the last, so the coroutine ends one
                // interval after the final spawn.
                yield return new WaitForSeconds(extraStoneSpawnInterval);
            }
        }

        /// <summary>
        /// The batch position extraIndex is passed as the spawner index rather than the stack
        /// index; the stone is made non-reversible and reports its deactivation to
        /// ProcessExtraStoneDeactivated.
        /// </summary>
        private Stone StartExtraStone(int extraIndex)
        {
            var index = stackController.CurrentIndex;
            var height = heightController.Height;

            var obstacle = extraSpawner.Spawn(leftBound.GetValue(index), rightBound.GetValue(index), height, extraIndex, 
                false);
            SetDepth(obstacle.transform);
            obstacle.OnDeactivated += ProcessExtraStoneDeactivated;

            var movable = obstacle.GetComponent<Movable>();
            movable.Reversible = false;
            
            obstacle.StartMoving();

            var stone = obstacle.GetComponent<Stone>();
            stone.MakeExtraJumpable();

            return stone;
        }

        private Stone FastStartExtraStone(int extraIndex)
        {
            var index = stackController.CurrentIndex;
            var height = heightController.Height;

            // Same as StartExtraStone except both bounds are passed as 0 instead of the
            // index-based bounds.
            var obstacle = extraSpawner.Spawn(0, 0, height, extraIndex,
                false);
            SetDepth(obstacle.transform);
            obstacle.OnDeactivated += ProcessExtraStoneDeactivated;

            var movable = obstacle.GetComponent<Movable>();
            movable.Reversible = false;
            
            obstacle.StartMoving();

            var stone = obstacle.GetComponent<Stone>();
            stone.MakeExtraJumpable();

            return stone;
        }

        private void ProcessExtraStoneDeactivated(Obstacle obstacle)
        {
            // Unsubscribes first so a stone is handled at most once.
            obstacle.OnDeactivated -= ProcessExtraStoneDeactivated;
            
            var stone = obstacle.GetComponent<Stone>();

            // With the player alive the stone stops, snaps to centerX and freezes after three
            // seconds; with the player dead it dies immediately.
            if (!playerController.Dead)
            {
                stone.StopMoving();
                
                stone.transform.position = stone.transform.position.SetX(centerX);

                StartCoroutine(Freeze(stone));
            }
            else
            {
                stone.Die(0);
            }
        }

        private IEnumerator Freeze(Stone stone)
        {
            yield return new WaitForSeconds(3f);

            stone.Freeze();
        }
        
        public void SpawnStartStone()
        {
            // Only spawns before any stone has been added, when the index is still -1 after a
            // reset or 0.
            if (stackController.CurrentIndex > 0)
            {
                return;
            }

            var index = stackController.CurrentIndex;
            var height = heightController.Height;

            // Uses spawner index 0 and forces a standard spawn.
            var obstacle = startSpawner.Spawn(leftBound.GetValue(index), rightBound.GetValue(index), height, 0, true);
            SetDepth(obstacle.transform);
            
            obstacle.StartMoving();
            
            var stone = obstacle.GetComponent<Stone>();
            OnStoneCreated(stone);
        }

        public void SpawnContinueStone()
        {
            var index = stackController.CurrentIndex;
            var height = heightController.Height;

            var obstacle = continueSpawner.Spawn(leftBound.GetValue(index), rightBound.GetValue(index), height, index, 
                true);

            // A continue stone slower than the configured minimum is raised to the minimum. For
            // example, with min 4 and speed 2, the new speed is 4.
            if (obstacle.Speed < HApi.Utils.GetConfig<Gameconfig.StackEyesCustomConfig>().MinContinueStoneSpeed)
            {
                obstacle.Speed = HApi.Utils.GetConfig<Gameconfig.StackEyesCustomConfig>().MinContinueStoneSpeed;
                obstacle.RefreshVelocity();
            }

            SetDepth(obstacle.transform);
            
            obstacle.StartMoving();
            
            var stone = obstacle.GetComponent<Stone>();
            OnStoneCreated(stone);
        }

        private void SetDepth(Transform obstacle)
        {
            // Only the z coordinate changes; x and y stay as the spawner set them.
            obstacle.position = obstacle.position.SetZ(depthController.GetNextDepth());
        }
        
        public void MoveSpawnBoundsIndices(int toIndex)
        {
            // Duration is set to the target index on both bounds and Init is called afterward on
            // each, matching the order used in Start.
            leftBound.Duration = toIndex;
            rightBound.Duration = toIndex;
            
            leftBound.Init();
            rightBound.Init();
        }
    }
}
