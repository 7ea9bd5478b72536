using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Moq;
using RaltaRix.Adapters.Web.Universal;
using RaltaRix.Adapters.Web.Universal.Common;
using RaltaRix.Adapters.Web.Universal.MultiProfile;
using RaltaRix.Adapters.Web.Universal.Service;
using Xunit;

namespace Torrovio.Tests
{
    public class UniversalWebTests
    {
        [Fact]
        public void ProfileConverterListsTheProfilesOfTheAdaptersUserDataDirectory()
        {
            string userData = Path.Combine(Path.GetTempPath(), "uwa-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(userData, "Default", "Extensions"));
            Directory.CreateDirectory(Path.Combine(userData, "Profile 1", "Extensions"));
            Directory.CreateDirectory(Path.Combine(userData, "Crashpad", "reports"));
            try
            {
                var adapter = new UniversalWebAdapter { BrowserType = BrowserType.Chrome, UserDataDirectory = userData };
                var context = new Mock<ITypeDescriptorContext>();
                context.Setup(c => c.Instance).Returns(adapter);

                var profiles = new ProfileConverter().GetStandardValues(context.Object).Cast<string>().OrderBy(p => p).ToList();

                Assert.Equal(new[] { "Default", "Profile 1" }, profiles);
            }
            finally
            {
                Directory.Delete(userData, true);
            }
        }

        [Fact]
        public void ArgumentsOfTheAdapterWinOverItsProfileAndUserDataProperties()
        {
            var adapter = new UniversalWebAdapter { Profile = "Default", UserDataDirectory = "/data/props" };
            Assert.Equal("Default", MultiProfileHelper.GetProfile(adapter));

            adapter.AdditionalArguments = "--incognito --profile-directory=\"Profile 2\" --user-data-dir=/data/args/";

            Assert.Equal("Profile 2", MultiProfileHelper.GetProfile(adapter));
            Assert.Equal("/data/args", MultiProfileHelper.GetUserDataDirectory(adapter));
        }

        [Fact]
        public void ConnectionOfAnotherBrowserIsNotPairedToTheAdapter()
        {
            var adapter = new UniversalWebAdapter { BrowserType = BrowserType.Chrome };
            var proxy = new SharingServiceProxy(null);
            var edgeService = new UniversalWebSharingService(null)
            {
                ProfileConnectionData = new ProfileConnectionData(new IntPtr(0x1234), 42, "Default", UserDataLocationInfo.Default, "/data") { BrowserType = BrowserType.Edge }
            };

            ConnectionMatchingHelper.TryMatchProxyToSharingServices(
                new KeyValuePair<UniversalWebAdapter, SharingServiceProxy>(adapter, proxy),
                new List<UniversalWebSharingService> { edgeService });

            Assert.False(proxy.IsPairedToSharingService);
        }
    }
}
