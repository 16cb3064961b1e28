/*
 * Keeps the round score, the perfect-stack multiplier and the best score read from the platform.
 * Each score change is pushed to the platform and announced through UnityAction events. All score
 * increases go through one method that updates the platform, notifies listeners, and raises the
 * high-score event at most once. Reset, called as an IResettable, clears the round values but
 * keeps the best score.
 */
using HFramework.API;
using BravoVio.StackEyes.Gameconfig;
using BravoVio.StackEyes.Gameplay.Common;

using BravoVio.StackEyes.Gameplay;

using UnityEngine;
using UnityEngine.Events;

namespace BravoVio.StackEyes.Gameplay.Controllers
{
    public class ScoreController : MonoBehaviour, IResettable
    {
        [Header("Settings")]
        [SerializeField] private int maxMultiplayer;
        [SerializeField] private int bonusMultiplayer;
        
        private int score;
        private int multiplier;
        private bool maxMultiplierReached;
        private int highScore;
        private bool highScoreReached;

        public UnityAction OnScoreUpdated;
        public UnityAction OnHighScoreReached;
        public UnityAction OnMultiplierUpdated;

        public int Score
        {
            get { return score; }
        }

        public int HighScore 
        {
            get { return highScore; }
        }

        public int Multiplier
        {
            get { return multiplier; }
        }

        public bool MaxMultiplierReached
        {
            get { return maxMultiplierReached; }
        }

        private void Start() 
        {
            highScore = HApi.Gameplay.GetBestScore();
            var customConfig = HApi.Utils.GetConfig<StackEyesCustomConfig>();
            // Once Start runs, the inspector value is replaced by the configured
            // perfect-multiplier limit.
            maxMultiplayer = customConfig.MaxPerfectMultiplier;

        }

        public void Reset()
        {
            // highScoreReached is not cleared here, so the high score is raised once per session.
            multiplier = 1;
            maxMultiplierReached = false;
            score = 0;
        }

        public void IncreaseMultiplier()
        {
            // A limit of 1 or less leaves the multiplier at 1. With a limit of 3, two calls take
            // it to 3 and set MaxMultiplierReached, and further calls change nothing until it is
            // cleared.
            if (maxMultiplayer > 1 && maxMultiplierReached == false)
            {
                multiplier += 1;
                maxMultiplierReached = multiplier >= maxMultiplayer;
                
                if (OnMultiplierUpdated != null) OnMultiplierUpdated();
            }
        }

        public void ClearMultiplier()
        {
            multiplier = 1;
            maxMultiplierReached = false;
            
            // The update event fires even when the multiplier was already 1.
            if (OnMultiplierUpdated != null) OnMultiplierUpdated();
        }

        public void IncreaseScore()
        {
            IncreaseScoreInternal(1);
        }

        public void IncreaseScoreByMultiplier()
        {
            IncreaseScoreInternal(multiplier);
        }

        public void IncreaseScoreByBonusMultiplier()
        {
            IncreaseScoreInternal(bonusMultiplayer);
        }

        public void IncreaseScoreByAmount(int points)
        {
            IncreaseScoreInternal(points);
        }

        private void IncreaseScoreInternal(int dScore)
        {
            score += dScore;
            HApi.Gameplay.SetCurrentScore(score);
            
            if (OnScoreUpdated != null) OnScoreUpdated();

            // While the best score is 0 the event never fires, so a first game with no saved best
            // raises no high-score event.
            if (!highScoreReached && score > highScore && highScore > 0)
            {
                highScoreReached = true;
                
                if (OnHighScoreReached != null) OnHighScoreReached();
            }
        }
    }
}
