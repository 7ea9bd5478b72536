using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Torrovio.Remoting;
using Torrovio.Remoting.ExpressTranslators;
using Torrovio.Remoting.InvokeStructs;
using Torrovio.Shared.Persistence;
using Torrovio.Shared.Remoting.Messages;
using MessageDeserializer = Torrovio.Shared.Remoting.Services.MessageDeserializer;
using MessageSerializer = Torrovio.Shared.Remoting.Services.MessageSerializer;
using Xunit;

namespace Torrovio.Tests
{
    public class RemotingTests
    {
        public struct Size
        {
            public int Width;
            public int Height;
        }

        public struct Frame
        {
            public Size Size;
            public int Depth;
        }

        private static readonly IpcUri sControl = new IpcUri(0x10, 2, 3, 4);

        public interface ICalculator
        {
            int Add(int a, int b);
            string Caption { get; }
            void Fail();
        }

        // the broker in the application: answers the calls written into shared memory
        private sealed class CalculatorBroker : IInvokeNotification
        {
            public nint GetTopLevelHwndForObject(ulong objectId) => IntPtr.Zero;

            public void InvokeReceived(ref FastInvokeMethod call)
            {
                if (!call.Uri.Equals(sControl))
                    throw new InvalidOperationException("unknown object " + call.Uri);
                switch (call.Name)
                {
                    case "Add":
                        call.mFastInvokeMessage.SetReturnMessage(Convert.ToInt32(call.Args[0].GetValue(true)) + Convert.ToInt32(call.Args[1].GetValue(true)), typeof(int));
                        break;
                    case "Caption":
                        call.mFastInvokeMessage.SetReturnMessage("Calculator", typeof(string));
                        break;
                    default:
                        throw new InvalidOperationException("broker cannot " + call.Name);
                }
            }

            public void EventSubscriptionReceived(ref FastAddEventHandler eventSubscriptionNotice) { }

            public void EventUnsubscriptionReceived(ref FastRemoveEventHandler eventUnsubscriptionNotice) { }
        }

        // a transport that hands the call container straight to the receiving side of the same service
        private sealed class LoopbackInvokeManagementService : InvokeManagementServiceBase
        {
            public LoopbackInvokeManagementService(IInvokeNotification broker) : base(broker, null) { }
            protected override string GetEndpointDescription() => "loopback";
            protected override void SetupTransport() { }
            protected override bool SendAsynchronous(InvokeTransportContainer invokeContainer) => false;
            protected override bool SendAsynchronous(InvokeTransportContainer invokeContainer, IInvokeWait invokeWait) => false;
            protected override SynchronousSendResult SendSynchronous(InvokeTransportContainer invokeContainer) => SendSynchronous(invokeContainer, 0);
            protected override SynchronousSendResult SendSynchronous(InvokeTransportContainer invokeContainer, int timeout) =>
                HandleMessageReceivedSynchronous(invokeContainer) ? SynchronousSendResult.HandledCorrectly : SynchronousSendResult.NotHandled;
            protected override SynchronousSendResult SendEvent(InvokeTransportContainer invokeContainer, nint hwnd) => SendSynchronous(invokeContainer);
        }

        [Fact]
        public void ProxyCallsReachTheBrokerThroughSharedMemoryAndComeBack()
        {
            Torrovio.Memory.SharedMemory.Initialize(null);
            var call = Task.Run(() =>
            {
                var calculator = RaltaRixIPCProxy.CreateProxy<ICalculator>(sControl, new LoopbackInvokeManagementService(new CalculatorBroker()), true);

                Assert.Equal(5, calculator.Add(2, 3));
                Assert.Equal("Calculator", calculator.Caption);
                var remote = Assert.ThrowsAny<ApplicationException>(() => calculator.Fail());
                Assert.Equal("broker cannot Fail", remote.Message);
            });

            Assert.True(call.Wait(TimeSpan.FromSeconds(30)), "the loopback call did not come back");
        }

        [Fact]
        public void AStructHoldingAStructTravelsAsARecordAndComesBack()
        {
            Torrovio.Memory.SharedMemory.Initialize(null);
            var frame = new Frame { Size = new Size { Width = 3, Height = 4 }, Depth = 5 };
            var variant = new IPC_VARIANT();
            variant.SetValue(frame, typeof(Frame));

            Assert.Equal(frame, variant.GetRecord(typeof(Frame)));
        }

