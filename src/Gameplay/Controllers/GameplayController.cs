/*
 * Turns events from the stacking, player, jump-over and jump controllers into score, spawning,
 * time-scale, tutorial and end-game changes. It also raises its own UnityAction events so other
 * code can react to each outcome. Handlers are attached in OnEnable and detached in OnDisable,
 * with null checks for objects already destroyed. GameStateController calls ResetGame at start,
 * then StartGame or SpeedStartGame, and ContinueGame after a platform continue. A wrong stack-up,
 * a fragile crash or an obstacle collision clears the multiplier, kills the player, speeds time
 * back up and begins the game ending.
 */
using HFramework.API;
using BravoVio.StackEyes.Gameconfig;
using BravoVio.StackEyes.Gameplay.Game;
using BravoVio.StackEyes.Gameplay.Game.Player;
using BravoVio.StackEyes.Gameplay.Game.Stack;
using BravoVio.StackEyes.Gameplay.Game.Stack.Obstacles;
using BravoVio.StackEyes.Gameplay.Game.Stack.Spawners;
using BravoVio.StackEyes.Gameplay.Controllers;
using BravoVio.StackEyes.Gameplay.Controllers.Misc;
using BravoVio.StackEyes.Gameplay.Common;
using BravoVio.StackEyes.Gameplay.Common.Utils;
using BravoVio.StackEyes.Gameplay.Tutorial;
using BravoVio.StackEyes.Scripts.Gameplay.Controllers.SpeedStart;
using UnityEngine;
using UnityEngine.Events;

namespace BravoVio.StackEyes.Gameplay.Controllers
{
    public class GameplayController : MonoBehaviour
    {
        [Header("Dependencies")]
        [SerializeField] private EndGameController endGameController;
        [SerializeField] private StackHeightController stackHeightController;
        [SerializeField] private StackUpController stackUpController;
        [SerializeField] private SpawnController spawnController;
        [SerializeField] private ScoreController scoreController;
        [SerializeField] private JumpOverController jumpOverController;
        [SerializeField] private PlayerController playerController;
        [SerializeField] private JumpController jumpController;
        [SerializeField] private TimeController timeController;
        [SerializeField] private TutorialController tutorialController;
        [SerializeField] private SpeedStart speedStart;

        private bool startGame;

        public UnityAction OnCorrectStackUp;
        public UnityAction OnWrongStackUp;
        public UnityAction OnPerfectStackUp;
        public UnityAction OnExtraStackUp;
        public UnityAction OnObstacleHit;
        public UnityAction OnSpikyStoneHit;
        public UnityAction OnBallHit;
        public UnityAction OnFragileCrash;

        /// <summary>
        /// Set by SpeedStartGame and cleared by the next correct stack-up, which it makes skip
        /// scoring and spawning.
        /// </summary>
        private bool isSpeedStart;

        void Awake()
        {
    	    // Seeded from the clock, so each launch gets its own random sequence.
    	    Random.InitState((int)System.DateTime.Now.Ticks);
        }


        private void OnEnable()
        {
            stackUpController.OnStackedUpCorrectly += ProcessStackedUpCorrectly;
            stackUpController.OnStackedUpWrongly += ProcessStackedUpWrongly;
            stackUpController.OnCrashed += ProcessCrashed;

            playerController.OnCollided += ProcessCollision;

            jumpOverController.OnJumpedOver += ProcessJumpedOver;

            jumpController.OnStateChanged += ProcessJumpStateChanged;
        }

        private void OnDisable()
        {
            if (stackUpController != null)
            {
                stackUpController.OnStackedUpCorrectly -= ProcessStackedUpCorrectly;
                stackUpController.OnStackedUpWrongly -= ProcessStackedUpWrongly;
                stackUpController.OnCrashed -= ProcessCrashed;
            }

            if (playerController != null)
            {
                playerController.OnCollided -= ProcessCollision;
            }

            if (jumpOverController != null)
            {
                jumpOverController.OnJumpedOver -= ProcessJumpedOver;
            }

            if (jumpController != null)
            {
                jumpController.OnStateChanged -= ProcessJumpStateChanged;
            }
        }

