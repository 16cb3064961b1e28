/*
 * Destroys any object that enters this object's 2D trigger. Start turns the required collider into
 * a trigger and moves the object onto layer 14, so the physics layer settings decide what it can
 * catch.
 */
using UnityEngine;

namespace BravoVio.StackEyes.Gameplay.Game.Stack.Cleaners
{
    [RequireComponent(typeof(BoxCollider2D))]
    public class StoneRemover : MonoBehaviour
    {
        private Collider2D collider;

        private void Start()
        {
            collider = GetComponent<Collider2D>();
            collider.isTrigger = true;
            gameObject.layer = 14;
        }

        private void Update()
        {
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            Destroy(other.gameObject);
        }
    }
}
