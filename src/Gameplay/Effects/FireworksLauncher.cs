/*
 * Spawns a timed series of firework effects around a target, one per offset, and raises
 * OnFireworkLaunched after each one; each LaunchFireworks call starts an independent series, so
 * repeated calls overlap rather than queue.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

namespace BravoVio.StackEyes.Gameplay.Effects
{
    public class FireworksLauncher : MonoBehaviour
    {
        public UnityAction OnFireworkLaunched;

        [Header("Settings")]
        [SerializeField] private GameObject template;
        [SerializeField] private float delay;
        [SerializeField] private float interval;
        [SerializeField] private Vector3[] offsets;

        /// <summary>
        /// A runtime-only value that is not saved with the component; it lifts every firework along
        /// world up.
        /// </summary>
        [System.NonSerialized]
        public float PlayerHeightOffset;

        private void Start()
        {

        }

        public void LaunchFireworks(Transform target)
        {
            StartCoroutine(LaunchFireworksCoroutine(target));
        }

        /// <summary>
        /// With delay 0.5, interval 0.2 and three offsets, fireworks appear at 0.5, 0.7 and 0.9 s.
        /// Each one uses the target's position at that moment, and an empty offsets array spawns
        /// nothing.
        /// </summary>
        private IEnumerator LaunchFireworksCoroutine(Transform target)
        {
            yield return new WaitForSeconds(delay);

            foreach(Vector3 offset in offsets)
            {
                GameObject instance = CFX_SpawnSystem.GetNextObject(template, true);
                instance.transform.position = target.position + offset + Vector3.up * PlayerHeightOffset;

                if (OnFireworkLaunched != null)
                {
                    OnFireworkLaunched();
                }

                yield return new WaitForSeconds(interval);
            }
        }
    }
}
