using System;
using System.ComponentModel;
using RaltaRix.Design;
using Xunit;

namespace Torrovio.Tests
{
    public class RaltaRixDesignTests
    {
        [Fact]
        public void TargetFrameworkShowsAndReadsItsDescription()
        {
            // The property grid finds the converter through the enum's TypeConverter attribute.
            TypeConverter converter = TypeDescriptor.GetConverter(typeof(TargetFramework));

            Assert.IsType<TargetFrameworkConverter>(converter);
            Assert.Equal(".NET Framework 4.8", converter.ConvertToString(TargetFramework.v48));
            Assert.Equal(TargetFramework.v472, converter.ConvertFromString(".NET Framework 4.7.2"));
            Assert.Equal(TargetFramework.v461, converter.ConvertFromString("v4.6.1"));
            // Neither a description nor a short name: the enum's own names still read.
            Assert.Equal(TargetFramework.v47, converter.ConvertFromString("v47"));
            Assert.ThrowsAny<Exception>(() => converter.ConvertFromString(".NET Framework 9"));
        }

        [Fact]
        public void ReferenceServiceFollowsTheContainer()
        {
            using (var container = new System.ComponentModel.Container())
            {
                var first = new System.ComponentModel.Component();
                var second = new System.Windows.Forms.Timer();
                container.Add(first, "first");
                container.Add(second, "second");
                var service = new ReferenceService(container);

                Assert.Same(second, service.GetReference("second"));
                Assert.Equal("first", service.GetName(first));
                Assert.Equal(new object[] { second }, service.GetReferences(typeof(System.Windows.Forms.Timer)));
                Assert.Equal(2, service.GetReferences().Length);

                container.Remove(first);
                Assert.Null(service.GetComponent(first));
                Assert.Null(service.GetName(first));
                Assert.Null(service.GetReference("first"));
                Assert.Null(service.GetReference(null));
            }
        }

        [Fact]
        public void ConnectableTypeResolvesByNameWhereItsAssemblyIsMerged()
        {
            // The assembly named in the attribute no longer exists on its own: the type is found by its full name.
            var byName = new ConnectableTypeAttribute("RaltaRix.Design.ReferenceService", "RaltaRix.Design");
            Assert.Same(typeof(ReferenceService), byName.Type);

            Assert.Same(typeof(System.ComponentModel.Component), new ConnectableTypeAttribute(typeof(System.ComponentModel.Component)).Type);
            Assert.Null(new ConnectableTypeAttribute("RaltaRix.Automation.NoSuchHost", "RaltaRix.Automation").Type);
            Assert.Throws<ArgumentNullException>(() => new ConnectableTypeAttribute(null, "RaltaRix.Automation"));
        }

        [ProvidesKey("Screen")]
        [ProvidesKey("Window")]
        private class KeyedBase : System.ComponentModel.Component
        {
        }

        [UnProvidesKey("Screen")]
        private class KeyedDerived : KeyedBase
        {
        }

        [ProvidesKey("Screen")]
        [ProvidesKey("Screen", true)]
        private class KeyedTwice : System.ComponentModel.Component
        {
        }

        [Fact]
        public void ProvidesKeysHonourUnProvidesAndRefuseTwice()
        {
            var names = Array.ConvertAll(global::RaltaRix.Utils.HierarchyHelper.GetProvidesKeyAttributes(typeof(KeyedDerived)), a => a.Name);
            Assert.Equal(new[] { "Window" }, names);
            Assert.Equal(2, global::RaltaRix.Utils.HierarchyHelper.GetProvidesKeyAttributes(typeof(KeyedBase)).Length);
            Assert.Throws<ApplicationException>(() => global::RaltaRix.Utils.HierarchyHelper.GetProvidesKeyAttributes(typeof(KeyedTwice)));
        }

        [Fact]
        public void ConnectableIndexServiceReportsARemovedConnectableAsRemoved()
        {
            var provider = new Moq.Mock<IServiceProvider>();
            provider.Setup(p => p.GetService(typeof(IComponentIndexService))).Returns(Moq.Mock.Of<IComponentIndexService>());
            provider.Setup(p => p.GetService(typeof(IDesignerShell))).Returns(Moq.Mock.Of<IDesignerShell>());
            var service = new ConnectableIndexService(provider.Object);
            var reported = new System.Collections.Generic.List<string>();
            service.ConnectableAdded += (s, e) => reported.Add("added");
            service.ConnectableRemoved += (s, e) => reported.Add("removed");

            // The index service's reload hooks the cache, and its component removal goes to the cache.
            var flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;
            typeof(ConnectableIndexService).GetMethod("mComponentIndexService_Reloaded", flags).Invoke(service, new object[] { null, EventArgs.Empty });
            typeof(ConnectableIndexService).GetMethod("ComponentIndexService_ComponentRemoved", flags).Invoke(service,
                new object[] { null, new System.ComponentModel.Design.ComponentEventArgs(Moq.Mock.Of<global::RaltaRix.Automation.IConnectableHost>()) });

            Assert.Equal(new[] { "removed" }, reported);
        }

        [Fact]
        public void ConnectableIndexServiceReportsARenameAndAClearedIndexAsChanges()
        {
            var index = new Moq.Mock<IExtendedComponentIndexService>();
            var changes = new Moq.Mock<System.ComponentModel.Design.IComponentChangeService>();
            var provider = new Moq.Mock<IServiceProvider>();
            provider.Setup(p => p.GetService(typeof(IComponentIndexService))).Returns(index.Object);
            provider.Setup(p => p.GetService(typeof(IDesignerShell))).Returns(Moq.Mock.Of<IDesignerShell>());
            provider.Setup(p => p.GetService(typeof(System.ComponentModel.Design.IComponentChangeService))).Returns(changes.Object);
            var service = new ConnectableIndexService(provider.Object);
            int changed = 0;
            service.Changed += (s, e) => changed++;

            changes.Raise(c => c.ComponentRename += null, new System.ComponentModel.Design.ComponentRenameEventArgs(new System.ComponentModel.Component(), "old", "new"));
            index.Raise(i => i.Reloaded += null, EventArgs.Empty);
            index.Raise(i => i.Cleared += null, EventArgs.Empty);

            Assert.Equal(2, changed);
        }
    }
}
