/*
 * Adds two integers; in the default unchecked context, overflow wraps around.
 */
namespace MetroLibrary
{
    public class ManagedClass : ICalculator
    {
        public int Add(int Number1, int Number2)
        {
            return Number1 + Number2;
        }
    }
}
