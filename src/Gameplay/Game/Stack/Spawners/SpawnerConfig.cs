/*
 * Holds one spawner's settings and turns a spawn request into a ready obstacle. It picks a
 * container entry by index, activates, resets and optionally scales it, gives it a random speed
 * and vertical offset from index-based ranges, and sets its two move points at the requested
 * height plus half its collider height plus that offset, in a random direction. The speed and
 * offset ranges can be shifted along the index axis by MoveAllIndices or scaled by ModifySpeed.
 */
using BravoVio.StackEyes.Common;
using BravoVio.StackEyes.Gameplay.Common.Math;
using BravoVio.StackEyes.Gameplay.Common.Utils;
using BravoVio.StackEyes.Gameplay.Game.Stack.Containers;
using BravoVio.StackEyes.Gameplay.Game.Stack.Obstacles;
using BravoVio.StackEyes.Gameplay.Game.Stack.Scalers;
using UnityEngine;

namespace BravoVio.StackEyes.Gameplay.Game.Stack.Spawners
{
    [System.Serializable]
    public class SpawnerConfig
    {
        [Header("Settings")]
        [SerializeField] private bool useStackIndex;

        [Range(0, 1)]
        [SerializeField] private float leftToRightRatio = 0.5f;
        
        /// <summary>
        /// Speed ranges at the lowest and highest extra height; CalculateSpeed blends between them
        /// according to the random extra height from extraHeightRange.
        /// </summary>
        [SerializeField] private ExtendedRangeController minHeightSpeedRange;
        [SerializeField] private ExtendedRangeController maxHeightSpeedRange;
        [SerializeField] private ExtendedRangeController extraHeightRange;

        [Header("Dependencies")]
        [SerializeField] private ObjectContainer container;
        [SerializeField] private StackController stackController;
        [SerializeField] private ItemScaler itemScaler;

        /// <summary>
        /// Index of the last container lookup; Clear sets it to -1.
        /// </summary>
        private int current;

        /// <summary>
        /// Shared by both interpolations in CalculateSpeed; each Init call replaces its two points.
        /// </summary>
        private readonly IFunction speedToHeight = new LinearFunction();

        public void Clear()
        {
            current = -1;
        }
        
        public void MoveAllIndices(int fromIndex, int toIndex)
        {
            minHeightSpeedRange.MoveIndices(fromIndex, toIndex);
            maxHeightSpeedRange.MoveIndices(fromIndex, toIndex);
            extraHeightRange.MoveIndices(fromIndex, toIndex);
        }
        
        public void ModifySpeed(float multiplier, FloatRange allowedSpeed, int fromIndex)
        {
            minHeightSpeedRange.ModifyValues(multiplier, allowedSpeed, fromIndex);
            maxHeightSpeedRange.ModifyValues(multiplier, allowedSpeed, fromIndex);
        }

        /// <summary>
        /// If the created item has no Obstacle component it is still activated and null is
        /// returned.
        /// </summary>
        public Obstacle Spawn(float leftBound, float rightBound, float height, int index, bool forceStandard)
        {
            if (useStackIndex)
            {
                current = stackController.CurrentIndex;
            }
            else
            {
                current = index;
            }
            
            var item = container.Create(current);

            item.SetActive(true);
            
            var obstacle = item.GetComponent<Obstacle>();

            if (obstacle != null)
            {
                obstacle.ResetWithChildren();
                
                if (itemScaler != null)
                {
                    itemScaler.Scale(obstacle);
                }
                
                var extraHeight = GetExtraHeight(index);
                obstacle.Speed = CalculateSpeed(index, extraHeight);
                    
                // Offset from the placement height to the obstacle's centre: half the height for a
                // box collider, the y radius for a circle collider, 0 otherwise. Example: box of
                // height 2, height 10, extra height 0.5 gives 10 + 1 + 0.5 = 11.5.
                float collisionHeight = 0;
                
                if (obstacle.GetComponent<BoxCollider2D>() != null)
                {
                    collisionHeight = obstacle.GetHeight() * 0.5f;
                }
                else if (obstacle.GetComponent<CircleCollider2D>() != null)
                {
                    collisionHeight = obstacle.GetYRadius();
                }
                
                InitMoveConstraints(obstacle, leftBound, rightBound, height + collisionHeight + extraHeight);
            }
            
            return obstacle;
        }
        
