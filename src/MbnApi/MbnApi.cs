/*
 * Declares managed COM interop views of the Windows Mobile Broadband API. Two callback interfaces
 * report a finished service activation and a changed signal state. Enums and a PIN info struct
 * hold the values these types exchange, and several interfaces are defined only by their IIDs.
 * Each interface is ComImport, IUnknown-based and marked TypeIdentifier, so the runtime can treat
 * it as equivalent to a type with the same identity in another assembly.
 */
namespace MbnApi {
using System;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using Microsoft.Win32;

/// <summary>
/// Event sink for service activation: it receives the activation object, vendor data as an array,
/// the request id, an HRESULT-style status and a network error code.
/// </summary>
[ComImport]
[Guid("DCBBBAB6-2018-4BBB-AAEE-338E368AF6FA")]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
[TypeIdentifier]

public interface IMbnServiceActivationEvents
{
    
    /// <summary>
    /// In a ComImport interface, declaration order fixes each method's vtable slot, so adding or
    /// reordering members here would shift which native method gets called.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    void OnActivationComplete([In] [MarshalAs(UnmanagedType.Interface)] IMbnServiceActivation serviceActivation, [In] Array vendorSpecificData, [In] uint requestID, [In] [MarshalAs(UnmanagedType.Error)] int status, [In] uint networkError);
}

[ComImport]
[Guid("DCBBBAB6-2004-4BBB-AAEE-338E368AF6FA")]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
[TypeIdentifier]

public interface IMbnSignalEvents
{
    
    [MethodImpl(MethodImplOptions.InternalCall)]
    void OnSignalStateChange([In] [MarshalAs(UnmanagedType.Interface)] IMbnSignal newInterface);
}

[Guid("386077A0-275B-45B6-9B32-C343A6749E86")]
[TypeIdentifier("dcbbbab6-0001-4bbb-aaee-338e368af6fa", "MbnApi.MBN_DEVICE_SERVICES_INTERFACE_STATE")]

public enum MBN_DEVICE_SERVICES_INTERFACE_STATE
{
    /// <summary>
    /// The explicit values 0 and 1 must equal the native constants, because values cross the COM
    /// boundary as numbers, not names.
    /// </summary>
    MBN_DEVICE_SERVICES_CAPABLE_INTERFACE_ARRIVAL = 0,
    MBN_DEVICE_SERVICES_CAPABLE_INTERFACE_REMOVAL = 1,
}

/// <summary>
/// Sequential layout with 4-byte packing: two int-backed enums and a uint sit at offsets 0, 4 and
/// 8, for 12 bytes in all, so field order and types must stay as they are.
/// </summary>
[Guid("DCBBBAB6-9006-4BBB-AAEE-338E368AF6FA")]
[TypeIdentifier("dcbbbab6-0001-4bbb-aaee-338e368af6fa", "MbnApi.MBN_PIN_INFO")]

[StructLayout(LayoutKind.Sequential, Pack = 4)]
public struct MBN_PIN_INFO
{
   public MBN_PIN_STATE pinState;
   
   public MBN_PIN_TYPE pinType;
   
   public uint attemptsRemaining;
}

[Guid("D11BD29D-BDCD-11DC-A8A8-001321F1405F")]
[TypeIdentifier("dcbbbab6-0001-4bbb-aaee-338e368af6fa", "MbnApi.MBN_PIN_STATE")]

public enum MBN_PIN_STATE
{
    /// <summary>
    /// NONE means no PIN action is pending, ENTER asks for the PIN and UNBLOCK asks for an unblock
    /// code.
    /// </summary>
    MBN_PIN_STATE_NONE = 0,
    MBN_PIN_STATE_ENTER = 1,
    MBN_PIN_STATE_UNBLOCK = 2,
}

[Guid("DCBBBAB6-6005-4BBB-AAEE-338E368AF6FA")]
[TypeIdentifier("dcbbbab6-0001-4bbb-aaee-338e368af6fa", "MbnApi.MBN_PIN_TYPE")]

public enum MBN_PIN_TYPE
{
    MBN_PIN_TYPE_NONE = 0,
    MBN_PIN_TYPE_CUSTOM = 1,
    MBN_PIN_TYPE_PIN1 = 2,
    MBN_PIN_TYPE_PIN2 = 3,
    MBN_PIN_TYPE_DEVICE_SIM_PIN = 4,
    MBN_PIN_TYPE_DEVICE_FIRST_SIM_PIN = 5,
    MBN_PIN_TYPE_NETWORK_PIN = 6,
    MBN_PIN_TYPE_NETWORK_SUBSET_PIN = 7,
    MBN_PIN_TYPE_SVC_PROVIDER_PIN = 8,
    MBN_PIN_TYPE_CORPORATE_PIN = 9,
    MBN_PIN_TYPE_SUBSIDY_LOCK = 10,
}

/// <summary>
/// Inherits IMbnInterfaceManager under its own Guid, so a COM object typed as this exposes the base
/// interface's members.
/// </summary>
[ComImport]
[Guid("DCBBBAB6-201B-4BBB-AAEE-338E368AF6FA")]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
[TypeIdentifier]

public interface MbnInterfaceManager : IMbnInterfaceManager
{
}

[ComImport]
[Guid("20A26258-6811-4478-AC1D-13324E45E41C")]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
[TypeIdentifier]

public interface MbnDeviceServicesManager : IMbnDeviceServicesManager
{
}

/// <summary>
/// Declares no members, so a reference of this type can only be held, compared or cast, and casting
/// a COM object to it queries for the Guid above.
/// </summary>
[ComImport]
[Guid("DCBBBAB6-200B-4BBB-AAEE-338E368AF6FA")]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
[TypeIdentifier]

public interface IMbnConnectionContext
{
}

[ComImport]
[Guid("DCBBBAB6-2003-4BBB-AAEE-338E368AF6FA")]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
[TypeIdentifier]

public interface IMbnSignal
{
}

[ComImport]
[Guid("DCBBBAB6-2005-4BBB-AAEE-338E368AF6FA")]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
[TypeIdentifier]

public interface IMbnPinManager
{
}

[ComImport]
[Guid("DCBBBAB6-2007-4BBB-AAEE-338E368AF6FA")]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
[TypeIdentifier]

public interface IMbnPin
{
}

[ComImport]
[Guid("DCBBBAB6-2009-4BBB-AAEE-338E368AF6FA")]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
[TypeIdentifier]

public interface IMbnRegistration
{
}

[ComImport]
[Guid("DCBBBAB6-2017-4BBB-AAEE-338E368AF6FA")]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
[TypeIdentifier]

public interface IMbnServiceActivation
{
}

[ComImport]
[Guid("DCBBBAB6-2020-4BBB-AAEE-338E368AF6FA")]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
[TypeIdentifier]

public interface IMbnMultiCarrier
{
}

[ComImport]
[Guid("DCCCCAB6-201F-4BBB-AAEE-338E368AF6FA")]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
[TypeIdentifier]

public interface IMbnRadio
{
}

} // MbnApi
