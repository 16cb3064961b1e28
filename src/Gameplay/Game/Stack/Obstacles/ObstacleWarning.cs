/*
 * Shows one shared warning marker above each newly created obstacle. For each OnObstacleCreated it
 * waits warningDelay, places the marker at x 0 and heightOffset above the obstacle, shows it and
 * starts a hide timer of warningDisplayTime. Several delayed displays can be pending at once, and
 * they all move the same object.
 */
using System.Collections;
using System.Collections.Generic;
using BravoVio.StackEyes.Gameplay.Common;
using BravoVio.StackEyes.Gameplay.Game.Stack.Spawners;
using UnityEngine;

namespace BravoVio.StackEyes.Gameplay.Game.Stack.Obstacles
{
    public class ObstacleWarning : MonoBehaviour
    {
        [SerializeField] private GameObject obstacleWarning;
        [SerializeField] private SpawnController spawnController;
        [SerializeField] private float heightOffset = 3f;
        [SerializeField] private float warningDisplayTime = 2f;
        [SerializeField] private float warningDelay = 0.3f;

        /// <summary>
        /// The running hide timer, kept so a newer warning can stop it.
        /// </summary>
        private Coroutine hideWarning;

        private void Start()
        {
            // The marker starts hidden until the first warning is shown.
            obstacleWarning.SetActive(false);
        }

        private void OnEnable()
        {
            spawnController.OnObstacleCreated += DisplayWarning;
        }

        private void OnDisable()
        {
            spawnController.OnObstacleCreated -= DisplayWarning;
        }

        private void DisplayWarning(Obstacle obstacle)
        {
            // The position is taken when the obstacle is created, not after the delay. An obstacle
            // at y 5 with the default offset 3 puts the marker at (0, 8, 0).
            Vector3 warningPosition =
                new Vector3(0, obstacle.transform.position.y + heightOffset, 0);

            StartCoroutine(DisplayWarningWithDelay(obstacleWarning, warningPosition, warningDelay, warningDisplayTime));
        }

        private IEnumerator DisplayWarningWithDelay(GameObject warning, Vector3 position, float delay, float displayDuration)
        {
            yield return new WaitForSeconds(delay);

            warning.transform.position = position;
            warning.SetActive(true);
            // The latest warning's hide timer replaces an earlier one, so an earlier timer cannot
            // hide the marker while a later warning is still due.
            if (hideWarning != null)
            {
                StopCoroutine(hideWarning);
            }

            hideWarning = StartCoroutine(HideWarning(warning, displayDuration));
        }

        private IEnumerator HideWarning(GameObject warning, float displayTime)
        {
            yield return new WaitForSeconds(displayTime);
            warning.SetActive(false);
        }
    }
}
