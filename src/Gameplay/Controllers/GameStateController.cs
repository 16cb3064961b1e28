/*
 * Starts, pauses and continues a round by relaying platform gameplay events and the first input
 * press to the gameplay and pause controllers. Start hooks the platform pause and continue events
 * and resets the gameplay objects, while OnEnable hooks input. The gameplayStarted flag is shared
 * by the press handler, speed start and pause handling. Whichever path comes first starts the
 * round, and pause requests before that are ignored.
 */
using HFramework.API;
using BravoVio.StackEyes.Gameplay.Customizing;
using BravoVio.StackEyes.Gameconfig;

using BravoVio.StackEyes.Gameplay;
using BravoVio.StackEyes.Gameplay.Input;

using UnityEngine;
using UnityEngine.Events;

namespace BravoVio.StackEyes.Gameplay.Controllers
{
    public class GameStateController : MonoBehaviour
    {
        [Header("Dependencies")]
        [SerializeField] private InputController inputController;
        [SerializeField] private PauseController pauseController;
        [SerializeField] private GameplayController gameplayController;

        [Header("Customizing")]
        [SerializeField] private GameCustomizer gameCustomizer;

        private bool gameplayStarted;
        private bool isQuitting;

        private void Start()
        {
            Debug.Log("GameStarted");
            HApi.Gameplay.OnGamePause += PauseGame;
            HApi.Gameplay.OnGameContinue += ContinueGame;



            gameplayController.ResetGame();
        }

        private void OnEnable()
        {
            inputController.OnPressedDown += ProcessInputPressedDown;
        }

        private void OnDisable()
        {
            if (inputController != null)
            {
                inputController.OnPressedDown -= ProcessInputPressedDown;
            }
        }

        /// <summary>
        /// Only the first press after load starts the round; later presses do nothing here.
        /// </summary>
        private void ProcessInputPressedDown()
        {
            if (gameplayStarted == false)
            {
                gameplayStarted = true;

                HApi.Gameplay.StartGame();
                gameplayController.StartGame();
            }
        }

        /// <summary>
        /// Speed start also marks the game started, so a later press does not start it again.
        /// </summary>
        public void SpeedStartGame()
        {
            gameplayStarted = true;
            HApi.Gameplay.StartGame();
            gameplayController.SpeedStartGame();
        }

        private void OnApplicationQuit()
        {
            isQuitting = true;
        }

        /// <summary>
        /// While the application is quitting, the platform events are left subscribed and the
        /// unsubscribe is skipped.
        /// </summary>
        private void OnDestroy()
        {
            if (!isQuitting)
            {
                HApi.Gameplay.OnGamePause -= PauseGame;
                HApi.Gameplay.OnGameContinue -= ContinueGame;
            }
        }

        /// <summary>
        /// True pauses and false unpauses through PauseController, which itself ignores a repeated
        /// call in the same state.
        /// </summary>
        private void PauseGame(bool isPaused)
        {
            if (gameplayStarted == false)
            {
                return;
            }
            
            if (isPaused)
            {
                pauseController.Pause();
            }
            else
            {
                pauseController.Unpause();
            }
        }

        /// <summary>
        /// Continue is forwarded whether or not the round has started.
        /// </summary>
        private void ContinueGame()
        {
            gameplayController.ContinueGame();
        }
    }
}
