/*
 * Tracks the most recently spawned stone or obstacle and decides each frame whether it threatens
 * the player, exposing a Safe/InDanger state and a fear ratio from 0 to 1. Spawn events set the
 * watched target, and stack-up events clear it when the stacked stone is that same target. Update
 * then re-evaluates danger from the target's position and velocity. The ratio rises as the target
 * closes in, and its distance thresholds are looked up per stack index.
 */
using BravoVio.StackEyes.Gameplay.Common.Math;
using BravoVio.StackEyes.Gameplay.Game.Stack;
using BravoVio.StackEyes.Gameplay.Game.Stack.Movings;
using BravoVio.StackEyes.Gameplay.Game.Stack.Obstacles;
using BravoVio.StackEyes.Gameplay.Game.Stack.Spawners;
using UnityEngine;
using UnityEngine.Events;

namespace BravoVio.StackEyes.Gameplay.Game.Player
{
    public class FearController : MonoBehaviour
    {
        public enum StateEnum
        {
            Safe,
            InDanger
        }

        public UnityAction<StateEnum> OnStateChanged;

        /// <summary>
        /// Write-only. Assigning the current value again is ignored, so OnStateChanged fires only
        /// on real transitions.
        /// </summary>
        public StateEnum State
        {
            set
            {
                if (state != value)
                {
                    state = value;
                    OnStateChanged?.Invoke(state);
                }
            }
        }
        public float FearRatio => fearRatio;

        [Header("Settings")]
        [SerializeField]
        private ValueController minTargetDistance;
        [SerializeField]
        private ValueController maxTargetDistance;
        [SerializeField]
        private float safeHeight;

        [Header("Dependencies")]
        [SerializeField]
        private SpawnController spawnController;
        [SerializeField]
        private StackController stackController;
        [SerializeField]
        private StackUpController stackUpController;

        private Movable target;
        private StateEnum state;
        private float fearRatio;

        private void Start()
        {
        }

        private void OnEnable()
        {
            spawnController.OnStoneCreated += ProcessStoneCreated;
            spawnController.OnObstacleCreated += ProcessObstacleCreated;

            stackUpController.OnStackedUpCorrectly += ProcessStackedUpCorrectly;
            stackUpController.OnStackedUpWrongly += ProcessStackedUpWrongly;
        }

        private void OnDisable()
        {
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

        private void ProcessStoneCreated(Stone stone) => StartWatching(stone.GetComponent<Movable>());
        private void ProcessObstacleCreated(Obstacle obstacle) => StartWatching(obstacle.GetComponent<Movable>());

        /// <summary>
        /// Only one target is held, so each new spawn replaces the previous one even if that one is
        /// still moving.
        /// </summary>
        private void StartWatching(Movable targetMovable)
        {
            target = targetMovable;
        }

        private void ProcessStackedUpWrongly(Stone stone) => StopWatching(stone.GetComponent<Movable>());
        private void ProcessStackedUpCorrectly(Stone stone) => StopWatching(stone.GetComponent<Movable>());

        /// <summary>
        /// Clears the target only when the stacked stone is the one being watched. A stone that
        /// stacks after a newer spawn therefore does not drop the newer target.
        /// </summary>
        private void StopWatching(Movable targetMovable)
        {
            if (target == targetMovable)
            {
                target = null;
            }
        }

        /// <summary>
        /// Unlike the private overload, this always drops the target and re-evaluates at once.
        /// State switches to Safe and fires its event without waiting for the next frame.
        /// </summary>
        public void StopWatching()
        {
            target = null;
            UpdateFear();
        }

        private void Update()
        {
            UpdateFear();
        }

        private void UpdateFear()
        {
            if (IsInDanger())
            {
                State = StateEnum.InDanger;
                fearRatio = CalculateFearRatio();
            }
            else
            {
                State = StateEnum.Safe;
                fearRatio = 0;
            }
        }

        /// <summary>
        /// Danger needs all three: a target exists, the player is less than safeHeight above it,
        /// and its horizontal velocity points toward the player's x. A target at exactly the
        /// player's x, or one moving away, is not dangerous.
        /// </summary>
        private bool IsInDanger()
        {
            if (target == null)
            {
                return false;
            }

            if (transform.position.y - target.transform.position.y >= safeHeight)
            {
                return false;
            }

            if ((target.transform.position.x < transform.position.x && target.Velocity.x > 0) ||
                (target.transform.position.x > transform.position.x && target.Velocity.x < 0))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The formula equals (distance / speed - min) / (max - min), so the thresholds are
        /// compared against distance divided by speed. Example with min 2, max 6 and speed 1: a
        /// planar distance of 4 gives (4-2)/4 = 0.5, so fear is 0.5. A distance of 1 clamps to 0,
        /// giving fear 1, and a distance of 8 clamps to 1, giving fear 0.
        /// </summary>
        private float CalculateFearRatio()
        {
            var index = stackController.CurrentIndex;
            var minDistance = minTargetDistance.GetValue(index);
            var maxDistance = maxTargetDistance.GetValue(index);
            var distanceInterval = maxDistance - minDistance;

            var distance = target.transform.position - transform.position;
            // The cast to Vector2 drops z, so depth offsets do not change the distance.
            var distanceMagnitude = ((Vector2)distance).magnitude;

            var currentDanger = (distanceMagnitude - minDistance * target.Speed) / distanceInterval / target.Speed;

            currentDanger = Mathf.Clamp(currentDanger, 0, 1);

            return 1 - currentDanger;
        }
    }
}
