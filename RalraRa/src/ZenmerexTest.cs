using System.Runtime.InteropServices;

namespace RalraRa
{
    /// <summary>
    /// The COM interface of the add-in object.
    /// </summary>
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface ZenmerexTest
    {
        void About();
    }
}