        /// <summary>
        /// Chooses one of three scoring paths by the stone's kind: extra stones give the bonus,
        /// perfect stones grow the multiplier, and anything else scores one point and clears it.
        /// </summary>
        private void ProcessStackedUpCorrectly(Stone stone)
        {
            // The first correct stack-up after a speed start flips the flag back and returns, so
            // it earns no points, tutorial change or new obstacle.
            if(isSpeedStart){
                isSpeedStart = !isSpeedStart;
                return;
            }
            // The soft-fall tutorial is turned on only while the score is above the configured
            // minimum and at most the maximum. Above the maximum it is turned off, and at or below
            // the minimum nothing changes.
            if(scoreController.Score > HApi.Utils.GetConfig<StackEyesCustomConfig>().MaxSoftFallTutorial){
                tutorialController.SoftFallTutorialOff();
            }else if(scoreController.Score > HApi.Utils.GetConfig<StackEyesCustomConfig>().MinSoftFallTutorial){
                tutorialController.SoftFallTutorialOn(stone);
            }

            if (stone.Extra)
            {
                // Every unstacked extra stone under this object is stacked at once, then the bonus
                // is scored and the multiplier cleared.
                StackUpExtraStones();
                scoreController.IncreaseScoreByBonusMultiplier();
                scoreController.ClearMultiplier();
                
                spawnController.StartNextObstacle();
                
                if (OnCorrectStackUp != null) OnCorrectStackUp();
            }
            else if (stone.ShouldStackUpPerfectly)
            {
                // The multiplier grows before scoring, so starting from 1 the first perfect
                // stack-up adds 2 points and the next adds 3.
                scoreController.IncreaseMultiplier();
                scoreController.IncreaseScoreByMultiplier();
                
                // At the maximum, time slows and extra stones spawn instead of the next obstacle.
                if (scoreController.MaxMultiplierReached)
                {
                    timeController.SlowDown();
                    spawnController.SpawnExtraStones();
                    
                    if (OnExtraStackUp != null) OnExtraStackUp();
                }
                else
                {
                    spawnController.StartNextObstacle();
                    
                    if (OnPerfectStackUp != null) OnPerfectStackUp();
                }
            }
            else
            {
                scoreController.IncreaseScore();
                scoreController.ClearMultiplier();

                spawnController.StartNextObstacle();
                
                if (OnCorrectStackUp != null) OnCorrectStackUp();
            }
        }

        /// <summary>
        /// Searches only this object's children, so extra stones parented elsewhere are not
        /// stacked.
        /// </summary>
        private void StackUpExtraStones()
        {
            var stones = GetComponentsInChildren<Stone>();

            foreach (var stone in stones)
            {
                if (stone.Extra && !stone.StackedUp)
                {
                    stone.StackUp();
                }
            }
        }

        /// <summary>
        /// The multiplier is cleared first, so its update event fires before the death, and SpeedUp
        /// ramps time back from any slow-down.
        /// </summary>
        private void ProcessStackedUpWrongly(Stone stone)
        {
            scoreController.ClearMultiplier();
            
            playerController.Die();
            timeController.SpeedUp();
            
            EndGame();
            
            if (OnWrongStackUp != null) OnWrongStackUp();
        }

        private void ProcessCrashed(Stone stone, FragileStone fragileStone)
        {
            scoreController.ClearMultiplier();

            playerController.Die();
            timeController.SpeedUp();

            EndGame();

            if (OnFragileCrash != null) OnFragileCrash();
        }

        private void ProcessCollision(Obstacle obstacle)
        {
            scoreController.ClearMultiplier();
            
            // The obstacle is passed on to the death call. After the game ending starts, the event
            // raised depends on the obstacle type, with OnObstacleHit for any other type.
            playerController.DieWithForce(obstacle);
            timeController.SpeedUp();
            
            EndGame();
            
            switch (obstacle.Type)
            {
                case Obstacle.TypeEnum.SpikyStone:
                {
                    if (OnSpikyStoneHit != null) OnSpikyStoneHit();
                    break;
                }
                case Obstacle.TypeEnum.Ball:
                {
                    if (OnBallHit != null) OnBallHit();
                    break;
                }
                default:
                {
                    if (OnObstacleHit != null) OnObstacleHit();
                    break;
                }
            }
        }
        
        private void ProcessJumpedOver()
        {
        }

