/*
 * Contract for a calculator that adds two integers through one Sum method.
 */
namespace CSScriptEvaluatorApi
{
    public interface ICalc
    {
        int Sum(int a, int b);
    }
}
