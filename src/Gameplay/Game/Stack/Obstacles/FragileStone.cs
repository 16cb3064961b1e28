/*
 * Switches an obstacle to its crashed look. Crash resizes and moves the box collider to the
 * serialized crashed size and offset, and shows the last sprite from the sprite collection of a
 * sibling ISpriteCollectionAware component, such as Stone. Awake must have gathered the components
 * before Crash is called.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.BravoVio.StackEyes.Scripts.Gameplay.Game.Common;
using BravoVio.StackEyes.Gameplay.Game;
using BravoVio.StackEyes.Gameplay.Game.Common;
using UnityEngine;

namespace BravoVio.StackEyes.Gameplay.Game.Stack.Obstacles
{
    [RequireComponent(typeof(SpriteRenderer))]
    [RequireComponent(typeof(BoxCollider2D))]
    public class FragileStone : MonoBehaviour
    {
        [SerializeField]
        private Vector2 crashedColliderOffset;
        [SerializeField]
        private Vector2 crashedColliderSize;

        private ISpriteCollectionAware spriteCollectionAware;
        private SpriteRenderer spriteRenderer;
        private BoxCollider2D boxCollider;

        private void Awake()
        {
            spriteCollectionAware = GetComponent<ISpriteCollectionAware>();
            spriteRenderer = GetComponent<SpriteRenderer>();
            boxCollider = GetComponent<BoxCollider2D>();
        }

        private void Start()
        {
            
        }

        public void Crash()
        {
            boxCollider.size = crashedColliderSize;
            boxCollider.offset = crashedColliderOffset;
            // Enumerable.Last throws if the collection has no sprites. Otherwise the final sprite
            // serves as the crashed frame.
            spriteRenderer.sprite = spriteCollectionAware.GetSpriteCollection().Sprites.Last();
        }
    }
}
