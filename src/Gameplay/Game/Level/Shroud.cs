using BravoVio.StackEyes.Gameplay.Controllers;
using BravoVio.StackEyes.Gameplay.Game.Player;
using DG.Tweening;
using UnityEngine;

namespace BravoVio.StackEyes.Gameplay.Game.Level
{
    /// <summary>
    /// A curtain on one edge of the camera's view: shown at that edge at the camera's height, then moved out of
    /// view, after which it is no longer displayed.
    /// </summary>
    public class Shroud : MonoBehaviour
    {
        [SerializeField] private float moveDistance;
        [SerializeField] private float moveDuration;

        private bool isLeft;
        private bool displayed;
        private Vector3 defaultScale;

        public void Init(JumpController jumpController, GameplayController gameplay, bool isLeft)
        {
            this.isLeft = isLeft;
            defaultScale = transform.localScale;
            gameObject.SetActive(false);
        }

        public bool IsDisplayed()
        {
            return displayed;
        }

        public void Show(Camera camera, float scale)
        {
            var halfWidth = camera.orthographicSize * camera.aspect;
            var cameraPosition = camera.transform.position;
            var x = isLeft ? cameraPosition.x - halfWidth : cameraPosition.x + halfWidth;

            transform.position = new Vector3(x, cameraPosition.y, transform.position.z);
            transform.localScale = defaultScale * scale;
            gameObject.SetActive(true);
            displayed = true;
        }

        /// <summary>
        /// Slides the curtain outward, off its edge of the view.
        /// </summary>
        public void StandardMove()
        {
            var targetX = transform.position.x + (isLeft ? -moveDistance : moveDistance);
            transform.DOMoveX(targetX, moveDuration).SetEase(Ease.InQuad).OnComplete(ProcessMovedOut);
        }

        private void ProcessMovedOut()
        {
            displayed = false;
            gameObject.SetActive(false);
        }
    }
}
