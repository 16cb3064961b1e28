using System;
using UnityEngine;

namespace Assets.BravoVio.StackEyes.Scripts.Gameplay.Game.Common
{
    /// <summary>
    /// The sprites of one stone look, in damage order; the crashed look is the last one.
    /// </summary>
    [Serializable]
    public class SpriteCollection
    {
        public Sprite[] Sprites;
    }

    /// <summary>
    /// A component whose look comes from a sprite collection.
    /// </summary>
    public interface ISpriteCollectionAware
    {
        SpriteCollection GetSpriteCollection();

        void SetSpriteCollection(SpriteCollection collection);
    }
}
