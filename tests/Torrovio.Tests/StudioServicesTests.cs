using System;
using System.Linq;
using Moq;
using Torrovio.Core.Shared;
using Torrovio.Shared;
using Torrovio.Studio.Models;
using Torrovio.Studio.Services;
using Torrovio.Studio.Workspace;
using Xunit;

namespace Torrovio.Tests
{
    /// <summary>
    /// The studio's services that run without WPF.
    /// </summary>
    public class StudioServicesTests
    {
        // Recent workspaces: on start, entries whose file is gone are dropped; each workspace opened goes first,
        // once whatever the case of its path, the list keeps ten and is saved each time.
        [Fact]
        public void RecentWorkspaces_OpenedWorkspaceGoesFirstAndTheListKeepsTen()
        {
            var stored = new RecentWorkspaceModel();
            stored.Items.Add(new RecentWorkspaceItemModel { Location = @"C:\w\Gone.torrovioProject" });
            stored.Items.Add(new RecentWorkspaceItemModel { Location = @"C:\w\Kept.torrovioProject" });
            var configuration = new Mock<IConfigurationService>();
            configuration.Setup(c => c.Load(out stored)).Returns(true);
            var files = Mock.Of<IFileService>(f => f.FileExists(@"C:\w\Kept.torrovioProject") == true);
            var subscription = new SubscriberService<IWorkspaceEvents>();
            var recent = new RecentWorkspaceService(configuration.Object, Mock.Of<ILogger>(), Mock.Of<IWorkspaceService>(w => w.Subscription == subscription), files);

            recent.Initialize();
            Assert.Equal(new[] { @"C:\w\Kept.torrovioProject" }, recent.Model.Items.Select(i => i.Location));

            for (int i = 0; i < 10; i++)
            {
                subscription.Subscribers.Single().NotifyWorkspaceOpening($@"C:\w\P{i}.torrovioProject");
            }
            Assert.Equal("P9", recent.Model.Items.First().ProjectName);
            Assert.DoesNotContain(recent.Model.Items, i => i.Location == @"C:\w\Kept.torrovioProject");

            subscription.Subscribers.Single().NotifyWorkspaceOpening(@"c:\w\p3.torrovioproject");
            Assert.Equal(10, recent.Model.Items.Count);
            Assert.Equal(new[] { "p3", "P9", "P8" }, recent.Model.Items.Take(3).Select(i => i.ProjectName));
            Assert.Single(recent.Model.Items, i => i.ProjectName.Equals("P3", StringComparison.OrdinalIgnoreCase));
            configuration.Verify(c => c.Save(recent.Model), Times.Exactly(11));
            Assert.Throws<ArgumentNullException>(() => recent.SetMostRecent(""));
        }
    }
}
