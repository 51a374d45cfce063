/*
 * Event data holding a type name, an event name and the raw argument array, so one handler
 * signature can relay any source callback.
 */
using System;

namespace Selvilio.MobileBroadband
{
    internal class MobileBroadbandEventArgs : EventArgs
    {
        internal string TypeName { get; set; }
        internal string EventName { get; set; }
        internal object[] Args { get; set; }

        internal MobileBroadbandEventArgs(string typeName, string eventName, params object[] args)
        {
            TypeName = typeName;
            EventName = eventName;
            Args = args;
        }
        
    }
}
