using System;
using System.ComponentModel.Design;
using System.Linq;
using System.Reflection;
using System.Xml;
using Moq;
using Northwoods.Go;
using RaltaRix.Automation;
using RaltaRix.Automation.Design;
using RaltaRix.Automation.Design.ConnectionBlocks;
using RaltaRix.Automation.Design.Debugging;
using RaltaRix.Automation.Design.Services;
using RaltaRix.Design;
using RaltaRix.Services;
using Torrovio.RaltaRix.Design;
using Xunit;

namespace Torrovio.Tests
{
    public class AutomationDesignBlocksTests
    {
        public class Sample
        {
            public string Text { get; set; }
            public event EventHandler Done;
            public void Run() => Done?.Invoke(this, EventArgs.Empty);
        }

        private static ConnectionPort Port(ConnectionBlock block, bool input, string member)
        {
            var port = new ConnectionPort(input, typeof(Sample).GetMember(member).Single(), ComponentIdentity.Empty, null);
            block.Add(port);
            return port;
        }

        // A block's text names the designer control, which holds a WPF scroll bar: once another test has asked Mono for that
        // control (and Mono, without WPF, failed it), no block can be made in this domain; a fresh domain has no such memory.
        private static void InFreshDomain(CrossAppDomainDelegate test)
        {
            AppDomain domain = AppDomain.CreateDomain("blocks", null, AppDomain.CurrentDomain.SetupInformation);
            try { domain.DoCallBack(test); } finally { AppDomain.Unload(domain); }
        }

        [Fact]
        public void LinkJoinsTwoBlocksAndIsSavedByTheirPartIds() => InFreshDomain(LinkJoinsTwoBlocks);

        private static void LinkJoinsTwoBlocks()
        {
            var first = new ConnectionBlock { PartID = 1 };
            var second = new ConnectionBlock { PartID = 2 };
            ConnectionPort done = Port(first, false, "Done");
            ConnectionPort run = Port(second, true, "Run");

            // drawn from the in port back to the out port: the link still runs from the event to the method
            var link = new AutomationLink { PartID = 3 };
            link.FromPort = run;
            link.ToPort = done;

            Assert.Same(done, link.SourcePort);
            Assert.Same(run, link.TargetPort);
            Assert.Same(first, link.FromBlock);
            Assert.Same(second, link.ToBlock);
            Assert.True(link.ExecutionLink);
            Assert.False(link.IsDataLink);
            Assert.True(done.Connected && run.Connected);
            Assert.Same(link, done.OutgoingLinks.Single());
            Assert.Same(link, run.IncomingLinks.Single());
            Assert.Empty(run.OutgoingLinks);

            XmlElement saved = link.Serialize(new XmlDocument(), "Link", null);
            XmlElement from = (XmlElement)saved.SelectSingleNode("From");
            XmlElement to = (XmlElement)saved.SelectSingleNode("To");
            Assert.Equal("3", saved.GetAttribute("PartID"));
            Assert.Equal(new[] { "1", "Done", "Event" }, new[] { from.GetAttribute("PartID"), from.GetAttribute("PortName"), from.GetAttribute("PortType") });
            Assert.Equal(new[] { "2", "Run", "Method" }, new[] { to.GetAttribute("PartID"), to.GetAttribute("PortName"), to.GetAttribute("PortType") });
        }

        [Fact]
        public void PropertyPortsMakeADataLinkAndAnInPortCannotStartOne() => InFreshDomain(PropertyPortsMakeADataLink);

        private static void PropertyPortsMakeADataLink()
        {
            var first = new ConnectionBlock { PartID = 1 };
            var second = new ConnectionBlock { PartID = 2 };
            ConnectionPort textOut = Port(first, false, "Text");
            ConnectionPort textIn = Port(second, true, "Text");

            var link = new AutomationLink { FromPort = textOut, ToPort = textIn };

            Assert.True(link.IsDataLink);
            Assert.False(link.ExecutionLink);
            Assert.Equal(typeof(string), textIn.DataType);
            Assert.True(textOut.IsValidFrom && !textOut.IsValidTo);
            Assert.True(textIn.IsValidTo && !textIn.IsValidFrom);
            textOut.IsConnectable = false;
            Assert.False(textOut.IsValidFrom);
        }

        // A block's data fitting whose member the sensitive data service names shows the lock, an image of the library.
        [Fact]
        public void ASensitiveDataFittingShowsItsLock() => InFreshDomain(SensitiveDataFittingShowsItsLock);

        private static void SensitiveDataFittingShowsItsLock()
        {
            var id = new ComponentIdentity("Automation-1\\Host-1");
            var services = new ServiceContainer();
            services.AddService(typeof(IAutomationThemeService), new AutomationThemeService(Mock.Of<IAutomationDebuggerService>(), Mock.Of<IStudioThemeService>(), Mock.Of<IAutomationDebuggerBridge>()));
            services.AddService(typeof(IAutomationUIBridge), Mock.Of<IAutomationUIBridge>());
            services.AddService(typeof(ISensitiveDataService), Mock.Of<ISensitiveDataService>(s => s.IsSensitive(It.IsAny<ComponentIdentity>(), It.IsAny<MemberInfo>())));
            var fitting = new DataFitting(id, new PropertyConnectionInfo("Password", typeof(string), true, true, null), services);

            var block = new FittingBlock();
            block.Initialize(fitting, Mock.Of<IConnectableHost>(h => h.UniqueId == id), services);

            GoImage lockImage = block.OfType<GoImage>().Single();
            Assert.NotNull(lockImage.Image);
            Assert.True(lockImage.Width > 0);
        }

        // A parameter's type list offers the four basic types also where the optional assemblies of MessageDetails and
        // SensitiveData cannot be loaded (here the product is one library).
        [Fact]
        public void AParametersTypeListOffersTheBasicTypes()
        {
            var names = new ParamTypeConverter().GetStandardValues(null).Cast<ParamType>().Select(t => t.DisplayName).ToList();

            Assert.Equal(new[] { "String", "Boolean", "Integer", "Float" }, names.Take(4));
            Assert.Equal("Browse...", names.Last());
        }

        [Fact]
        public void ASavedLinkWithoutItsToEndIsRejected()
        {
            var document = new XmlDocument();
            document.LoadXml("<Link PartID=\"3\"><From PartID=\"1\" PortName=\"Done\" PortType=\"Event\" /></Link>");
            var link = new AutomationLink();

            var error = Assert.Throws<InvalidAutomationLinkException>(() => link.Deserialize(document.DocumentElement.CreateNavigator(), null));
            Assert.Contains("To element", error.Message);
            Assert.Null(link.FromPort);
        }
    }
}
