using UnityEngine;
using UnityEngine.Events;

namespace BravoVio.StackEyes.Gameplay.Game.Stack.Movings
{
    /// <summary>
    /// Drives the body at Speed along the path set by InitMoveConstraints. A reversible mover turns back at each
    /// end; any other stops at the end and raises OnStopped once.
    /// </summary>
    [RequireComponent(typeof(Rigidbody2D))]
    public class Movable : MonoBehaviour
    {
        public UnityAction OnStopped;

        [SerializeField] private bool reversible = true;

        private Rigidbody2D rigidBody;
        private Vector3 fromPosition;
        private Vector3 toPosition;
        private Vector3 velocity;
        private float speed;
        private bool moving;

        public float Speed
        {
            get => speed;
            set => speed = value;
        }

        public Vector3 Velocity => velocity;

        public bool Reversible
        {
            get => reversible;
            set => reversible = value;
        }

        private void Awake()
        {
            rigidBody = GetComponent<Rigidbody2D>();
        }

        /// <summary>
        /// Places the object at the start of the path; only x and y are taken, z stays.
        /// </summary>
        public void InitMoveConstraints(Vector3 startPosition, Vector3 endPosition)
        {
            fromPosition = startPosition;
            toPosition = endPosition;
            transform.position = new Vector3(startPosition.x, startPosition.y, transform.position.z);
        }

        public void StartMoving()
        {
            moving = true;
            RefreshVelocity();
        }

        /// <summary>
        /// Applies a changed Speed in the current direction of travel.
        /// </summary>
        public void RefreshVelocity()
        {
            velocity = ((Vector2)(toPosition - fromPosition)).normalized * speed;
            if (moving)
            {
                rigidBody.velocity = velocity;
            }
        }

        /// <summary>
        /// Stops driving the body; it keeps whatever velocity it has, so a freed piece flies on.
        /// </summary>
        public void StopMoving()
        {
            moving = false;
            velocity = Vector3.zero;
        }

        public void StopMovingImmediately()
        {
            StopMoving();
            rigidBody.velocity = Vector2.zero;
        }

        private void FixedUpdate()
        {
            if (!moving)
            {
                return;
            }

            // The end is reached once the position is no longer short of it along the path.
            var remaining = (Vector2)(toPosition - transform.position);
            if (Vector2.Dot(remaining, toPosition - fromPosition) > 0f)
            {
                rigidBody.velocity = velocity;
                return;
            }

            rigidBody.position = toPosition;
            if (reversible)
            {
                var end = toPosition;
                toPosition = fromPosition;
                fromPosition = end;
                RefreshVelocity();
            }
            else
            {
                StopMovingImmediately();
                OnStopped?.Invoke();
            }
        }
    }
}
