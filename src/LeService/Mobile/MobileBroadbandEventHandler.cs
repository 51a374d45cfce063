/*
 * Declares the callback signature for mobile broadband events, which takes one argument object and
 * returns nothing.
 */
using MbnApi;

namespace Selvilio.MobileBroadband
{
    internal delegate void MobileBroadbandEventHandler(MobileBroadbandEventArgs args);
}
