/*
 * COM callback interface a sink implements to learn when a mobile broadband interface appears or
 * is removed; each call passes the affected IMbnInterface, whose InterfaceID identifies it.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace MbnApi
{
    [ComImport]
    [TypeIdentifier]
    [Guid("DCBBBAB6-201C-4BBB-AAEE-338E368AF6FA")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMbnInterfaceManagerEvents
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        void OnInterfaceArrival([In] [MarshalAs(UnmanagedType.Interface)] IMbnInterface newInterface);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void OnInterfaceRemoval([In] [MarshalAs(UnmanagedType.Interface)] IMbnInterface oldInterface);
    }
}
