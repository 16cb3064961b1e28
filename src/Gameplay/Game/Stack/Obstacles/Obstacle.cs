/*
 * Base component for a moving obstacle, wrapping a Movable for motion and a Freeable for release.
 * InitMoveConstraints hides the object and sets its path; StartMoving clears any trail, shows the
 * object and starts motion. When Movable reports a stop, the obstacle frees itself and raises
 * OnDeactivated. Die instead stops and frees it after an optional delay without raising the event.
 * Subclasses extend Init, Reset and the stop handling.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BravoVio.StackEyes.Gameplay.Game.Stack.Movings;
using BravoVio.StackEyes.Gameplay.Common;
using UnityEngine;
using UnityEngine.Events;

namespace BravoVio.StackEyes.Gameplay.Game.Stack.Obstacles
{
    [RequireComponent(typeof(Movable))]
    [RequireComponent(typeof(Freeable))]
    public class Obstacle : MonoBehaviour, IResettable
    {
        /// <summary>
        /// Carries the obstacle itself so a single listener can tell which pooled instance ended.
        /// </summary>
        public UnityAction<Obstacle> OnDeactivated;
        
        [SerializeField]
        private TypeEnum type;
        protected Movable Movable;
        private Freeable freeable;
        private TrailRenderer trailRenderer;
        private bool dead;
        
        public bool Dead => dead;

        public float Speed
        {
            get => Movable.Speed;
            set => Movable.Speed = value;
        }
        
        public void RefreshVelocity() => Movable.RefreshVelocity();

        public Vector3 Velocity => Movable.Velocity;

        public TypeEnum Type => type;
        
        private void Awake()
        {
            // Awake calls the virtual Init, so subclass overrides such as Stone's collect their
            // components here as well.
            Init();
        }

        protected virtual void Init()
        {
            Movable = GetComponent<Movable>();
            freeable = GetComponent<Freeable>();
            trailRenderer = GetComponent<TrailRenderer>();
        }
        
        private void Start()
        {
        }
        
        public virtual void Reset()
        {
            dead = false;
        }

        private void OnEnable()
        {
            // Movable is already set because Awake runs before OnEnable on the same object.
            Movable.OnStopped += ProcessStopped;
        }

        private void OnDisable()
        {
            if (Movable != null)
            {
                Movable.OnStopped -= ProcessStopped;
            }
        }

        /// <summary>
        /// Calls Reset on every IResettable on this object and its children, including this
        /// Obstacle, which implements the interface.
        /// </summary>
        public void ResetWithChildren()
        {
            var resettableComponents = GetComponentsInChildren<IResettable>();
            foreach (var resettable in resettableComponents)
            {
                resettable.Reset();
            }
        }

        public void InitMoveConstraints(Vector3 startPosition, Vector3 endPosition)
        {
            // Kept inactive so the obstacle stays hidden between setting its path and StartMoving.
            gameObject.SetActive(false);
            Movable.InitMoveConstraints(startPosition, endPosition);
        }

        public void StartMoving()
        {
            if (trailRenderer != null)
            {
                // Clearing the trail first keeps it from drawing a streak from the obstacle's
                // previous position.
                trailRenderer.Clear();
            }
            
            gameObject.SetActive(true);
            Movable.StartMoving();
        }

        public void Die(float seconds = 0f)
        {
            // Set at once, so Dead is already true while the delay runs.
            dead = true;
            StartCoroutine(DeathCoroutine(seconds));
        }

        private IEnumerator DeathCoroutine(float seconds)
        {
            // With zero or a negative number of seconds, StartCoroutine runs the stop and free
            // synchronously inside Die.
            if (seconds > 0)
            {
                yield return new WaitForSeconds(seconds);
            }
            Movable.StopMoving();
            freeable.SetFree();
        }
        
        private void ProcessStopped()
        {
            ProcessStoppedInternal();
        }

        protected virtual void ProcessStoppedInternal()
        {
            // Frees the obstacle before notifying, so listeners see it already released.
            freeable.SetFree();
            OnDeactivated?.Invoke(this);
        }

        public enum TypeEnum
        {
            Stone,
            SpikyStone,
            Ball
        }
    }
}