        [Fact]
        public void AnAsynchronousCallThatCannotBeSentFailsInsteadOfWaiting()
        {
            Torrovio.Memory.SharedMemory.Initialize(null);
            var call = Task.Run(() =>
            {
                var calculator = RaltaRixIPCProxy.CreateProxy<ICalculator>(sControl, new LoopbackInvokeManagementService(new CalculatorBroker()), false);

                Assert.Throws<InvokeNotHandledException>(() => calculator.Add(2, 3));
            });

            Assert.True(call.Wait(TimeSpan.FromSeconds(30)), "the call that could not be sent is still waiting");
        }

        [Fact]
        public void TranslatorAnswerReachesTheAdapterAsJson()
        {
            // the translator in the application answers with JSON, the adapter validates and converts it
            string json = JsonConvert.SerializeObject(new ReturnInfo { Status = ResultStatus.Success, ObjectInfo = ObjectInfoHelper.CreateObjectInfo(new Size { Width = 3, Height = 4 }) });

            ObjectInfo result = ReturnInfo.Validate(JsonConvert.DeserializeObject<ReturnInfo>(json));

            Assert.Equal(new Size { Width = 3, Height = 4 }, ObjectInfoHelper.ConvertToActualObject(result));
            Assert.Equal(DayOfWeek.Friday, ObjectInfoHelper.ConvertToActualObject(ObjectInfoHelper.Clone(ObjectInfoHelper.CreateObjectInfo(DayOfWeek.Friday))));
            Assert.Null(ObjectInfoHelper.ConvertToActualObject(ObjectInfoHelper.CreateObjectInfo(null, typeof(string))));
        }

        [Fact]
        public void FailedAnswersAndReferencesDoNotConvertToValues()
        {
            Assert.Throws<MissingMemberException>(() => ReturnInfo.Validate(new ReturnInfo { Status = ResultStatus.MemberNotFound, ErrorMessage = "no Foo" }));
            Assert.Throws<InvalidCastException>(() => ReturnInfo.Validate(new ReturnInfo { Status = ResultStatus.ConversionError }));
            Assert.Throws<ApplicationException>(() => ReturnInfo.Validate(new ReturnInfo()));

            ObjectInfo reference = ObjectInfoHelper.CreateObjectInfo(new object());
            Assert.True(reference.IsReference);
            Assert.Throws<ApplicationException>(() => ObjectInfoHelper.ConvertToActualObject(reference));
        }

        [Fact]
        public void StructChangeSetsOnlyTheMembersItCarries()
        {
            ObjectInfo change = ObjectInfoHelper.CreateObjectInfo(new Size());
            change.StructValues.Clear();
            change.StructValues["Height"] = 9L;
            object current = new Size { Width = 5, Height = 1 };

            ObjectInfoHelper.ApplyStructChanges(change, current);

            Assert.Equal(new Size { Width = 5, Height = 9 }, current);
            change.StructValues["Depth"] = 1;
            Assert.Throws<MissingMemberException>(() => ObjectInfoHelper.ApplyStructChanges(change, current));
        }

        [Fact]
        public void ParametersDeserializeAsAListOfObjectInfos()
        {
            string json = JsonConvert.SerializeObject(new List<ObjectInfo> { ObjectInfoHelper.CreateObjectInfo(7), ObjectInfoHelper.CreateObjectInfo("x") });

            var parameters = ObjectInfoHelper.Deserialize(json) as IList<ObjectInfo>;

            Assert.NotNull(parameters);
            Assert.Equal(7, ObjectInfoHelper.ConvertToActualObject(parameters[0], typeof(int)));
            Assert.IsType<ObjectInfo>(ObjectInfoHelper.Deserialize(JsonConvert.SerializeObject(parameters[1])));
        }

        [Fact]
        public void BrokerUriFindsTheEventUnderAnyBrokerUri()
        {
            var events = new CEventCollection();
            var sink = new object();
            events.UpdateEventCollection(IpcUri.GetUriForBroker((IntPtr)0x100), "Shown", sink);
            events.UpdateEventCollection(sControl, "TextChanged", sink);

            Assert.Same(sink, events.GetEventInterface(IpcUri.GetUriForBroker(IntPtr.Zero), "Shown"));
            Assert.Null(events.GetEventInterface(new IpcUri(0x10, 2, 3, 5), "TextChanged"));

            events.RemoveEventProxy(sControl, "TextChanged");
            Assert.False(events.IsEventSubscribed(sControl, "TextChanged"));
        }

