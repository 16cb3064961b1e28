/*
 * Runs an in-game tutorial as a phase machine that reacts to jump, spawn and player events, and
 * writes every phase change to the Animator's integer parameter "phase". The first jump moves
 * Start to the first "Pre" phase. A "Pre" phase becomes its main phase only on a jump after
 * SoftFallTutorialOn has armed canLaunchMainPhase, and that step starts slow motion and a fade. A
 * main phase ends through EndPhase when a matching fall state, a new spawn, extra stones or player
 * death arrives. EndPhase restores time, the fade and the followed obstacle's depth, then steps to
 * the next enum value. SwitchToContinue parks the current phase, and the next jump resumes it.
 */
using DG.Tweening;
using BravoVio.StackEyes.Gameplay.Common;
using BravoVio.StackEyes.Gameplay.Common.Math;
using BravoVio.StackEyes.Gameplay.Common.Utils;
using BravoVio.StackEyes.Gameplay.Controllers.Misc;
using BravoVio.StackEyes.Gameplay.Game.Player;
using BravoVio.StackEyes.Gameplay.Game.Stack;
using BravoVio.StackEyes.Gameplay.Game.Stack.Obstacles;
using BravoVio.StackEyes.Gameplay.Game.Stack.Spawners;
using UnityEngine;

namespace BravoVio.StackEyes.Gameplay.Tutorial
{
    /// <summary>
    /// Awake reads this Animator, and the Phase setter writes the "phase" integer to it.
    /// </summary>
    [RequireComponent(typeof(Animator))]
    public class TutorialController : MonoBehaviour, IResettable
    {
        [Header("Common Settings")]
        [SerializeField]
        private Vector3 textOffset;
        /// <summary>
        /// Added to the continue text after SwitchToContinue moves it to the continue circle's
        /// height.
        /// </summary>
        [SerializeField]
        private Vector3 continueTextOffset;
        /// <summary>
        /// Looked up by the stack's current index to give a bound b; the forbidden circle's x is
        /// clamped to [-b, b].
        /// </summary>
        [SerializeField]
        private ValueController circleBound;

        [Header("Strong Fall Settings")]
        [SerializeField]
        private SpriteRenderer strongFallCircle;
        [SerializeField]
        private TextMesh strongFallText;

        [Header("Soft Fall Settings")]
        [SerializeField]
        private SpriteRenderer softFallCircle;
        [SerializeField]
        private TextMesh softFallText;
        [SerializeField]
        private GameObject softFallTextNewRoot;

        [Header("Strong Fall Forbitten Settings")]
        [SerializeField]
        private SpriteRenderer strongFallForbiddenCircle;
        [SerializeField]
        private TextMesh strongFallForbiddenText;

        [Header("Continue Settings")]
        [SerializeField]
        private SpriteRenderer continueCircle;
        [SerializeField]
        private TextMesh continueText;

        [Header("Dependencies")]
        [SerializeField]
        private TimeController timeController;
        [SerializeField]
        private FadeController fadeController;
        [SerializeField]
        private JumpController jumpController;
        [SerializeField]
        private SpawnController spawnController;
        [SerializeField]
        private PlayerController playerController;
        [SerializeField]
        private StackController stackController;

        private Animator animator;
        /// <summary>
        /// Serialized backing field, so the inspector value is the starting phase; assign through
        /// Phase so the animator hears about changes.
        /// </summary>
        [SerializeField]
        private PhaseEnum phase;
        /// <summary>
        /// Phase saved by SwitchToContinue and restored on the next Jumping state.
        /// </summary>
        private PhaseEnum previousPhase;

        /// <summary>
        /// Equals (0, 0, -10); it is added to a followed obstacle and later subtracted, so the pair
        /// must stay balanced.
        /// </summary>
        private readonly Vector3 obstacleDepthOffset = Vector3.back * 10.0f;
        /// <summary>
        /// Obstacle currently shifted by obstacleDepthOffset; null when no obstacle is shifted.
        /// </summary>
        private Obstacle targetToFollow;
        /// <summary>
        /// Records whether SlowDown and FadeIn were applied, so EndPhase undoes them once and
        /// StartSlowMotion never stacks them.
        /// </summary>
        private bool slowMotion;

