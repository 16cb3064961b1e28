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
            Assert.Equal(3f, keys.GetValue(15), 3);
            Assert.Equal(4f, keys.GetValue(20));
            Assert.Equal(4f, keys.GetValue(99));
        }
    }
}
