/*
 * Keeps a trail whose width matches the extent of a rectSize rectangle, turned with the object's z
 * rotation, measured across the direction of motion. A coroutine samples the position every
 * updateFrequency seconds. It clears the trail when the movement is shorter than minTrailSpeed or
 * turns by more than maxChangeAngle. Otherwise it sets both trail widths from the movement angle
 * relative to the object's rotation.
 */
using System.Collections;
using UnityEngine;

namespace BravoVio.StackEyes.Gameplay.Renderers
{
    [RequireComponent(typeof(TrailRenderer))]
    public class RectTrailRenderer : MonoBehaviour
    {
        [SerializeField] private Vector2 rectSize;

        [SerializeField] private float minTrailSpeed;

        [SerializeField] private float maxChangeAngle;

        [SerializeField] private float updateFrequency;

        private Vector3 prevPosition;

        private Vector3 prevDirection;

        private TrailRenderer trailRenderer;

        private void Awake()
        {
            trailRenderer = GetComponent<TrailRenderer>();
        }

        private void Start()
        {
            prevPosition = transform.position;
            // A zero previous direction gives Atan2(0, 0) = 0 as the first comparison angle.
            prevDirection = Vector3.zero;

            CalculateAngle(rectSize);

            StartCoroutine(UpdateTrail());
        }

        private IEnumerator UpdateTrail()
        {
            while (true)
            {
                var direction = CalculateDirection();

                if (ShouldClearRenderer(direction))
                {
                    trailRenderer.Clear();
                }
                else
                {
                    trailRenderer.startWidth = CalculateTrailWidth(direction);
                    trailRenderer.endWidth = trailRenderer.startWidth;
                }

                prevPosition = transform.position;
                prevDirection = direction;

                // Movement is measured per sample interval, so minTrailSpeed is a distance per
                // updateFrequency seconds.
                yield return new WaitForSeconds(updateFrequency);
            }
        }

        private Vector2 CalculateDirection()
        {
            return transform.position - prevPosition;
        }

        private bool ShouldClearRenderer(Vector2 direction)
        {
            if (direction.magnitude < minTrailSpeed)
            {
                return true;
            }

            var angle1 = CalculateAngle(prevDirection);
            var angle2 = CalculateAngle(direction);

            // maxChangeAngle is in radians, because both angles come from Atan2.
            return Mathf.Abs(angle1 - angle2) > maxChangeAngle;
        }

        private float CalculateTrailWidth(Vector2 direction)
        {
            var moveAngle = CalculateAngle(direction);
            // Euler z in degrees is truncated to a whole number, wrapped below 360 and converted
            // to radians: 90.7 becomes 90 and then π/2.
            var rotateAngle = (int) transform.rotation.eulerAngles.z % 360 * 2 * Mathf.PI / 360;
            
            var angle = moveAngle - rotateAngle;

            // Adds full turns until the angle is not negative.
            while (angle < 0)
            {
                angle += 2 * Mathf.PI;
            }

            var horizontal = CalculateHorizontalWidth(angle);
            var vertical = CalculateVerticalWidth(angle);

            // Example: rectSize (2, 1) at angle 0 gives 2 / 0 = infinity horizontally and 1 / 1 =
            // 1 vertically, so the width is 1. Near π/2 the horizontal value is 2 and the vertical
            // one is huge, so the width is 2.
            return Mathf.Min(horizontal, vertical);
        }

        private float CalculateAngle(Vector2 vector)
        {
            return Mathf.Atan2(vector.y, vector.x);
        }

        private float CalculateVerticalWidth(float angle)
        {
            return Mathf.Abs((rectSize.y) / Mathf.Cos(angle));
        }

        private float CalculateHorizontalWidth(float angle)
        {
            return Mathf.Abs((rectSize.x) / Mathf.Sin(angle));
        }
    }
}
