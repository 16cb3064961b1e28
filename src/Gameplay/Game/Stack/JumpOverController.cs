/*
 * Raises OnJumpedOver once for the most recently created obstacle when it passes a vertical line
 * beyond the center in its direction of travel. The SpawnController's OnObstacleCreated event
 * stores the obstacle, and Update checks that obstacle's position every frame. Only one obstacle
 * is tracked at a time, because each new creation overwrites the stored one.
 */
using System.Collections;
using System.Collections.Generic;
using BravoVio.StackEyes.Gameplay.Game.Stack.Obstacles;
using BravoVio.StackEyes.Gameplay.Game.Stack.Movings;
using BravoVio.StackEyes.Gameplay.Game.Stack.Spawners;
using UnityEngine;
using UnityEngine.Events;

namespace BravoVio.StackEyes.Gameplay.Game.Stack
{
    public class JumpOverController : MonoBehaviour
    {
        public UnityAction OnJumpedOver;

        [Header("Settings")]
        [SerializeField]
        private float jumpOverPointX;
        
        [Header("Dependencies")]
        [SerializeField]
        private SpawnController spawnController;

        /// <summary>
        /// The obstacle still waiting to pass the line, or null once it has passed or before any
        /// obstacle is created.
        /// </summary>
        private Obstacle currentObstacle;

        private void OnEnable()
        {
            spawnController.OnObstacleCreated += ProcessObstacleCreated;
        }
        
        private void OnDisable()
        {
            if (spawnController != null)
            {
                spawnController.OnObstacleCreated -= ProcessObstacleCreated;
            }
        }

        private void ProcessObstacleCreated(Obstacle obstacle)
        {
            currentObstacle = obstacle;
        }

        private void Update()
        {
            if (currentObstacle != null)
            {
                // A rightward mover passes at x > jumpOverPointX and a leftward one at x <
                // -jumpOverPointX. With jumpOverPointX 2, a stone moving left fires at x -2.1. A
                // velocity of exactly zero matches neither branch.
                if (currentObstacle.Velocity.x > 0 && 
                        currentObstacle.transform.position.x > jumpOverPointX)
                {
                    // Cleared before the event so the same obstacle cannot fire it again on a
                    // later frame.
                    currentObstacle = null;
                    OnJumpedOver?.Invoke();
                }
                else if (currentObstacle.Velocity.x < 0 && 
                    currentObstacle.transform.position.x < -jumpOverPointX)
                {
                    currentObstacle = null;
                    OnJumpedOver?.Invoke();
                }
            }
        }
    }
}
