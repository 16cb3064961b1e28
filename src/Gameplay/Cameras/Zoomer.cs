using BravoVio.StackEyes.Gameplay.Common.Math;
using UnityEngine;

namespace BravoVio.StackEyes.Gameplay.Cameras
{
    /// <summary>
    /// Eases the camera's orthographic size toward the size for the current zoom index, scaled by the factor of
    /// the current zoom mode.
    /// </summary>
    [RequireComponent(typeof(Camera))]
    public class Zoomer : MonoBehaviour
    {
        public enum ZoomModeEnum
        {
            Default,
            StrongFall,
            ExtraJump
        }

        [Header("Settings")]
        [SerializeField] private ValueController zoom;
        [SerializeField] private float strongFallFactor = 1f;
        [SerializeField] private float extraJumpFactor = 1f;
        [SerializeField] private float zoomSpeed;

        private Camera theCamera;

        public int ZoomIndex { get; set; }

        public ZoomModeEnum ZoomMode { get; set; }

        private void Awake()
        {
            theCamera = GetComponent<Camera>();
            zoom.Init();
        }

        /// <summary>
        /// Shifts where the zoom ramp ends, as SpawnController.MoveSpawnBoundsIndices does for the bounds.
        /// </summary>
        public void MoveZoomIndex(int toIndex)
        {
            zoom.Duration = toIndex;
            zoom.Init();
        }

        private void Update()
        {
            var targetSize = zoom.GetValue(ZoomIndex) * GetModeFactor();
            // Moves a fixed fraction of the remaining difference each frame.
            theCamera.orthographicSize += (targetSize - theCamera.orthographicSize) * zoomSpeed;
        }

        private float GetModeFactor()
        {
            switch (ZoomMode)
            {
                case ZoomModeEnum.StrongFall:
                    return strongFallFactor;
                case ZoomModeEnum.ExtraJump:
                    return extraJumpFactor;
                default:
                    return 1f;
            }
        }
    }
}
