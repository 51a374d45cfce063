/*
 * Sends query and set commands over an open device service command session, and closes it. Each
 * send attaches a handler that collects every matching completion into a local queue, then issues
 * the MbnApi call. It polls that queue for the completion whose request id matches the one the
 * call returned, giving a CommandResult, or null after about two seconds. Unlike the open methods,
 * the sends return a Task rather than blocking, while CloseSession blocks the caller.
 */
using MbnApi;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;

namespace Selvilio.MobileBroadband
{
    public class MobileBroadbandDeviceServiceCommandSession : IMobileBroadbandDeviceServiceCommandSession
    {
        /// <summary>
        /// Set by MobileBroadbandDeviceService.OpenCommandSession; when it is null, every method
        /// here returns without contacting the device.
        /// </summary>
        private MbnApi.IMbnDeviceService _mbnDeviceService;

        internal MobileBroadbandDeviceServiceCommandSession(MbnApi.IMbnDeviceService mbnDeviceService)
        {
            _mbnDeviceService = mbnDeviceService;
        }

        /// <summary>
        /// Resolves to null when the service is null, when no completion with this request id
        /// arrives in time, or when anything in the try throws. Otherwise it resolves to the
        /// response bytes and status; a non-zero status still produces a result, so the caller must
        /// check StatusCode.
        /// </summary>
        public Task<MobileBroadbandDeviceServiceCommandResult> SendQueryCommandAsync(uint commandId, byte[] data)
        {
            return Task.Run<MobileBroadbandDeviceServiceCommandResult>(() =>
            {
                MobileBroadbandDeviceServiceCommandResult result = null;
                if (_mbnDeviceService != null)
                {
                    MobileBroadbandEventArgs args = null;
                    // A queue rather than a single slot, so completions of other concurrent query
                    // requests, which also pass the filter, cannot hide this one.
                    var answers = new ConcurrentQueue<MobileBroadbandEventArgs>();

                    MobileBroadbandEventHandler handler = new MobileBroadbandEventHandler((eventArgs) =>
                    {
                        // Args are {service, response id, data, status, request id}, hence five
                        // elements; Args[4] is the request id compared below.
                        if (eventArgs != null && eventArgs.TypeName == "MbnDeviceServicesEvent" && eventArgs.EventName == "QueryCommand" && eventArgs.Args.Length == 5)
                        {
                            answers.Enqueue(eventArgs);
                        }
                    });

                    try
                    {
                        MobileBroadbandEvent.CallbackEvent += handler;

                        _mbnDeviceService.QueryCommand(commandId, data, out uint requestID);

                        var now = DateTime.Now;
                        // Scans the collected completions for this call's request id, repeating
                        // until a match or the two-second limit; e.g. with completions for ids 5
                        // and 7 queued and requestID 7, the second is picked.
                        while ((args = answers.FirstOrDefault(a => (uint)a.Args[4] == requestID)) == null)
                        {
                            Task.Delay(10);
                            // 2 секунды ожидания
                            if ((DateTime.Now - now).TotalMilliseconds > 2000)
                                break;
                        }
                        if (args != null)
                        {
                            // The data arrives as an Array; the as-cast yields null when it is not
                            // a byte[], and that null goes into ResponseData.
                            var responseData = args.Args[2] as byte[];
                            var status = (int)args.Args[3];

                            result = new MobileBroadbandDeviceServiceCommandResult(responseData, status);
                        }

                        return result;
                    }
                    catch (Exception)
                    {
                        return result;
                    }
                    finally
                    {
                        MobileBroadbandEvent.CallbackEvent -= handler;
                    }
                }
                return result;
            });
        }

        /// <summary>
        /// Mirror of SendQueryCommandAsync for SetCommand: same filtering by request id, same
        /// timeout, and the same null and status rules.
        /// </summary>
        public Task<MobileBroadbandDeviceServiceCommandResult> SendSetCommandAsync(uint commandId, byte[] data)
        {

            return Task.Run<MobileBroadbandDeviceServiceCommandResult>(() =>
            {
                MobileBroadbandDeviceServiceCommandResult result = null;
                if (_mbnDeviceService != null)
                {
                    MobileBroadbandEventArgs args = null;
                    var answers = new ConcurrentQueue<MobileBroadbandEventArgs>();

                    MobileBroadbandEventHandler handler = new MobileBroadbandEventHandler((eventArgs) =>
                    {
                        if (eventArgs != null && eventArgs.TypeName == "MbnDeviceServicesEvent" && eventArgs.EventName == "SetCommand" && eventArgs.Args.Length == 5)
                        {
                            answers.Enqueue(eventArgs);
                        }
                    });

                    try
                    {
                        MobileBroadbandEvent.CallbackEvent += handler;

                        _mbnDeviceService.SetCommand(commandId, data, out uint requestID);

                        var now = DateTime.Now;
                        while ((args = answers.FirstOrDefault(a => (uint)a.Args[4] == requestID)) == null)
                        {
                            Task.Delay(10);
                            // 2 секунды ожидания
                            if ((DateTime.Now - now).TotalMilliseconds > 2000)
                                break;
                        }
                        if (args != null)
                        {
                            var responseData = args.Args[2] as byte[];
                            var status = (int)args.Args[3];
                            result = new MobileBroadbandDeviceServiceCommandResult(responseData, status);
                        }

                        return result;
                    }
                    catch (Exception)
                    {
                        return result;
                    }
                    finally
                    {
                        MobileBroadbandEvent.CallbackEvent -= handler;
                    }
                }
                return result;
            });
        }

        /// <summary>
        /// Runs synchronously on the caller's thread, waiting up to about two seconds for a
        /// CloseCommandSession completion. An exception from CloseCommandSession is swallowed so
        /// the wait still runs, and nothing is returned to the caller.
        /// </summary>
        public void CloseSession()
        {
            if (_mbnDeviceService != null)
            {
                MobileBroadbandEventArgs args = null;
                MobileBroadbandEventHandler handler = new MobileBroadbandEventHandler((eventArgs) =>
                {
                    if (eventArgs != null && eventArgs.TypeName == "MbnDeviceServicesEvent" && eventArgs.EventName == "CloseCommandSession" && eventArgs.Args.Length == 3)
                    {
                        args = eventArgs;
                    }
                });

                try
                {
                    MobileBroadbandEvent.CallbackEvent += handler;

                    try
                    {
                        _mbnDeviceService.CloseCommandSession(out uint requestID);
                    }
                    catch (Exception)
                    {

                    }
                    var now = DateTime.Now;
                    while (args == null)
                    {
                        // 2 секунды ожидания
                        if ((DateTime.Now - now).TotalMilliseconds > 2000)
                            break;
                    }
                    if (args != null)
                    {
                        var responseData = args.Args[2] as byte[];
                        var status = (int)args.Args[3];
                        var result = new MobileBroadbandDeviceServiceCommandResult(responseData, status);
                    }
                }
                catch (Exception)
                {                    
                }
                finally
                {
                    MobileBroadbandEvent.CallbackEvent -= handler;
                }
            }
        }
    }
}
