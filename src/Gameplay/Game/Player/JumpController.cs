/*
 * Drives the player's vertical motion as a state machine over a Rigidbody2D. Press and release
 * events from the input controller start jumps and pick fall modes, and any non-currency ground
 * contact returns the player to Standing. FixedUpdate runs a per-state handler that changes state
 * based on vertical velocity and how long input has been held. Falling states add extra gravity
 * through the multiplier fields, and soft and strong falls are enabled or disabled by game config
 * flags read in Start.
 */
using BravoVio.StackEyes.Gameconfig;
using BravoVio.StackEyes.Gameplay.Common;
using BravoVio.StackEyes.Gameplay.Common.Math;
using HFramework.API;
using UnityEngine;
using UnityEngine.Events;
using BravoVio.StackEyes.Gameplay.Game.Stack;
using BravoVio.StackEyes.Gameplay.Game.Stack.Obstacles;
using BravoVio.StackEyes.Gameplay.Input;

namespace BravoVio.StackEyes.Gameplay.Game.Player
{
    [RequireComponent(typeof(Rigidbody2D))]
    public class JumpController : MonoBehaviour, IResettable
    {
        public enum StateEnum
        {
            Idle,
            Standing,
            Jumping,
            FreeFalling,
            SoftFlying,
            SoftFalling,
            SimpleFalling,
            StrongFalling,
            ExtraJumping,
            SpeedJumping
        }

        public UnityAction<StateEnum> OnStateChanged;
        /// <summary>
        /// Entering SoftFlying stamps flyTime before listeners are notified, so UpdateSoftFlying
        /// measures fly duration from that moment. Setting the current state again does nothing.
        /// </summary>
        public StateEnum State
        {
            get { return state; }
            private set
            {
                if (state != value)
                {
                    state = value;

                    switch (state)
                    {
                        case StateEnum.SoftFlying:
                            flyTime = Time.fixedTime;
                            break;
                    }

                    OnStateChanged?.Invoke(state);
                }
            }
        }

        /// <summary>
        /// Gravity factor for the current state. It returns one of the three fall multipliers, or 1
        /// for every state that adds no extra gravity.
        /// </summary>
        public float Multiplier
        {
            get
            {
                switch (state)
                {
                    case StateEnum.SimpleFalling:
                        return simpleFallMultiplayer;
                    case StateEnum.SoftFalling:
                        return softFallMultiplayer;
                    case StateEnum.StrongFalling:
                        return strongFallMultiplayer;
                    default:
                        return 1;
                }
            }
        }

        [Header("Input Settings")]
        [SerializeField]
        private float minFreeFallHoldDuration;
        [SerializeField]
        private float maxStrongFallHoldDuration;

        [Header("Jump Settings")]
        [SerializeField]
        private float jumpVelocity;
        [SerializeField]
        private ValueController extraJumpVelocity;
        [SerializeField]
        private float speedStartRatio = 1f;

        [Header("Soft Fall Settings")]
        [SerializeField]
        private float flyVelocity;
        [SerializeField]
        private float minFlyAllowedVelocity;
        [SerializeField]
        private float maxFlyDuration;

        [Header("Strong Fall Settings")]
        [SerializeField]
        private float minFreeFallVelocity;
        [SerializeField]
        private float maxFreeFallVelocity;

        [Header("Gravity Settings")]
        [SerializeField]
        private float simpleFallMultiplayer;
        [SerializeField]
        private float softFallMultiplayer;
        [SerializeField]
        private float strongFallMultiplayer;

        [Header("Dependencies")]
        [SerializeField]
        private InputController input;
        [SerializeField]
        private CollisionChecker groundChecker;
        [SerializeField]
        private StackController stackController;

        private Rigidbody2D rigidBody;
        private StateEnum state;

        private float holdTime;
        private float flyTime;

        /// <summary>
        /// True when the current press began while airborne. Only such presses can trigger a strong
        /// fall on release.
        /// </summary>
        private bool secondTap;

        private bool allowStrongFall;
        private bool allowSoftFall;
        private bool extraJumpable;

        private void Awake()
        {
            rigidBody = GetComponent<Rigidbody2D>();
        }

