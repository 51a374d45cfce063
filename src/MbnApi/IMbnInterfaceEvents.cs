/*
 * COM callback interface a sink implements to hear about changes on a mobile broadband interface.
 * Every callback receives the IMbnInterface it concerns. The two Complete callbacks also carry a
 * request ID and an HRESULT status, while the rest are change notifications with no request
 * attached.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
namespace MbnApi
{
    [ComImport]
    [TypeIdentifier]
    [Guid("DCBBBAB6-2002-4BBB-AAEE-338E368AF6FA")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMbnInterfaceEvents
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        void OnInterfaceCapabilityAvailable([In] [MarshalAs(UnmanagedType.Interface)] IMbnInterface newInterface);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void OnSubscriberInformationChange([In] [MarshalAs(UnmanagedType.Interface)] IMbnInterface newInterface);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void OnReadyStateChange([In] [MarshalAs(UnmanagedType.Interface)] IMbnInterface newInterface);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void OnEmergencyModeChange([In] [MarshalAs(UnmanagedType.Interface)] IMbnInterface newInterface);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void OnHomeProviderAvailable([In] [MarshalAs(UnmanagedType.Interface)] IMbnInterface newInterface);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void OnPreferredProvidersChange([In] [MarshalAs(UnmanagedType.Interface)] IMbnInterface newInterface);

        /// <summary>
        /// Here requestID precedes status, the reverse of the device-services callbacks; a sink
        /// implementation must keep this parameter order to match the COM interface.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void OnSetPreferredProvidersComplete([In] [MarshalAs(UnmanagedType.Interface)] IMbnInterface newInterface, [In] uint requestID, [In] [MarshalAs(UnmanagedType.Error)] int status);

        /// <summary>
        /// Reports the end of a network scan started under the same request ID.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void OnScanNetworkComplete([In] [MarshalAs(UnmanagedType.Interface)] IMbnInterface newInterface, [In] uint requestID, [In] [MarshalAs(UnmanagedType.Error)] int status);
    }
}
