/*
 * Keeps one shared callback delegate and answers whether a handler with a given method name
 * already sits in an invocation list, so callers can skip duplicate subscriptions; neither method
 * adds anything itself.
 */
using System;
using System.Reflection;

namespace Selvilio.MobileBroadband
{
    internal static class MobileBroadbandEvent
    {
       
        internal static MobileBroadbandEventHandler CallbackEvent { get; set; }

        internal static bool TryAdd(string methodName)
        {
            // A null delegate has no subscribers, so any name counts as new and true is returned.
            if (CallbackEvent == null) return true;
            foreach (Delegate x in CallbackEvent.GetInvocationList())
            {
                // Only the bare method name is compared, ordinal and case-sensitive, so same-named
                // handlers from different classes or instances count as duplicates.
                if (x.GetMethodInfo().Name.Equals(methodName))
                {
                    return false;
                }
            }
            return true;
        }
        internal static bool TryAdd(MobileBroadbandEventHandler eventHandler, string methodName)
        {
            if (eventHandler == null) return true;
            foreach (Delegate x in eventHandler.GetInvocationList())
            {
                if (x.GetMethodInfo().Name.Equals(methodName))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
