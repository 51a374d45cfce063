/*
 * Implements the MbnApi callback interfaces as thin adapters. Each callback wraps its arguments in
 * a MobileBroadbandEventArgs tagged with the sink class name and an event name, then hands it to
 * MobileBroadbandChannels.Publish. The callback therefore returns at once, and subscribers run
 * later on the dispatcher thread. Waiting code matches events by class name, event name and
 * argument count, and reads values by position, so the order of each object array is a contract
 * with those readers. Argument order is not uniform: some callbacks put the request id before the
 * status, others after it.
 */
using MbnApi;
using System;
using System.Collections.Concurrent;

namespace Selvilio.MobileBroadband
{
    /// <summary>
    /// Connection context events; the set completion publishes {context, request id, status}, with
    /// the request id first.
    /// </summary>
    class MbnConnectionContextEvent : IMbnConnectionContextEvents
    {
        public void OnProvisionedContextListChange(IMbnConnectionContext newInterface)
        {
            MobileBroadbandChannels.Publish(new MobileBroadbandEventArgs(nameof(MbnConnectionContextEvent), "ProvisionedContextListChange", new object[] { newInterface }));
        }

        public void OnSetProvisionedContextComplete(IMbnConnectionContext newInterface, uint requestID, int status)
        {
            MobileBroadbandChannels.Publish(new MobileBroadbandEventArgs(nameof(MbnConnectionContextEvent), "SetProvisionedContext", new object[] { newInterface, requestID, status }));
        }
    }

    /// <summary>
    /// Advised by MobileBroadbandDeviceService.Init; its completions are what the device service
    /// and command session methods wait for, and here the status comes before the request id.
    /// </summary>
    class MbnDeviceServicesEvent : IMbnDeviceServicesEvents
    {
        /// <summary>
        /// Four elements {service, command id array, status, request id}; QuerySupportedCommands
        /// checks for length 4 and reads indexes 1 and 2.
        /// </summary>
        public void OnQuerySupportedCommandsComplete(IMbnDeviceService deviceService, Array commandIDList, int status, uint requestID)
        {
            MobileBroadbandChannels.Publish(new MobileBroadbandEventArgs(nameof(MbnDeviceServicesEvent), "QuerySupportedCommands", new object[] { deviceService, commandIDList, status, requestID }));
        }
        /// <summary>
        /// Three elements with the status at index 1, which OpenCommandSession compares with 0.
        /// </summary>
        public void OnOpenCommandSessionComplete(IMbnDeviceService deviceService, int status, uint requestID)
        {
            MobileBroadbandChannels.Publish(new MobileBroadbandEventArgs(nameof(MbnDeviceServicesEvent), "OpenCommandSession", new object[] { deviceService, status, requestID }));
        }
        /// <summary>
        /// Published as CloseCommandSession with three elements {service, status, request id}.
        /// </summary>
        public void OnCloseCommandSessionComplete(IMbnDeviceService deviceService, int status, uint requestID)
        {
            MobileBroadbandChannels.Publish(new MobileBroadbandEventArgs(nameof(MbnDeviceServicesEvent), "CloseCommandSession", new object[] { deviceService, status, requestID }));
        }
        /// <summary>
        /// Five elements: SendSetCommandAsync matches Args[4] against its request id and reads the
        /// data at index 2 and the status at index 3. The response id at index 1 is passed through
        /// but never read.
        /// </summary>
        public void OnSetCommandComplete(IMbnDeviceService deviceService, uint responseID, Array deviceServiceData, int status, uint requestID)
        {
            MobileBroadbandChannels.Publish(new MobileBroadbandEventArgs(nameof(MbnDeviceServicesEvent), "SetCommand", new object[] { deviceService, responseID, deviceServiceData, status, requestID }));
        }
        /// <summary>
        /// Same layout as SetCommand under the name QueryCommand, consumed by
        /// SendQueryCommandAsync.
        /// </summary>
        public void OnQueryCommandComplete(IMbnDeviceService deviceService, uint responseID, Array deviceServiceData, int status, uint requestID)
        {
            MobileBroadbandChannels.Publish(new MobileBroadbandEventArgs(nameof(MbnDeviceServicesEvent), "QueryCommand", new object[] { deviceService, responseID, deviceServiceData, status, requestID }));
        }
        /// <summary>
        /// Unsolicited notification: it carries the event id and data but no request id or status.
        /// </summary>
        public void OnEventNotification(IMbnDeviceService deviceService, uint eventID, Array deviceServiceData)
        {
            MobileBroadbandChannels.Publish(new MobileBroadbandEventArgs(nameof(MbnDeviceServicesEvent), "EventNotification", new object[] { deviceService, eventID, deviceServiceData }));
        }
        /// <summary>
        /// Status at index 1, read by OpenDataSession.
        /// </summary>
        public void OnOpenDataSessionComplete(IMbnDeviceService deviceService, int status, uint requestID)
        {
            MobileBroadbandChannels.Publish(new MobileBroadbandEventArgs(nameof(MbnDeviceServicesEvent), "OpenDataSession", new object[] { deviceService, status, requestID }));
        }
        public void OnCloseDataSessionComplete(IMbnDeviceService deviceService, int status, uint requestID)
        {
            MobileBroadbandChannels.Publish(new MobileBroadbandEventArgs(nameof(MbnDeviceServicesEvent), "CloseDataSession", new object[] { deviceService, status, requestID }));
        }
        public void OnWriteDataComplete(IMbnDeviceService deviceService, int status, uint requestID)
        {
            MobileBroadbandChannels.Publish(new MobileBroadbandEventArgs(nameof(MbnDeviceServicesEvent), "WriteData", new object[] { deviceService, status, requestID }));
        }
        /// <summary>
        /// Incoming data carries only the service and the data array, with no status.
        /// </summary>
        public void OnReadData(IMbnDeviceService deviceService, Array deviceServiceData)
        {
            MobileBroadbandChannels.Publish(new MobileBroadbandEventArgs(nameof(MbnDeviceServicesEvent), "ReadData", new object[] { deviceService, deviceServiceData }));
        }
        /// <summary>
        /// The first element is the interface id string rather than a device service object.
        /// </summary>
        public void OnInterfaceStateChange(string InterfaceID, MBN_DEVICE_SERVICES_INTERFACE_STATE stateChange)
        {
            MobileBroadbandChannels.Publish(new MobileBroadbandEventArgs(nameof(MbnDeviceServicesEvent), "InterfaceStateChange", new object[] { InterfaceID, stateChange }));
        }
    }

