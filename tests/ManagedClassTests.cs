/*
 * Checks the calculator's Add on a plain sum and on overflow.
 */
using Xunit;

namespace MetroLibrary.Tests
{
    /// <summary>
    /// Job 3: add two numbers.
    /// </summary>
    public class ManagedClassTests
    {
        [Fact]
        public void AddsTwoNumbersAndWrapsPastMaxValue()
        {
            ICalculator calculator = new ManagedClass();
            Assert.Equal(5, calculator.Add(2, 3));
            // int.MaxValue plus 1 is expected to wrap, not throw.
            Assert.Equal(int.MinValue, calculator.Add(int.MaxValue, 1));
        }
    }
}
