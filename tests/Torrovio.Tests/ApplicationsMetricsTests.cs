using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Moq;
using RaltaRix.Adapters;
using RaltaRix.Design;
using Torrovio.Applications.Metrics.Calculators;
using Torrovio.Applications.Metrics.Calculators.Xray;
using Torrovio.Applications.Metrics.Models;
using Torrovio.Applications.Metrics.Services;
using Torrovio.Core.ComponentServices;
using Torrovio.Shared;
using Xunit;

namespace Torrovio.Tests
{
    public class ApplicationsMetricsTests
    {
        // Application metrics: each run gets the next id and is reported when it ends; the X-ray manager computes the
        // metrics of its calculators fitting the kind and technology only for an application with X-ray Vision on,
        // asking for the technology in the description when the application has both; one without reports none.
        [Fact]
        public void MetricsOfAnApplicationAreComputedOnlyWithXrayVision()
        {
            var withXray = new ComponentIdentity(Guid.NewGuid().ToString());
            var without = new ComponentIdentity(Guid.NewGuid().ToString());
            var components = new Mock<IComponentDictionaryService>();
            components.Setup(c => c.Get(withXray, true)).Returns(Mock.Of<IAdapter>(a => a.EnableXrayVision == true));
            components.Setup(c => c.Get(without, true)).Returns(Mock.Of<IAdapter>(a => a.EnableXrayVision == false));
            var runner = new Mock<ITaskRunner>();
            runner.Setup(r => r.Run(It.IsAny<Action>())).Callback((Action a) => a());
            var metrics = new ApplicationMetricManager(runner.Object, components.Object, null, null);
            var calculator = new Mock<IMetricCalculator>();
            calculator.Setup(c => c.ComponentType).Returns(ComponentType.Adapter);
            var files = new Metric();
            calculator.Setup(c => c.ComputeMetric(withXray, It.IsAny<IMetricManager>())).Returns(files);
            var both = TechType.DotNet | TechType.Web;
            var calculators = Mock.Of<ICalculatorManager>(m => m.GetCalculatorsForTypes(ComponentType.Adapter, both) == new[] { calculator.Object });
            metrics.RegisterManager(new XrayMetricManager(metrics, components.Object, null, calculators, null, Mock.Of<ILogger>()));
            ApplicationMetricsEventArgs ended = null;
            metrics.MetricComputationEnded += (s, e) => ended = e;

            Assert.Equal(1, metrics.ComputeMetrics(withXray, ComponentType.Adapter, both));
            Assert.Equal(1, ended.RunId);
            Assert.Same(files, ended.MetricComputationResult.Metrics.Single().CurrentValue);
            calculator.Verify(c => c.Update(true));

            Assert.Equal(2, metrics.ComputeMetrics(without, ComponentType.Adapter, both));
            Assert.Equal(2, ended.RunId);
            Assert.Empty(ended.MetricComputationResult.Metrics);
            Assert.Throws<ArgumentNullException>(() => metrics.ComputeMetrics(ComponentIdentity.Empty, ComponentType.Adapter, both));
        }

        // The X-ray file list of a web application names each document with its X-ray file and leaves out a document whose
        // X-ray file is not there (<none> when no document has one); a control without an X-ray guid has no ghost.
        [Fact]
        public void XrayFileListLeavesOutADocumentWithoutItsXrayFile()
        {
            var id = new ComponentIdentity(Guid.NewGuid().ToString());
            var home = new Mock<IMatchControl>();
            home.Setup(d => d.TargetType).Returns(typeof(System.Xml.XmlDocument));
            home.Setup(d => d.XrayGuid).Returns("9a7e");
            home.Setup(d => d.Name).Returns("Home");
            var login = new Mock<IMatchControl>();
            login.Setup(d => d.TargetType).Returns(typeof(System.Xml.XmlDocument));
            login.Setup(d => d.XrayGuid).Returns("4f1c");
            var container = Mock.Of<IContainer>(c => c.Components == new ComponentCollection(new IComponent[] { home.Object, login.Object }));
            var adapter = Mock.Of<IAdapter>(a => a.IsUWA == true && a.Site == Mock.Of<ISite>(s => s.Container == container));
            var components = Mock.Of<IComponentDictionaryService>(c => c.Get(id, true) == adapter);
            var info = Mock.Of<IComponentInfoService>(i => i.IsDesignComponentKind(id, Torrovio.RaltaRix.DesignComponentKind.Adapter) == true);
            var calculator = new XrayFileListCalculator(info, null, components, null, Mock.Of<ILogger>());
            var files = new List<GhostListModel>();
            var xray = Mock.Of<IXrayMetricManager>(x => x.GetGhostListModels(id, TechType.DotNet | TechType.Web) == files);

            Assert.Equal(new[] { "<none>" }, (IEnumerable<string>)calculator.ComputeMetric(id, xray).Value);
            files.Add(new GhostListModel { XrayDbFileName = System.IO.Path.Combine("xray", "9a7e.xray.db") });
            Assert.Equal(new[] { "Home (9a7e)" }, (IEnumerable<string>)calculator.ComputeMetric(id, xray).Value);
            Assert.Null(new GhostHelperService(components, Mock.Of<ILogger>()).GetGhostByComponentId(id, files));
        }
    }
}
