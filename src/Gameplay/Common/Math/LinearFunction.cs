/*
 * Fits a line through the first two points given to Init, so (0,1) and (2,5) give a = 2 and b = 1,
 * which F then evaluates.
 */
using UnityEngine;

namespace BravoVio.StackEyes.Gameplay.Common.Math
{
	public class LinearFunction : IFunction
	{
		private float a;
		private float b;

		public void Init(Vector2[] points)
		{
			var p1 = points[0];
			var p2 = points[1];

			a = (p2.y - p1.y)/(p2.x - p1.x);
			b = p1.y - a*p1.x;
		}

		public float F(float x)
		{
			return a*x + b;
		}
	}
}
