/*
 * Shows a smoke effect when the player reports landing or stacking up, but only while the player's
 * jump state is one of the allowed landing types. After a delay, the effect is placed on the top
 * surface of the landed-on component's box collider, at world x zero.
 */
using System.Collections;
using BravoVio.StackEyes.Gameplay.Common.Utils;
using BravoVio.StackEyes.Gameplay.Game.Player;
using BravoVio.StackEyes.Gameplay.Game.Stack.Obstacles;
using UnityEngine;

namespace BravoVio.StackEyes.Gameplay.Effects
{
    public class PlayerLandingController : MonoBehaviour
    {
        [Header("Settings")]
        [SerializeField] private GameObject template;
        [SerializeField] private float delay;
        /// <summary>
        /// An empty list disables the smoke entirely.
        /// </summary>
        [SerializeField] private JumpController.StateEnum[] allowedLandingTypes;

        [Header("Dependencies")]
        [SerializeField] private PlayerController player;

        private JumpController playerJumpController;

        private void Awake()
        {
            this.playerJumpController = player.GetComponent<JumpController>();
        }

        private void OnEnable()
        {
            player.OnStackedUp += ProcessPlayerLanded;
            player.OnLanded += ProcessPlayerLanded;
        }

        private void OnDisable()
        {
            if (player != null)
            {
                player.OnStackedUp -= ProcessPlayerLanded;
                player.OnLanded -= ProcessPlayerLanded;
            }
        }

        private void ProcessPlayerLanded(Component component)
        {
            // The jump state is read when the event arrives; the break stops duplicate entries in
            // the list from starting more than one coroutine.
            foreach (JumpController.StateEnum stateEnum in allowedLandingTypes)
            {
                if (this.playerJumpController.State == stateEnum)
                {
                    StartCoroutine(ShowSmoke(component));
                    break;
                }
            }
        }

        private IEnumerator ShowSmoke(Component component)
        {
            // Components without a BoxCollider2D get no smoke. This check runs before the delay,
            // while the position is read after it.
            if (component.GetComponent<BoxCollider2D>() != null)
            {
                yield return new WaitForSeconds(delay);

                Vector2 position = GetPosition(component);
                // Half the collider height above its centre puts the smoke on the top surface.
                Vector2 offset = Vector2.up * BoxColliderUtils.GetHeight(component) / 2.0f;
                position.x = .0f;

                GameObject instance = CFX_SpawnSystem.GetNextObject(template, true);
                instance.transform.position = position + offset;
            }
        }

        /// <summary>
        /// Prefers the Rigidbody2D position and falls back to the transform when there is no body.
        /// </summary>
        private Vector2 GetPosition(Component component)
        {
            Rigidbody2D body = component.GetComponent<Rigidbody2D>();
            return body != null ? body.position : (Vector2)component.transform.position;
        }
    }
}
