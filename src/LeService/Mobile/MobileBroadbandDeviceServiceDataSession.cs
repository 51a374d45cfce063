/*
 * Holds the device service passed in by OpenDataSession; the class stores that reference and has
 * no other members.
 */
namespace Selvilio.MobileBroadband
{
    public class MobileBroadbandDeviceServiceDataSession : IMobileBroadbandDeviceServiceDataSession
    {
        private MbnApi.IMbnDeviceService _mbnDeviceService;

        internal MobileBroadbandDeviceServiceDataSession(MbnApi.IMbnDeviceService mbnDeviceService)
        {
            _mbnDeviceService = mbnDeviceService;
        }
    }
}
