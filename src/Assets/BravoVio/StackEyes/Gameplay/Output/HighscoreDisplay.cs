/*
 * Moves this object to the height the stack will reach at the stored high score, tweening it with
 * DOTween whenever the score controller reports a score change. Start measures one stone's height
 * and places the marker at once. Later updates animate over moveDuration. Once the current score
 * reaches the high score, the marker makes one last move and then stops updating.
 */
using DG.Tweening;
using BravoVio.StackEyes.Gameplay.Common.Utils;
using BravoVio.StackEyes.Gameplay.Controllers;
using BravoVio.StackEyes.Gameplay.Game.Stack;
using UnityEngine;

namespace Assets.BravoVio.StackEyes.Gameplay.Output
{
    public class HighscoreDisplay : MonoBehaviour
    {
        [Header(@"Settings")]
        [SerializeField] private float moveDuration;

        [Header(@"Dependencies")]
        [SerializeField] private GameObject stoneTemplate;

        [SerializeField] private ScoreController scoreController;

        [SerializeField] private StackHeightController stackHeightController;

        /// <summary>
        /// World height of one stone, read from the template's box collider, used to turn a score
        /// gap into a distance.
        /// </summary>
        private float stoneHeight;

        /// <summary>
        /// Set in Start and cleared once the score catches up with the high score, which freezes
        /// the marker where it is.
        /// </summary>
        private bool updateHighScore;

        private void Start()
        {
            stoneHeight = BoxColliderUtils.GetHeight(stoneTemplate.transform);

            updateHighScore = true;

            // A zero duration places the marker immediately instead of animating it.
            UpdateHighscore(0);
        }

        private void OnEnable()
        {
            scoreController.OnScoreUpdated += ProcessScoreUpdated;
        }

        private void OnDisable()
        {
            if (scoreController != null)
            {
                scoreController.OnScoreUpdated -= ProcessScoreUpdated;
            }
        }

        private void ProcessScoreUpdated()
        {
            UpdateHighscore(moveDuration);
        }

        private void UpdateHighscore(float duration)
        {
            if (updateHighScore && scoreController.HighScore > 0)
            {
                var offset = scoreController.HighScore - scoreController.Score;
                // Example: high score 10, score 7, stack height 4, stone height 0.5 gives y = 4 +
                // 0.5 * 3 = 5.5. A negative gap is clamped to zero, so the marker sits on the
                // stack top.
                var y = stackHeightController.Height + (stoneHeight * Mathf.Max(offset, 0));
                var position = new Vector3(transform.position.x, y, transform.position.z);
                transform.DOMove(position, duration);

                // When the gap is zero or less, this is the final move.
                updateHighScore = offset > 0;
            }
        }
    }
}
