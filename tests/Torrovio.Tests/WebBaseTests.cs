using System;
using System.Collections;
using System.Threading;
using Moq;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Virtual.VirtualTargets;
using RaltaRix.Adapters.Web.WebBase;
using RaltaRix.Adapters.Web.WebBase.ConnectableHosts;
using RaltaRix.Adapters.Web.WebBase.Controls;
using RaltaRix.Adapters.Web.WebBase.Targets;
using RaltaRix.Adapters.Windows;
using RaltaRix.Automation;
using RaltaRix.Virtual.Web.Interfaces;
using Torrovio.Remoting;
using Xunit;

namespace Torrovio.Tests
{
    public class WebBaseTests
    {
        // The universal web adapter takes a page only when its host and path match one of the accepted domains.
        [Fact]
        public void AcceptedDomainsAdmitOnlyMatchingPages()
        {
            Assert.True(new AcceptedObjectList<AcceptedDomain>().IsObjectAccepted("http://any.org/page"));

            var accepted = new AcceptedObjectList<AcceptedDomain>
            {
                new AcceptedDomain { Mode = TextMatchMode.Wildcard, Domain = "shop.example.com/*" },
                new AcceptedDomain { Mode = TextMatchMode.Wildcard, Domain = "*.intranet.local/*" },
            };
            Assert.True(accepted.IsObjectAccepted("https://shop.example.com/cart?id=1"));
            Assert.True(accepted.IsObjectAccepted("http://hr.intranet.local/people"));
            Assert.False(accepted.IsObjectAccepted("https://example.org/cart"));
            Assert.False(accepted.IsObjectAccepted("not a url"));
        }

        // Each web adapter that asks for the matching service is told that its X-ray application service is there.
        [Fact]
        public void EachAdapterIsToldItsXrayApplicationServiceIsAvailable()
        {
            for (int i = 0; i < 2; i++)
            {
                var adapter = new Mock<IAdapter>();
                adapter.Setup(a => a.ServiceContainer).Returns(new System.ComponentModel.Design.ServiceContainer());
                var xray = adapter.As<global::RaltaRix.Adapters.Xray.IXrayHost>();

                Assert.NotNull(HtmlUtilities.GetUniversalHtmlMatchingService(adapter.Object));
                xray.Verify(x => x.InvokeXrayApplicationServiceAvailable(), Times.Once());
            }
        }

        // A collection of the page's elements is read by foreach more than once, as a script walks a table's rows twice.
        [Fact]
        public void HtmlCollectionIsEnumeratedAgainAfterAForeach()
        {
            var first = new VirtualHtmlElementTarget();
            var second = new VirtualHtmlElementTarget();
            var collection = new VirtualHtmlCollection(new VirtualObject[] { first, second });

            var seen = new ArrayList();
            foreach (object element in collection) seen.Add(element);
            foreach (object element in collection) seen.Add(element);

            Assert.Equal(new object[] { first, second, first, second }, seen.ToArray());
        }

        private class Host : WaitForDownloadsHost
        {
            public Host() { mExecutionTracker = new Mock<IExecutionTracker>().Object; }

            public void Run(object instance, Hashtable inputs, Hashtable outputs)
            {
                DoCustomWork(instance, inputs, outputs, new ExecutionEventArgs(null, null, null));
            }
        }

        // The host runs its setup steps, gathers the downloads the browser starts meanwhile and waits until they are done.
        [Fact]
        public void WaitForDownloadsHostWaitsForTheDownloadsItsSetupStarts()
        {
            var native = new Mock<IVirtualBrowserDownloadManager>();
            var site = new Mock<System.ComponentModel.ISite>();
            site.Setup(x => x.GetService(typeof(IWindowsAdapter))).Returns(new Mock<IWindowsAdapter>().Object);
            var target = new VirtualBrowserDownloadManagerTarget { Site = site.Object };
            target.Initialize(new IpcUri(1, 2, 3), new object[] { native.Object }, null);
            var manager = new DownloadManager();
            manager.Initialize(target);
            Action<int, DownloadStatus> fire = (id, status) =>
            {
                native.Raise(n => n.DownloadStatusChanged += null, id, "report" + id + ".csv", status, false, "{}");
                Thread.Sleep(100);
            };

            var host = new Host();
            host.SetupStarted += (sender, e) =>
            {
                fire(1, DownloadStatus.Started); fire(2, DownloadStatus.Started);
                fire(1, DownloadStatus.InProgress); fire(2, DownloadStatus.InProgress);
                ThreadPool.QueueUserWorkItem(_ => { Thread.Sleep(1000); fire(1, DownloadStatus.Done); fire(2, DownloadStatus.Done); });
            };
            var outputs = new Hashtable();
            host.Run(manager, new Hashtable { ["downloadStartTime"] = 1000, ["timeout"] = 10000 }, outputs);

            Assert.Equal(2, ((ArrayList)outputs["fileList"]).Count);
            Assert.Equal(WaitForDownloadsResult.Completed, outputs["Result"]);
        }

        // Without setup steps nothing is waited for; an instance that is no download manager is refused.
        [Fact]
        public void WaitForDownloadsHostWithoutSetupOrManager()
        {
            var outputs = new Hashtable();
            new Host().Run(new DownloadManager(), new Hashtable(), outputs);
            Assert.Empty((ArrayList)outputs["fileList"]);
            Assert.Equal(WaitForDownloadsResult.NoDownloadStarted, outputs["Result"]);

            Assert.Throws<ArgumentException>(() => new Host().Run(new object(), new Hashtable(), new Hashtable()));
        }
    }
}
