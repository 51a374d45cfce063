/*
 * Moves mobile broadband callback events off the thread that raised them and onto a dispatcher
 * loop started by the static constructor. Publish queues an event and then signals an
 * AutoResetEvent, and Subscribe drains the queue, handing each event to
 * MobileBroadbandEvent.CallbackEvent. The signal stays set until a wait consumes it, so an event
 * published between the empty-queue check and WaitOne still wakes the loop. Handler exceptions are
 * swallowed so the loop keeps running.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace Selvilio.MobileBroadband
{
    internal static class MobileBroadbandChannels
    {
        private static ConcurrentQueue<MobileBroadbandEventArgs> _queue;
        private static AutoResetEvent _waitHandle;

        static MobileBroadbandChannels()
        {
            _queue = new ConcurrentQueue<MobileBroadbandEventArgs>();
            _waitHandle = new AutoResetEvent(false);

            Task.Factory.StartNew(() => Subscribe(), TaskCreationOptions.LongRunning);
        }

        internal static void Publish(MobileBroadbandEventArgs item)
        {
            _queue.Enqueue(item);
            _waitHandle.Set();
        }

        internal static void Subscribe()
        {
            while (true)
            {
                try
                {
                    _queue.TryDequeue(out MobileBroadbandEventArgs e);

                    if (e != null)
                    {
                        MobileBroadbandEvent.CallbackEvent?.Invoke(e);
                    }

                    if (_queue.Count == 0)
                    {
                        _waitHandle.WaitOne();
                    }
                }
                catch(Exception)
                {

                }
            }
        }
    }
}
