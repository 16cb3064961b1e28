/*
 * A stackable obstacle whose sprite reflects its damage and whether it was stacked perfectly or as
 * an extra. Other code marks it with StackUpPerfectly or MakeExtraJumpable, then calls StackUp.
 * StackUp stops a plain stone; a perfect or extra stone only changes its look and starts shining.
 * OnStackedUp then fires, which for example drops a CurrencyController riding on the stone. Unlike
 * the base Obstacle, a stop from Movable does not free the stone.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.BravoVio.StackEyes.Scripts.Gameplay.Game.Common;
using BravoVio.StackEyes.Gameplay.Game;
using BravoVio.StackEyes.Gameplay.Game.Common;
using BravoVio.StackEyes.Gameplay.Game.Level;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

namespace BravoVio.StackEyes.Gameplay.Game.Stack.Obstacles
{
    [RequireComponent(typeof(Rigidbody2D))]
    [RequireComponent(typeof(StoneShine))]
    public class Stone : Obstacle, ISpriteCollectionAware
    {
        public UnityAction OnStackedUp;

        [Header("Settings")]
        [SerializeField]
        private int maxDamageLevel;
        [SerializeField]
        private int maxPerfectDamageLevel;
        [SerializeField]
        private int maxExtraDamageLevel;
        
        private Rigidbody2D rigidBody;
        private SpriteRenderer spriteRenderer;
        private SpriteCollection spriteCollection;
        private StoneShine stoneShine;

        /// <summary>
        /// Set once by StackUp. Later calls then skip the look change and the event.
        /// </summary>
        private bool stackedUp;
        private bool shouldStackUpPerfectly;
        private int damageLevel;
        private bool perfect;
        private bool extra;
        
        private readonly Color32 defaultStoneColor = Color.white;

        public bool StackedUp => stackedUp;

        public bool ShouldStackUpPerfectly => shouldStackUpPerfectly;

        public bool Extra => extra;
        
        /// <summary>
        /// The setter refreshes the sprite only when the level changes.
        /// </summary>
        private int DamageLevel
        {
            get => damageLevel;
            set
            {
                if (damageLevel != value)
                {
                    damageLevel = value;
                    UpdateLook();
                }
            }
        }

        public SpriteCollection GetSpriteCollection() => spriteCollection;

        public void SetSpriteCollection(SpriteCollection collection)
        {
            spriteCollection = collection;
            // The sprite is refreshed at once, using the current damage, perfect and extra flags.
            UpdateLook();
        }

        protected override void Init()
        {
            base.Init();
            
            rigidBody = GetComponent<Rigidbody2D>();
            spriteRenderer = GetComponent<SpriteRenderer>();
            stoneShine = GetComponent<StoneShine>();
        }

        public override void Reset()
        {
            stackedUp = false;
            shouldStackUpPerfectly = false;
            // Written to the field directly, bypassing the setter, so the sprite is not refreshed
            // until the next UpdateLook.
            damageLevel = 0;
            perfect = false;
            extra = false;
            base.Reset();
        }

        public void StackUpPerfectly()
        {
            shouldStackUpPerfectly = true;
        }

        public void StackUp()
        {
            // The layer is set on every call, even when the stone is already stacked.
            gameObject.layer = 13;
            if (!stackedUp)
            {
                stackedUp = true;
                if (extra)
                {
                    UpdateLook();
                    Shine();
                }
                else if (shouldStackUpPerfectly)
                {
                    perfect = true;
                    UpdateLook();
                    Shine();
                    // A perfect stone goes back to white, replacing the easy or hard tint from
                    // PerfectStackUpController.
                    SetColor(defaultStoneColor);
                }
                else
                {
                    StopMoving();
                }

                OnStackedUp?.Invoke();
            }
        }

        public void StopMoving()
        {
            gameObject.layer = 13;
            Movable.StopMovingImmediately();
            // Clears only the FreezePositionX bit and keeps every other constraint.
            rigidBody.constraints &= ~RigidbodyConstraints2D.FreezePositionX;
        }

        public void Freeze()
        {
            rigidBody.bodyType = RigidbodyType2D.Static;
        }
        
        public bool CanDamage()
        {
            return StackedUp;
        }

        public void Damage()
        {
            DamageLevel++;
        }

        public void SetColor(Color color)
        {
            spriteRenderer.color = color;
        }
        
        /// <summary>
        /// Skips the base freeing, so a stopped stone stays in the stack and only reports
        /// deactivation.
        /// </summary>
        protected override void ProcessStoppedInternal()
        {
            OnDeactivated?.Invoke(this);
        }

        public void MakeExtraJumpable()
        {
            extra = true;
        }

        private void UpdateLook()
        {
            spriteRenderer.sprite = GetSprite();
        }

        private Sprite GetSprite()
        {
            return spriteCollection.Sprites[GetSpriteIndex()];
        }

        /// <summary>
        /// Sprites are laid out as maxDamageLevel plain ones, then maxPerfectDamageLevel perfect
        /// ones, then extra ones. Each index is capped at the last sprite of its group. With 3, 2
        /// and 2: extra at damage 5 gives 3+2+min(1,5)=6, perfect at damage 0 gives 3, and plain at
        /// damage 5 gives min(2,5)=2. Extra wins over perfect, and a group with a zero maximum
        /// falls through to the next check.
        /// </summary>
        private int GetSpriteIndex()
        {
            if (extra && maxExtraDamageLevel > 0)
            {
                return maxPerfectDamageLevel + maxDamageLevel + Mathf.Min(maxExtraDamageLevel - 1, damageLevel);
            }

            if (perfect && maxPerfectDamageLevel > 0)
            {
                return maxDamageLevel + Mathf.Min(maxPerfectDamageLevel - 1, damageLevel);
            }

            return Mathf.Min(maxDamageLevel - 1, damageLevel);
        }

        private void Shine()
        {
            stoneShine.enabled = true;
        }
    }
}