        /// <summary>
        /// Order matters because the code advances with Phase + 1 and Phase + 2: Start,
        /// PreSoftFall, SoftFall, PreStrongFall, then +2 to PreStrongFallForbidden,
        /// StrongFallForbidden, None.
        /// </summary>
        private enum PhaseEnum
        {
            Start,
            PreSoftFall,
            SoftFall,
            PreStrongFall,
            StrongFall,
            PreStrongFallForbidden,
            StrongFallForbidden,
            None,
            Continue,
        }

        private PhaseEnum Phase
        {
            get
            {
                return phase;
            }
            set
            {
                // Writes to the animator only on a real change, so assigning the same phase again
                // does not touch it.
                if (phase != value)
                {
                    phase = value;
                    animator.SetInteger("phase", (int)phase);
                }
            }
        }

        private void Awake()
        {
            animator = GetComponent<Animator>();
            // Stays hidden until SoftFallTutorialOn shows it at the player.
            softFallTextNewRoot.SetActive(false);
        }

        private void Start()
        {
            // Prepares the bound values that UpdateObstacleTutorial reads each frame.
            circleBound.Init();
        }

        public void Reset()
        {
            // Only the phase returns to Start; targetToFollow, slow motion and canLaunchMainPhase
            // keep their values.
            Phase = PhaseEnum.Start;
        }

        private void OnEnable()
        {
            // Each subscription here has a matching removal in OnDisable.
            jumpController.OnStateChanged += ProcessJumpStateChanged;
            spawnController.OnStoneCreated += ProcessStoneCreated;
            spawnController.OnObstacleCreated += ProcessObstacleCreated;
            spawnController.OnExtraStonesCreated += ProcessExtraStonesCreated;
            playerController.OnStateChanged += ProcessPlayerStateChanged;
        }

        private void OnDisable()
        {
            // Unity's overloaded null check skips controllers that have already been destroyed,
            // for example during scene unload.
            if (jumpController != null)
            {
                jumpController.OnStateChanged -= ProcessJumpStateChanged;
            }

            if (spawnController != null)
            {
                spawnController.OnStoneCreated -= ProcessStoneCreated;
                spawnController.OnObstacleCreated -= ProcessObstacleCreated;
                spawnController.OnExtraStonesCreated -= ProcessExtraStonesCreated;
            }

            if (playerController != null)
            {
                playerController.OnStateChanged -= ProcessPlayerStateChanged;
            }
        }

        private void ProcessJumpStateChanged(JumpController.StateEnum state)
        {
            // None has no case here, so jumps are ignored once the sequence has finished.
            switch (Phase)
            {
                case PhaseEnum.Start:
                    ProcessStartJumpStateChanged(state);
                    break;
                case PhaseEnum.Continue:
                    ProcessContinueJumpStateChanged(state);
                    break;
                case PhaseEnum.PreSoftFall:
                    ProcessPreSoftFallJumpStateChanged(state);
                    break;
                case PhaseEnum.SoftFall:
                    ProcessSoftFallJumpStateChanged(state);
                    break;
                case PhaseEnum.PreStrongFall:
                    ProcessPreStrongFallJumpStateChanged(state);
                    break;
                case PhaseEnum.StrongFall:
                    ProcessStrongFallJumpStateChanged(state);
                    break;
                case PhaseEnum.PreStrongFallForbidden:
                    ProcessPreStrongFallForbiddenJumpStateChanged(state);
                    break;
                case PhaseEnum.StrongFallForbidden:
                    ProcessStrongFallForbiddenJumpStateChanged(state);
                    break;
            }
        }

        private void ProcessStartJumpStateChanged(JumpController.StateEnum state)
        {
            if(state == JumpController.StateEnum.Jumping)
            {
                // Start + 1 is PreSoftFall.
                Phase = Phase + 1;
            }
        }

        private void ProcessContinueJumpStateChanged(JumpController.StateEnum state)
        {
            if (state == JumpController.StateEnum.Jumping)
            {
                // Returns to whatever phase SwitchToContinue saved.
                Phase = previousPhase;
            }
        }

        private void ProcessPreSoftFallJumpStateChanged(JumpController.StateEnum state)
        {
            switch (state)
            {
                case JumpController.StateEnum.Jumping:
                    // Only when SoftFallTutorialOn has armed the flag. EndPhase clears it again.
                    if (canLaunchMainPhase)
                    {
                        StartSlowMotion();
                        // PreSoftFall + 1 is SoftFall.
                        Phase = Phase + 1;
                    }
                    break;
            }
        }

