/*
 * Carries the response bytes and status from one command completion; values are set only through
 * the internal constructor.
 */
namespace Selvilio.MobileBroadband
{
    public class MobileBroadbandDeviceServiceCommandResult : IMobileBroadbandDeviceServiceCommandResult
    {
        public byte[] ResponseData { get; private set; }
        public int StatusCode { get; private set; }

        internal MobileBroadbandDeviceServiceCommandResult(byte[] responseData, int statusCode)
        {
            this.ResponseData = responseData;
            this.StatusCode = statusCode;
        }
    }
}
