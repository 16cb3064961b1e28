/*
 * Tests the value curves made by Wiring's Keys, Value and Range helpers, whose Keys arguments come
 * in index and value pairs. The key curves hold their first and last values outside the keys and
 * interpolate linearly between them. The ramp climbs in even steps after its delay. MoveIndices
 * and ModifyValues edit the keys after they are built.
 */
using BravoVio.StackEyes.Gameplay.Common.Math;
using Xunit;
using static StackEyes.Example.Wiring;

namespace StackEyes.Tests
{
    public class MathRulesTests
    {
        [Fact]
        public void ExtendedValueControllerHoldsBeforeAndAfterItsKeysAndInterpolatesBetween()
        {
            var keys = Keys(10, 2f, 20, 4f);

            Assert.Equal(2f, keys.GetValue(0));
            // Index 15 lies halfway between the keys at 10 and 20, so the value is 2 + 0.5 × (4 −
            // 2) = 3.
            Assert.Equal(3f, keys.GetValue(15), 3);
            Assert.Equal(4f, keys.GetValue(20));
            Assert.Equal(4f, keys.GetValue(99));
        }

        // Mended slip: the ramp gave fromValue - step at index == delay and toValue one index early.
        [Fact]
        public void ValueControllerRampsFromValueAtDelayToToValueAtDelayPlusDuration()
        {
            var ramp = Value(0f, 10f, 5, 2);
            ramp.Init();

            Assert.Equal(0f, ramp.GetValue(0));
            Assert.Equal(0f, ramp.GetValue(2));
            // With a delay of 2 and 5 steps from 0 to 10, each index past the delay adds 2: index
            // 3 gives 2 and index 6 gives 8.
            Assert.Equal(2f, ramp.GetValue(3), 4);
            Assert.Equal(8f, ramp.GetValue(6), 4);
            Assert.Equal(10f, ramp.GetValue(7));
            Assert.Equal(10f, ramp.GetValue(50));

            // With a zero third argument the ramp never leaves fromValue.
            var flat = Value(3f, 9f, 0);
            flat.Init();
            Assert.Equal(3f, flat.GetValue(5));
        }

        [Fact]
        public void ExtendedValueControllerMoveIndicesShiftsTheKeyAndAllLaterKeysByTheSameDelta()
        {
            var keys = Keys(5, 1f, 10, 2f, 20, 4f);

            // Moving key 0 from 5 to 8 is a shift of 3, so the keys become 8, 13 and 23.
            keys.MoveIndices(0, 8);

            Assert.Equal(1f, keys.GetValue(8));
            Assert.Equal(2f, keys.GetValue(13), 4);
            // Index 18 is halfway between 13 and 23, giving 3.
            Assert.Equal(3f, keys.GetValue(18), 4);
            Assert.Equal(4f, keys.GetValue(23));

            // Only the moved key and those after it shift: 8, 13, 23 become 8, 15, 25.
            keys.MoveIndices(1, 15);
            Assert.Equal(2f, keys.GetValue(15), 4);
            Assert.Equal(3f, keys.GetValue(20), 4);

            // A key index past the end is ignored.
            keys.MoveIndices(3, 0);
            Assert.Equal(4f, keys.GetValue(25));
            Assert.Equal(1f, keys.GetValue(8));
        }

        [Fact]
        public void ExtendedRangeControllerModifyValuesScalesAndClampsBothBoundsFromTheGivenKeyOn()
        {
            var range = Range(Keys(0, 1f, 10, 2f, 20, 4f), Keys(0, 1f, 10, 2f, 20, 4f));

            // From key 1 on, values are doubled and clamped to 0..5: 2 becomes 4, and 4 becomes 8,
            // clamped to 5. Key 0 keeps 1.
            range.ModifyValues(2f, Floats(0f, 5f), 1);

            foreach (var bound in new[] { range.LeftBound, range.RightBound })
            {
                Assert.Equal(1f, bound.GetValue(0));
                Assert.Equal(4f, bound.GetValue(10));
                Assert.Equal(5f, bound.GetValue(20));
            }
        }
    }
}
