using UnityEngine;

namespace BravoVio.StackEyes.Gameplay.Common.Utils
{
	public static class CircleColliderUtils
	{
		/// <summary>
		/// Returns the radius along Y; e.g. radius 0.5 at scale 2 gives 1.
		/// </summary>
		public static float GetYRadius(this Component component)
		{
			var collider = component.GetComponent<CircleCollider2D>();
			if (collider != null)
			{
				return collider.radius*component.transform.localScale.y;
			}

			return 0f;
		}
	}
}
