/*
 * Passes the collider from each 2D collision this object enters to the assigned OnCollided
 * callback; when no callback is assigned, collisions are ignored.
 */
using UnityEngine;
using UnityEngine.Events;

namespace BravoVio.StackEyes.Gameplay.Game
{
    [RequireComponent(typeof(Collider2D))]
    public class CollisionChecker : MonoBehaviour
    {
        public UnityAction<Collider2D> OnCollided { get; set; }

        void Start()
        {

        }

        void OnCollisionEnter2D(Collision2D other)
        {
            if (OnCollided != null)
            {
                OnCollided(other.collider);
            }
        }
    }
}
