/*
 * COM callback interface for radio state: one notification for any radio state change, and one
 * completion for a software radio-state request carrying its request ID and HRESULT status.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace MbnApi
{
    [ComImport]
    [Guid("DCDDDAB6-201F-4BBB-AAEE-338E368AF6FA")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [TypeIdentifier]
    public interface IMbnRadioEvents
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        void OnRadioStateChange([In] [MarshalAs(UnmanagedType.Interface)] IMbnRadio newInterface);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void OnSetSoftwareRadioStateComplete([In] [MarshalAs(UnmanagedType.Interface)] IMbnRadio newInterface, [In] uint requestID, [In] [MarshalAs(UnmanagedType.Error)] int status);
    }
}
