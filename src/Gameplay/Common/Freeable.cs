using UnityEngine;

namespace BravoVio.StackEyes.Gameplay.Common
{
    /// <summary>
    /// Hands the body over to physics, so a dead piece or the dead player falls and tumbles.
    /// </summary>
    [RequireComponent(typeof(Rigidbody2D))]
    public class Freeable : MonoBehaviour
    {
        private Rigidbody2D rigidBody;

        private void Awake()
        {
            rigidBody = GetComponent<Rigidbody2D>();
        }

        public void SetFree()
        {
            rigidBody.bodyType = RigidbodyType2D.Dynamic;
            rigidBody.constraints = RigidbodyConstraints2D.None;
        }
    }
}
