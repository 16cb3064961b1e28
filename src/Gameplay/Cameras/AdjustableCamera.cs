using UnityEngine;

namespace BravoVio.StackEyes.Gameplay.Cameras
{
    /// <summary>
    /// Marks the camera that StackCamera drives; it carries no settings of its own.
    /// </summary>
    [RequireComponent(typeof(Camera))]
    public class AdjustableCamera : MonoBehaviour
    {
    }
}