        /// <summary>
        /// The config flags are read before Reset runs. The first Reset moves state from its
        /// default Idle to Standing, so OnStateChanged fires once at start.
        /// </summary>
        private void Start()
        {
            StackEyesCustomConfig stackEyesConfig = HApi.Utils.GetConfig<StackEyesCustomConfig>();
            allowStrongFall = stackEyesConfig.AllowStrongFall;
            allowSoftFall = stackEyesConfig.AllowSoftFall;

            extraJumpVelocity.Init();
            
            Reset();
        }

        public void Reset()
        {
            State = StateEnum.Standing;
            extraJumpable = false;
        }

        private void OnEnable()
        {
            input.OnPressedDown += ProcessInputPressedDown;
            input.OnPressedUp += ProcessInputPressedUp;

            groundChecker.OnCollided += ProcessGroundCollision;
        }

        private void OnDisable()
        {
            if (input != null)
            {
                input.OnPressedDown -= ProcessInputPressedDown;
                input.OnPressedUp -= ProcessInputPressedUp;
            }

            if (groundChecker != null)
            {
                groundChecker.OnCollided -= ProcessGroundCollision;
            }
        }

        /// <summary>
        /// Currency pickups are ignored, and any other contact reported by the ground checker
        /// counts as landing.
        /// </summary>
        private void ProcessGroundCollision(Collider2D other)
        {
            var currency = other.GetComponent<CurrencyController>();
            if (currency != null)
            {
                return;
            }

            if (State != StateEnum.Standing)
            {
                State = StateEnum.Standing;
            }
        }

        /// <summary>
        /// A press while Standing jumps immediately. A press in the air only records the time, so
        /// the release handler can judge whether it was a short tap.
        /// </summary>
        private void ProcessInputPressedDown()
        {
            secondTap = State != StateEnum.Standing;
            holdTime = Time.fixedUnscaledTime;

            if (!secondTap)
            {
                Jump();
            }
        }

        /// <summary>
        /// Releasing while SoftFlying ends the fly: the state returns to FreeFalling if still
        /// rising faster than flyVelocity, and otherwise becomes SoftFalling. In other states, an
        /// airborne tap shorter than maxStrongFallHoldDuration starts a strong fall when that is
        /// allowed. Example with a max of 0.2 s: press at 1.00 and release at 1.15 gives 0.15,
        /// which is under 0.2, so the state becomes StrongFalling.
        /// </summary>
        private void ProcessInputPressedUp()
        {
            if (State == StateEnum.Standing)
            {
                return;
            }

            if (State == StateEnum.SoftFlying)
            {
                if (rigidBody.velocity.y > flyVelocity)
                {
                    State = StateEnum.FreeFalling;
                }
                else
                {
                    State = StateEnum.SoftFalling;
                }
            }
            else if (secondTap && allowStrongFall && Time.fixedUnscaledTime - holdTime < maxStrongFallHoldDuration)
            {
                State = StateEnum.StrongFalling;
            }
        }

        /// <summary>
        /// Idle and Standing have no per-step handler and keep whatever velocity physics gives
        /// them.
        /// </summary>
        private void FixedUpdate()
        {
            switch (State)
            {
                case StateEnum.Jumping:
                case StateEnum.ExtraJumping:
                case StateEnum.SpeedJumping:
                    UpdateJumping();
                    break;
                case StateEnum.FreeFalling:
                    UpdateFreeFalling();
                    break;
                case StateEnum.SoftFlying:
                    UpdateSoftFlying();
                    break;
                case StateEnum.SoftFalling:
                    UpdateSoftFalling();
                    break;
                case StateEnum.SimpleFalling:
                    UpdateSimpleFalling();
                    break;
                case StateEnum.StrongFalling:
                    UpdateStrongFalling();
                    break;
            }
        }

        /// <summary>
        /// Holding longer than minFreeFallHoldDuration while still rising faster than
        /// minFlyAllowedVelocity enters SoftFlying. The free-fall check runs second, so if velocity
        /// is also below maxFreeFallVelocity, that transition wins in the same step.
        /// </summary>
        private void UpdateJumping()
        {
            if (allowSoftFall && input.IsPressed && Time.fixedUnscaledTime - holdTime > minFreeFallHoldDuration)
            {
                if (rigidBody.velocity.y > minFlyAllowedVelocity)
                {
                    State = StateEnum.SoftFlying;
                }
            }

            if (rigidBody.velocity.y < maxFreeFallVelocity)
            {
                State = StateEnum.FreeFalling;
            }
        }