        [Fact]
        public void RaisedEventReachesTheSubscribedDelegatesWithTheirParameterTypes()
        {
            var subscriptions = new SubscribedDelegateCollection();
            int received = 0;
            Func<int, string, bool> first = (count, text) => { received += count; return text == "go"; };
            Func<int, string, bool> failing = (count, text) => throw new InvalidOperationException("sink failed");

            Assert.Equal(SubscribedDelegateCollection.SubscriptionStatus.UNKNOWN_URI, subscriptions.IsEventSubscribed(sControl, "Click"));
            Assert.Equal(1, subscriptions.AddEventSubscription(sControl, "Click", first));
            Assert.Equal(SubscribedDelegateCollection.SubscriptionStatus.EVENT_NOT_SUBSCRIBED, subscriptions.IsEventSubscribed(sControl, "Other"));

            // variants arrive as the IPC types (a long), JSON as tokens
            Assert.Equal(true, subscriptions.Invoke(sControl, "Click", new object[] { 2L, "go" }, ConvertArgsType.Variant));
            Assert.Equal(false, subscriptions.Invoke(sControl, "Click", JsonConvert.DeserializeObject<object[]>("[3, \"stop\"]"), ConvertArgsType.Json));
            Assert.Equal(5, received);
            Assert.Equal(typeof(bool), subscriptions.GetDelegateReturnType(sControl, "Click"));

            Assert.Equal(2, subscriptions.AddEventSubscription(sControl, "Click", failing));
            Assert.IsType<System.Reflection.TargetInvocationException>(subscriptions.Invoke(sControl, "Click", new object[] { 1, "go" }, ConvertArgsType.None));

            Assert.Equal(1, subscriptions.RemoveEventSubscription(sControl, "Click", failing));
            Assert.Equal(0, subscriptions.RemoveEventSubscription(sControl, "Click", first));
            Assert.Equal(SubscribedDelegateCollection.SubscriptionStatus.UNKNOWN_URI, subscriptions.IsEventSubscribed(sControl, "Click"));
        }

        [Fact]
        public void CallsAndContainersFromElsewhereAreRejected()
        {
            var call = new TorrovioMethodCall { MethodName = "Click" };
            Assert.Throws<ApplicationException>(() => RemotingHelper.GetUri(call));
            call.Properties["__IpcUri"] = sControl;
            Assert.Equal(sControl, RemotingHelper.GetUri(call));

            new InvokeTransportContainer(new IntPtr(5)).Signature.Validate();
            Assert.Throws<InvalidOperationException>(() => default(InvokeTransportContainer).Signature.Validate());
        }

        [Fact]
        public void IpcUriParsesTheHexFormItWrites()
        {
            Assert.True(IpcUri.Parse(sControl.ToString(), out IpcUri parsed));
            Assert.Equal(sControl, parsed);
            Assert.False(IpcUri.Parse("O=1|T=2", out parsed));
            Assert.True(parsed.IsEmpty);
        }

        [Fact]
        public void RemotingMessagesTravelUnderTheirName()
        {
            var serializer = new SerializerService();
            string data = new MessageSerializer(serializer).Serialize(new InvokeMethodMessage { RemoteId = "calc", MethodName = "Add", ParamsObjectInfo = new List<Torrovio.Shared.Remoting.Common.ObjectInfo>() });
            var deserializer = new MessageDeserializer(serializer);

            var message = Assert.IsType<InvokeMethodMessage>(deserializer.Deserialize(data));
            Assert.Equal("Add", message.MethodName);
            Assert.Equal("calc", message.RemoteId);
            Assert.Throws<ApplicationException>(() => deserializer.Deserialize(new MessageSerializer(serializer).Serialize("NoSuchMessage", message)));
        }

        [Fact]
        public void ForcedComplexReturnValuesWithEqualHashCodesAreBothServed()
        {
            var entries = new Moq.Mock<Torrovio.Shared.Remoting.Server.IObjectDictionaryEntryFactory>();
            entries.Setup(f => f.CreateEntry(Moq.It.IsAny<string>(), Moq.It.IsAny<object>())).Returns(() => Moq.Mock.Of<Torrovio.Shared.Remoting.Server.IObjectDictionaryEntry>());
            var dictionary = new Torrovio.Shared.Remoting.Server.ServerObjectDictionary(entries.Object, Moq.Mock.Of<Torrovio.Shared.ILogger>());
            var factory = new Torrovio.Shared.Remoting.Server.ReturnInfoFactory(Moq.Mock.Of<Torrovio.Shared.Remoting.Services.IObjectInfoFactory>(), dictionary);

            factory.CreateReturnInfo(1, typeof(int), true);
            factory.CreateReturnInfo(1L, typeof(long), true);

            Assert.Equal(2, dictionary.Count);
        }
    }
}
