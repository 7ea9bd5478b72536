using System.Collections.Generic;
using Moq;
using RaltaRix.Adapters.ExpressTranslators;
using RaltaRix.CrossPlatform.Prototypes;
using RaltaRix.ExpressTranslators.Design;
using Torrovio.Remoting.ExpressTranslators;
using Xunit;

namespace Torrovio.Tests
{
    public class RaltaRixExpressTranslatorsDesignTests
    {
        private static ReturnInfo Success(object value) =>
            new ReturnInfo { Status = ResultStatus.Success, ObjectInfo = ObjectInfoHelper.CreateObjectInfo(value) };

        [Fact]
        public void PropertyOfARemoteObjectIsListedEditedThroughItsParentHandleAndReadBack()
        {
            var control = new Mock<IExpressVirtualControlTarget>();
            control.As<IExpressTarget>().Setup(t => t.GetMembers("Demo.Grid", true, true, true)).Returns(new TypePrototypeSlim
            {
                Properties = new List<PropertyPrototypeSlim> { new PropertyPrototypeSlim { Name = "Width", TypeName = "System.Int32", CanRead = true, CanWrite = true } }
            });
            control.Setup(c => c.SetProperty(42UL, "Width", It.Is<ObjectInfo>(o => (int)o.Value == 7))).Returns(Success(null));
            control.Setup(c => c.GetProperty(42UL, "Width")).Returns(Success(7));

            var grid = new TranslatorObjectPropertyGrid();
            var root = new TranslatorObjectNode(grid, null, "grid", control.Object, "Demo.Grid",
                new ObjectInfo { TypeName = "Demo.Grid", Handle = 42, IsReference = true }, true);
            var width = new TranslatorObjectNode(grid, root, "Width", control.Object, "System.Int32", ObjectInfoHelper.CreateObjectInfo(5), true);

            Assert.True(root.IsExpandable);
            Assert.False(root.CanModify);
            Assert.Equal("<Ref>", root.Value);
            Assert.Equal("Width", Assert.Single(root.Properties).Name);
            Assert.True(width.CanModify);
            Assert.Equal(5, width.Value);

            width.Value = 7;

            Assert.Equal(7, width.Value);
            control.Verify(c => c.SetProperty(42UL, "Width", It.IsAny<ObjectInfo>()), Times.Once());
        }

        [Fact]
        public void NullValueIsShownAndNotExpandedAndAReferenceIsNeverModifiable()
        {
            var control = new Mock<IExpressVirtualControlTarget>();
            var grid = new TranslatorObjectPropertyGrid();
            var empty = new TranslatorObjectNode(grid, null, "Tag", control.Object, "System.Object", ObjectInfoHelper.CreateObjectInfo(null, typeof(object)), true);
            var reference = new TranslatorObjectNode(grid, null, "Font", control.Object, "System.Drawing.Font",
                new ObjectInfo { TypeName = "System.Drawing.Font", Handle = 3, IsReference = true }, true);

            Assert.Equal("<Null>", empty.Value);
            Assert.False(empty.IsExpandable);
            Assert.False(reference.CanModify);
            Assert.Equal(3UL, reference.RemoteHandle);
        }
    }
}