        private void UpdateFreeFalling()
        {
            if (allowSoftFall && input.IsPressed && Time.fixedUnscaledTime - holdTime > minFreeFallHoldDuration)
            {
                if (rigidBody.velocity.y > minFlyAllowedVelocity)
                {
                    State = StateEnum.SoftFlying;
                }
            }

            // Once velocity drops below minFreeFallVelocity, the player falls normally with
            // simpleFallMultiplayer gravity.
            if (rigidBody.velocity.y < minFreeFallVelocity)
            {
                State = StateEnum.SimpleFalling;
            }
        }

        /// <summary>
        /// While input is held, upward speed is raised to at least flyVelocity. The assignment
        /// replaces the whole vector, so horizontal velocity becomes zero. After maxFlyDuration,
        /// measured in scaled fixed time unlike the unscaled hold timer, the state gives way to
        /// SoftFalling. Releasing is handled in ProcessInputPressedUp.
        /// </summary>
        private void UpdateSoftFlying()
        {
            if (input.IsPressed)
            {
                if (rigidBody.velocity.y < flyVelocity)
                {
                    rigidBody.velocity = Vector2.up * flyVelocity;
                }

                if (Time.fixedTime - flyTime > maxFlyDuration)
                {
                    State = StateEnum.SoftFalling;
                }
            }
        }

        /// <summary>
        /// Adds (multiplier - 1) times gravity on top of the Rigidbody's own gravity, and only
        /// while descending. Example: multiplier 3, gravity -9.81 and a 0.02 s step add about -0.39
        /// to vy each step.
        /// </summary>
        private void UpdateSoftFalling()
        {
            if (rigidBody.velocity.y < 0)
            {
                rigidBody.velocity += Vector2.up * Physics2D.gravity.y * (softFallMultiplayer - 1) * Time.fixedDeltaTime;
            }
        }

        /// <summary>
        /// Applies the same extra gravity as soft falling. A long hold while still rising can still
        /// switch to SoftFlying.
        /// </summary>
        private void UpdateSimpleFalling()
        {
            if (rigidBody.velocity.y < 0)
            {
                rigidBody.velocity += Vector2.up * Physics2D.gravity.y * (simpleFallMultiplayer - 1) * Time.fixedDeltaTime;
            }

            if (allowSoftFall && input.IsPressed && Time.fixedUnscaledTime - holdTime > minFreeFallHoldDuration)
            {
                if (rigidBody.velocity.y > minFlyAllowedVelocity)
                {
                    State = StateEnum.SoftFlying;
                }
            }
        }

        /// <summary>
        /// Applies its extra gravity whether moving up or down, so a strong fall also cuts an
        /// ascent short.
        /// </summary>
        private void UpdateStrongFalling()
        {
            rigidBody.velocity += Vector2.up * Physics2D.gravity.y * (strongFallMultiplayer - 1) * Time.fixedDeltaTime;
        }

        /// <summary>
        /// An armed extra jump is used up once, with a velocity looked up by the current stack
        /// index. Otherwise the fixed jumpVelocity is used. Resetting holdTime makes hold durations
        /// count from the jump itself.
        /// </summary>
        public void Jump()
        {
            if (extraJumpable)
            {
                extraJumpable = false;
                rigidBody.velocity = Vector2.up * extraJumpVelocity.GetValue(stackController.CurrentIndex);
                State = StateEnum.ExtraJumping;
            }
            else
            {
                rigidBody.velocity = Vector2.up * jumpVelocity;
                State = StateEnum.Jumping;
            }

            holdTime = Time.fixedUnscaledTime;
        }

        /// <summary>
        /// Launch speed scales linearly with the stone count. For example, 10 stones with
        /// speedStartRatio 1.5 give an upward velocity of 15.
        /// </summary>
        public void SpeedStartJump(int stonesAmount)
        {
            rigidBody.velocity = Vector2.up * (stonesAmount * speedStartRatio);
            State = StateEnum.SpeedJumping;
        }

        /// <summary>
        /// Arms the next Jump call to be an extra jump. Reset disarms it.
        /// </summary>
        public void MakeExtraJumpable()
        {
            extraJumpable = true;
        }
    }
}
