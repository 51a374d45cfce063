/*
 * COM interop entry for listing interfaces: GetInterfaces returns a SAFEARRAY of IUnknown
 * pointers, marshalled into a System.Array whose elements are IMbnInterface objects.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace MbnApi
{
    [ComImport]
    [TypeIdentifier]
    [Guid("DCBBBAB6-201B-4BBB-AAEE-338E368AF6FA")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMbnInterfaceManager
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_UNKNOWN, SafeArrayUserDefinedSubType = typeof(IMbnInterface))]
        System.Array GetInterfaces();
    }
}
