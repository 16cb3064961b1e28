/*
 * Offers a speed start through a button. The button is shown only when a rewarded ad is ready and
 * the saved games played and average score meet the configured minimums. Pressing it plays the ad,
 * and a completed ad asks GameStateController to speed start. The saved state keeps a running
 * average of round scores, updated and saved when this object is destroyed, and the truncated
 * average is the number of stones skipped.
 */
using UnityEngine;
using HFramework.API;
using UnityEngine.UI;
using UnityEngine.Events;
using BravoVio.StackEyes.Gameconfig;
using BravoVio.StackEyes.Gameplay.Controllers;

namespace BravoVio.StackEyes.Scripts.Gameplay.Controllers.SpeedStart
{
    public class SpeedStart : MonoBehaviour {
        [Header("Dependencies")]
        [SerializeField] private ScoreController score;
        [SerializeField] private Button speedStartButton;
        [SerializeField] private GameStateController game;

        private SpeedStartData speedStartRequirements;
        private SpeedStartData speedStartState;
        
        private void Start(){
            Init();
            DisplaySpeedStartButtonIfRequirementsMet();
        }

        private void OnDestroy(){
            UpdateSpeedStartState();
        }

        private void Init(){
            speedStartRequirements = HApi.Utils.GetConfig<StackEyesCustomConfig>().SpeedStart;
            // The saved state is read once here and reused for the button check, the stone count
            // and the update.
            speedStartState = HApi.Gameplay.GetCustomSave<SpeedStartData>();
            speedStartButton.onClick.AddListener(OnSpeedStartButtonClick);
        }

        private void DisplaySpeedStartButtonIfRequirementsMet(){  
            if(HApi.Utils.IsCustomRewardAdReady() &&
            speedStartState.gamesPlayed >= speedStartRequirements.gamesPlayed&&
            speedStartState.avarageScore >= speedStartRequirements.avarageScore){

                speedStartButton.gameObject.SetActive(true);
                HApi.Utils.SendAnalyticsEvent("show_skip_button", new AnalyticsParamData("st1", "gameplay"), new AnalyticsParamData("value", CalculateSpeedStonesAmount()));
                Debug.Log("Showing speedstart button");
            }else{
                speedStartButton.gameObject.SetActive(false);
                Debug.Log("Hiding speedstart button");
            }
        }

        private void OnSpeedStartButtonClick(){
            // The button is hidden before the ad plays and is not shown again if the ad is skipped
            // or fails.
            speedStartButton.gameObject.SetActive(false);
            HApi.Utils.ShowCustomRewardAd(OnAdWatched);
            HApi.Utils.SendAnalyticsEvent("click_skip_button", new AnalyticsParamData("st1", "gameplay"), new AnalyticsParamData("value", CalculateSpeedStonesAmount()));
        }

        private void OnAdWatched(bool completed){
            if(completed){
                game.SpeedStartGame();
                HApi.Utils.SendAnalyticsEvent("finished_skip_button", new AnalyticsParamData("st1", "gameplay"), new AnalyticsParamData("value", CalculateSpeedStonesAmount()));
            }else{
                Debug.Log("Ad skipped or failed");
            }
        }

        /// <summary>
        /// The cast to int drops the fractional part of the average, so an average of 12.8 gives 12
        /// stones.
        /// </summary>
        public int CalculateSpeedStonesAmount(){
            return (int)speedStartState.avarageScore;
        }   

        private void UpdateSpeedStartState(){           
            // Rounds with a score of 0 are not counted. Otherwise the mean is rebuilt from the
            // count: 4 games averaging 10 give a sum of 40, a score of 20 makes it 60, and 5 games
            // give an average of 12.
            if(score.Score >0){
                Debug.Log("Updating speedStartState");
                var sum = speedStartState.gamesPlayed*speedStartState.avarageScore;
                sum+= score.Score;
                speedStartState.gamesPlayed++;
                speedStartState.avarageScore = sum/speedStartState.gamesPlayed;
                HApi.Gameplay.SetCustomSave<SpeedStartData>(speedStartState);
            }
        }

        public void HideSpeedStartButton(){
            speedStartButton.gameObject.SetActive(false);
        }
    }
}
