using System.Collections;
using BravoVio.StackEyes.Gameplay.Animations;
using UnityEngine;

namespace BravoVio.StackEyes.Gameplay.Game.Level
{
    /// <summary>
    /// A star that plays its show animation and counts as shown for the given duration, then as hidden again,
    /// so its spawner can reuse it.
    /// </summary>
    [RequireComponent(typeof(ShowAnimator))]
    public class Star : MonoBehaviour
    {
        public enum StateEnum
        {
            Hidden,
            Shown
        }

        private ShowAnimator showAnimator;
        private StateEnum state;

        public StateEnum State => state;

        private void Awake()
        {
            showAnimator = GetComponent<ShowAnimator>();
        }

        private void OnDisable()
        {
            // A deactivated star stops its timer, so it is free again when it comes back.
            state = StateEnum.Hidden;
        }

        public void Show(float duration)
        {
            state = StateEnum.Shown;
            showAnimator.Show();
            StartCoroutine(HideAfter(duration));
        }

        private IEnumerator HideAfter(float duration)
        {
            yield return new WaitForSeconds(duration);

            state = StateEnum.Hidden;
        }
    }
}
