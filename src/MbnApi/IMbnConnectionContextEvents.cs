/*
 * COM callback interface a sink implements to receive connection-context notifications: a change
 * in the provisioned context list, and completion of a set-provisioned-context request.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace MbnApi
{
    [ComImport]
    [TypeIdentifier]
    [Guid("DCBBBAB6-200C-4BBB-AAEE-338E368AF6FA")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMbnConnectionContextEvents
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        void OnProvisionedContextListChange([MarshalAs(UnmanagedType.Interface), In] IMbnConnectionContext newInterface);

        /// <summary>
        /// status is marshalled as an HRESULT, so a non-negative value means success.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void OnSetProvisionedContextComplete([MarshalAs(UnmanagedType.Interface), In] IMbnConnectionContext newInterface, [In] uint requestID, [MarshalAs(UnmanagedType.Error), In] int status);
    }
}
