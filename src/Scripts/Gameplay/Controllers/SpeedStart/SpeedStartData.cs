using System;

namespace BravoVio.StackEyes.Scripts.Gameplay.Controllers.SpeedStart
{
    /// <summary>
    /// Games played and their average score: the speed-start requirements in the config, and the player's
    /// running state in the custom save.
    /// </summary>
    [Serializable]
    public class SpeedStartData
    {
        public int gamesPlayed;
        public float avarageScore;
    }
}
