/*
 * Decides on each physics step whether the stack's current stone should be stopped and snapped to
 * centerX. While easy mode is on, every unstacked current stone is marked and tinted green. Once
 * easy mode is off, stones are tinted red and marked only when a prediction says the player will
 * meet the stone as it reaches the center. TryStackUp then stops a marked stone on the step in
 * which it would cross centerX. Easy mode ends when the stack height exceeds a config threshold,
 * and the component disables itself once both modes are off.
 */
using BravoVio.StackEyes.Gameconfig;
using BravoVio.StackEyes.Gameplay.Common.Utils;
using BravoVio.StackEyes.Gameplay.Game.Level;
using HFramework.API;
using UnityEngine;
using BravoVio.StackEyes.Gameplay.Game.Stack.Obstacles;
using BravoVio.StackEyes.Gameplay.Controllers;
using BravoVio.StackEyes.Gameplay.Common.Math;
using BravoVio.StackEyes.Gameplay.Game.Player;
using BravoVio.StackEyes.Extensions;

namespace BravoVio.StackEyes.Gameplay.Game.Stack
{
    public class PerfectStackUpController : MonoBehaviour
    {
        [Header("Settings")]
        [SerializeField]
        private float centerX;
        [SerializeField]
        private float maxCheckDistance;
        [SerializeField]
        private float maxPlayerVelocity;
        [SerializeField]
        private UnityEngine.Color32 easyStoneColor = Color.green;
        [SerializeField]
        private UnityEngine.Color32 hardStoneColor = Color.red;

        [SerializeField]
        private ValueController perfectStackUpMargin;

        [Header("Dependencies")]
        [SerializeField]
        private StackController stackController;
        [SerializeField]
        private PlayerController playerController;
        [SerializeField]
        private StackHeightController stackHeight;
        [SerializeField]
        private GameplayController game;

        private JumpController playerJumpController;
        private Rigidbody2D playerBody;
        private Stone stoneToStackUp;
        private float halfPlayerHeight;
        private bool disablePerfectStackUp;
        private bool disableEasyStackUp;
        /// <summary>
        /// Stack height above which easy mode switches off; zero or less disables easy mode from
        /// the start.
        /// </summary>
        private int disableEasyStackUpHeight;

        private void Awake()
        {
            playerBody = playerController.GetComponent<Rigidbody2D>();
            playerJumpController = playerController.GetComponent<JumpController>();
        }

        private void Start()
        {
            var customConfig = HApi.Utils.GetConfig<StackEyesCustomConfig>();
            disablePerfectStackUp = customConfig.DisablePerfectStackUp;
            disableEasyStackUp = customConfig.DisableEasyStackUp;
            disableEasyStackUpHeight = customConfig.DisableEasyStackUpHeight;

            // A threshold of zero or less turns easy mode off at once. Otherwise the height check
            // also runs on every OnCorrectStackUp.
            if (disableEasyStackUpHeight <= 0)
            {
                disableEasyStackUp = true;
            }
            else if (!disableEasyStackUp)
            {
                game.OnCorrectStackUp += DisableEasyStackUpWhenHeightReached;
            }

            // Disabling here stops FixedUpdate, but the rest of Start still runs.
            DisableComponentIfNotNeeded();

            perfectStackUpMargin.Init();
            halfPlayerHeight = BoxColliderUtils.GetHeight(playerController) / 2;
        }

        private void DisableComponentIfNotNeeded()
        {
            if (disablePerfectStackUp && disableEasyStackUp)
            {
                enabled = false;
            }
        }
        
        private void DisableEasyStackUpWhenHeightReached()
        {
            // With a threshold 5, a height of 6 ends easy mode. The check is also called every
            // step from TryMarkToStackUp, so it does not depend on the event alone.
            if (stackHeight.Height > disableEasyStackUpHeight)
            {
                game.OnCorrectStackUp -= DisableEasyStackUpWhenHeightReached;
                disableEasyStackUp = true;
                DisableComponentIfNotNeeded();
            }
        }

        private void FixedUpdate()
        {
            TryMarkToStackUp();
            TryStackUp();
        }

        private void TryMarkToStackUp()
        {
            if (!playerController.Dead)
            {
                var index = stackController.CurrentIndex;
                var stone = stackController.GetCurrentStone();

                DisableEasyStackUpWhenHeightReached();
                
                // Skips a negative index, a missing stone or a stone that is already stacked.
                if (index >= 0 && stone != null && !stone.StackedUp)
                {
                    if (!disableEasyStackUp)
                    {
                        StackUpEasily(stone);
                        stone.SetColor(easyStoneColor);
                    }
                    else
                    {
                        stone.SetColor(hardStoneColor);
                        
                        // The ShouldStackUpPerfectly check keeps a stone from being marked perfect
                        // more than once.
                        if (!disablePerfectStackUp &&
                            !stone.ShouldStackUpPerfectly &&
                            IsPerfectStackUp(stone, index))
                        {
                            StackUpPerfectly(stone);
                        }
                    }
                }
            }
        }

