/*
 * Sorts the player's contacts and manages the alive/dead state. Collisions from the checker are
 * split into currency (ignored), stones that are stacked on or hit, obstacles, and plain landings,
 * and each outcome is reported through an event. Dying frees the body through Freeable and
 * disables JumpController. Resetting re-enables JumpController and clears the fear target.
 */
using BravoVio.StackEyes.Gameplay.Common;
using BravoVio.StackEyes.Gameplay.Game.Stack.Obstacles;
using UnityEngine;
using UnityEngine.Events;

namespace BravoVio.StackEyes.Gameplay.Game.Player
{
    [RequireComponent(typeof(JumpController), typeof(Rigidbody2D), typeof(Freeable))]
    public class PlayerController : MonoBehaviour, IResettable
    {
        public enum StateEnum
        {
            Alive,
            Dead,
            Idle
        }

        public UnityAction<StateEnum> OnStateChanged;

        public UnityAction<Stone> OnStackedUp;
        public UnityAction<Obstacle> OnCollided;
        public UnityAction<Collider2D> OnDeadCollided;
        public UnityAction<Component> OnLanded;

        [Header("Collision settings")]
        [SerializeField]
        private float safeCollisionMargin;
        [SerializeField]
        private float collisionForce;
        [SerializeField]
        private float rotationForce;


        [SerializeField]
        private CollisionChecker collisionChecker;
        [SerializeField]
        private Vector2 playerDefaultSize;

        private Freeable freeable;
        private Rigidbody2D playerBody;
        private JumpController jumpController;
        private Vector2 prevPosition;
        private FearController fearController;

        private float depthPosition;
        private StateEnum state;
        public bool Dead => State == StateEnum.Dead;

        /// <summary>
        /// Outside code reads only Dead and learns of changes through OnStateChanged, which fires
        /// only on real transitions.
        /// </summary>
        private StateEnum State
        {
            get { return state; }
            set
            {
                if (state != value)
                {
                    state = value;
                    OnStateChanged?.Invoke(state);
                }
            }
        }

        public bool StrongFalling => jumpController.State == JumpController.StateEnum.StrongFalling;

        private void Awake()
        {
            freeable = GetComponent<Freeable>();
            playerBody = GetComponent<Rigidbody2D>();
            jumpController = GetComponent<JumpController>();
            fearController = GetComponent<FearController>();
        }

        private void Start()
        {
            depthPosition = transform.position.z;
        }

        /// <summary>
        /// Pins z to the value captured in Start every frame, so the player never drifts in depth.
        /// </summary>
        private void Update()
        {
            transform.position =
                new Vector3(transform.position.x, transform.position.y, depthPosition);
        }

        public void Reset()
        {
            SetAlive();
        }

        private void SetAlive()
        {
            jumpController.enabled = true;
            fearController.StopWatching();

            State = StateEnum.Alive;
        }

        private void OnEnable()
        {
            collisionChecker.OnCollided += ProcessCollision;
        }

        private void OnDisable()
        {
            if (collisionChecker != null)
            {
                collisionChecker.OnCollided -= ProcessCollision;
            }
        }

        public void Die()
        {
            freeable.SetFree();
            jumpController.enabled = false;

            State = StateEnum.Dead;
        }
        /// <summary>
        /// The impulse is applied only if the player was not already dead, so repeat hits after
        /// death do not push the body again.
        /// </summary>
        public void DieWithForce(Obstacle obstacle)
        {
            freeable.SetFree();
            jumpController.enabled = false;

            if (!Dead) ApplyForce(obstacle);

            State = StateEnum.Dead;
        }

        /// <summary>
        /// Pushes the player away from the obstacle with an added upward part, applied one unit
        /// from the player's center toward the obstacle so it also spins. Example with the player
        /// at (0,0) and the obstacle at (2,0): the direction normalizes to (-1,0), the force is
        /// (-collisionForce, rotationForce), and it is applied at (1,0).
        /// </summary>
        private void ApplyForce(Obstacle obstacle)
        {
            Rigidbody2D obstacleBody = obstacle.GetComponent<Rigidbody2D>();

            Vector2 direction = playerBody.position - obstacleBody.position;
            Vector2 force = direction.normalized * collisionForce
                          + Vector2.up * rotationForce;

            Vector2 torquePosition = playerBody.position - direction.normalized;

            playerBody.AddForceAtPosition(force, torquePosition, ForceMode2D.Impulse);
        }

        /// <summary>
        /// Checks run in order: currency first, then stones, then obstacles. A live, unstacked
        /// stone is either hit or stacked on, while stacked or dead stones count as ground. An
        /// obstacle always counts as a hit. Other colliders count as ground while the player is
        /// alive and are reported separately once dead.
        /// </summary>
        private void ProcessCollision(Collider2D other)
        {
            var currency = other.GetComponent<CurrencyController>();
            if (currency != null)
            {
                return;
            }

            Stone stone = other.GetComponent<Stone>();
            if (stone != null)
            {
                if (!stone.StackedUp && !stone.Dead)
                {
                    if (IsCollisionDeadly(stone))
                    {
                        stone.Die();
                        OnCollided(stone);
                    }
                    else
                    {
                        OnStackedUp(stone);
                    }
                }
                else
                {
                    OnLanded(stone);
                }
            }
            else
            {
                Obstacle obstacle = other.GetComponent<Obstacle>();
                
                if (obstacle != null)
                {
                    obstacle.Die();
                    OnCollided(obstacle);
                }
                else if (Dead)
                {
                    OnDeadCollided(other);
                }
                else
                {
                    OnLanded(other);
                }
            }
        }

        /// <summary>
        /// Measures the gap between the player's bottom edge and the stone's top edge. A gap under
        /// safeCollisionMargin means the player did not land on top, so the hit is deadly. Example:
        /// player y 3, stone y 1, player height 1, and collider height 1 with y scale 2 give
        /// 3-1-0.5-1 = 0.5. With a margin of 0.2, that is a safe stack.
        /// </summary>
        private bool IsCollisionDeadly(Stone stone)
        {
            Rigidbody2D stoneBody = stone.GetComponent<Rigidbody2D>();
            BoxCollider2D stoneCollider = stone.GetComponent<BoxCollider2D>();

            float height = playerBody.position.y - stoneBody.position.y;
            height -= playerDefaultSize.y * .5f;
            height -= stoneCollider.size.y * .5f * stone.transform.localScale.y;

            return height < safeCollisionMargin;
        }

        public void Jump()
        {
            jumpController.Jump();
        }
    }
}
