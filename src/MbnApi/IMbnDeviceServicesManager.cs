/*
 * COM interop entry point that takes a network interface ID as a BSTR and returns the
 * device-services context used to look up device services on that interface.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace MbnApi
{
    [ComImport]
    [TypeIdentifier]
    [Guid("20A26258-6811-4478-AC1D-13324E45E41C")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMbnDeviceServicesManager
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IMbnDeviceServicesContext GetDeviceServicesContext([In] [MarshalAs(UnmanagedType.BStr)] string networkInterfaceID);
    }
}
