using System.Collections.Generic;
using BravoVio.StackEyes.Gameplay.Game.Player;
using BravoVio.StackEyes.Gameplay.Game.Stack.Obstacles;
using StackEyes.Example;
using UnityEngine;
using Xunit;
using State = BravoVio.StackEyes.Gameplay.Game.Player.JumpController.StateEnum;

namespace StackEyes.Tests
{
    /// <summary>
    /// The player's rules: when touching a loose stone kills, and how taps and holds move the jump states.
    /// </summary>
    public class PlayerRulesTests
    {
        [Fact]
        public void LooseStoneKillsWhenItsTopIsMoreThanTheSafeMarginAboveThePlayersFeet()
        {
            // The scene's safe margin is -0.25: a stone whose top is up to 0.25 above the feet is stacked.
            var (stacked, hit) = SlideStoneIntoStandingPlayer(-0.2f);
            Assert.True(stacked);
            Assert.False(hit);

            (stacked, hit) = SlideStoneIntoStandingPlayer(-0.3f);
            Assert.False(stacked);
            Assert.True(hit);
        }

        [Fact]
        public void TapJumpsThenTheJumpFallsInStagesAndStandsOnLanding()
        {
            using var driver = new GameDriver();
            var scene = driver.Build();
            var states = Record(scene.Jump);

            StartWithoutStone(scene, GameDriver.Tap);
            Engine.Step(100);

            Assert.Equal(new[] { State.Jumping, State.FreeFalling, State.SimpleFalling, State.Standing }, states);
        }

        [Fact]
        public void QuickSecondTapInTheAirStrongFallsUnderFourTimesGravity()
        {
            using var driver = new GameDriver();
            var scene = driver.Build();
            var states = Record(scene.Jump);
            var body = scene.Player.GetComponent<Rigidbody2D>();
            StartWithoutStone(scene, GameDriver.Tap);
            Engine.Step(10);
            var rising = body.velocity.y;

            GameDriver.Tap();
            Assert.Equal(State.StrongFalling, scene.Jump.State);
            Engine.Step(6);
            // Over these 8 frames plain gravity takes 1.3 off the upward speed, four times gravity over 5.
            Assert.True(body.velocity.y < rising - 3f);

            Engine.Step(60);
            Assert.Equal(new[] { State.Jumping, State.StrongFalling, State.Standing }, states);
        }

        [Fact]
        public void HoldingFromTheJumpFliesSoftlyForAtMostMaxFlyDurationThenFallsSoftly()
        {
            using var driver = new GameDriver();
            var scene = driver.Build();
            var states = Record(scene.Jump);
            var changed = new Dictionary<State, float>();
            scene.Jump.OnStateChanged += state => changed[state] = Time.fixedTime;

            StartWithoutStone(scene, Engine.PointerDown);
            Engine.Step(100);
            Assert.Equal(State.SoftFalling, scene.Jump.State);
            // Flight starts once the hold passes 0.15 s and ends after the scene's maxFlyDuration of 1 s.
            Assert.InRange(changed[State.SoftFlying], 0.15f, 0.2f);
            Assert.InRange(changed[State.SoftFalling] - changed[State.SoftFlying], 1f, 1.05f);

            Engine.PointerUp();
            Engine.Step(200);
            Assert.Equal(new[] { State.Jumping, State.SoftFlying, State.SoftFalling, State.Standing }, states);
        }

        /// <summary>The first press starts the run; its start stone is taken away, so the jump lands on the ground.</summary>
        private static void StartWithoutStone(GameScene scene, System.Action press)
        {
            press();
            scene.Stack.GetCurrentStone().gameObject.SetActive(false);
        }

        private static List<State> Record(JumpController jump)
        {
            var states = new List<State>();
            jump.OnStateChanged += states.Add;
            return states;
        }

        /// <summary>
        /// Slides a loose stone in from the right at the height where its top is `gap` below the feet of the player
        /// standing on the ground, and tells whether the player stacked it or was hit.
        /// </summary>
        private static (bool stacked, bool hit) SlideStoneIntoStandingPlayer(float gap)
        {
            using var driver = new GameDriver();
            var scene = driver.Build();
            Engine.Step(10);
            var stacked = false;
            var hit = false;
            scene.Player.OnStackedUp += _ => stacked = true;
            scene.Player.OnCollided += _ => hit = true;

            var feet = scene.Player.transform.position.y - 0.5f;
            var y = feet - gap - 0.3f;
            var stone = driver.Stone(2f, y);
            stone.InitMoveConstraints(new Vector3(2f, y), new Vector3(-2f, y));
            stone.Speed = 3f;
            stone.StartMoving();
            Engine.Step(30);

            return (stacked, hit);
        }
    }
}
