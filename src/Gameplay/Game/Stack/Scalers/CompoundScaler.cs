/*
 * Chooses one of several scalers at random, weighted by their probabilities, and passes the item
 * to it.
 */
using System;
using UnityEngine;

namespace BravoVio.StackEyes.Gameplay.Game.Stack.Scalers
{
    public class CompoundScaler : ItemScaler
    {
        [SerializeField]
        private ScalerEntry[] scalers;
        
        public override void Scale(Component item)
        {
            // Weights of 1 and 3 give a total of 4. A key of 0.8 falls below the running sum 1 and
            // picks the first scaler, while a key of 2.5 falls below 4 and picks the second.
            var randomKey = UnityEngine.Random.value * GetTotalProbability();
            var totalProbability = 0f;
            foreach (var scalerEntry in scalers)
            {
                totalProbability += scalerEntry.probability;
                if (randomKey < totalProbability)
                {
                    scalerEntry.scaler.Scale(item);
                    break;
                }
            }
        }

        private float GetTotalProbability()
        {
            var totalProbability = 0f;
            foreach (var scalerEntry in scalers)
            {
                totalProbability += scalerEntry.probability;
            }
            return totalProbability;
        }
    }

    [Serializable]
    public class ScalerEntry
    {
        public float probability;
        public ItemScaler scaler;
    }
}
