/*
 * Declares only the page name and CreateSelection, whereas Visio's real IVPage has many more
 * members.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Visio
{
    [ComImport]
    [DefaultMember("Name")]
    [TypeIdentifier]
    [Guid("000D0709-0000-0000-C000-000000000046")]
    public interface IVPage
    {
        [DispId(0)]
        string Name
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(0)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610743868)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Selection CreateSelection([In] VisSelectionTypes SelType, [Optional][DefaultParameterValue(Microsoft.Office.Interop.Visio.VisSelectMode.visSelModeSkipSuper)][In] VisSelectMode IterationMode, [MarshalAs(UnmanagedType.Struct)][Optional][In] object Data);
    }
}
