/*
 * Drives the follow limits and zoom of the stack camera from stack and player events. After each
 * stack-up, it moves a height indicator to the stack top, sets the follower's upper limit to the
 * stack height plus a fixed margin, and picks the zoom index from the stack index. Jump states
 * switch the zoom mode. During extra jumps it lifts the upper limit and adds the indicator as a
 * follow target, and Standing restores both. On death the zoom index returns to zero.
 */
using BravoVio.StackEyes.Common;
using BravoVio.StackEyes.Gameplay.Cameras;
using BravoVio.StackEyes.Gameplay.Controllers;
using BravoVio.StackEyes.Gameplay.Game.Player;
using BravoVio.StackEyes.Gameplay.Game.Stack;
using BravoVio.StackEyes.Gameplay.Game.Stack.Obstacles;
using UnityEngine;

namespace BravoVio.StackEyes.Gameplay.Game
{
    [RequireComponent(typeof(Camera))]
    [RequireComponent(typeof(Follower))]
    [RequireComponent(typeof(AdjustableCamera))]
    public class StackCamera : MonoBehaviour
    {
        [Header("Settings")]
        [SerializeField] private Transform stackHeightIndicator;
        [SerializeField] private float minStrongFallHeight;

        [Header("Dependencies")]
        [SerializeField] private GameplayController gameplayController;
        [SerializeField] private StackController stackController;
        [SerializeField] private StackHeightController stackHeightController;
        [SerializeField] private PlayerController playerController;
        [SerializeField] private JumpController jumpController;
        [SerializeField] private Follower follower;

        private Zoomer zoomer;

        /// <summary>
        /// The follower's Top as it is when Start runs, used afterwards as a margin above the stack
        /// height.
        /// </summary>
        private float followerTopOffset;

        private void Awake()
        {
            this.zoomer = GetComponent<Zoomer>();
        }

        private void Start()
        {
            // This must be read before UpdateSettings overwrites follower.Top; in the other order,
            // the margin would also include the starting stack height.
            this.followerTopOffset = follower.Top;
            UpdateSettings();
        }

        private void OnEnable()
        {
            playerController.OnStackedUp += ProcessPlayerStackedUp;
            playerController.OnStateChanged += ProcessPlayerStateChanged;
            jumpController.OnStateChanged += ProcessPlayerJumpStateChanged;
        }

        private void OnDisable()
        {
            if (playerController != null)
            {
                playerController.OnStackedUp -= ProcessPlayerStackedUp;
                playerController.OnStateChanged -= ProcessPlayerStateChanged;
            }

            if (jumpController != null)
            {
                jumpController.OnStateChanged -= ProcessPlayerJumpStateChanged;
            }
        }

        private void ProcessPlayerStackedUp(Stone stone)
        {
            UpdateSettings();
        }

        private void UpdateSettings()
        {
            // Skipped after death, so a later stack-up cannot undo the zero zoom index set on
            // death.
            if (!playerController.Dead)
            {
                // Only the y coordinate moves; the indicator keeps its x and z.
                stackHeightIndicator.position =  new Vector3(stackHeightIndicator.position.x, stackHeightController.Height,
                    stackHeightIndicator.position.z);
                follower.Top = stackHeightController.Height + followerTopOffset;
                zoomer.ZoomIndex = stackController.CurrentIndex;
            }
        }

        /// <summary>
        /// Any state other than Dead reapplies the upper limit and zoom index, but leaves the
        /// indicator where it was.
        /// </summary>
        private void ProcessPlayerStateChanged(PlayerController.StateEnum state)
        {
            if (state == PlayerController.StateEnum.Dead)
            {
                zoomer.ZoomIndex = 0;
            }
            else
            {
                follower.Top = stackHeightController.Height + followerTopOffset;
                zoomer.ZoomIndex = stackController.CurrentIndex;
            }
        }

        private void ProcessPlayerJumpStateChanged(JumpController.StateEnum state)
        {
            // Jump states not listed here leave the camera unchanged.
            switch (state)
            {
                case JumpController.StateEnum.StrongFalling:
                    ProcessStrongFalling();
                    break;
                case JumpController.StateEnum.ExtraJumping:
                    ProcessExtraJumping();
                    break;
                case JumpController.StateEnum.Standing:
                    ProcessStanding();
                    break;
                case JumpController.StateEnum.SpeedJumping:
                    ProcessSpeedJumping();
                    break;
            }
        }

        /// <summary>
        /// Unlike ProcessExtraJumping, this does not add the indicator as a follow target.
        /// </summary>
        private void ProcessSpeedJumping()
        {
            zoomer.ZoomMode = Zoomer.ZoomModeEnum.ExtraJump;
            follower.ConstrainTop = false;
        }

        private void ProcessStrongFalling()
        {
            // Only falls that start more than minStrongFallHeight above the stack top switch to
            // the StrongFall zoom mode. With a minimum of 3, a player at y 10 over a stack at 8 is
            // only 2 above, so the zoom mode stays as it is.
            if (jumpController.transform.position.y - stackHeightController.Height > minStrongFallHeight)
            {
                zoomer.ZoomMode = Zoomer.ZoomModeEnum.StrongFall;
            }
        }

        private void ProcessExtraJumping()
        {
            zoomer.ZoomMode = Zoomer.ZoomModeEnum.ExtraJump;
            follower.AddTarget(stackHeightIndicator);
            follower.ConstrainTop = false;
        }

        private void ProcessStanding()
        {
            // ConstrainTop is restored here, after SpeedJumping or ExtraJumping cleared it.
            zoomer.ZoomMode = Zoomer.ZoomModeEnum.Default;
            follower.RemoveTarget(stackHeightIndicator);
            follower.ConstrainTop = true;
        }
    }
}
