using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Linq;
using System.Reflection;
using System.Xml;
using Northwoods.Go;
using RaltaRix.Automation;
using RaltaRix.Automation.Design;
using RaltaRix.Automation.Design.Services;
using RaltaRix.Design;
using Xunit;

namespace Torrovio.Tests
{
    public class AutomationDesignTests
    {
        public class Sample
        {
            public string Text { get; set; }
            public int Count;
            public event EventHandler Done;
            public void Run() => Done?.Invoke(this, EventArgs.Empty);
            [ConnectableType(typeof(ConnectableToDoMethod))]
            public void Later() { }
            public class Nested { }
        }

        [ConnectionBlockColor(ConnectionBlockColor.Green)]
        public class GreenMethod : ConnectableMethod { }

        /// <summary>Resolves "Type, Assembly" names of the design's types from the one library that holds them.</summary>
        private class LibraryTypeResolution : ITypeResolutionService
        {
            public Type GetType(string name, bool throwOnError, bool ignoreCase) =>
                typeof(ConnectableHostDesignInfo).Assembly.GetType(name.Split(',')[0].Trim(), throwOnError, ignoreCase);
            public Type GetType(string name, bool throwOnError) => GetType(name, throwOnError, false);
            public Type GetType(string name) => GetType(name, false, false);
            public Assembly GetAssembly(AssemblyName name) => null;
            public Assembly GetAssembly(AssemblyName name, bool throwOnError) => null;
            public string GetPathOfAssembly(AssemblyName name) => null;
            public void ReferenceAssembly(AssemblyName name) { }
        }

        [Fact]
        public void HostFactoryGivesEachMemberKindItsHost()
        {
            MemberInfo Member(string name) => typeof(Sample).GetMember(name).Single();
            var id = new ComponentIdentity("Automation-1\\Sample-1");

            Assert.IsType<ConnectableMethod>(ConnectableHostFactory.CreateConnectableHost(Member("Run"), id, null, null));
            Assert.IsType<ConnectableEvent>(ConnectableHostFactory.CreateConnectableHost(Member("Done"), id, null, null));
            Assert.IsType<ConnectableProperties>(ConnectableHostFactory.CreateConnectableHost(Member("Text"), id, null, null));
            Assert.IsType<ConnectableProperties>(ConnectableHostFactory.CreateConnectableHost(Member("Count"), id, null, null));
            // a ConnectableType attribute on the member names the host
            Assert.IsType<ConnectableToDoMethod>(ConnectableHostFactory.CreateConnectableHost(Member("Later"), id, null, null));
            Assert.Throws<NotSupportedException>(() => ConnectableHostFactory.CreateConnectableHost(Member("Nested"), id, null, null));
            Assert.Throws<ArgumentException>(() => ConnectableHostFactory.CreateConnectableHost(typeof(Sample), id, null, null));
        }

        [Fact]
        public void HelperServiceFindsAHostsDesignerAndColour()
        {
            var service = new ConnectableHelperService(new LibraryTypeResolution());

            // ConnectableMethod names ConnectableMethodDesignInfo: a method block must host its member
            Assert.IsType<ConnectableMethodDesignInfo>(service.GetDesigner(new ConnectableMethod()));
            Assert.True(service.MustHostMember(new ConnectableMethod()));
            Assert.True(service.CanRenameInstance(new ConnectableMethod()));

            Assert.Equal(ConnectionBlockColor.Green, service.GetConnectionBlockColor(new GreenMethod()));
            Assert.Equal(ConnectionBlockColor.Default, service.GetConnectionBlockColor(new ConnectableMethod()));
            Assert.Throws<ArgumentNullException>(() => service.GetConnectionBlockColor(null));
        }
    

        [Fact]
        public void DocumentNumbersPartsFindsThemInGroupsAndRebuildsGroups()
        {
            var doc = new AutomationDocument(new Automator(), new ServiceContainer());
            var a = new GoNode();
            var b = new GoNode { PartID = 7 };
            doc.AddObject(b);
            doc.AddObject(a);
            Assert.Equal(8, a.PartID);

            var group = new Group(doc) { PartID = doc.GetNextPartID(), Text = "Login" };
            GoSubGraph parent = null;
            Assert.True(doc.ObjectsAreValidForSubGraph(new GoObject[] { a, b }, ref parent, false));
            Assert.Null(parent);
            doc.AddObjectsToSubGraph(group, new GoObject[] { a, b });
            doc.AddObject(group);
            Assert.Same(a, doc.FindPartID(8));
            // a grouped object and a top-level one make no group together
            var c = new GoNode();
            doc.AddObject(c);
            Assert.False(doc.ObjectsAreValidForSubGraph(new GoObject[] { a, c }, ref parent, false));

            var xml = new XmlDocument();
            var subGraphs = xml.CreateElement("SubGraphs");
            doc.SerializeSubGraph(group, null, subGraphs, xml, null, false);
            Group.Ungroup(group, null);
            doc.Remove(group);
            Assert.Null(doc.FindPartID(9));

            var loaded = doc.DeserializeSubGraph(subGraphs.FirstChild.CreateNavigator());
            doc.Add(loaded);
            Assert.Equal(9, loaded.PartID);
            Assert.Equal("Login", loaded.Text);
            Assert.Same(loaded, a.Parent);
            Assert.Same(loaded, b.Parent);

            doc.Remove(b, out bool removed);
            Assert.True(removed);
            Assert.Null(doc.FindPartID(7));
        }
    }
}
