using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Visio
{
    /// <summary>
    /// Values are bit flags defined by the Visio type library and must keep those exact numbers.
    /// </summary>
    [Guid("000D0C2F-0000-0000-C000-000000000046")]
    public enum VisSelectMode
    {
        visSelModeSkipSuper = 256,
        visSelModeOnlySuper = 512,
        visSelModeSkipSub = 1024,
        visSelModeOnlySub = 2048
    }
}
