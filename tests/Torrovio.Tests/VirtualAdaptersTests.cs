using RaltaRix.Adapters.Virtual.VirtualInterop;
using Torrovio.Interop;
using Torrovio.Memory;
using Torrovio.Remoting;
using Xunit;

namespace Torrovio.Tests
{
    public class VirtualAdaptersTests
    {
        private static readonly IpcUri sControl = new IpcUri(0x10, 2, 3, 4);

        [Fact]
        public void ControlCreatedMessageReachesTheContainerThroughSharedMemory()
        {
            SharedMemory.Initialize(null);
            var sent = new VirtualControlCreatedMessage
            {
                ContainerHwnd = new IpcHandle(0x1234),
                Uri = sControl,
                ParentUri = new IpcUri(0x10, 2, 3, 1),
                TargetType = "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualCheckBox, Torrovio.Product",
                VirtualInterfaceType = "RaltaRix.Virtual.Interfaces.IVirtualCheckBox",
                NativeType = "System.Windows.Forms.CheckBox",
                NativeVersion = "4.0.0.0"
            };

            VirtualControlCreatedMessage read;
            using (var written = new SharedMemory(sent))
            using (var opened = new SharedMemory(written.Handle, false) { FreeOnDispose = false })
            {
                read = (VirtualControlCreatedMessage)opened.ReadStructure(typeof(VirtualControlCreatedMessage));
            }

            Assert.Equal(sent.Uri, read.Uri);
            Assert.Equal(sent.ParentUri, read.ParentUri);
            Assert.Equal(sent.ContainerHwnd.ToIntPtr(), read.ContainerHwnd.ToIntPtr());
            Assert.Equal(sent.TargetType, read.TargetType);
            Assert.Equal(sent.VirtualInterfaceType, read.VirtualInterfaceType);
            Assert.Equal(sent.NativeType, read.NativeType);
            Assert.Equal(sent.NativeVersion, read.NativeVersion);
        }

        [Fact]
        public void LargeEventArgumentsTravelBesideTheDynamicRaiseEventMessage()
        {
            SharedMemory.Initialize(null);
            string args = "[\"" + new string('x', 4 * VirtualControlRaiseEventMessage.JsonArgsSize) + "\"]";
            var sent = new VirtualControlRaiseEventDynamicMessage { Uri = sControl, EventName = "TextChanged" };
            sent.MarshalArguments(args);

            VirtualControlRaiseEventDynamicMessage read;
            using (var written = new SharedMemory(sent))
            {
                read = (VirtualControlRaiseEventDynamicMessage)written.ReadStructure(typeof(VirtualControlRaiseEventDynamicMessage));
            }

            Assert.Equal("TextChanged", read.EventName);
            Assert.Equal(sControl, read.Uri);
            Assert.Equal(args, read.UnmarshalArguments());
        }
    }
}
