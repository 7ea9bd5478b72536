using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using RaltaRix;
using RaltaRix.Automation;
using RaltaRix.Automation.Services;
using RaltaRix.Design;
using RaltaRix.DynamicMembers;
using RaltaRix.Serialization;
using RaltaRix.TypeManagement;
using RaltaRix.Utils;
using Xunit;

namespace Torrovio.Tests
{
    public class RaltaRixAutomationTests
    {
        private static readonly ComponentIdentity HostId = new ComponentIdentity("Automation-1\\Host-1");

        [Fact]
        public void DecryptorSplitsRowsJoinsEscapedPipesAndDecryptsWrappedValues()
        {
            string secret = Encryptor.Encrypt("p|w", "ENCRYPTION_KEY_PLACEHOLDER", EncryptionMethod.Simple);
            var values = new PropertyValueDecryptorService().DecryptPropertyValue(
                "User=bob|Note=a&|b|Password=$[" + secret + "]|Plain=$[not base64!]|NoEquals");

            Assert.Equal("bob", values["User"]);
            Assert.Equal("a|b", values["Note"]);
            Assert.Equal("p|w", values["Password"]);
            Assert.Equal("$[not base64!]", values["Plain"]);
            Assert.Equal(4, values.Count);
            Assert.Throws<ArgumentNullException>(() => new PropertyValueDecryptorService().DecryptPropertyValue(""));
        }

        [Fact]
        public void FittingsMatchOnComponentMemberNameAndType()
        {
            var services = new ServiceContainer();
            var text = new DataFitting(HostId, new PropertyConnectionInfo("Value", typeof(string), true, true, null), services);
            var sameText = new DataFitting(HostId, new PropertyConnectionInfo("Value", typeof(string), true, true, "x"), services);
            var number = new DataFitting(HostId, new PropertyConnectionInfo("Value", typeof(int), true, true, 0), services);
            var otherHost = new DataFitting(new ComponentIdentity("Automation-1\\Host-2"), new PropertyConnectionInfo("Value", typeof(string), true, true, null), services);

            Assert.True(text.Matches(sameText));
            Assert.False(text.Matches(number));
            Assert.False(text.Matches(otherHost));
            Assert.Throws<ServiceNotAvailableException>(() => new DataFitting(HostId, new PropertyConnectionInfo("Value", typeof(string), true, true, null), null));
        }

        [Fact]
        public void PropertyConnectionInfoKeepsAValuePerComponentAndTellsOnlyOfChanges()
        {
            var info = new PropertyConnectionInfo("Count", typeof(int), true, true, 5);
            var first = new System.ComponentModel.Component();
            var second = new System.ComponentModel.Component();
            var changed = new List<object>();
            info.ValueChanged += (sender, e) => changed.Add(sender);

            info.SetValue(first, 7, null);
            info.SetValue(first, 7, null);
            info.SetValue(second, 5, null);

            Assert.Equal(7, info.GetValue(first, null));
            Assert.Equal(5, info.GetValue(second, null));
            Assert.Equal(new object[] { first }, changed);

            // A component that handles its dynamic properties holds the value itself.
            var handler = new PropertyHandler();
            info.SetValue(handler, 9, null);
            Assert.Equal(9, handler.Values["Count"]);
            handler.Values["Count"] = 11;
            Assert.Equal(11, info.GetValue(handler, null));
        }

        [Fact]
        public void PlainSerializablePropertyHoldsNoValue()
        {
            var info = new SerializablePropertyInfo("Count", typeof(int), true, true);

            Assert.Throws<NotSupportedException>(() => info.GetValue(new object(), null));
            Assert.Throws<NotSupportedException>(() => info.SetValue(new object(), 1, null));
        }

        private class PropertyHandler : IDynamicPropertyHandler
        {
            public readonly Dictionary<string, object> Values = new Dictionary<string, object>();

            public object GetPropertyValue(string propertyName, string source)
            {
                return Values.TryGetValue(propertyName, out object value) ? value : null;
            }

            public void SetPropertyValue(string propertyName, object newValue, string source)
            {
                Values[propertyName] = newValue;
            }
        }

        [Fact]
        public void EditableFittingReportsTypedValuesAndReset()
        {
            var info = new CallbackPropertyInfo("Timeout", typeof(int), true, true, name => 30, (name, value) => { });
            var fitting = new EditableFitting(HostId, info, FittingEditStyle.WhenNotLinked, "30", "Timeout", false, new ServiceContainer());
            var seen = new List<ValueChangedEventArgs>();
            int resets = 0;
            fitting.ValueChanged += (sender, e) => seen.Add(e);
            fitting.FittingReset += (sender, e) => resets++;

            fitting.OnValueChanged(10);
            fitting.OnValueChanged(20);
            Assert.True(fitting.StartAsEdited);
            Assert.Equal(10, seen[1].OldValue);
            Assert.Equal(20, seen[1].NewValue);

            fitting.OnReset();
            Assert.False(fitting.StartAsEdited);
            Assert.Equal(1, resets);
            Assert.Same(info, fitting.InMember);
            Assert.Same(info, fitting.OutMember);
        }

