/*
 * COM callback interface a sink implements to receive results of IMbnDeviceService requests and
 * unsolicited device data. Completion callbacks pass back the device service, an HRESULT status
 * that is non-negative on success, and the request ID the original call returned, so a sink can
 * pair each result with its request. A sink subscribes by finding the connection point for this
 * interface's GUID and calling Advise on it.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace MbnApi
{
    [ComImport]
    [TypeIdentifier]
    [Guid("0A900C19-6824-4E97-B76E-CF239D0CA642")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMbnDeviceServicesEvents
    {
        /// <summary>
        /// commandIDList holds the command IDs the service supports, answering
        /// QuerySupportedCommands.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void OnQuerySupportedCommandsComplete([In] [MarshalAs(UnmanagedType.Interface)] IMbnDeviceService deviceService, [In] Array commandIDList, [In] [MarshalAs(UnmanagedType.Error)] int status, [In] uint requestID);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void OnOpenCommandSessionComplete([In] [MarshalAs(UnmanagedType.Interface)] IMbnDeviceService deviceService, [In] [MarshalAs(UnmanagedType.Error)] int status, [In] uint requestID);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void OnCloseCommandSessionComplete([In] [MarshalAs(UnmanagedType.Interface)] IMbnDeviceService deviceService, [In] [MarshalAs(UnmanagedType.Error)] int status, [In] uint requestID);

        /// <summary>
        /// Set and query completions also carry a responseID and any data returned by the device.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void OnSetCommandComplete([In] [MarshalAs(UnmanagedType.Interface)] IMbnDeviceService deviceService, [In] uint responseID, [In] Array deviceServiceData, [In] [MarshalAs(UnmanagedType.Error)] int status, [In] uint requestID);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void OnQueryCommandComplete([In] [MarshalAs(UnmanagedType.Interface)] IMbnDeviceService deviceService, [In] uint responseID, [In] Array deviceServiceData, [In] [MarshalAs(UnmanagedType.Error)] int status, [In] uint requestID);

        /// <summary>
        /// Unsolicited: there is no status or request ID because no call started it; eventID
        /// identifies the notification.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void OnEventNotification([In] [MarshalAs(UnmanagedType.Interface)] IMbnDeviceService deviceService, [In] uint eventID, [In] Array deviceServiceData);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void OnOpenDataSessionComplete([In] [MarshalAs(UnmanagedType.Interface)] IMbnDeviceService deviceService, [In] [MarshalAs(UnmanagedType.Error)] int status, [In] uint requestID);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void OnCloseDataSessionComplete([In] [MarshalAs(UnmanagedType.Interface)] IMbnDeviceService deviceService, [In] [MarshalAs(UnmanagedType.Error)] int status, [In] uint requestID);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void OnWriteDataComplete([In] [MarshalAs(UnmanagedType.Interface)] IMbnDeviceService deviceService, [In] [MarshalAs(UnmanagedType.Error)] int status, [In] uint requestID);

        /// <summary>
        /// Incoming data with no status or request ID, so it is not tied to any request.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void OnReadData([In] [MarshalAs(UnmanagedType.Interface)] IMbnDeviceService deviceService, [In] Array deviceServiceData);

        /// <summary>
        /// Reports a device-services interface changing state, identified by its interface ID
        /// string rather than by a service object.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void OnInterfaceStateChange([In] [MarshalAs(UnmanagedType.BStr)] string InterfaceID, [In] MBN_DEVICE_SERVICES_INTERFACE_STATE stateChange);
    }
}
