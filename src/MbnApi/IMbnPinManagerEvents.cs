/*
 * COM callback interface for PIN-manager results: one call signals that the PIN list is available,
 * and the other completes a PIN-state query with an MBN_PIN_INFO, request ID and HRESULT status.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
namespace MbnApi
{
    [ComImport]
    [Guid("DCBBBAB6-2006-4BBB-AAEE-338E368AF6FA")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [TypeIdentifier]
    public interface IMbnPinManagerEvents
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        void OnPinListAvailable([In] [MarshalAs(UnmanagedType.Interface)] IMbnPinManager pinManager);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void OnGetPinStateComplete([In] [MarshalAs(UnmanagedType.Interface)] IMbnPinManager pinManager, [In] MBN_PIN_INFO pinInfo, [In] uint requestID, [In] [MarshalAs(UnmanagedType.Error)] int status);
    }
}
