/*
 * Declares a calculator contract with a single integer addition operation.
 */
namespace MetroLibrary
{
    public interface ICalculator
    {
        int Add(int Number1, int Number2);
    }
}
