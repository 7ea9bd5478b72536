using System;
using System.Drawing;
using System.IO;
using System.Linq;
using RaltaRix.Adapters.Web.Universal.Common;
using RaltaRix.Adapters.Web.Universal.Service;
using Xunit;

namespace Torrovio.Tests
{
    public class WebUniversalTests
    {
        [Fact]
        public void ProfilesAreTheUserDataFoldersWithExtensions()
        {
            string userData = Path.Combine(Path.GetTempPath(), "web014-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(userData, "Default", "Extensions"));
            Directory.CreateDirectory(Path.Combine(userData, "Profile 1", "Extensions"));
            Directory.CreateDirectory(Path.Combine(userData, "Profile 1", "Local Extension Settings"));
            Directory.CreateDirectory(Path.Combine(userData, "Crashpad"));
            try
            {
                var profiles = BrowserHelper.GetProfileLocations(BrowserType.Chrome, userData);
                Assert.Equal(new[] { "Default", "Profile 1" }, profiles.Select(p => p.Name).OrderBy(n => n));

                string path = userData;
                var settings = BrowserHelper.GetProfileLocations(BrowserType.Edge, ref path, out UserDataLocationInfo location);
                Assert.Equal(UserDataLocationInfo.CommandLine, location);
                Assert.Equal("Profile 1", settings.Single().Parent.Name);
            }
            finally
            {
                Directory.Delete(userData, true);
            }
        }

        [Fact]
        public void ProfileArgumentsAreReadFromTheCommandLine()
        {
            const string arguments = "--user-data-dir=\"C:\\My Data\" --profile-directory=Profile 2 --new-window";

            Assert.Equal("C:\\My Data", MultiProfileHelper.GetArgument(arguments, MultiProfileHelper.USER_DATA_DIR_ARGUMENT));
            Assert.Equal("Profile", MultiProfileHelper.GetArgument(arguments, MultiProfileHelper.PROFILE_DIRECTORY_ARGUMENT));
            Assert.Equal(string.Empty, MultiProfileHelper.GetArgument("--new-window", MultiProfileHelper.PROFILE_DIRECTORY_ARGUMENT));
            Assert.Equal("Torrovio_2_Chrome_ProfileSupported_Mutex", MultiProfileHelper.GetProfileMutexName(BrowserType.Chrome));
            Assert.Equal("Chrome_1A2B", MultiProfileHelper.GetProfileInfixName("Chrome", new IntPtr(0x1A2B)));
        }

        [Fact]
        public void PolicyPathVariablesExpandForTheCurrentUser()
        {
            Assert.Equal(Environment.UserName + "\\Chrome", ChromiumPolicyPathParser.ExpandVariables("${USER_NAME}\\Chrome", true));
            Assert.Equal(Environment.MachineName + "\\${unknown}", ChromiumPolicyPathParser.ExpandVariables("${machine_name}\\${unknown}", true));
        }

        // The window list itself comes from user32 (EnumWindows), which Mono does not provide; the rule a
        // browser window's size and place are compared by runs anywhere.
        private sealed class ScaledWindowFinder : BrowserWindowFinder
        {
            public ScaledWindowFinder() : base(null, false, false)
            {
            }

            public bool AreSame(int scaled, int unscaled, bool horizontal, Point scaleFactor)
            {
                return AreDimensionsSameWithScaling_Internal(scaled, unscaled, horizontal, 5, scaleFactor);
            }
        }

        [Fact]
        public void BrowserWindowDimensionsMatchWithinToleranceOfTheScaleFactor()
        {
            var finder = new ScaledWindowFinder();
            var scale = new Point(15000, 10000); // 150% across, 100% down

            Assert.True(finder.AreSame(1200, 800, true, scale));
            Assert.True(finder.AreSame(1205, 800, true, scale));
            Assert.False(finder.AreSame(1206, 800, true, scale));
            Assert.True(finder.AreSame(800, 800, false, scale));
            Assert.False(finder.AreSame(1200, 800, false, scale));
        }
    }
}