        [Fact]
        public void ExceptionTypeInfoConvertsFromTextAndNeedsTypeResolutionToResolve()
        {
            var info = (ExceptionTypeInfo)TypeDescriptor.GetConverter(typeof(ExceptionTypeInfo)).ConvertFromString("System.InvalidOperationException");
            Assert.Equal("System.InvalidOperationException", TypeDescriptor.GetConverter(info).ConvertToString(info));

            Assert.Throws<ServiceNotAvailableException>(() => info.ResolveExceptionType(new ServiceContainer()));
        }

        [Fact]
        public void DefaultValuesPersistAsOneElementEachAndReadBack()
        {
            var document = new System.Xml.XmlDocument();
            Assert.Null(new DefaultValueCollection().Serialize(document, "DefaultValues", null));

            var values = new DefaultValueCollection { { "timeout", "30" }, { "name", "a<b" } };
            var element = values.Serialize(document, "DefaultValues", null);
            Assert.Equal(2, element.ChildNodes.Count);

            var read = new DefaultValueCollection { { "stale", "1" } };
            read.Deserialize(new System.Xml.XPath.XPathDocument(new System.IO.StringReader(element.OuterXml)).CreateNavigator().SelectSingleNode("DefaultValues"), null);
            Assert.Equal(2, read.Count);
            Assert.Equal("30", read["timeout"]);
            Assert.Equal("a<b", read["name"]);
        }

        [Fact]
        public void ExecutionTrackerCompletesASessionOnceWhenItsLastArgsLeave()
        {
            var services = new ServiceContainer();
            services.AddService(typeof(IComponentIndexService), new Torrovio.Core.RaltaRixServices.ComponentIndexService(null, null));
            services.AddService(typeof(IClonedInstanceBroker), new global::RaltaRix.Automation.Runtime.ClonedInstanceBroker(services, null));
            var automator = new Automator();
            automator.Site = new ComponentSite(automator, "Automation", services, null);
            var stack = new LocalStack(automator);
            var tracker = new ExecutionTracker(null);
            var completed = new List<Guid>();
            var done = new System.Threading.ManualResetEvent(false);
            tracker.SessionCompleted += (sender, e) => { lock (completed) completed.Add(e.SessionId); done.Set(); };

            var outer = new ExecutionEventArgs(null, stack, null);
            var inner = new ExecutionEventArgs(null, stack, outer);
            tracker.RegisterArgs(inner);
            Assert.Same(inner, tracker.GetCurrentExecutionContext());
            Assert.False(tracker.WaitForExecution(false, 0));

            tracker.UnregisterArgs(inner);
            Assert.True(done.WaitOne(5000));
            Assert.True(tracker.WaitForExecution(false, 0));
            System.Threading.Thread.Sleep(200);
            Assert.Equal(new[] { stack.SessionId }, completed);
            Assert.Throws<ApplicationException>(() => tracker.UnregisterArgs(inner));
        }