        private void ProcessSoftFallJumpStateChanged(JumpController.StateEnum state)
        {
            switch (state)
            {
                // Either soft state completes the soft-fall lesson.
                case JumpController.StateEnum.SoftFlying:
                case JumpController.StateEnum.SoftFalling:
                    EndPhase();
                    break;
            }
        }

        private void ProcessPreStrongFallJumpStateChanged(JumpController.StateEnum state)
        {
            // Reacts to any jump state, not only Jumping, and skips over StrongFall to land on
            // PreStrongFallForbidden.
            Phase = Phase + 2;
        }

        private void ProcessStrongFallJumpStateChanged(JumpController.StateEnum state)
        {
            switch (state)
            {
                // Only a strong fall ends this phase.
                case JumpController.StateEnum.StrongFalling:
                    EndPhase();
                    break;
            }
        }

        private void ProcessPreStrongFallForbiddenJumpStateChanged(JumpController.StateEnum state)
        {
            switch (state)
            {
                case JumpController.StateEnum.Jumping:
                    if (canLaunchMainPhase)
                    {
                        StartSlowMotion();
                        Phase = Phase + 1;
                    }
                    break;
            }
        }

        private void ProcessStrongFallForbiddenJumpStateChanged(JumpController.StateEnum state)
        {
            switch (state)
            {
                // Any of the three falls ends the forbidden phase.
                case JumpController.StateEnum.SoftFalling:
                case JumpController.StateEnum.SimpleFalling:
                case JumpController.StateEnum.StrongFalling:
                    EndPhase();
                    break;
            }
        }

        private void ProcessStoneCreated(Stone stone)
        {
            // A Stone is passed as an Obstacle, so stones and obstacles share one path.
            ProcessTargetCreated(stone);
        }

        private void ProcessObstacleCreated(Obstacle obstacle)
        {
            ProcessTargetCreated(obstacle);
        }

        private void ProcessExtraStonesCreated()
        {
            // Extra stones end whichever main phase is running.
            switch (Phase)
            {
                case PhaseEnum.SoftFall:
                case PhaseEnum.StrongFall:
                case PhaseEnum.StrongFallForbidden:
                    EndPhase();
                    break;
            }
        }

        private void ProcessTargetCreated(Obstacle obstacle)
        {
            switch (Phase)
            {
                // In a Pre phase, a spawn picks the target and places the text, and the main phase
                // waits for a later jump.
                case PhaseEnum.PreSoftFall:
                    TryStartTutorialPhase(softFallText, obstacle);
                    break;
                case PhaseEnum.PreStrongFallForbidden:
                    TryStartTutorialPhase(strongFallForbiddenText, obstacle);
                    break;
                // In a main phase, a new spawn ends the phase.
                case PhaseEnum.SoftFall:
                    EndPhase();
                    break;
                case PhaseEnum.StrongFall:
                case PhaseEnum.StrongFallForbidden:
                    EndPhase();
                    break;
            }
        }

        private void TryStartTutorialPhase(TextMesh text, Obstacle target)
        {
            InitObstacleTutorial(text, target);
        }

        private void InitObstacleTutorial(TextMesh text, Obstacle target)
        {
            // A second call before EndPhase first puts the earlier target back at its depth.
            if (targetToFollow != null)
            {
                targetToFollow.transform.position -= obstacleDepthOffset;
            }

            targetToFollow = target;
            // This moves the target 10 units along -z. EndPhase, or the next call, subtracts the
            // same offset.
            targetToFollow.transform.position += obstacleDepthOffset;

            // The text keeps its own x and z and takes the target's y plus textOffset. For
            // example, text at (0, 5, 0), target y 3 and offset (0, 1, 0) give (0, 4, 0).
            text.transform.position = new Vector3(text.transform.position.x, targetToFollow.transform.position.y, text.transform.position.z) + textOffset;
        }

        private void StartSlowMotion()
        {
            // Skipped when slow motion is already on, so a second launch does not call SlowDown
            // twice.
            if (slowMotion == false)
            {
                slowMotion = true;

                timeController.SlowDown();
                fadeController.FadeIn();
            }
        }

        private void EndPhase()
        {
            // Puts the obstacle back at its depth before the reference is dropped.
            if (targetToFollow != null)
            {
                targetToFollow.transform.position -= obstacleDepthOffset;
                targetToFollow = null;
            }

            if (slowMotion)
            {
                slowMotion = false;

                timeController.SpeedUp();
                fadeController.FadeOut();
            }
            // A later Pre phase waits for a fresh SoftFallTutorialOn.
            canLaunchMainPhase = false;
            // SoftFall goes to PreStrongFall, StrongFall to PreStrongFallForbidden, and
            // StrongFallForbidden to None.
            Phase = Phase + 1;
        }

