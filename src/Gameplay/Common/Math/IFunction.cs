using UnityEngine;

namespace BravoVio.StackEyes.Gameplay.Common.Math
{
    /// <summary>
    /// A function of one variable fitted through the given points.
    /// </summary>
    public interface IFunction
    {
        void Init(Vector2[] points);

        float F(float x);
    }
}
