/*
 * Calculator contract that adds two integers and exposes a settable HostApp reference.
 */
namespace CSScriptNativeApi
{
    public interface ICalc
    {
        HostApp Host { get; set; }
        int   Sum(int a, int b);
    }
}
