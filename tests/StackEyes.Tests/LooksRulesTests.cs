/*
 * Each test builds its objects on a GameDriver, activates the scene and advances frames with
 * Engine.Step before checking the result. Sky colours are checked at camera heights worked out
 * from the config's band heights. Trail clears are counted on the TrailRenderer while the stone is
 * moved by hand. Showables are checked for position, scale and the count of OnShown calls.
 */
using BravoVio.StackEyes.Gameplay.Animations;
using BravoVio.StackEyes.Gameplay.Game;
using BravoVio.StackEyes.Gameplay.Renderers;
using UnityEngine;
using Xunit;
using static StackEyes.Example.Wiring;

namespace StackEyes.Tests
{
    /// <summary>
    /// The looks that follow rules: the sky colour by camera height, when a stone's trail is cleared and how a
    /// scale showable comes into view.
    /// </summary>
    public class LooksRulesTests
    {
        [Fact]
        public void SkyColourBlendsAcrossStackedSkyBandsThenCyclesThroughTheSpaceBands()
        {
            using var driver = new GameDriver();
            var camera = new GameObject("Camera").Add<Camera>();
            camera.gameObject.Add<SkyColorController>("theCamera", camera);
            Engine.ActivateScene();
            var config = GameDriver.Config;
            Color Sky(int i) => config.SkyColors[i].SkyColor;
            Color Space(int i) => config.SpaceColors[i].SkyColor;
            float SkyHeight(int i) => config.SkyColors[i].Height;
            float SpaceHeight(int i) => config.SpaceColors[i].Height;
            // The shipped config has three sky bands and two space bands.
            var spaceFoot = SkyHeight(0) + SkyHeight(1) + SkyHeight(2);
            // One pass through both space bands; adding it to a height lands at the same place in
            // the next pass.
            var cycle = SpaceHeight(0) + SpaceHeight(1);

            void At(float y, Color expected)
            {
                camera.transform.position = new Vector3(0, y, -10);
                Engine.Step();
                var actual = camera.backgroundColor;
                // Only the RGB channels are compared, as a summed absolute difference, so alpha
                // plays no part.
                Assert.True(Mathf.Abs(actual.r - expected.r) + Mathf.Abs(actual.g - expected.g) + Mathf.Abs(actual.b - expected.b) < 1e-4f,
                    $"at {y}: expected {expected}, got {actual}");
            }

            At(-5, Sky(0));
            // This height is a quarter of the third band's height above the second band's top, so
            // the expected colour is a quarter of the way from Sky(1) to Sky(2).
            At(spaceFoot - SkyHeight(2) * 0.75f, Color.Lerp(Sky(1), Sky(2), 0.25f));
            // Halfway into the first space band the blend runs from the last sky colour, Sky(2),
            // to Space(0).
            At(spaceFoot + SpaceHeight(0) * 0.5f, Color.Lerp(Sky(2), Space(0), 0.5f));
            // One cycle up, the first space band blends from the last space colour, Space(1),
            // instead of from the sky, here three quarters of the way to Space(0).
            At(spaceFoot + cycle + SpaceHeight(0) * 0.75f, Color.Lerp(Space(1), Space(0), 0.75f));
        }

        // Mended slip: the trail measured from the start position, so a stone that had moved and then rested
        // was never cleared.
        [Fact]
        public void AxisTrailIsKeptWhileMovingAlongTheAxisEitherWayAndClearedWhenRestingOrMovingAcross()
        {
            using var driver = new GameDriver();
            // As on the scene's stones.
            var stone = new GameObject("Stone");
            var trail = stone.Add<TrailRenderer>();
            stone.Add<AxisTrailRenderer>("axis", Vector3.right, "ignoreDirection", true, "minTrailSpeed", 0.02f, "errorTolerance", 0.1f);
            Engine.ActivateScene();
            Engine.Step();

            // Moves the stone by step before each frame and returns how many times the trail was
            // cleared over those frames.
            int ClearsOver(int frames, Vector3 step)
            {
                var before = trail.ClearCount;
                for (var i = 0; i < frames; i++)
                {
                    stone.transform.position += step;
                    Engine.Step();
                }

                return trail.ClearCount - before;
            }

            // Moving 0.05 a frame along the axis, then back the other way, keeps the trail because
            // ignoreDirection is set.
            Assert.Equal(0, ClearsOver(10, new Vector3(0.05f, 0, 0)));
            Assert.Equal(0, ClearsOver(20, new Vector3(-0.05f, 0, 0)));
            // Resting clears the trail once a frame, and so does moving across the axis, along y.
            Assert.Equal(5, ClearsOver(5, Vector3.zero));
            Assert.Equal(0, ClearsOver(5, new Vector3(0.05f, 0, 0)));
            Assert.Equal(5, ClearsOver(5, new Vector3(0, 0.05f, 0)));
        }

        [Fact]
        public void ScaleShowableGrowsSlidingInFromItsShownSizeAndReportsOnceWhetherItMovesOrNot()
        {
            using var driver = new GameDriver();
            // The badge has an x scale of 2, so its slide-in offset shows how size and scale
            // combine; move sets both moveByX and moveByY.
            ScaleShowable Showable(bool move)
            {
                var badge = new GameObject("Badge");
                badge.transform.localScale = new Vector3(2, 1, 1);
                badge.Add<SpriteRenderer>();
                return badge.Add<ScaleShowable>("showDuration", 0.5f, "moveByX", move, "moveByY", move);
            }

            var sliding = Showable(true);
            var growing = Showable(false);
            Engine.ActivateScene();
            var shown = 0;
            sliding.OnShown += () => shown++;
            // The two handlers add different amounts, so a total of 11 shows that each showable
            // reported exactly once.
            growing.OnShown += () => shown += 10;

            sliding.Show();
            growing.Show();
            // Slides from its shown size times its scale: 2 wide at x scale 2, 1 high at y scale 1.
            Assert.Equal(new Vector3(4, 1, 0), sliding.transform.position);
            Engine.Step(40);
            Assert.Equal(Vector3.zero, sliding.transform.position);
            Assert.Equal(new Vector3(2, 1, 1), growing.transform.localScale);
            Assert.Equal(11, shown);
        }
    }
}