    /// <summary>
    /// Interface events; change notifications carry just the interface, while completions add the
    /// request id and then the status.
    /// </summary>
    class MbnInterfaceEvent : IMbnInterfaceEvents
    {
        public void OnInterfaceCapabilityAvailable(IMbnInterface newInterface)
        {
            MobileBroadbandChannels.Publish(new MobileBroadbandEventArgs(nameof(MbnInterfaceEvent), "InterfaceCapabilityAvailable", new object[] { newInterface }));
        }

        public void OnSubscriberInformationChange(IMbnInterface newInterface)
        {
            MobileBroadbandChannels.Publish(new MobileBroadbandEventArgs(nameof(MbnInterfaceEvent), "SubscriberInformationChange", new object[] { newInterface }));
        }

        public void OnReadyStateChange(IMbnInterface newInterface)
        {
            MobileBroadbandChannels.Publish(new MobileBroadbandEventArgs(nameof(MbnInterfaceEvent), "ReadyStateChange", new object[] { newInterface }));
        }

        public void OnEmergencyModeChange(IMbnInterface newInterface)
        {
            MobileBroadbandChannels.Publish(new MobileBroadbandEventArgs(nameof(MbnInterfaceEvent), "EmergencyModeChange", new object[] { newInterface }));
        }

        public void OnHomeProviderAvailable(IMbnInterface newInterface)
        {
            MobileBroadbandChannels.Publish(new MobileBroadbandEventArgs(nameof(MbnInterfaceEvent), "HomeProviderAvailable", new object[] { newInterface }));
        }

        public void OnPreferredProvidersChange(IMbnInterface newInterface)
        {
            MobileBroadbandChannels.Publish(new MobileBroadbandEventArgs(nameof(MbnInterfaceEvent), "PreferredProvidersChange", new object[] { newInterface }));
        }

        public void OnSetPreferredProvidersComplete(IMbnInterface newInterface, uint requestID, int status)
        {
            MobileBroadbandChannels.Publish(new MobileBroadbandEventArgs(nameof(MbnInterfaceEvent), "SetPreferredProviders", new object[] { newInterface, requestID, status }));
        }

        /// <summary>
        /// Published as ScanNetwork, a name MbnMultiCarrierEvent also uses, so readers must check
        /// TypeName as well to tell the two apart.
        /// </summary>
        public void OnScanNetworkComplete(IMbnInterface newInterface, uint requestID, int status)
        {
            MobileBroadbandChannels.Publish(new MobileBroadbandEventArgs(nameof(MbnInterfaceEvent), "ScanNetwork", new object[] { newInterface, requestID, status }));
        }
    }

