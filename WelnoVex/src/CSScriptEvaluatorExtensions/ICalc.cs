/*
 * The same two-integer Sum contract, declared again in the extensions namespace.
 */
namespace CSScriptEvaluatorExtensions
{
    public interface ICalc
    {
        int Sum(int a, int b);
    }
}