        private bool IsPerfectStackUp(Stone stone, int index)
        {
            var stoneBody = stone.GetComponent<Rigidbody2D>();
            var stoneDistance = GetStoneDistance(stoneBody);

            // Both the horizontal gap to the center and the vertical gap to the player must be
            // within maxCheckDistance.
            if (Mathf.Abs(stoneDistance) > maxCheckDistance)
            {
                return false;
            }

            var playerDistance = GetPlayerDistance(stone, stoneBody);

            if (Mathf.Abs(playerDistance) > maxCheckDistance)
            {
                return false;
            }
            
            // In FixedUpdate, Time.deltaTime returns the fixed step. With the stone 1.5 left of
            // center moving at 3 and a 0.02 step, it moves 0.06 per step, giving 25 steps. A
            // negative count means the stone is moving away from the center.
            var distanceDelta = stone.Velocity.x * Time.deltaTime;
            var iterationsCount = stoneDistance / distanceDelta;

            if (iterationsCount < 0f)
            {
                return false;
            }

            // A player rising faster than maxPlayerVelocity is rejected unless it is soft-falling.
            if (playerJumpController.State != JumpController.StateEnum.SoftFalling)
            {
                if (playerBody.velocity.y > maxPlayerVelocity)
                {
                    return false;
                }
            }

            var verticalVelocityDelta = playerBody.velocity.y * Time.deltaTime;
            var verticalAccelerationDelta = Physics2D.gravity.y * playerJumpController.Multiplier * Time.deltaTime;

            // Vertical travel predicted over the step count: velocity per step times the count,
            // plus gravity scaled by the jump Multiplier and the step, times the count squared
            // over two.
            var playerDistanceAfterNIterations =
                verticalVelocityDelta * iterationsCount +
                verticalAccelerationDelta * iterationsCount * iterationsCount / 2;
            
            var margin = Mathf.Abs(playerDistance - playerDistanceAfterNIterations);
            // The allowed gap depends on the stack index through the ValueController.
            var maxMargin = perfectStackUpMargin.GetValue(index);

            // Perfect when the predicted travel lies within maxMargin of the measured vertical
            // gap.
            return margin < maxMargin;
        }

        private float GetStoneDistance(Rigidbody2D stoneBody)
        {
            return centerX - stoneBody.position.x;
        }

        /// <summary>
        /// Returns the stone's y plus half the player's height plus half the stone's height, minus
        /// the player's y.
        /// </summary>
        private float GetPlayerDistance(Component stone, Rigidbody2D stoneBody)
        {
            var stoneHeight = BoxColliderUtils.GetHeight(stone);
            var ownerBottom = stoneBody.position.y + halfPlayerHeight;
            var stoneTop = ownerBottom + stoneHeight / 2;
            return stoneTop - playerBody.position.y;
        }

        private void StackUpEasily(Stone stone)
        {
            stoneToStackUp = stone;
        }

        private void StackUpPerfectly(Stone stone)
        {
            stoneToStackUp = stone;
            stone.StackUpPerfectly();
        }

        private void TryStackUp()
        {
            if (stoneToStackUp != null && ShouldStackUp(stoneToStackUp))
            {
                stoneToStackUp.StopMoving();
                // Snapping x after the stop removes the overshoot of the final step, so stacked
                // stones line up on centerX.
                stoneToStackUp.transform.position = stoneToStackUp.transform.position.SetX(centerX); 
                stoneToStackUp = null;
            }
        }

        private bool ShouldStackUp(Stone stone)
        {
            if (!playerController.Dead)
            {
                var stoneBody = stone.GetComponent<Rigidbody2D>();
                if (stoneBody.velocity.x > 0)
                {
                    // Stops the stone when its next step reaches the center. With centerX 0,
                    // velocity 3 and a 0.02 step, x -0.05 predicts 0.01 and stops, while x -0.1
                    // predicts -0.04 and waits. A zero velocity never stops it.
                    return (stoneBody.position.x + stoneBody.velocity.x * Time.fixedDeltaTime) >= centerX;
                }

                if (stoneBody.velocity.x < 0)
                {
                    return (stoneBody.position.x + stoneBody.velocity.x * Time.fixedDeltaTime) <= centerX;
                }
            }

            return false;
        }
    }
}
