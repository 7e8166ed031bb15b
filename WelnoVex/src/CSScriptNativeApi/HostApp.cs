/*
 * An empty public class that declares no members, fields or behavior.
 */
namespace CSScriptNativeApi
{
    public class HostApp
    {
    }
}
