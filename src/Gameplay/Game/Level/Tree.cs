using BravoVio.StackEyes.Gameplay.Controllers;
using UnityEngine;
namespace BravoVio.StackEyes.Gameplay.Game.Level
{
    /// <summary>
    /// Starts as a non-dynamic body and switches to dynamic when touched, so it falls.
    /// </summary>
    [RequireComponent(typeof(Rigidbody2D))]
    [RequireComponent(typeof(Collider2D))]
    public class Tree : MonoBehaviour
    {
        private Rigidbody2D rigidBody;
        private void Awake()
        {
            rigidBody = GetComponent<Rigidbody2D>();
        }

        // Use this for initialization
        void Start()
        {
            
        }

        void OnTriggerEnter2D(Collider2D other)
        {
            // Any trigger but another tree releases the tree; once dynamic it stays so.
            if (other.GetComponent<Tree>() == null)
            {
                rigidBody.bodyType = RigidbodyType2D.Dynamic;
            }
        }
    }
}
