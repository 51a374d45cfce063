/*
 * COM interop declarations of the standard connection-point interfaces for subscribing sink
 * objects to COM event sources. FindConnectionPoint gets the point for an event interface GUID,
 * and Advise registers a sink and returns a cookie that identifies that subscription.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace MbnApi
{
    [ComImport]
    [TypeIdentifier]
    [Guid("B196B286-BAB4-101A-B69C-00AA00341D07")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IConnectionPoint
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Advise([MarshalAs(UnmanagedType.IUnknown), In] object pUnkSink, [Out] out uint pdwCookie);
    }

    [ComImport]
    [Guid("B196B284-BAB4-101A-B69C-00AA00341D07")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [TypeIdentifier]
    public interface IConnectionPointContainer
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        void FindConnectionPoint([In] ref Guid riid, [Out] [MarshalAs(UnmanagedType.Interface)] out IConnectionPoint ppCP);
    }
}