    /// <summary>
    /// Arrival publishes an event; removal publishes nothing, so no subscriber is told when an
    /// interface goes away.
    /// </summary>
    class MbnInterfaceManagerEvent : IMbnInterfaceManagerEvents
    {
        public void OnInterfaceArrival(IMbnInterface newInterface)
        {
            MobileBroadbandChannels.Publish(new MobileBroadbandEventArgs(nameof(MbnInterfaceManagerEvent), "InterfaceArrival", new object[] { newInterface }));
        }

        public void OnInterfaceRemoval(IMbnInterface oldInterface)
        {

        }
    }

    /// <summary>
    /// Multi-carrier events. Some names drop the Change suffix: OnCurrentCellularClassChange is
    /// published as CurrentCellularClass, while InterfaceCapabilityChange keeps it.
    /// </summary>
    class MbnMultiCarrierEvent : IMbnMultiCarrierEvents
    {
       

        public void OnSetHomeProviderComplete(IMbnMultiCarrier mbnInterface, uint requestID, int status)
        {
            MobileBroadbandChannels.Publish(new MobileBroadbandEventArgs(nameof(MbnMultiCarrierEvent), "SetHomeProvider", new object[] { mbnInterface, requestID, status }));
        }

        public void OnCurrentCellularClassChange(IMbnMultiCarrier mbnInterface)
        {
            MobileBroadbandChannels.Publish(new MobileBroadbandEventArgs(nameof(MbnMultiCarrierEvent), "CurrentCellularClass", new object[] { mbnInterface }));
        }

        public void OnPreferredProvidersChange(IMbnMultiCarrier mbnInterface)
        {
            MobileBroadbandChannels.Publish(new MobileBroadbandEventArgs(nameof(MbnMultiCarrierEvent), "PreferredProviders", new object[] { mbnInterface }));
        }

        public void OnScanNetworkComplete(IMbnMultiCarrier mbnInterface, uint requestID, int status)
        {
            MobileBroadbandChannels.Publish(new MobileBroadbandEventArgs(nameof(MbnMultiCarrierEvent), "ScanNetwork", new object[] { mbnInterface, requestID, status }));
        }

        public void OnInterfaceCapabilityChange(IMbnMultiCarrier mbnInterface)
        {
            MobileBroadbandChannels.Publish(new MobileBroadbandEventArgs(nameof(MbnMultiCarrierEvent), "InterfaceCapabilityChange", new object[] { mbnInterface }));
        }
    }

    /// <summary>
    /// PIN completions flatten MBN_PIN_INFO into state, type and attempts remaining, so each event
    /// has six elements: {pin, state, type, attempts, request id, status}.
    /// </summary>
    class MbnPinEvent : IMbnPinEvents
    {
        /// <summary>
        /// The struct fields are read while the callback runs and boxed into the array, so
        /// subscribers get copies of those values, not the ref parameter.
        /// </summary>
        public void OnEnableComplete(IMbnPin pin, ref MBN_PIN_INFO pinInfo, uint requestID, int status)
        {
            MobileBroadbandChannels.Publish(new MobileBroadbandEventArgs(nameof(MbnPinEvent), "Enable", new object[] { pin, pinInfo.pinState, pinInfo.pinType, pinInfo.attemptsRemaining, requestID, status }));
        }
        public void OnDisableComplete(IMbnPin pin, ref MBN_PIN_INFO pinInfo, uint requestID, int status)
        {
            MobileBroadbandChannels.Publish(new MobileBroadbandEventArgs(nameof(MbnPinEvent), "Disable", new object[] { pin, pinInfo.pinState, pinInfo.pinType, pinInfo.attemptsRemaining, requestID, status }));
        }
        public void OnEnterComplete(IMbnPin pin, ref MBN_PIN_INFO pinInfo, uint requestID, int status)
        {
            MobileBroadbandChannels.Publish(new MobileBroadbandEventArgs(nameof(MbnPinEvent), "Enter", new object[] { pin, pinInfo.pinState, pinInfo.pinType, pinInfo.attemptsRemaining, requestID, status }));
        }
        public void OnChangeComplete(IMbnPin pin, ref MBN_PIN_INFO pinInfo, uint requestID, int status)
        {
            MobileBroadbandChannels.Publish(new MobileBroadbandEventArgs(nameof(MbnPinEvent), "Change", new object[] { pin, pinInfo.pinState, pinInfo.pinType, pinInfo.attemptsRemaining, requestID, status }));
        }
        public void OnUnblockComplete(IMbnPin pin, ref MBN_PIN_INFO pinInfo, uint requestID, int status)
        {
            MobileBroadbandChannels.Publish(new MobileBroadbandEventArgs(nameof(MbnPinEvent), "Unblock", new object[] { pin, pinInfo.pinState, pinInfo.pinType, pinInfo.attemptsRemaining, requestID, status }));
        }
    }

