/*
 * Shows a flash effect for each collected currency. Every collection event from the currency
 * manager starts its own coroutine, which waits a fixed delay and then places an instance from
 * CFX_SpawnSystem at the currency's position plus an offset.
 */
using System.Collections;
using BravoVio.StackEyes.Gameplay.Game.Stack.Spawners;
using UnityEngine;

namespace BravoVio.StackEyes.Gameplay.Effects
{
    public class CurrencyFlash : MonoBehaviour
    {
        [Header("Settings")]
        [SerializeField] private GameObject template;
        [SerializeField] private float delay;
        [SerializeField] private Vector3 offset;

        [Header("Dependencies")]
        [SerializeField] private CurrencyManager currencyManager;

        private void OnEnable()
        {
            currencyManager.OnCurrencyCollected += ProcessCurrencyCollected;
        }

        private void OnDisable()
        {
            // Skips unsubscribing when the manager has already been destroyed, which can happen
            // during teardown.
            if (currencyManager != null)
            {
                currencyManager.OnCurrencyCollected -= ProcessCurrencyCollected;
            }
        }

        private void ProcessCurrencyCollected(Transform currency)
        {
            StartCoroutine(ShowFlash(currency));
        }

        /// <summary>
        /// The currency position is read after the delay, so the flash appears where the currency
        /// is at that moment.
        /// </summary>
        private IEnumerator ShowFlash(Transform currency)
        {
            yield return new WaitForSeconds(delay);

            GameObject instance = CFX_SpawnSystem.GetNextObject(template, true);
            instance.transform.position = currency.position + offset;
        }
    }
}
