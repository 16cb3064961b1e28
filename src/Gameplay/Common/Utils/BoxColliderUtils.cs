/*
 * Extension methods that return a BoxCollider2D's size multiplied by the transform's local scale,
 * or zero when there is no such collider. For example, size 1×2 at scale 3 gives 3×6.
 */
using UnityEngine;

namespace BravoVio.StackEyes.Gameplay.Common.Utils
{
	public static class BoxColliderUtils
	{
		public static Vector2 GetSize(this Component component)
		{
			var collider = component.GetComponent<BoxCollider2D>();
			if (collider != null)
			{
				// Only this transform's local scale is applied, not parent scales.
				return new Vector2(collider.size.x*component.transform.localScale.x, collider.size.y*component.transform.localScale.y);
			}

			return Vector2.zero;
		}

		public static float GetWidth(this Component component)
		{
			var collider = component.GetComponent<BoxCollider2D>();
			if (collider != null)
			{
				return collider.size.x*component.transform.localScale.x;
			}

			return 0f;
		}

		public static float GetHeight(this Component component)
		{
			var collider = component.GetComponent<BoxCollider2D>();
			if (collider != null)
			{
				return collider.size.y*component.transform.localScale.y;
			}

			return 0f;
		}
	}
}