        /// <summary>
        /// Like Spawn, but always uses the index argument for the container and passes 0 for both
        /// bounds.
        /// </summary>
        public Obstacle FastSpawn(float height, int index, bool forceStandard)
        {
            current = index;
            
            var item = container.Create(current);

            item.SetActive(true);
            
            var obstacle = item.GetComponent<Obstacle>();

            if (obstacle != null)
            {
                obstacle.ResetWithChildren();
                
                if (itemScaler != null)
                {
                    itemScaler.Scale(obstacle);
                }
                
                var extraHeight = GetExtraHeight(index);
                obstacle.Speed = CalculateSpeed(index, extraHeight);
                    
                float collisionHeight = 0;
                
                if (obstacle.GetComponent<BoxCollider2D>() != null)
                {
                    collisionHeight = obstacle.GetHeight() * 0.5f;
                }
                else if (obstacle.GetComponent<CircleCollider2D>() != null)
                {
                    collisionHeight = obstacle.GetYRadius();
                }
                
                InitMoveConstraints(obstacle, 0, 0, height + collisionHeight + extraHeight);
            }
            
            return obstacle;
        }

        private float GetExtraHeight(int index)
        {
            return extraHeightRange.GetRandom(index);
        }

        /// <summary>
        /// With a positive extra height, the first function is built from points (extra-height left
        /// bound, min-speed left bound) and (extra-height right bound, max-speed left bound) and
        /// evaluated at extraHeight; the second uses the same x values with the right bounds of
        /// both speed ranges. The speed is a random value between the two results. With zero or
        /// negative extra height it falls back to a random value from minHeightSpeedRange at the
        /// index.
        /// </summary>
        private float CalculateSpeed(int index, float extraHeight)
        {
            if (extraHeight > 0)
            {
                var leftBoundA = extraHeightRange.LeftBound.GetValue(index);
                var rightBoundA = extraHeightRange.RightBound.GetValue(index);
                
                var leftBoundB = minHeightSpeedRange.LeftBound.GetValue(index);
                var rightBoundB = maxHeightSpeedRange.LeftBound.GetValue(index);

                var pointA = new Vector2(leftBoundA, leftBoundB);
                var pointB = new Vector2(rightBoundA, rightBoundB);
                
                speedToHeight.Init(new[] { pointA, pointB });
                
                var speedA = speedToHeight.F(extraHeight);
                
                leftBoundB = minHeightSpeedRange.RightBound.GetValue(index);
                rightBoundB = maxHeightSpeedRange.RightBound.GetValue(index);
                
                pointA = new Vector2(leftBoundA, leftBoundB);
                pointB = new Vector2(rightBoundA, rightBoundB);
                
                speedToHeight.Init(new[] { pointA, pointB });
                
                var speedB = speedToHeight.F(extraHeight);
                
                return Random.Range(speedA, speedB);
            }

            return minHeightSpeedRange.GetRandom(index);
        }

        private void InitMoveConstraints(Obstacle obstacle, float leftBound, float rightBound, float height)
        {
            // Both points share the same height, so only the horizontal direction varies; the
            // random draw picks which point is passed first.
            var leftPoint = new Vector2(leftBound, height);
            var rightPoint = new Vector2(rightBound, height);

            var leftToRight = Random.value < leftToRightRatio;
            if (leftToRight)
            {
                obstacle.InitMoveConstraints(leftPoint, rightPoint);
            }
            else
            {
                obstacle.InitMoveConstraints(rightPoint, leftPoint);
            }
        }
    }
}
