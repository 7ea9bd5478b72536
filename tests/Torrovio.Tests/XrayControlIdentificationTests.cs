using System.Collections.Generic;
using Moq;
using Torrovio.Xray;
using Torrovio.Xray.DataLoaders;
using Torrovio.Xray.DotNet;
using Xunit;

namespace Torrovio.Tests
{
    /// <summary>Xray's .NET control identification (Torrovio.Xray.DotNet): container neighbours and child behaviour.</summary>
    public class XrayControlIdentificationTests
    {
        private static Mock<IFrameworkServices> Services(object container, Dictionary<object, ControlRect> rects)
        {
            var services = new Mock<IFrameworkServices>();
            services.Setup(s => s.FrameworkName).Returns("Test267");
            int count = rects.Count, depth = 1;
            services.Setup(s => s.GetChildRects(container, out count, out depth)).Returns(rects);
            return services;
        }

        [Fact]
        public void GetChildrenAttributes_FindsLeftAndRightNeighboursOfEachChild()
        {
            object container = new object(), a = "a", b = "b", c = "c";
            var rects = new Dictionary<object, ControlRect>
            {
                [a] = new ControlRect(0, 0, 20, 10),
                [b] = new ControlRect(30, 0, 20, 10),
                [c] = new ControlRect(60, 0, 20, 10),
            };
            var ghost = new Ghost();

            Assert.True(ContainerAttributes.GetChildrenAttributes(Services(container, rects).Object, container, ghost));

            Assert.Equal(new List<object> { a, c, null, null }, ghost.Neighbors[b]);
            Assert.Equal(new List<object> { null, b, null, null }, ghost.Neighbors[a]);
            Assert.Equal(ContainerChildBehavior.Static, ghost.ContainerChildBehavior);
        }

        [Fact]
        public void GetChildrenAttributes_MarksContainerDynamicOnlyWhenChildrenMove()
        {
            object container = new object(), a = "a", b = "b";
            var rects = new Dictionary<object, ControlRect>
            {
                [a] = new ControlRect(0, 0, 20, 10),
                [b] = new ControlRect(30, 0, 20, 10),
            };
            var ghost = new Ghost();
            var services = Services(container, rects).Object;

            ContainerAttributes.GetChildrenAttributes(services, container, ghost);
            ContainerAttributes.GetChildrenAttributes(services, container, ghost);
            Assert.Equal(ContainerChildBehavior.Static, ghost.ContainerChildBehavior);

            rects[b] = new ControlRect(30, 40, 20, 10);
            ContainerAttributes.GetChildrenAttributes(services, container, ghost);
            Assert.Equal(ContainerChildBehavior.Dynamic, ghost.ContainerChildBehavior);
        }

        [Fact]
        public void GetChildrenAttributes_KeepsTheDefaultTolerancesWhenTheFrameworkConfigHasNoNeighborsTechnique()
        {
            object container = new object(), a = "a", b = "b";
            var rects = new Dictionary<object, ControlRect>
            {
                [a] = new ControlRect(0, 0, 20, 10),
                [b] = new ControlRect(30, 0, 20, 10),
            };
            var framework = new XrayFramework { Name = "Test267NoNeighbors" };
            framework.Techniques.Add(XrayTechniqueConfig.GetXrayTechniqueConfig("Relative Position"));
            XrayConfig.Frameworks.Add(framework);
            try
            {
                var services = Services(container, rects);
                services.Setup(s => s.FrameworkName).Returns("Test267NoNeighbors");
                var ghost = new Ghost();

                Assert.True(ContainerAttributes.GetChildrenAttributes(services.Object, container, ghost));
                Assert.Equal(new List<object> { a, null, null, null }, ghost.Neighbors[b]);
            }
            finally
            {
                XrayConfig.Frameworks.Remove(framework);
            }
        }

        [Fact]
        public void ControlIdentificationStartsWhenTwoTechniquesShareAPriority()
        {
            var services = new Mock<IFrameworkServices>();
            services.Setup(s => s.FrameworkName).Returns("Test267Priorities");
            XrayTechniqueConfig relativePosition = XrayTechniqueConfig.GetXrayTechniqueConfig("Relative Position");
            relativePosition.Priority = 1; // the default priority of Attribute Path
            services.Setup(s => s.GetTechniqueConfigs()).Returns(new HashSet<XrayTechniqueConfig> { XrayTechniqueConfig.GetXrayTechniqueConfig("Attribute Path"), relativePosition });

            ControlIdentificationEngine.InitializeControlIdentificationForInjection(services.Object, new Mock<IDataLoader<List<Ghost>, string>>().Object, "db");

            Assert.NotNull(ControlIdentificationEngine.GetControlIdentifier(services.Object));
        }

        [Fact]
        public void GetChildrenAttributes_RefusesNullContainer()
        {
            Assert.False(ContainerAttributes.GetChildrenAttributes(new Mock<IFrameworkServices>().Object, null, new Ghost()));
        }
    }
}
