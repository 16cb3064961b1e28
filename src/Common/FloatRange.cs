using System;
using UnityEngine;

namespace BravoVio.StackEyes.Common
{
    /// <summary>
    /// Inclusive range of floats, set in the inspector or the remote config.
    /// </summary>
    [Serializable]
    public class FloatRange
    {
        public float Min;
        public float Max;

        public float GetRandom()
        {
            return UnityEngine.Random.Range(Min, Max);
        }

        public float Clamp(float value)
        {
            return Mathf.Clamp(value, Min, Max);
        }

        public bool Contains(float value)
        {
            return value >= Min && value <= Max;
        }
    }
}
