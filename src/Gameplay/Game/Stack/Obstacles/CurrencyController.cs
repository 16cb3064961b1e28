/*
 * A pickup that rides on a Stone at a fixed offset until the player collects it or the stone
 * stacks up, at which point it falls as a free physics body. Init resets it, attaches it to a
 * stone and subscribes to that stone's OnStackedUp. Activate sets it to Idle, the only state in
 * which a trigger collects it or stacking drops it. Collect and Drop both unsubscribe and release
 * the stone, so Update stops following it. While it is dropped, contacts beyond
 * maxCollidingObjectsCount move it to "Layer4".
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BravoVio.StackEyes.Common;
using BravoVio.StackEyes.Gameplay.Common;
using BravoVio.StackEyes.Gameplay.Game.Player;
using UnityEngine;
using UnityEngine.Events;

namespace BravoVio.StackEyes.Gameplay.Game.Stack.Obstacles
{
    public class CurrencyController : MonoBehaviour
    {
        public UnityAction<Transform> OnCollected;
        
        [SerializeField]
        private int maxCollidingObjectsCount;

        private Animator animator;
        private Rigidbody2D rigidBody;
        private Collider2D theCollider;
        
        private Stone stone;
        private Vector3 offset;
        private int collidingObjectsCount;
        private int defaultLayer;
        private StateEnum state;
        
        /// <summary>
        /// The setter forwards to the animator's "state" integer only on a change, so repeated
        /// assignment does not re-trigger the animation. Idle is 0, Collected is 1 and Dropped is
        /// 2.
        /// </summary>
        private StateEnum State
        {
            get => state;
            set
            {
                if (state != value)
                {
                    state = value;
                    animator.SetInteger("state", (int)state);
                }
            }
        }

        private void Awake()
        {
            animator = GetComponent<Animator>();
            rigidBody = GetComponent<Rigidbody2D>();
            theCollider = GetComponent<Collider2D>();
            // Captured in Awake, before any Init, so Reset can restore the layer after a drop has
            // moved it to "Layer4".
            defaultLayer = gameObject.layer;
        }

        public void Init(Stone stone, Vector3 offset)
        {
            // Reset runs before the new stone is stored, so a reused pickup starts with a fresh
            // layer, contact count and resettable components.
            Reset();
            this.stone = stone;
            this.offset = offset;
            // As a trigger the player passes through it and OnTriggerEnter2D fires. Drop turns
            // this off so that it collides as a solid body.
            theCollider.isTrigger = true;
            UpdatePosition();
            this.stone.OnStackedUp += ProcessStoneStackedUp;
        }

        public void Activate()
        {
            State = StateEnum.Idle;
        }

        /// <summary>
        /// Restores the layer and contact count but leaves the state as it was. Only Activate
        /// returns the state to Idle.
        /// </summary>
        private void Reset()
        {
            gameObject.layer = defaultLayer;
            collidingObjectsCount = 0;
            var resettables = GetComponents<IResettable>();
            foreach (var resettable in resettables)
            {
                resettable.Reset();
            }
        }

        private void ProcessStoneStackedUp()
        {
            Drop();
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            if (State == StateEnum.Idle)
            {
                var player = other.GetComponent<PlayerController>();
                // A dead player touching the pickup does not collect it.
                if (player != null && !player.Dead)
                {
                    Collect();
                }
            }
        }
        
        private void OnCollisionEnter2D(Collision2D other)
        {
            if (State == StateEnum.Dropped)
            {
                collidingObjectsCount++;
                // With maxCollidingObjectsCount 2, the third contact that is open at the same time
                // switches the layer. Exits lower the count but do not restore the layer; only
                // Reset does that.
                if (collidingObjectsCount > maxCollidingObjectsCount)
                {
                    gameObject.layer = LayerMask.NameToLayer("Layer4");
                }
            }
        }
        
        private void OnCollisionExit2D(Collision2D other)
        {
            if (State == StateEnum.Dropped)
            {
                collidingObjectsCount--;
            }
        }

        public void Collect()
        {
            if (State == StateEnum.Idle)
            {
                State = StateEnum.Collected;
                // Unsubscribing here keeps a later stack-up of this stone from calling Drop on a
                // pickup that is already collected.
                stone.OnStackedUp -= ProcessStoneStackedUp;
                stone = null;
                OnCollected(transform);
            }
        }

        public void Drop()
        {
            if (State == StateEnum.Idle)
            {
                State = StateEnum.Dropped;
                stone.OnStackedUp -= ProcessStoneStackedUp;
                stone = null;
                theCollider.isTrigger = false;
                rigidBody.constraints = RigidbodyConstraints2D.None;
                // Random.value lies in 0..1, so the spin is between -1 and 1 degrees per second.
                rigidBody.angularVelocity = -1f + 2f * UnityEngine.Random.value;
            }
        }
        
        private void Update()
        {
            // The stone is null after Collect or Drop, so the pickup stops following it.
            if (stone != null)
            {
                UpdatePosition();
            }
        }

        private void UpdatePosition()
        {
            transform.position = stone.transform.position + offset;
        }

        private enum StateEnum
        {
            Idle,
            Collected,
            Dropped
        }
    }
}