        // Two runs of one flow reach the same Try block; the first one's exception is caught in the first one's run.
        [Fact]
        public void ATryBlockCatchesAnExceptionInTheRunItWasThrownIn()
        {
            var services = new ServiceContainer();
            services.AddService(typeof(IComponentIndexService), new Torrovio.Core.RaltaRixServices.ComponentIndexService(null, null));
            var broker = new global::RaltaRix.Automation.Runtime.ClonedInstanceBroker(services, null);
            services.AddService(typeof(IClonedInstanceBroker), broker);
            var automator = new Automator();
            automator.Site = new ComponentSite(automator, "Automation", services, null);
            var host = new ExceptionHost();
            host.Site = new ComponentSite(host, "IfException", services, null);
            host.SetPropertyValue(CatchHost.FIRST_EXCEPTION_EVENT_NAME, null, null);
            host.GetInitialServicingEvent(CatchHost.FIRST_EXCEPTION_EVENT_NAME, out object trigger, out System.Reflection.EventInfo fired, null);
            var caughtIn = new List<Guid>();
            ((EventTrigger)trigger).Fired += (sender, e) => caughtIn.Add(e.SessionId);
            var doCustomWork = typeof(ExceptionHost).GetMethod("DoCustomWork", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            var first = new ExecutionEventArgs(new KeyContainer(broker), new LocalStack(automator), null);
            var second = new ExecutionEventArgs(new KeyContainer(broker), new LocalStack(automator), null);

            doCustomWork.Invoke(host, new object[] { null, new System.Collections.Hashtable(), new System.Collections.Hashtable(), first });
            doCustomWork.Invoke(host, new object[] { null, new System.Collections.Hashtable(), new System.Collections.Hashtable(), second });
            Assert.True(host.HandleException(new InvalidOperationException("first run"), new ExecutionEventArgs(first.KeyContainer, first.LocalStack, first)));

            Assert.Equal(new[] { first.SessionId }, caughtIn);
        }

        // An event block's handler: FireEvent queues it on a pool thread and tracks the execution it starts.
        private class QueuedListener : ConnectableEvent
        {
            public EventHandler Run;

            public void Handle(object sender, EventArgs e) => Run(sender, e);
        }

        [Fact]
        public void ExecutionTrackerReleasesAFiredExecutionWhenItsSessionCompletesWithNoSubscriber()
        {
            var services = new ServiceContainer();
            services.AddService(typeof(IComponentIndexService), new Torrovio.Core.RaltaRixServices.ComponentIndexService(null, null));
            services.AddService(typeof(IClonedInstanceBroker), new global::RaltaRix.Automation.Runtime.ClonedInstanceBroker(services, null));
            var automator = new Automator();
            automator.Site = new ComponentSite(automator, "Automation", services, null);
            var tracker = new ExecutionTracker(null);
            var listener = new QueuedListener();
            listener.Run = (sender, e) =>
            {
                var args = new ExecutionEventArgs(null, new LocalStack(automator), null, e);
                tracker.RegisterExecution(e, args.SessionId);
                tracker.RegisterArgs(args);
                tracker.UnregisterArgs(args);
            };

            ExecutionInfo execution = tracker.FireEvent(new EventHandler(listener.Handle), this, new EventArgs());
            Assert.True(execution.WaitHandle.WaitOne(5000));
        }

        // An event block for a component's Disposed event.
        private class DisposedBlock : ConnectableEvent
        {
            public DisposedBlock() => mPrimaryEventInfo = typeof(System.ComponentModel.Component).GetEvent("Disposed");
        }

        [Fact]
        public void AnEventBlockAttachesAndDetachesSourcesWhoseTypeLacksItsEvent()
        {
            var services = new ServiceContainer();
            services.AddService(typeof(global::RaltaRix.Reflection.IMemberService), Moq.Mock.Of<global::RaltaRix.Reflection.IMemberService>());
            var block = new DisposedBlock();
            block.Site = new ComponentSite(block, "Disposed1", services, null);
            object first = new object(), second = new object();

            block.AttachToInstanceEvent(first);
            block.AttachToInstanceEvent(second);
            block.DetachFromInstanceEvent(first);
            block.Dispose();
        }

        // An aggregating event (IBeforeRaiseEvent) hands back the handlers to run instead of its own.
        private class Bubbler : IBeforeRaiseEvent
        {
            public readonly List<string> Ran = new List<string>();

            public void Outer(object sender, EventArgs e) => Ran.Add("outer");

            public bool ShouldRaiseEvent(System.Reflection.MethodInfo methodInfo, EventArgs args) => true;

            public ICollection<Delegate> GetInvocationList(string eventHandlerName) =>
                new Delegate[] { new EventHandler((sender, e) => Ran.Add("inner")) };
        }

        [Fact]
        public void ExecutionTrackerRunsThePlainHandlerABubblingEventHandsBack()
        {
            var bubbler = new Bubbler();
            new ExecutionTracker(null).FireEvent(new EventHandler(bubbler.Outer), this, new EventArgs());
            Assert.Equal(new[] { "inner" }, bubbler.Ran);
        }

        [Fact]
        public void AFittingSetAtAnIndexIsFoundByItsNameAndTheOneItReplacedIsNot()
        {
            var services = new ServiceContainer();
            var fittings = new FittingCollection();
            var first = new DataFitting(HostId, new PropertyConnectionInfo("First", typeof(string), true, true, null), services);
            var second = new DataFitting(HostId, new PropertyConnectionInfo("Second", typeof(string), true, true, null), services);
            fittings.Add(first);

            fittings[0] = second;
            Assert.Same(second, fittings.GetFitting(second.DisplayName));
            Assert.Null(fittings.GetFitting(first.DisplayName));
            Assert.Same(fittings, second.Owner);
        }

        private class MemberComponent : System.ComponentModel.Component, IDynamicMemberProvider, IDynamicEventHandler, IDynamicPropertyHandler
        {
            public MemberComponent()
            {
                DynamicMembers = new DynamicMemberCollection(this);
            }

            public DynamicMemberCollection DynamicMembers { get; }

            public void GetInitialServicingEvent(string name, out object instance, out System.Reflection.EventInfo eventInfo, string source)
            {
                instance = null;
                eventInfo = null;
            }

            public object GetPropertyValue(string propertyName, string source)
            {
                return null;
            }

            public void SetPropertyValue(string propertyName, object newValue, string source)
            {
            }
        }

        [Fact]
        public void DynamicMembersAnnounceAnAddedEventOnceAndARenamedPropertyKeepsItsAttributes()
        {
            var changes = new DynamicMemberChangeService();
            var added = new List<string>();
            changes.MemberAdded += (sender, e) => added.Add(e.MemberInfo.Name);
            var services = new ServiceContainer();
            services.AddService(typeof(IMemberChangeService), changes);
            var component = new MemberComponent();
            component.Site = new ComponentSite(component, "Switch1", services, null);

            // A switch adds the event of its first case.
            component.DynamicMembers.AddEvent("Case001", typeof(ExecutionEventHandler), MemberVisibilityLevel.Private);
            Assert.Equal(new[] { "Case001" }, added);

            DynamicPropertyInfo property = component.DynamicMembers.AddProperty("Count", typeof(int), true, true, true,
                MemberVisibilityLevel.DefaultOn, new object[] { new CategoryAttribute("Data") }, false);
            component.DynamicMembers.RenameProperty("Count", "Total", true);
            Assert.Equal("Total", property.Name);
            Assert.Single(property.GetCustomAttributes(typeof(CategoryAttribute), true));
        }

        [Fact]
        public void VariableConvertsValuesToItsTypeAndShowsThemAsText()
        {
            var variable = new ConnectableVariable();
            variable.VariableType = typeof(int);

            variable.SetDataValue("Value", "42", null);
            Assert.Equal(42, variable.GetDataValue("Value", null));
            Assert.Equal("42", variable.ValueText);
            Assert.Equal(42, variable.GetPropertyValue("Int32", null));

            variable.SetPropertyValue("Value", null, null);
            Assert.Equal(string.Empty, variable.ValueText);
            Assert.Throws<FormatException>(() => variable.SetDataValue("Value", "forty", null));
        }

        // A signature's parameter found by its position is the one now in the list, after a replace and after a clear.
        [Fact]
        public void SignatureParametersAreFoundByPositionAfterAReplaceAndAClear()
        {
            var parameters = new MethodSignature().ParameterPrototype;
            parameters.Add(new ParameterPrototype { ParamName = "first", Position = 0 });
            parameters[0] = new ParameterPrototype { ParamName = "second", Position = 0 };
            Assert.Equal("second", parameters.GetForPosition(0).ParamName);

            parameters.Clear();
            parameters.Add(new ParameterPrototype { ParamName = "third", Position = 0 });
            Assert.Equal("third", parameters.GetForPosition(0).ParamName);
        }

        [Fact]
        public void ADetachLetsThroughTheLinksWaitingBehindAStoppedOne()
        {
            var debugger = new global::RaltaRix.Automation.Debugging.AutomationDebugger(
                Moq.Mock.Of<global::RaltaRix.Automation.Debugging.IBreakpointService>(), Moq.Mock.Of<global::RaltaRix.Automation.Debugging.IRunToInterruptService>(),
                Moq.Mock.Of<Torrovio.Shared.ILogger>(), Moq.Mock.Of<Torrovio.RaltaRix.Services.ISafeEventInvokerService>());
            var stopped = new System.Threading.ManualResetEvent(false);
            debugger.LinkStopped += (sender, e) => stopped.Set();
            debugger.Attach();
            debugger.Pause();

            System.Threading.Thread first = Interrupting(debugger, 1);
            Assert.True(stopped.WaitOne(5000));
            System.Threading.Thread second = Interrupting(debugger, 2);
            Assert.False(second.Join(200));

            debugger.Detach();
            Assert.True(first.Join(5000));
            Assert.True(second.Join(5000));
        }

        // A link of its own automation thread reaching the debugger.
        private static System.Threading.Thread Interrupting(global::RaltaRix.Automation.Debugging.AutomationDebugger debugger, int linkPartId)
        {
            var interruptible = new Moq.Mock<IInterruptable>();
            interruptible.SetupProperty(i => i.IsInterrupted);
            interruptible.Setup(i => i.DesignComponentId).Returns(new ComponentIdentity("Automation-1"));
            var thread = new System.Threading.Thread(() => debugger.Interrupt(interruptible.Object, linkPartId, true, 0, false, false)) { IsBackground = true };
            thread.Start();
            return thread;
        }
    }
}
