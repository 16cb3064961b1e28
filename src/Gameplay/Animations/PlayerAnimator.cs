/*
 * Copies the states of the fear, jump and player controllers into Animator parameters on every
 * Animator found under this object, and also drives separate tail and eye animators. Awake fills
 * the animator array before OnEnable subscribes the handlers, so each handler finds the array
 * ready. State changes set integer parameters and toggle an idle flag. Every frame also pushes the
 * current fear ratio as a float.
 */
using BravoVio.StackEyes.Gameplay.Game.Player;
using UnityEngine;

namespace BravoVio.StackEyes.Gameplay.Animations
{
	[RequireComponent(typeof(Animator))]
	public class PlayerAnimator : MonoBehaviour
	{
		private const string FearRatio = "fearRatio";
		private const string PlayerState = "playerState";
		private const string JumpState = "jumpState";
		private const string FearState = "fearState";
		private const string IdleState = "idle";
		private const string MoveTailParam = "moveTail";

		[Header("Dependencies")]
		[SerializeField] private FearController fearController;
		[SerializeField] private JumpController jumpController;
		[SerializeField] private PlayerController playerController;
		/// <summary>
		/// This array is filled once in Awake, so animators added under the object later are never
		/// updated.
		/// </summary>
		private Animator[] animators;
		[SerializeField] private Animator tailAnimator;
		[SerializeField] private Animator[] eyeAnimators;

		void Awake()
		{
			animators = GetComponentsInChildren<Animator>();
		}

		void OnEnable()
		{
			fearController.OnStateChanged += ProcessFearStateChanged;
			jumpController.OnStateChanged += ProcessJumpStateChange;
			playerController.OnStateChanged += ProcessPlayerStateChanged;
		}

		void OnDisable()
		{
			// These null checks cover teardown, when a controller may already be destroyed by the
			// time this object is disabled.
			if (fearController != null)
			{
				fearController.OnStateChanged -= ProcessFearStateChanged;
			}
			if (jumpController != null)
			{
				jumpController.OnStateChanged -= ProcessJumpStateChange;
			}
			if (playerController != null)
			{
				playerController.OnStateChanged -= ProcessPlayerStateChanged;
			}
		}

		private void ProcessFearStateChanged(FearController.StateEnum state)
		{
			foreach (var animator in animators)
			{
				// The enum's integer value is what the Animator's transition conditions compare
				// against, and the write is skipped when the parameter already holds it.
				if (animator.GetInteger(FearState) != (int)state)
				{
					animator.SetInteger(FearState, (int)state);
				}
			}
		}

		private void ProcessJumpStateChange(JumpController.StateEnum state)
		{
			foreach (var animator in animators)
			{
				if (animator.GetInteger(JumpState) != (int)state)
				{
					animator.SetInteger(JumpState, (int)state);
				}
			}

			if (state == JumpController.StateEnum.Jumping)
			{
				// Clearing the trigger first drops any unconsumed one, so each jump queues exactly
				// one tail move.
				tailAnimator.ResetTrigger(MoveTailParam);
				tailAnimator.SetTrigger(MoveTailParam);
				// A jump clears idle on the tail and the eyes, and only the player's Idle state
				// sets it again.
				tailAnimator.SetBool(IdleState, false);
				foreach (var eyeAnimator in eyeAnimators)
				{
					eyeAnimator.SetBool(IdleState, false);
				}
			}
		}

		private void ProcessPlayerStateChanged(PlayerController.StateEnum state)
		{
			foreach (var animator in animators)
			{
				if (animator.GetInteger(PlayerState) != (int)state)
				{
					animator.SetInteger(PlayerState, (int)state);
				}
			}

			if (state == PlayerController.StateEnum.Idle)
			{
				tailAnimator.SetBool(IdleState, true);
				foreach (var eyeAnimator in eyeAnimators)
				{
					eyeAnimator.SetBool(IdleState, true);
				}
			}
		}

		void Update()
		{
			UpdateFear();
		}

		private void UpdateFear()
		{
			foreach (var animator in animators)
			{
				// The ratio is written to every animator each frame, whether or not it changed.
				animator.SetFloat(FearRatio, fearController.FearRatio);
			}
		}
	}
}
