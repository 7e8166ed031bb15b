/*
 * Calculator contract with integer Sum and Sub, each taking two operands.
 */
namespace CSScriptEvaluatorExtensions
{
    public interface IFullCalc
    {
        int Sum(int a, int b);
        int Sub(int a, int b);
    }
}
