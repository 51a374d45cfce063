/*
 * COM interop declaration for one device service. Each method starts an operation and hands back
 * only a request ID, and the outcome is delivered through the matching Complete callback on
 * IMbnDeviceServicesEvents carrying that same ID.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
namespace MbnApi
{
    [ComImport]
    [TypeIdentifier]
    [Guid("B3BB9A71-DC70-4BE9-A4DA-7886AE8B191B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMbnDeviceService
    {
        // Metodos
        [MethodImpl(MethodImplOptions.InternalCall)]
        void QuerySupportedCommands(out uint requestID);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void OpenCommandSession(out uint requestID);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void CloseCommandSession(out uint requestID);

        /// <summary>
        /// The reply arrives in OnSetCommandComplete with the same request ID, plus a response ID
        /// and any returned data.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void SetCommand([In] uint commandID, [In] Array deviceServiceData, out uint requestID);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void QueryCommand([In] uint commandID, [In] Array deviceServiceData, out uint requestID);

        /// <summary>
        /// Its outcome arrives in OnOpenDataSessionComplete, keyed by the returned request ID.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void OpenDataSession(out uint requestID);

        // Propiedades
        [DispId(8226)]
        int IsCommandSessionOpen
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }

        [DispId(8227)]
        int IsDataSessionOpen
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
    }
}
