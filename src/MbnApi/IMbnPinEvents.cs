/*
 * COM callback interface reporting the outcome of PIN operations: enable, disable, enter, change
 * and unblock. Each callback receives the IMbnPin, an MBN_PIN_INFO, the request ID and an HRESULT
 * status, in that order.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
namespace MbnApi
{
    [ComImport]
    [Guid("DCBBBAB6-2008-4BBB-AAEE-338E368AF6FA")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [TypeIdentifier]
    public interface IMbnPinEvents
    {
        /// <summary>
        /// pinInfo arrives by reference marked In, so it is marshalled into the call only, unlike
        /// OnGetPinStateComplete, which takes the struct by value.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void OnEnableComplete([In] [MarshalAs(UnmanagedType.Interface)] IMbnPin pin, [In] ref MBN_PIN_INFO pinInfo, [In] uint requestID, [In] [MarshalAs(UnmanagedType.Error)] int status);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void OnDisableComplete([In] [MarshalAs(UnmanagedType.Interface)] IMbnPin pin, [In] ref MBN_PIN_INFO pinInfo, [In] uint requestID, [In] [MarshalAs(UnmanagedType.Error)] int status);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void OnEnterComplete([In] [MarshalAs(UnmanagedType.Interface)] IMbnPin pin, [In] ref MBN_PIN_INFO pinInfo, [In] uint requestID, [In] [MarshalAs(UnmanagedType.Error)] int status);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void OnChangeComplete([In] [MarshalAs(UnmanagedType.Interface)] IMbnPin pin, [In] ref MBN_PIN_INFO pinInfo, [In] uint requestID, [In] [MarshalAs(UnmanagedType.Error)] int status);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void OnUnblockComplete([In] [MarshalAs(UnmanagedType.Interface)] IMbnPin pin, [In] ref MBN_PIN_INFO pinInfo, [In] uint requestID, [In] [MarshalAs(UnmanagedType.Error)] int status);
    }
}
