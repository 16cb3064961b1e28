/*
 * Snapshots position, rotation and scale in Awake and restores the enabled ones through
 * IResettable. Trail renderers are cleared when the position jumps back.
 */
using UnityEngine;

namespace BravoVio.StackEyes.Gameplay.Common
{
	public class TransformResettable : MonoBehaviour, IResettable
	{
		private Vector3 startPosition;
		private Quaternion startRotation;
		private Vector3 startScale;

		[SerializeField] private bool resetPosition = true;
		[SerializeField] private bool resetRotation = true;
		[SerializeField] private bool resetScale = true;

		void Awake()
		{
			// Position and rotation are taken in world space, and scale in local space.
			startPosition = transform.position;
			startRotation = transform.rotation;
			startScale = transform.localScale;
		}

		// Implemented explicitly, so the editor's Reset message, sent before Awake has captured anything,
		// does not reach it.
		void IResettable.Reset()
		{
			if (resetPosition)
			{
				transform.position = startPosition;
				// Clearing the trails stops a streak being drawn from the old position to the
				// restored one.
				ClearTrailRenderers();
			}
			if (resetRotation)
			{
				transform.rotation = startRotation;
			}
			if (resetScale)
			{
				transform.localScale = startScale;
			}
		}

		private void ClearTrailRenderers()
		{
			var trailRenderers = GetComponents<TrailRenderer>();
			foreach (var trailRenderer in trailRenderers)
			{
				trailRenderer.Clear();
			}
		}
	}
}
