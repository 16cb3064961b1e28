/*
 * Plain data holder pairing a stone with a target height and a flag for whether that height has
 * been reached.
 */
using BravoVio.StackEyes.Gameplay.Game.Stack.Obstacles;

namespace BravoVio.StackEyes.Gameplay.Game.Stack
{
    public class StonePositionData
    {
        public Stone Stone;

        public float TargetHeight;

        public bool TargetHeightAchieved;
    }
}
