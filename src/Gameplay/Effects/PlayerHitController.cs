/*
 * Places a hit effect on the player's box edge that faces an obstacle whenever the player reports
 * a collision. GetOffset compares the direction to the obstacle with the angle of the box diagonal
 * to choose between the top/bottom edges and the side edges, then scales that direction
 * accordingly.
 */
using BravoVio.StackEyes.Gameplay.Common.Utils;
using BravoVio.StackEyes.Gameplay.Game.Player;
using BravoVio.StackEyes.Gameplay.Game.Stack.Obstacles;
using UnityEngine;

namespace BravoVio.StackEyes.Gameplay.Effects
{
    public class PlayerHitController : MonoBehaviour
    {
        [Header("Settings")]
        [SerializeField] private GameObject template;

        [Header("Dependencies")]
        [SerializeField] private PlayerController player;

        /// <summary>
        /// Cached in Awake; both the spawn point and the direction to the obstacle are measured
        /// from this body's position, so the player needs a Rigidbody2D.
        /// </summary>
        private Rigidbody2D playerBody;

        private void Awake()
        {
            this.playerBody = player.GetComponent<Rigidbody2D>();
        }

        private void Start()
        {

        }

        private void OnEnable()
        {
            player.OnCollided += ProcessPlayerHit;
        }

        private void OnDisable()
        {
            if (player != null)
            {
                player.OnCollided -= ProcessPlayerHit;
            }
        }

        private void ProcessPlayerHit(Obstacle obstacle)
        {
            GameObject instance = CFX_SpawnSystem.GetNextObject(template, true);
            instance.transform.position = (Vector3)playerBody.position + GetOffset(obstacle);
        }

        private Vector3 GetOffset(Obstacle obstacle)
        {
            Vector2 playerSize = BoxColliderUtils.GetSize(player);

            float playerAngle = GetAngle(playerSize);
            Vector2 distance = GetDistance(obstacle);
            float distanceAngle = GetAngle(distance);

            // For a 1×2 player the diagonal angle is about 1.107 rad. An obstacle straight above
            // (π/2) takes this branch and gives an offset of (0, 1); one straight to the right (0)
            // takes the other branch and gives (0.5, 0).
            if (playerAngle < distanceAngle && distanceAngle < (Mathf.PI - playerAngle)
                || (Mathf.PI + playerAngle) < distanceAngle && distanceAngle < (Mathf.PI * 2 - playerAngle))
            {
                return distance.normalized * playerSize.y / 2.0f * Mathf.Abs(Mathf.Sin(distanceAngle));
            }
            else
            {
                return distance.normalized * playerSize.x / 2.0f * Mathf.Abs(Mathf.Cos(distanceAngle));
            }
        }

        private Vector2 GetDistance(Obstacle obstacle)
        {
            // The obstacle needs a Rigidbody2D.
            Rigidbody2D body = obstacle.GetComponent<Rigidbody2D>();
            return body.position - playerBody.position;
        }

        private float GetAngle(Vector2 vector)
        {
            // Atan2 returns −π..π, and the loops shift the result into 0..2π. For example,
            // straight down (−π/2) becomes 3π/2, the form the lower-sector test compares against.
            float angle = Mathf.Atan2(vector.y, vector.x);
            while (angle < .0f)
            {
                angle += Mathf.PI * 2;
            }
            while (angle > Mathf.PI * 2)
            {
                angle -= Mathf.PI * 2;
            }
            return angle;
        }
    }
}
