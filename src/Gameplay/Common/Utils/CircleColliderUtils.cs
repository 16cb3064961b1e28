using UnityEngine;

namespace BravoVio.StackEyes.Gameplay.Common.Utils
{
	public class CircleColliderUtils
	{
		/// <summary>
		/// Returns the diameter along Y, despite the name; e.g. radius 0.5 at scale 2 gives 2.
		/// </summary>
		public static float GetYRadius(Component component)
		{
			var collider = component.GetComponent<CircleCollider2D>();
			if (collider != null)
			{
				return collider.radius*component.transform.localScale.y*2f;
			}

			return 0f;
		}
	}
}