    class MbnPinManagerEvent : IMbnPinManagerEvents
    {
        public void OnPinListAvailable(IMbnPinManager pinManager)
        {
            MobileBroadbandChannels.Publish(new MobileBroadbandEventArgs(nameof(MbnPinManagerEvent), "PinListAvailable", new object[] { pinManager }));
        }

        /// <summary>
        /// Unlike the MbnPinEvent callbacks, the whole MBN_PIN_INFO is boxed as one element, giving
        /// four: {manager, pin info, request id, status}.
        /// </summary>
        public void OnGetPinStateComplete(IMbnPinManager pinManager, MBN_PIN_INFO pinInfo, uint requestID, int status)
        {
            MobileBroadbandChannels.Publish(new MobileBroadbandEventArgs(nameof(MbnPinManagerEvent), "GetPinState", new object[] { pinManager, pinInfo, requestID, status }));
        }
    }

    /// <summary>
    /// Radio state change carries just the radio interface; the software radio state completion
    /// adds the request id and then the status.
    /// </summary>
    class MbnRadioEvent : IMbnRadioEvents
    {
        public void OnRadioStateChange(IMbnRadio newInterface)
        {
            MobileBroadbandChannels.Publish(new MobileBroadbandEventArgs(nameof(MbnRadioEvent), "RadioStateChange", new object[] { newInterface }));
        }

        public void OnSetSoftwareRadioStateComplete(IMbnRadio newInterface, uint requestID, int status)
        {
            MobileBroadbandChannels.Publish(new MobileBroadbandEventArgs(nameof(MbnRadioEvent), "SetSoftwareRadioState", new object[] { newInterface, requestID, status }));
        }
    }

    class MbnRegistrationEvent : IMbnRegistrationEvents
    {
        public void OnRegisterModeAvailable(IMbnRegistration newInterface)
        {
            MobileBroadbandChannels.Publish(new MobileBroadbandEventArgs(nameof(MbnRegistrationEvent), "RegisterModeAvailable", new object[] { newInterface }));
        }

        public void OnRegisterStateChange(IMbnRegistration newInterface)
        {
            MobileBroadbandChannels.Publish(new MobileBroadbandEventArgs(nameof(MbnRegistrationEvent), "RegisterStateChange", new object[] { newInterface }));
        }

        public void OnPacketServiceStateChange(IMbnRegistration newInterface)
        {
            MobileBroadbandChannels.Publish(new MobileBroadbandEventArgs(nameof(MbnRegistrationEvent), "PacketServiceStateChange", new object[] { newInterface }));
        }

        public void OnSetRegisterModeComplete(IMbnRegistration newInterface, uint requestID, int status)
        {
            // Keeps the Complete suffix in its event name, unlike every other completion event
            // published here.
            MobileBroadbandChannels.Publish(new MobileBroadbandEventArgs(nameof(MbnRegistrationEvent), "SetRegisterModeComplete", new object[] { newInterface, requestID, status }));
        }
    }

    /// <summary>
    /// Activation completion with five elements: {activation, vendor data, request id, status,
    /// network error}.
    /// </summary>
    class MbnServiceActivationEvent : IMbnServiceActivationEvents
    {
        public void OnActivationComplete(IMbnServiceActivation serviceActivation, Array vendorSpecificData, uint requestID, int status, uint networkError)
        {
            MobileBroadbandChannels.Publish(new MobileBroadbandEventArgs(nameof(MbnServiceActivationEvent), "Activation", new object[] { serviceActivation, vendorSpecificData, requestID, status, networkError }));
        }
    }

    /// <summary>
    /// Signal state change carries just the signal interface, with no request id or status.
    /// </summary>
    class MbnSignalEvent : IMbnSignalEvents
    {
        public void OnSignalStateChange(IMbnSignal newInterface)
        {
            MobileBroadbandChannels.Publish(new MobileBroadbandEventArgs(nameof(MbnSignalEvent), "SignalStateChange", new object[] { newInterface }));
        }
    }
}
