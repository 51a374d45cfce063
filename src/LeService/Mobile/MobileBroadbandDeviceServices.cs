/*
 * Declares the contracts for a mobile broadband device service: a service, known by its Guid,
 * lists the command ids it accepts and opens data or command sessions. A command session sends
 * query or set commands with raw payload bytes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Management;

namespace Selvilio.MobileBroadband
{
    public interface IMobileBroadbandDeviceService
    {
        Guid DeviceServiceId { get; }
        IReadOnlyList<uint> SupportedCommands { get; }
        MobileBroadbandDeviceServiceDataSession OpenDataSession();
        MobileBroadbandDeviceServiceCommandSession OpenCommandSession();
    }

    public interface IMobileBroadbandDeviceServiceCommandSession
    {
        /// <summary>
        /// Query and set share one shape: a numeric command id plus payload bytes, answered
        /// asynchronously by a result holding a status code and response bytes.
        /// </summary>
        Task<MobileBroadbandDeviceServiceCommandResult> SendQueryCommandAsync(uint commandId, byte[] data);
        Task<MobileBroadbandDeviceServiceCommandResult> SendSetCommandAsync(uint commandId, byte[] data);
        void CloseSession();
    }

    public interface IMobileBroadbandDeviceServiceCommandResult
    {
        byte[] ResponseData { get; }
        int StatusCode { get; }
    }

    public interface IMobileBroadbandDeviceServiceDataSession
    {
    }
}
