/*
 * Hides a renderer by zeroing its scale in Awake, then on Show tweens the scale back with DOTween
 * after showDelay. It can also slide the object in along each axis it scales. OnShown fires from a
 * delayed call timed to the end of the tweens.
 */
using DG.Tweening;
using UnityEngine;

namespace BravoVio.StackEyes.Gameplay.Animations
{
	[RequireComponent(typeof(Renderer))]
	public class ScaleShowable : Showable
	{
		[SerializeField] private float showDelay;
		[SerializeField] private float showDuration;
		[SerializeField] private Ease showEase;

		[Header("X Axis")]
		[SerializeField]
		private bool scaleByX = true;

		[SerializeField] private bool moveByX = true;

		[Header("Y Axis")]
		[SerializeField]
		private bool scaleByY = true;

		[SerializeField] private bool moveByY = true;

		private Renderer theRenderer;

		private Vector3 showScale;

		void Awake()
		{
			theRenderer = GetComponent<Renderer>();
			showScale = transform.localScale;
			// Awake keeps the authored scale as the target and then zeroes it, so the object stays
			// invisible until Show.
			transform.localScale = Vector3.zero;
		}

		void Start()
		{
		}

		public override void Show()
		{
			hidden = false;

			// Bounds are read at the show scale, before the scaled axes start from zero.
			transform.localScale = showScale;
			var width = theRenderer.bounds.max.x - theRenderer.bounds.min.x;
			var height = theRenderer.bounds.max.y - theRenderer.bounds.min.y;

			// Axes that don't scale jump straight to their show scale, and z is set to 1 rather
			// than to the stored z scale.
			transform.localScale = new Vector3(scaleByX ? 0 : showScale.x, scaleByY ? 0 : showScale.y, 1);
			if (scaleByX)
			{
				transform
					.DOScaleX(showScale.x, showDuration)
					.SetEase(showEase)
					.SetDelay(showDelay);

				if (moveByX)
				{
					// From() starts the object at world x equal to showScale.x times the width and
					// ends it at its current x, for example 1.5 × 2 = 3.
					transform
						.DOMoveX(showScale.x * width, showDuration)
						.From()
						.SetEase(showEase)
						.SetDelay(showDelay);
				}
			}
			if (scaleByY)
			{
				transform
					.DOScaleY(showScale.y, showDuration)
					.SetEase(showEase)
					.SetDelay(showDelay);

				if (moveByY)
				{
					transform
						.DOMoveY(showScale.y * height, showDuration)
						.From()
						.SetEase(showEase)
						.SetDelay(showDelay);
				}
			}

			// One call when the show ends, whichever axes move.
			DOVirtual.DelayedCall(showDelay + showDuration, ProcessOnComplete, false);
		}

		private void ProcessOnComplete()
		{
			if (OnShown != null)
			{
				OnShown();
			}
		}
	}
}
