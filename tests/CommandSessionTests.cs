/*
 * Drives MobileBroadbandDeviceServiceCommandSession against a RealProxy that poses as the device
 * service interface. OpenSession hands the proxy to the session's non-public constructor, so every
 * call the session makes lands in Invoke. Invoke numbers the request, records it in LastCall and,
 * while Answers is set, raises the completion before returning. The tests check three things:
 * answers pass through, the session ends with null when no answer comes, and an answer only
 * completes the request whose number it carries.
 */
using System;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using Selvilio.MobileBroadband;
using Xunit;

namespace LService.Tests
{
    // Plays the modem's part as MbnApi.IMbnDeviceService (an embedded COM type that other assemblies cannot name):
    // answers each command through the project's own MbnDeviceServicesEvent sink, or stays silent.
    class DeviceServiceDouble : RealProxy
    {
        /// <summary>
        /// The interface and the event sink are looked up by name in this assembly through
        /// reflection.
        /// </summary>
        static readonly Assembly Service = typeof(MobileBroadbandDeviceServiceCommandSession).Assembly;

        /// <summary>
        /// Every completion carries Response and Status; when Answers is false, the proxy stays
        /// silent.
        /// </summary>
        public byte[] Response;
        public int Status;
        public bool Answers = true;
        public object[] LastCall;
        /// <summary>
        /// Counts requests and also gives each request its number, so the first request is 1; the
        /// last test polls it.
        /// </summary>
        public int Requests;

        public DeviceServiceDouble() : base(Service.GetType("MbnApi.IMbnDeviceService")) { }

        public MobileBroadbandDeviceServiceCommandSession OpenSession()
        {
            return (MobileBroadbandDeviceServiceCommandSession)Activator.CreateInstance(typeof(MobileBroadbandDeviceServiceCommandSession),
                BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { GetTransparentProxy() }, null);
        }

        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            object[] args = call.Args;
            // The last argument is the session's out parameter for the request number. Returning
            // args passes it back, and Interlocked keeps numbers distinct when two tasks call at
            // once.
            args[args.Length - 1] = (uint)Interlocked.Increment(ref Requests);
            LastCall = new object[] { call.MethodName, args[0], args[1] };
            if (Answers)
            {
                object sink = Activator.CreateInstance(Service.GetType("Selvilio.MobileBroadband.MbnDeviceServicesEvent"), true);
                // The method name selects the handler, as QueryCommand gives
                // OnQueryCommandComplete. It runs before Invoke returns, so the answer arrives
                // before the session has the request number it carries.
                sink.GetType().GetMethod("On" + call.MethodName + "Complete")
                    .Invoke(sink, new object[] { GetTransparentProxy(), args[0], Response, Status, args[args.Length - 1] });
            }
            // A null return value, with the changed args going back as out arguments.
            return new ReturnMessage(null, args, args.Length, call.LogicalCallContext, call);
        }
    }

    public class CommandSessionTests
    {
        [Fact]
        public void QueryAndSetReturnTheAnswerOfTheDeviceService()
        {
            var modem = new DeviceServiceDouble { Response = new byte[] { 1, 2, 3 } };
            var session = modem.OpenSession();
            byte[] request = { 9 };

            var query = session.SendQueryCommandAsync(2, request).Result;
            Assert.Equal(new byte[] { 1, 2, 3 }, query.ResponseData);
            Assert.Equal(0, query.StatusCode);
            Assert.Equal(new object[] { "QueryCommand", 2u, request }, modem.LastCall);

            modem.Status = 5;
            var set = session.SendSetCommandAsync(3, request).Result;
            Assert.Equal(5, set.StatusCode);
            Assert.Equal(new object[] { "SetCommand", 3u, request }, modem.LastCall);
        }

        [Fact]
        public void NoAnswerWithinTheWaitGivesNull()
        {
            var session = new DeviceServiceDouble { Answers = false }.OpenSession();

            Assert.Null(session.SendQueryCommandAsync(2, new byte[0]).Result);
            Assert.Null(session.SendSetCommandAsync(2, new byte[0]).Result);
        }

        [Fact]
        public void AnAnswerToAnotherRequestIsNotTaken()
        {
            var modem = new DeviceServiceDouble { Answers = false };
            var session = modem.OpenSession();
            var unanswered = new[] { session.SendQueryCommandAsync(2, new byte[0]), session.SendSetCommandAsync(2, new byte[0]) };
            // Waits until both silent requests have taken numbers 1 and 2, so the answered
            // requests that follow get 3 and 4.
            while (modem.Requests < 2)
                Thread.Sleep(10);

            modem.Answers = true;
            Assert.NotNull(session.SendQueryCommandAsync(3, new byte[0]).Result);
            Assert.NotNull(session.SendSetCommandAsync(3, new byte[0]).Result);
            Assert.Null(unanswered[0].Result);
            Assert.Null(unanswered[1].Result);
        }
    }
}
