using DG.Tweening;
using UnityEngine;

namespace BravoVio.StackEyes.Gameplay.Animations
{
	/// <summary>
	/// Grows the object from zero scale into view, optionally sliding it in from an offset.
	/// </summary>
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
			// The authored scale is the target; the object starts hidden at zero scale.
			showScale = transform.localScale;
			transform.localScale = Vector3.zero;
		}

		void Start()
		{
		}

		public override void Show()
		{
			hidden = false;

			// Unscaled axes start at full size; Z is forced to 1.
			transform.localScale = new Vector3(scaleByX ? 0 : showScale.x, scaleByY ? 0 : showScale.y, 1);
			if (scaleByX)
			{
				transform
					.DOScaleX(showScale.x, showDuration)
					.SetEase(showEase)
					.SetDelay(showDelay);

				if (moveByX)
				{
					// Bounds are read after scale is zeroed on this axis, so width may be near
					// zero here.
					var width = theRenderer.bounds.max.x - theRenderer.bounds.min.x;
					transform
						.DOMoveX(showScale.x * width, showDuration)
						.From()
						.SetEase(showEase)
						.SetDelay(showDelay)
						.OnComplete(ProcessOnComplete);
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
					var height = theRenderer.bounds.max.y - theRenderer.bounds.min.y;
					transform
						.DOMoveY(showScale.y * height, showDuration)
						.From()
						.SetEase(showEase)
						.SetDelay(showDelay)
						.OnComplete(ProcessOnComplete);
				}
			}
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
