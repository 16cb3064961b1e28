/*
 * Runs the closing phase of a round once StartGameEnding is called. The round ends on a tap
 * release after minDuration, or once the total time spent nearly still passes minIdleDuration.
 * Ending either continues the game, when the customizer says always continue, or reports a loss
 * through HApi.
 */
using BravoVio.StackEyes.Gameplay.Customizing;
using BravoVio.StackEyes.Gameplay.Input;
using HFramework.API;
using UnityEngine;

namespace BravoVio.StackEyes.Gameplay.Controllers
{
	public class EndGameController : MonoBehaviour
	{
		[Header("Settings")]
		[SerializeField]
		private float minDuration;

		[SerializeField] private float minIdleDuration;

		[Header("Dependencies")]
		[SerializeField]
		private InputController input;

		[SerializeField] private GameplayController gameplayController;
		[SerializeField] private Transform player;

		[Header("Customizing")]
		[SerializeField]
		private GameCustomizer gameCustomizer;
		private bool active;
		private float time;
		private float idleTime;
		private Vector3 prevPlayerPosition;

		void OnEnable()
		{
			input.OnPressedUp += ProcessTapUp;
		}

		void OnDisable()
		{
			if (input != null)
			{
				input.OnPressedUp -= ProcessTapUp;
			}
		}

		private void ProcessTapUp()
		{
			if (active && time > minDuration)
			{
				EndGame();
			}
		}

		void Update()
		{
			if (active)
			{
				// The idle check runs before the counters update, so the end lands on the frame
				// after the threshold is crossed.
				if (idleTime > minIdleDuration)
				{
					EndGame();
				}
				UpdateTime();
				UpdateIdleTime();
			}
		}

		private void UpdateTime()
		{
			time += Time.deltaTime;
		}

		private void UpdateIdleTime()
		{
			// Any frame with a move under 0.1 units counts as idle. The total is never cleared by
			// later movement, only by StartGameEnding.
			if ((player.transform.position - prevPlayerPosition).magnitude < 0.1f)
			{
				idleTime += Time.deltaTime;
			}
			prevPlayerPosition = player.transform.position;
		}

		#region Public interface
		public void StartGameEnding()
		{
			active = true;
			time = 0f;
			idleTime = 0f;
		}
		#endregion

		private void EndGame()
		{
			// The flag is cleared first so that a tap and Update cannot both end the same round.
			active = false;
			if (gameCustomizer.AlwaysContinue)
			{
				gameplayController.ContinueGame();
			}
			else
			{
				HApi.Gameplay.LoseGame();
			}
		}
	}
}
