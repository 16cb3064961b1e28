/*
 * Linear ramps over an integer index that hold fromValue before the ramp and toValue after it. A
 * range pairs two ramps and picks a random value between their current bounds. Init computes the
 * per-step delta that GetValue uses, so it must run after the settings are assigned. The ValueData
 * overload copies the settings and then runs it.
 */
using System;

using UnityEngine;

namespace BravoVio.StackEyes.Gameplay.Common.Math
{
	[Serializable]
	public class RangeController
	{
		[SerializeField] private ValueController leftBound;
		[SerializeField] private ValueController rightBound;

		public ValueController LeftBound
		{
			get { return leftBound; }
		}

		public ValueController RightBound
		{
			get { return rightBound; }
		}

		public void Init()
		{
			// Both bounds need Init again after their values are changed through the setters.
			leftBound.Init();
			rightBound.Init();
		}

		public float GetValue(int index)
		{
			return UnityEngine.Random.Range(leftBound.GetValue(index), rightBound.GetValue(index));
		}
	}

	[Serializable]
	public class ValueController
	{
		[Header("Value settings")]
		[SerializeField]
		private float fromValue;

		[SerializeField] private float toValue;
		/// <summary>
		/// This field is not serialized and stays 0 until Init runs, so an uninitialised ramp
		/// returns fromValue across its whole span.
		/// </summary>
		private float dValue;

		[Header("Update settings")]
		[SerializeField]
		private int delay;

		[SerializeField] private int duration;

		public float FromValue
		{
			get { return fromValue; }
			set { fromValue = value; }
		}

		public float ToValue
		{
			get { return toValue; }
			set { toValue = value; }
		}

		public int Duration
		{
			get { return duration; }
			set { duration = value; }
		}

		public void Init(ValueData data)
		{
			fromValue = data.FromValue;
			toValue = data.ToValue;
			duration = data.Duration;
			delay = data.Delay;

			Init();
		}

		public void Init()
		{
			// A duration of 0 gives a non-finite step, but GetValue returns fromValue in that case
			// before the step is used.
			dValue = (toValue - fromValue)/duration;
		}

		public float GetValue(int index)
		{
			if (index < delay || duration == 0)
			{
				return fromValue;
			}

			// Holds toValue from delay + duration on; e.g. delay 2, duration 5 gives toValue from
			// index 7.
			if (index >= delay + duration)
			{
				return toValue;
			}

			// Index delay gives fromValue exactly; e.g. delay 0, from 0, to 10, duration 5 gives
			// step 2 and index 2 gives 4.
			return fromValue + (index - delay)*dValue;
		}
	}

	[Serializable]
	public class ValueData
	{
		public float FromValue;
		public float ToValue;
		public int Duration;
		public int Delay;
	}
}
