/*
 * Moves an eye within its parent toward the spawned stone or obstacle that is currently being
 * watched. Spawn events set the target, and it is cleared when that same stone is stacked up or
 * when the player dies. Each frame, the resting point is the parent position plus center. When the
 * target lies within the distance band, the eye is pushed from the resting point toward the target
 * by a radius that scales with the distance. The transform then steps toward that point by at most
 * a fixed amount.
 */
using BravoVio.StackEyes.Gameplay.Game.Level;
using BravoVio.StackEyes.Gameplay.Game.Stack;
using BravoVio.StackEyes.Gameplay.Game.Stack.Obstacles;
using BravoVio.StackEyes.Gameplay.Game.Stack.Spawners;
using UnityEngine;
namespace BravoVio.StackEyes.Gameplay.Game.Player
{
    public class EyeTracker : MonoBehaviour
    {
        [Header("Eye settings")]
        [SerializeField]
        private Vector3 center;
        [SerializeField]
        private float minRadius;
        [SerializeField]
        private float maxRadius;
        private float radiusRangeLength;

        [Header("Track settings")]
        [SerializeField]
        private Vector2 targetOffset;
        [SerializeField]
        private float minTargetDistance;
        [SerializeField]
        private float maxTargetDistance;
        [SerializeField]
        private float velocity;

        [Header("Dependencies")]
        [SerializeField]
        private PlayerController playerController;
        [SerializeField]
        private SpawnController spawnController;
        [SerializeField]
        private StackUpController stackUpController;

        private float targetDistanceRangeLength;
        private Transform target;

        private void Awake()
        {
            // Both range lengths are computed once here, so changing the serialized bounds at
            // runtime does not change the mapping.
            radiusRangeLength = maxRadius - minRadius;
            targetDistanceRangeLength = maxTargetDistance - minTargetDistance;
        }

        // Use this for initialization
        void Start()
        {
            
        }

        private void OnEnable()
        {
            playerController.OnStateChanged += ProcessPlayerStateChanged;
            spawnController.OnStoneCreated += ProcessStoneCreated;
            spawnController.OnObstacleCreated += ProcessObstacleCreated;
            stackUpController.OnStackedUpCorrectly += ProcessStackedUpCorrectly;
            stackUpController.OnStackedUpWrongly += ProcessStackedUpWrongly;
        }

        private void OnDisable()
        {
            if (playerController != null)
            {
                playerController.OnStateChanged -= ProcessPlayerStateChanged;
            }
            if (spawnController != null)
            {
                spawnController.OnStoneCreated -= ProcessStoneCreated;
                spawnController.OnObstacleCreated -= ProcessObstacleCreated;
            }
            if (stackUpController != null)
            {
                stackUpController.OnStackedUpCorrectly -= ProcessStackedUpCorrectly;
                stackUpController.OnStackedUpWrongly -= ProcessStackedUpWrongly;
            }
        }

        private void ProcessPlayerStateChanged(PlayerController.StateEnum state)
        {
            if(state == PlayerController.StateEnum.Dead)
            {
                target = null;
            }
        }

        private void ProcessStoneCreated(Stone stone)
        {
            StartWatching(stone.transform);
        }

        private void ProcessObstacleCreated(Obstacle obstacle)
        {
            StartWatching(obstacle.transform);
        }

        /// <summary>
        /// The newest spawn always replaces the current target, even if the previous one was never
        /// stacked up.
        /// </summary>
        private void StartWatching(Transform targetTransform)
        {
            this.target = targetTransform;
        }

        private void ProcessStackedUpCorrectly(Stone stone)
        {
            StopWatching(stone.transform);
        }

        private void ProcessStackedUpWrongly(Stone stone)
        {
            StopWatching(stone.transform);
        }

        private void StopWatching(Transform targetTransform)
        {
            // The target is cleared only when the stacked stone is the one being watched, so a
            // later spawn that has already taken over keeps its target.
            if(this.target == targetTransform)
            {
                target = null;
            }
        }

        private void Update()
        {
            Vector3 newPosition = CalculateNewPosition();
            MoveToPosition(newPosition);
        }

        private Vector3 CalculateNewPosition()
        {
            Vector3 newPosition = transform.parent.position + center;
            if (target != null)
            {
                // The distance is measured in 2D from the parent, not from the eye, with
                // targetOffset added to the target's position.
                Vector2 deltaPosition = (Vector2)target.position + targetOffset - (Vector2)transform.parent.position;
                float distance = deltaPosition.magnitude;
                // A target closer than the minimum or farther than the maximum leaves the eye at
                // its resting point.
                if (distance >= minTargetDistance && distance <= maxTargetDistance)
                {
                    // The radius follows a linear mapping; with distances 1 to 5 and radii 0.1 to
                    // 0.3, a distance of 3 gives (3−1)×0.2/4+0.1 = 0.2.
                    float radius = (distance - minTargetDistance) * radiusRangeLength / targetDistanceRangeLength + minRadius;
                    newPosition += (Vector3)deltaPosition.normalized * radius;
                }
            }
            return newPosition;
        }

        private void MoveToPosition(Vector3 position)
        {
            Vector3 delta = position - transform.position;
            // velocity is applied per frame without Time.deltaTime; with velocity 0.05, a gap of
            // 0.03 snaps in one frame, while a gap of 0.18 takes three steps and then a snap.
            if(delta.magnitude < velocity)
            {
                transform.position = position;
            }
            else
            {
                transform.position += delta.normalized * velocity;
            }
        }
    }
}
