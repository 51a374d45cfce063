/*
 * COM interop declaration for looking up a device service by its ID string, passed as a BSTR; the
 * returned IMbnDeviceService is the object whose requests report through IMbnDeviceServicesEvents.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace MbnApi
{
    [ComImport]
    [Guid("FC5AC347-1592-4068-80BB-6A57580150D8")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [TypeIdentifier]
    public interface IMbnDeviceServicesContext
    {
        // Methods
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IMbnDeviceService GetDeviceService([In] [MarshalAs(UnmanagedType.BStr)] string DeviceServiceID);
    }
}
