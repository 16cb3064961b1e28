/*
 * Freezes a stone and also makes its 2D rigidbody static, so the physics simulation no longer
 * moves it.
 */
using BravoVio.StackEyes.Gameplay.Game.Stack.Obstacles;
using UnityEngine;

namespace BravoVio.StackEyes.Gameplay.Game.Stack
{
    public class StrongStoneFreezer : StoneFreezer
    {
        public override void Freeze(Stone stone)
        {
            stone.Freeze();

            var body = stone.GetComponent<Rigidbody2D>();
            // A static body is not moved by forces or collisions, unlike the weak freezer, which
            // leaves the body type alone.
            body.bodyType = RigidbodyType2D.Static;
        }
    }
}
