/*
 * COM callback interface for network registration: three change notifications for register mode,
 * register state and packet service state, and one completion for a set-register-mode request.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
namespace MbnApi
{
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("DCBBBAB6-200A-4BBB-AAEE-338E368AF6FA")]
    [TypeIdentifier]
    public interface IMbnRegistrationEvents
    {
        // Methods
        [MethodImpl(MethodImplOptions.InternalCall)]
        void OnRegisterModeAvailable([In] [MarshalAs(UnmanagedType.Interface)] IMbnRegistration newInterface);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void OnRegisterStateChange([In] [MarshalAs(UnmanagedType.Interface)] IMbnRegistration newInterface);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void OnPacketServiceStateChange([In] [MarshalAs(UnmanagedType.Interface)] IMbnRegistration newInterface);

        /// <summary>
        /// requestID identifies the set request this answers; status is an HRESULT, non-negative on
        /// success.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void OnSetRegisterModeComplete([In] [MarshalAs(UnmanagedType.Interface)] IMbnRegistration newInterface, [In] uint requestID, [In] [MarshalAs(UnmanagedType.Error)] int status);
    }
}