        /// <summary>
        /// An extra jump ramps time back up toward the saved scale, the same call used when a round
        /// ends.
        /// </summary>
        private void ProcessJumpStateChanged(JumpController.StateEnum state)
        {
            if (state == JumpController.StateEnum.ExtraJumping)
            {
                timeController.SpeedUp();
            }
        }

        /// <summary>
        /// A normal round starts with the player jump and the first stone spawn, and the speed
        /// start button is hidden.
        /// </summary>
        public void StartGame()
        {
            playerController.Jump();
            
            spawnController.SpawnStartStone();
            speedStart.HideSpeedStartButton();

        }

        /// <summary>
        /// Skips ahead by spawning as many stones as SpeedStart derives from the saved average
        /// score, crediting that many points and placing the player on top. For example, an amount
        /// of 12 adds 12 points, and the player's center goes half its height above the value
        /// SpawnSpeedStartStones returns.
        /// </summary>
        public void SpeedStartGame()
        {
            isSpeedStart = true;
            DeactivateObstacles(this);

            var amount = speedStart.CalculateSpeedStonesAmount();
            var max = spawnController.SpawnSpeedStartStones(amount);

            var playerPosition = Vector3.up * (max + playerController.GetHeight() * 0.5f);

            // The shared spawner config receives the same stone count.
            SpawnerCustomConfig.GetInstance().SetIndexes(amount);
            scoreController.IncreaseScoreByAmount(amount);
            // The player's resettables and animators are reset before it is moved, and z is set to
            // 1 to match the position ContinueGame uses.
            ResetObjects(playerController);
            ResetAnimators(playerController);
            playerPosition.z = 1;
            playerController.transform.position = playerPosition;
            // The follower is reset to the new position and the player's transform, and it is
            // disabled while its own transform is moved there.
            var follower = Follower.GetInstance();
            follower.Reset(playerPosition, playerController.transform);
            follower.enabled= false;
            follower.transform.position = playerPosition;
            follower.enabled= true;
            // As in ContinueGame, the continue stone is flagged for spawning and the tutorial
            // switches to its continue mode.
            spawnController.ShouldSpawnContinueStone = true;
            tutorialController.SwitchToContinue();
        }

        /// <summary>
        /// Revives the player on top of the current stack after a continue. Dead obstacles are
        /// deactivated, the height is refreshed, and the player is reset and placed half its height
        /// above the stack.
        /// </summary>
        public void ContinueGame()
        {
            DeactivateObstacles(this);
            // Must run before Height is read below, or the player would be placed at an outdated
            // height.
            stackHeightController.UpdateToActualHeight();
            ResetObjects(playerController);
            ResetAnimators(playerController);

            var height = stackHeightController.Height + playerController.GetHeight() * 0.5f;
            var position = Vector3.up * height;
            position.z = 1;

            playerController.transform.position = position;
            spawnController.ShouldSpawnContinueStone = true;
            tutorialController.SwitchToContinue();
        }

        /// <summary>
        /// Rebind returns each Animator under root to its default state, clearing leftover pose and
        /// parameter values.
        /// </summary>
        public void ResetAnimators(Component root)
        {
            var animators = root.GetComponentsInChildren<Animator>();

            foreach (var animator in animators)
            {
                animator.Rebind();
            }
        }

        public void ResetGame()
        {
            ResetObjects(this);
        }

        private void EndGame()
        {
            endGameController.StartGameEnding();
        }

        /// <summary>
        /// Calls Reset on every IResettable in component and its children; GetComponentsInChildren
        /// without arguments skips inactive objects.
        /// </summary>
        public void ResetObjects(Component component)
        {
            var resettables = component.GetComponentsInChildren<IResettable>();

            foreach (var resettable in resettables)
            {
                resettable.Reset();
            }
        }

        /// <summary>
        /// Obstacles not flagged Dead are skipped, and only dead ones are set inactive.
        /// </summary>
        private void DeactivateObstacles(Component component)
        {
            var obstacles = component.GetComponentsInChildren<Obstacle>();

            foreach (var obstacle in obstacles)
            {
                if (!obstacle.Dead)
                {
                    continue;
                }
                
                obstacle.gameObject.SetActive(false);
            }
        }
    }
}
