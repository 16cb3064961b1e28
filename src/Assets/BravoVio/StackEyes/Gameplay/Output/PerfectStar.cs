/*
 * Moves a label to a world position plus a serialized offset, sets its text to "x" and the
 * multiplier, then fires the Animator's Show trigger.
 */
using UnityEngine;

namespace Assets.BravoVio.StackEyes.Gameplay.Output
{
    [RequireComponent(typeof(Animator))]
    public class PerfectStar : MonoBehaviour
    {
        [Header("Settings")]
        [SerializeField] Vector3 offset;

        [SerializeField] TextMesh text;

        Animator animator;

        private void Awake()
        {
            // RequireComponent ensures an Animator is attached, so Show can use it after Awake.
            animator = GetComponent<Animator>();
        }

        public void Show(Vector3 position, int multiplier)
        {
            text.text = "x" + multiplier;

            transform.position = position + offset;

            animator.SetTrigger("Show");
        }
    }
}
