/*
 * COM callback interface for multi-carrier notifications: each call receives the IMbnMultiCarrier
 * involved, and the two Complete callbacks add a request ID and an HRESULT status.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
namespace MbnApi
{
    [ComImport]
    [Guid("DCDDDAB6-2021-4BBB-AAEE-338E368AF6FA")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [TypeIdentifier]
    public interface IMbnMultiCarrierEvents
    {
        /// <summary>
        /// requestID comes before status, as on the other MBN event interfaces except device
        /// services.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void OnSetHomeProviderComplete([In] [MarshalAs(UnmanagedType.Interface)] IMbnMultiCarrier mbnInterface, [In] uint requestID, [In] [MarshalAs(UnmanagedType.Error)] int status);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void OnCurrentCellularClassChange([In] [MarshalAs(UnmanagedType.Interface)] IMbnMultiCarrier mbnInterface);

        /// <summary>
        /// Shares its name with OnPreferredProvidersChange on IMbnInterfaceEvents, as
        /// OnScanNetworkComplete does, but takes IMbnMultiCarrier, so a class implementing both
        /// interfaces gets distinct overloads.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void OnPreferredProvidersChange([In] [MarshalAs(UnmanagedType.Interface)] IMbnMultiCarrier mbnInterface);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void OnScanNetworkComplete([In] [MarshalAs(UnmanagedType.Interface)] IMbnMultiCarrier mbnInterface, [In] uint requestID, [In] [MarshalAs(UnmanagedType.Error)] int status);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void OnInterfaceCapabilityChange([In] [MarshalAs(UnmanagedType.Interface)] IMbnMultiCarrier mbnInterface);
    }
}
