/*
 * Exposes one device service of a mobile broadband device, identified by a device id and a service
 * GUID, through blocking calls. Construction registers an MbnDeviceServicesEvent sink on a device
 * services manager, so completion callbacks flow through MobileBroadbandChannels to
 * MobileBroadbandEvent.CallbackEvent. Each operation looks the service up again via
 * GetDeviceService and attaches a temporary handler. It then starts the asynchronous MbnApi
 * request and spins until a matching event arrives or about two seconds pass. Finally it detaches
 * the handler and turns the event's status into a session object or a command list. Timeouts and
 * failed requests surface as null or an empty list.
 */
using MbnApi;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace Selvilio.MobileBroadband
{
    public class MobileBroadbandDeviceService : IMobileBroadbandDeviceService
    {
        private string _deviceId;
        /// <summary>
        /// Set by Init from Advise and FindConnectionPoint when the manager exposes
        /// IConnectionPointContainer; they keep their default values otherwise.
        /// </summary>
        private uint _mbnDeviceServicesEventCookie;
        private IConnectionPoint _ppCPMbnDeviceServiceEvent;
        private Guid _deviceServiceId;
        public Guid DeviceServiceId { get { return _deviceServiceId; } }
        /// <summary>
        /// Not cached: every read sends a new request and can block the reader for about two
        /// seconds when no answer comes.
        /// </summary>
        public IReadOnlyList <uint> SupportedCommands
        {
            get
            {
                return QuerySupportedCommands();
            }
        }
        /// <summary>
        /// Init runs during construction, so creating an instance already registers a device
        /// services event sink.
        /// </summary>
        internal MobileBroadbandDeviceService(string deviceId, string deviceServiceId)
        {
            _deviceId = deviceId;
            Guid.TryParse(deviceServiceId, out _deviceServiceId);

            Init();
        }

        /// <summary>
        /// Runs on a pool thread and blocks the caller on Result until it finishes. Returns null
        /// when the service cannot be found, when no completion arrives within about two seconds,
        /// or when the completion's status is non-zero. An already open data session is wrapped
        /// straight away without sending a request.
        /// </summary>
        public MobileBroadbandDeviceServiceDataSession OpenDataSession()
        {
            return Task.Run<MobileBroadbandDeviceServiceDataSession>(() =>
            {
                MobileBroadbandDeviceServiceDataSession session = null;
                var mbnDeviceService = this.GetDeviceService();
                if (mbnDeviceService != null)
                {
                    if (mbnDeviceService.IsDataSessionOpen == 0)
                    {
                        MobileBroadbandEventArgs args = null;
                        // Accepts any OpenDataSession completion from the device services sink,
                        // whose three arguments are device service, status and request id; the
                        // request id is not compared here.
                        MobileBroadbandEventHandler handler = new MobileBroadbandEventHandler((eventArgs) =>
                        {
                            if(eventArgs != null && eventArgs.TypeName == "MbnDeviceServicesEvent" && eventArgs.EventName == "OpenDataSession" && eventArgs.Args.Length == 3)
                            {
                                args = eventArgs;
                            }
                        });

                        try
                        {
                            // Attached before the request is sent, so a completion dispatched
                            // right after the call cannot slip past.
                            MobileBroadbandEvent.CallbackEvent += handler;

                            mbnDeviceService.OpenDataSession(out uint requestID);
                            var now = DateTime.Now;
                            // Polls the captured args, which the dispatcher thread sets from the
                            // handler; exits on the first match or once more than 2000 ms have
                            // elapsed.
                            while (args == null)
                            {
                                // 2 секунды ожидания
                                if ((DateTime.Now - now).TotalMilliseconds > 2000)
                                    break;
                            }
                            // Args[1] is the boxed int status and only 0 counts as success: a
                            // completion of {service, 0, 12} yields a session, any non-zero status
                            // yields null.
                            if (args != null && (int)args.Args[1] == 0)
                            {
                                session = new MobileBroadbandDeviceServiceDataSession(mbnDeviceService);
                            }
                        }
                        catch (Exception)
                        {

                        }
                        finally
                        {
                            // Detaching in finally stops later completions from reaching this
                            // closure after the method has returned.
                            MobileBroadbandEvent.CallbackEvent -= handler;
                        }
                        return session;

                    }
                    else
                    {
                        session = new MobileBroadbandDeviceServiceDataSession(mbnDeviceService);
                    }
                }
                return session;
            }).Result;
        }

        /// <summary>
        /// Same flow as OpenDataSession, for the command session. It waits for an
        /// OpenCommandSession completion, treats status 0 at Args[1] as success, and wraps an
        /// already open session without a request. SendQueryCommandAsync and SendSetCommandAsync
        /// run on the returned session.
        /// </summary>
        public MobileBroadbandDeviceServiceCommandSession OpenCommandSession()
        {
            return Task.Run<MobileBroadbandDeviceServiceCommandSession>(() =>
            {
                MobileBroadbandDeviceServiceCommandSession session = null;
                var mbnDeviceService = this.GetDeviceService();
                if (mbnDeviceService != null)
                {
                    if (mbnDeviceService.IsCommandSessionOpen == 0)
                    {
                        MobileBroadbandEventArgs args = null;
                        MobileBroadbandEventHandler handler = new MobileBroadbandEventHandler((eventArgs) =>
                        {
                            if (eventArgs != null && eventArgs.TypeName == "MbnDeviceServicesEvent" && eventArgs.EventName == "OpenCommandSession" && eventArgs.Args.Length == 3)
                            {
                                args = eventArgs;
                            }
                        });

                        try
                        {
                            MobileBroadbandEvent.CallbackEvent += handler;

                            mbnDeviceService.OpenCommandSession(out uint requestID);
                            var now = DateTime.Now;
                            while (args == null)
                            {
                                // 2 секунды ожидания
                                if ((DateTime.Now - now).TotalMilliseconds > 2000)
                                    break;
                            }
                            if (args != null && (int)args.Args[1] == 0)
                            {
                                session = new MobileBroadbandDeviceServiceCommandSession(mbnDeviceService);
                            }
                        }
                        catch (Exception)
                        {

                        }
                        finally
                        {
                            MobileBroadbandEvent.CallbackEvent -= handler;
                        }
                        return session;
                        
                    }
                    else
                    {
                        session = new MobileBroadbandDeviceServiceCommandSession(mbnDeviceService);
                    }
                }
                return session;
            }).Result;
        }




        /// <summary>
        /// Creates a device services manager from the CLSID and, when it supports
        /// IConnectionPointContainer, advises a new MbnDeviceServicesEvent sink for
        /// IMbnDeviceServicesEvents. Without this registration no device services completion
        /// reaches the waiting loops in this class. Nothing here is caught, so a failure escapes
        /// the constructor.
        /// </summary>
        private void Init()
        {
            MbnDeviceServicesManager mbnDeviceServicesManager = Activator.CreateInstance(Marshal.GetTypeFromCLSID(
                new Guid("2269DAA3-2A9F-4165-A501-CE00A6F7A75B"))) as MbnDeviceServicesManager;
            var icpc = mbnDeviceServicesManager as IConnectionPointContainer;
            if (icpc != null)
            {
                Guid mbnDeviceServicesEventsGuid = typeof(IMbnDeviceServicesEvents).GUID;
                icpc.FindConnectionPoint(ref mbnDeviceServicesEventsGuid, out _ppCPMbnDeviceServiceEvent);
                MbnDeviceServicesEvent deviceServicesEvent = new MbnDeviceServicesEvent();
                _ppCPMbnDeviceServiceEvent.Advise(deviceServicesEvent, out _mbnDeviceServicesEventCookie);
            }
        }

        /// <summary>
        /// Creates a new manager on each call, gets the context for _deviceId, then fetches the
        /// service by its GUID formatted in braced "B" form. A null context gives null, and any
        /// exception, including the one from a null manager after a failed cast, also yields null.
        /// </summary>
        public IMbnDeviceService GetDeviceService()
        {
            IMbnDeviceService deviceService = null;
            try
            {
                MbnDeviceServicesManager deviceServicesManager = Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("2269DAA3-2A9F-4165-A501-CE00A6F7A75B"))) as MbnDeviceServicesManager;
                var context = deviceServicesManager.GetDeviceServicesContext(_deviceId);
                if (context != null)
                {
                    var serviceId = _deviceServiceId.ToString("B");
                    deviceService = context.GetDeviceService(serviceId);
                }
            }
            catch (Exception)
            {

            }
            return deviceService;
        }

        /// <summary>
        /// Blocks the caller on Result. The completion carries {service, command id array, status,
        /// request id}; the list is taken from Args[1] and the status from Args[2]. Example: status
        /// 0 with a uint[] of {1, 2} returns that array, while a non-zero status, a timeout or an
        /// exception leaves the empty list. With status 0, an array that is not a uint[] makes the
        /// as-cast, and so the result, null.
        /// </summary>
        private IReadOnlyList<uint> QuerySupportedCommands()
        {
            return Task.Run<IReadOnlyList<uint>>(() =>
            {
                IReadOnlyList<uint> res = new List<uint>();
                var mbnDeviceService = this.GetDeviceService();
                if (mbnDeviceService != null)
                {
                    MobileBroadbandEventArgs args = null;
                    MobileBroadbandEventHandler handler = new MobileBroadbandEventHandler((eventArgs) =>
                     {
                         if (eventArgs != null && eventArgs.TypeName == "MbnDeviceServicesEvent" && eventArgs.EventName == "QuerySupportedCommands" && eventArgs.Args.Length == 4)
                         {
                             args = eventArgs;
                         }
                     });
                    try
                    {
                        MobileBroadbandEvent.CallbackEvent += handler;

                        mbnDeviceService.QuerySupportedCommands(out uint requestID);
                        var now = DateTime.Now;
                        while (args == null)
                        {
                            // 2 секунды ожидания
                            if ((DateTime.Now - now).TotalMilliseconds > 2000)
                                break;
                        }
                        if (args != null)
                        {                            
                            var list = args.Args[1] as IReadOnlyList<uint>;
                            var status = (int)args.Args[2];
                            if (status == 0)
                            {
                                res = list;
                            }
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
                return res;
            }).Result;
        }
    }
}
