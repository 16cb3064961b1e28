/*
 * Shakes a transform after a strong fall that starts high enough above the stack. The
 * shakeOnLanding flag is armed when the jump state becomes StrongFalling, cleared by any state
 * other than Standing, and used up on Standing. The shake therefore plays only when StrongFalling
 * is followed directly by Standing.
 */
using System.Collections;
using BravoVio.StackEyes.Gameplay.Game.Player;
using BravoVio.StackEyes.Gameplay.Game.Stack;
using UnityEngine;

namespace BravoVio.StackEyes.Gameplay.Game
{
    public class GroundShaker : MonoBehaviour
    {
        [Header("Settings")]
        [SerializeField] private float minShakeHeight;
        [SerializeField] private float shakeStrength;
        [SerializeField] private float duration;
        [SerializeField] private float interval;

        [Header("Dependencies")]
        [SerializeField] private Transform shaker;
        [SerializeField] private JumpController jumpController;
        [SerializeField] private StackHeightController stackHeightController;

        private bool shakeOnLanding;

        private void OnEnable()
        {
            jumpController.OnStateChanged += ProcessJumpStateChanged;
        }

        private void OnDisable()
        {
            if (jumpController != null)
            {
                jumpController.OnStateChanged -= ProcessJumpStateChanged;
            }
        }

        private void ProcessJumpStateChanged(JumpController.StateEnum state)
        {
            switch (state)
            {
                case JumpController.StateEnum.StrongFalling:
                    ProcessStrongFalling();
                    break;
                case JumpController.StateEnum.Standing:
                    ProcessLanded();
                    break;
                default:
                    shakeOnLanding = false;
                    break;
            }
        }

        private void ProcessStrongFalling()
        {
            // Height is measured above the stack top. With the player at y 12, a stack height of 5
            // and a minShakeHeight of 4, the gap of 7 arms the shake.
            shakeOnLanding = jumpController.transform.position.y - stackHeightController.Height > minShakeHeight;
        }

        private void ProcessLanded()
        {
            if (shakeOnLanding)
            {
                shakeOnLanding = false;
                StartCoroutine(Shake());
            }
        }

        private IEnumerator Shake()
        {
            // Moves the shaker to a new random local offset every interval until the accumulated
            // time reaches duration, then returns it to local zero. A duration of 0.5 with an
            // interval of 0.1 gives about five jitters.
            float time = .0f;
            while(time < duration)
            {
                float x = Random.Range(-shakeStrength, shakeStrength);
                float y = Random.Range(-shakeStrength, shakeStrength);
                // Assigning a Vector2 also sets local z to zero.
                shaker.transform.localPosition = new Vector2(x, y);

                yield return new WaitForSeconds(interval);
                time += interval;
            }
            shaker.transform.localPosition = Vector2.zero;
        }
    }
}