        private bool IsSpiky(Obstacle obstacle)
        {
            // Spiky means the obstacle has no Stone component.
            return obstacle.GetComponent<Stone>() == null;
        }
        private bool IsFragile(Obstacle obstacle)
        {
            return obstacle.GetComponent<FragileStone>() != null;
        }

        private void ProcessPlayerStateChanged(PlayerController.StateEnum state)
        {
            // Death ends a running main phase and does nothing in the other phases.
            switch (state)
            {
                case PlayerController.StateEnum.Dead:
                    switch (Phase)
                    {
                        case PhaseEnum.SoftFall:
                        case PhaseEnum.StrongFall:
                        case PhaseEnum.StrongFallForbidden:
                            EndPhase();
                            break;
                    }
                    break;
            }
        }

        private void Update()
        {
            // Moves the markers every frame during the strong phases; SoftFall places nothing
            // here.
            switch (Phase)
            {
                case PhaseEnum.SoftFall:
                    break;
                case PhaseEnum.StrongFall:
                    UpdatePlayerTutorial(strongFallCircle.transform, strongFallText.transform);
                    break;
                case PhaseEnum.StrongFallForbidden:
                    UpdateObstacleTutorial(strongFallForbiddenCircle.transform);
                    break;
            }
        }

        private void UpdateObstacleTutorial(Transform circle)
        {
            // Needs targetToFollow, which a spawn during PreStrongFallForbidden sets.
            Vector2 boxSize = targetToFollow.GetSize();

            Vector3 anchorOffset = boxSize * 0.5f;

            if(targetToFollow.Velocity.x < 0.0f)
            {
                // The anchor sits at the upper corner on the side the obstacle moves toward. For
                // example, size (2, 1) at x 3 moving left gives anchor (-1, 0.5) and x 2.
                anchorOffset.x *= -1.0f;
            }

            Vector3 possibleCirclePos = targetToFollow.transform.position + anchorOffset;

            // With bound 1.5, an x of 2 is clamped to 1.5 and an x of -2 to -1.5.
            float boundX = circleBound.GetValue(stackController.CurrentIndex);

            if (possibleCirclePos.x > boundX)
            {
                possibleCirclePos.x = boundX;
            }
            else if (possibleCirclePos.x < -boundX)
            {
                possibleCirclePos.x = -boundX;
            }

            circle.position = possibleCirclePos;
        }

        private void UpdatePlayerTutorial(Transform circle, Transform text)
        {
            Vector2 playerSize = playerController.GetSize();
            // Flipping y puts the circle at the player's lower-right corner.
            Vector3 anchorOffset = playerSize * 0.5f;
            anchorOffset.y *= -1.0f;

            circle.position = playerController.transform.position + anchorOffset;
            text.position = circle.position + textOffset;
        }

        /// <summary>
        /// Armed by SoftFallTutorialOn and cleared by SoftFallTutorialOff and EndPhase; it gates
        /// both Pre phases.
        /// </summary>
        bool canLaunchMainPhase;
        public void SwitchToContinue()
        {
            Vector3 position = playerController.transform.position;
            Vector2 size = playerController.GetSize();
            // Moves to the player's lower-right corner: plus half the width and minus half the
            // height.
            position += new Vector3(size.x, -size.y, 0.0f) * 0.5f;

            continueCircle.transform.position = position;
            continueText.transform.position = new Vector3(continueText.transform.position.x, position.y, continueText.transform.position.z) + continueTextOffset;

            // If called while already in Continue, Continue itself would be saved.
            previousPhase = Phase;
            Phase = PhaseEnum.Continue;
        }

        public void SoftFallTutorialOn(Obstacle obstacle)
        {
            // Lets the next Jumping in a Pre phase start the main phase.
            canLaunchMainPhase = true;
            softFallTextNewRoot.transform.position = playerController.transform.position;
            softFallTextNewRoot.SetActive(true);
        }
        public void SoftFallTutorialOff()
        {
            // Disarms the flag, so jumps no longer launch a main phase.
            canLaunchMainPhase = false;
            softFallTextNewRoot.SetActive(false);
        }
    }
}
