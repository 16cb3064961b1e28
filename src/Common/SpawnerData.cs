using System;

namespace BravoVio.StackEyes.Common
{
    /// <summary>
    /// Remote-config tuning of one spawner: a speed multiplier clamped to SpeedRange and the index where hard
    /// spawning starts.
    /// </summary>
    [Serializable]
    public class SpawnerData
    {
        public float SpeedMultiplier;
        public FloatRange SpeedRange;
        public int FirstHardIndex;
    }

    [Serializable]
    public class GroupSpawnerData : SpawnerData
    {
        public bool Disabled;
        public float ProbabilityMultiplier;
        public float IntervalMultiplier;
    }
}
