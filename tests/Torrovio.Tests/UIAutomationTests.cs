using System;
using System.Collections;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Moq;
using Torrovio.Remoting;
using Torrovio.UIAutomation;
using Torrovio.UIAutomation.ControlWrappers;
using Torrovio.UIAutomation.DialogMonitoring;
using UIAutomationClient;
using Xunit;

namespace Torrovio.Tests
{
    public class UIAutomationTests
    {
        [Fact]
        public void ARuntimeIdIsWrittenInHexAndAMissingOneAsEmpty()
        {
            Assert.Equal("[2A,FF,3]", new[] { 42, 255, 3 }.RuntimeIdToString());
            Assert.Equal("[]", UIAutomationUtilities.RuntimeIdToString(null));
        }

        [Fact]
        public void AChildWalkWhoseNextSiblingFailsEndsWithTheChildrenFound()
        {
            var child = new Mock<IUIAutomationElement>();
            child.Setup(e => e.GetRuntimeId()).Returns(new[] { 7 });
            var walker = new Mock<IUIAutomationTreeWalker>();
            walker.Setup(w => w.GetFirstChildElement(It.IsAny<IUIAutomationElement>())).Returns(child.Object);
            walker.Setup(w => w.GetNextSiblingElement(It.IsAny<IUIAutomationElement>())).Throws(new COMException("invalid data"));
            var automation = new Mock<IUIAutomation>();
            automation.Setup(a => a.ControlViewWalker).Returns(walker.Object);
            FieldInfo single = typeof(UIAutomationUtilities).GetField("sUIAutomation", BindingFlags.NonPublic | BindingFlags.Static);
            object saved = single.GetValue(null);
            single.SetValue(null, automation.Object);
            try
            {
                var wrapper = (UIAutomationControlWrapper)Activator.CreateInstance(typeof(UIAutomationControlWrapper), BindingFlags.NonPublic | BindingFlags.Instance, null,
                    new object[] { new Mock<IUIAutomationElement>().Object, default(IpcUri), new Mock<UIAutomationDialogMonitor>().Object, null }, null);
                MethodInfo walk = typeof(UIAutomationControlWrapper).GetMethod("GetUntrackedChildControlsRecursive", BindingFlags.NonPublic | BindingFlags.Instance);
                var children = Task.Run(() => (IList)walk.Invoke(wrapper, new object[] { wrapper.Uri, new Mock<VirtualDialogTarget>().Object }));
                Assert.True(children.Wait(TimeSpan.FromSeconds(10)), "the walk of the children does not end");
                Assert.Equal(1, children.Result.Count);
            }
            finally
            {
                single.SetValue(null, saved);
            }
        }
    }
}
