using System;
using System.ComponentModel;
using System.Linq;
using Moq;
using RaltaRix.Adapters;
using RaltaRix.Design;
using Torrovio.Applications.Metrics.Calculators;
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
    }
}
