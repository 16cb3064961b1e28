/*
 * Fades a SpriteRenderer's alpha up to a configured maximum and back down, one step per frame,
 * using coroutines. FadeIn records the starting alpha and FadeOut later returns to it, so the two
 * are meant to be used as a pair.
 */
using System.Collections;
using BravoVio.StackEyes.Extensions;
using UnityEngine;

namespace BravoVio.StackEyes.Gameplay.Controllers.Misc
{
    [RequireComponent(typeof(SpriteRenderer))]
    public class FadeController : MonoBehaviour
    {
        [Header("Settings")]
        [SerializeField] private float maxFadeAlpha;
        [SerializeField] private float fadeInStep;
        [SerializeField] private float fadeOutStep;

        private SpriteRenderer spriteRenderer;
        /// <summary>
        /// Alpha that FadeOut returns to; it stays 0 until a FadeIn coroutine first runs.
        /// </summary>
        private float defaultFade;

        private void Awake()
        {
            spriteRenderer = GetComponent<SpriteRenderer>();
        }

        public void FadeIn()
        {
            // A fade still running is stopped, so the two fades never write the alpha together.
            StopAllCoroutines();
            StartCoroutine(FadeInCoroutine());
        }

        private IEnumerator FadeInCoroutine()
        {
            var alpha = spriteRenderer.color.a;
            defaultFade = alpha;

            while (alpha < maxFadeAlpha)
            {
                // Steps are per frame and not scaled by time: for example, alpha 0.2, max 0.8 and
                // step 0.25 give 0.45, then 0.7, then a clamp to 0.8 over three frames.
                alpha += fadeInStep;
                if (alpha > maxFadeAlpha)
                {
                    alpha = maxFadeAlpha;
                }

                spriteRenderer.color = spriteRenderer.color.SetAlpha(alpha);

                yield return null;
            }
        }

        public void FadeOut()
        {
            StopAllCoroutines();
            StartCoroutine(FadeOutCoroutine());
        }

        private IEnumerator FadeOutCoroutine()
        {
            var alpha = spriteRenderer.color.a;
            while (alpha > defaultFade)
            {
                // Mirrors the fade-in loop, clamping so the alpha ends exactly at the recorded
                // starting value.
                alpha -= fadeOutStep;
                if (alpha < defaultFade)
                {
                    alpha = defaultFade;
                }

                spriteRenderer.color = spriteRenderer.color.SetAlpha(alpha);

                yield return null;
            }
        }
    }
}
