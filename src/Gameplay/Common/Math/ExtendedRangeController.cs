/*
 * Piecewise-linear values keyed by integer indices, plus a range built from two of them that draws
 * a random value between its bounds. Keys are read in ascending Index order. GetValue interpolates
 * between neighbouring keys and holds the end values past either end. MoveIndices and ModifyValues
 * edit the keys in place from a given array position onward.
 */
using System;
using BravoVio.StackEyes.Common;
using UnityEngine;

namespace BravoVio.StackEyes.Gameplay.Common.Math
{
	[Serializable]
	public class ExtendedRangeController
	{
		[SerializeField] private ExtendedValueController leftBound;
		[SerializeField] private ExtendedValueController rightBound;

		public ExtendedValueController LeftBound
		{
			get { return leftBound; }
		}

		public ExtendedValueController RightBound
		{
			get { return rightBound; }
		}

		public void MoveIndices(int fromIndex, int toIndex)
		{
			leftBound.MoveIndices(fromIndex, toIndex);
			rightBound.MoveIndices(fromIndex, toIndex);
		}

		public void ModifyValues(float multiplier, FloatRange allowedRange, int fromIndex)
		{
			leftBound.ModifyValues(multiplier, allowedRange, fromIndex);
			rightBound.ModifyValues(multiplier, allowedRange, fromIndex);
		}

		public float GetRandom(int index)
		{
			// Random.Range with floats includes both ends.
			return UnityEngine.Random.Range(leftBound.GetValue(index), rightBound.GetValue(index));
		}
	}

	[Serializable]
	public class ExtendedValueController
	{
		private const float Tolerance = 0.01f;

		[Header("Value settings")]
		[SerializeField]
		private KeyValue[] keyValues;

		public void MoveIndices(int fromIndex, int toIndex)
		{
			if (fromIndex < keyValues.Length)
			{
				var prevKeyValue = keyValues[fromIndex];
				// The shift is measured from the moved key's old Index, and every later key moves
				// by the same amount. For example, keys 0, 10, 20 with MoveIndices(1, 15) become
				// 0, 15, 25.
				var dIndex = toIndex - prevKeyValue.Index;

				prevKeyValue.Index = toIndex;

				for (int i = fromIndex + 1; i < keyValues.Length; i++)
				{
					var keyValue = keyValues[i];
					keyValue.Index += dIndex;
				}
			}
		}

		public void ModifyValues(float multiplier, FloatRange allowedRange, int fromIndex)
		{
			for (int i = fromIndex; i < keyValues.Length; i++)
			{
				var keyValue = keyValues[i];
				// KeyValue is a class, so the scaled and clamped value is stored back in the array
				// entry.
				keyValue.Value = allowedRange.Clamp(keyValue.Value * multiplier);
			}
		}

		public float GetValue(int index)
		{
			// With no keys the value is 0.
			if (keyValues.Length <= 0)
			{
				return 0;
			}

			var firstValue = keyValues[0];
			if (index < firstValue.Index)
			{
				return firstValue.Value;
			}

			for (int i = 1; i < keyValues.Length; i++)
			{
				var prevKeyValue = keyValues[i - 1];
				var keyValue = keyValues[i];

				if (index < keyValue.Index)
				{
					// When neighbours differ by at most 0.01, the left value is returned without a
					// lerp. For example, keys (0, 2) and (10, 6) at index 5 give 2 + 0.5 × 4 = 4.
					if (System.Math.Abs(prevKeyValue.Value - keyValue.Value) > Tolerance)
					{
						float indexOffset = index - prevKeyValue.Index;
						float indexSpan = keyValue.Index - prevKeyValue.Index;
						return Mathf.Lerp(prevKeyValue.Value, keyValue.Value, indexOffset / indexSpan);
					}

					return prevKeyValue.Value;
				}
			}

			// At or past the last key's Index, the last value holds.
			return keyValues[keyValues.Length - 1].Value;
		}
	}

	[Serializable]
	public class KeyValue
	{
		public int Index;
		public float Value;
	}
}
