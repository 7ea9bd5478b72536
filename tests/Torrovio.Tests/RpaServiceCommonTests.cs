using System;
using System.IO;
using System.Security;
using Moq;
using Newtonsoft.Json.Linq;
using Torrovio.Authentication.Configurations;
using Torrovio.RpaService.Common;
using Torrovio.RpaService.Common.Scheduling;
using Torrovio.Shared;
using Xunit;

namespace Torrovio.Tests
{
    /// <summary>
    /// The shared code of the RPA service: the weekly schedule, the service settings file, the machine
    /// credential store and the session manager's checks. The settings file and the machine store live in
    /// the all-users configuration folder (CommonConfig.xml from <see cref="SecurityConfigFixture"/>); what
    /// a test writes there is put back as it was.
    /// </summary>
    public class RpaServiceCommonTests : IClassFixture<SecurityConfigFixture>, IDisposable
    {
        private readonly Mock<ILogger> mLogger = new Mock<ILogger>();
        private readonly string mTemp = Path.Combine(Path.GetTempPath(), "RpaServiceCommonTests-" + Guid.NewGuid().ToString("N"));
        private readonly string mAllUsersPath;
        private readonly string mConfigFile;
        private readonly string mStoreFile;
        private readonly byte[] mOldConfig;
        private readonly byte[] mOldStore;
        private readonly bool mConfigFolderExisted;

        public RpaServiceCommonTests(SecurityConfigFixture fixture)
        {
            Loggers.Initialize(mLogger.Object);
            Directory.CreateDirectory(mTemp);

            mAllUsersPath = AppSettings.AllUsersPath;
            mConfigFile = Path.Combine(mAllUsersPath, "RpaService", "RpaService.config");
            mStoreFile = Path.Combine(mAllUsersPath, "SecureDataStore.dat");
            mConfigFolderExisted = Directory.Exists(Path.GetDirectoryName(mConfigFile));
            mOldConfig = File.Exists(mConfigFile) ? File.ReadAllBytes(mConfigFile) : null;
            mOldStore = File.Exists(mStoreFile) ? File.ReadAllBytes(mStoreFile) : null;
            // the machine's store starts empty, whatever another test or a run that died left in it; it is put back after
            File.Delete(mStoreFile);
        }

        public void Dispose()
        {
            Restore(mConfigFile, mOldConfig);
            Restore(mStoreFile, mOldStore);
            if (!mConfigFolderExisted && Directory.Exists(Path.GetDirectoryName(mConfigFile)))
                Directory.Delete(Path.GetDirectoryName(mConfigFile), true);
            Directory.Delete(mTemp, true);
        }

        private static void Restore(string file, byte[] content)
        {
            if (content != null)
                File.WriteAllBytes(file, content);
            else if (File.Exists(file))
                File.Delete(file);
        }

        private string WriteSchedule(string json)
        {
            var file = Path.Combine(mTemp, Guid.NewGuid().ToString("N") + ".json");
            File.WriteAllText(file, json);
            return file;
        }

        private bool LoadSettings(params (string Key, string Value)[] settings)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(mConfigFile));
            var xml = "<configuration><appSettings>";
            foreach (var (key, value) in settings)
                xml += $"<add key=\"{key}\" value=\"{value}\" />";
            File.WriteAllText(mConfigFile, xml + "</appSettings></configuration>");

            AppSettings.Settings.Clear();
            return AppSettings.TryLoadConfigFiles();
        }

        private static SecureString Secure(string text)
        {
            var secure = new SecureString();
            foreach (char c in text)
                secure.AppendChar(c);
            return secure;
        }

        [Fact]
        public void WeeklyScheduleIntervalsRunPastMidnightAndFromSaturdayIntoSunday()
        {
            var schedule = WeeklySchedule.FromFile(WriteSchedule(@"{
                ""Monday"":    { ""Enabled"": true,  ""StartTime"": ""22:00"", ""DurationMinutes"": 240, ""Workgroup"": ""Night"" },
                ""Wednesday"": { ""Enabled"": false, ""StartTime"": ""09:00"", ""DurationMinutes"": 60 },
                ""Saturday"":  { ""Enabled"": true,  ""StartTime"": ""23:00"", ""DurationMinutes"": 120 }
            }"));

            // 2030-01-07 is a Monday.
            Assert.False(schedule.IsInSchedule(new DateTime(2030, 1, 7, 21, 59, 0)));
            Assert.Null(schedule.CurrentSchedule);

            Assert.True(schedule.IsInSchedule(new DateTime(2030, 1, 7, 23, 30, 0)));
            Assert.Equal((DayOfWeek.Monday, "Night"), (schedule.CurrentSchedule.Day, schedule.CurrentSchedule.Workgroup));
            Assert.True(schedule.IsInSchedule(new DateTime(2030, 1, 8, 2, 0, 0)));
            Assert.False(schedule.IsInSchedule(new DateTime(2030, 1, 8, 2, 1, 0)));

            Assert.False(schedule.IsInSchedule(new DateTime(2030, 1, 9, 9, 30, 0)));

            Assert.True(schedule.IsInSchedule(new DateTime(2030, 1, 13, 0, 30, 0)));
            Assert.Equal(DayOfWeek.Saturday, schedule.CurrentSchedule.Day);
        }

        [Fact]
        public void WeeklyScheduleFileIsRefusedWhenMissingOrAnEnabledDayIsInvalid()
        {
            Assert.Throws<FileNotFoundException>(() => WeeklySchedule.FromFile(Path.Combine(mTemp, "none.json")));

            var badTime = Assert.Throws<ApplicationException>(() => WeeklySchedule.FromFile(WriteSchedule(
                @"{ ""Tuesday"": { ""Enabled"": true, ""StartTime"": ""soon"", ""DurationMinutes"": 10 } }")));
            Assert.Contains("Tuesday schedule: invalid start time soon", badTime.Message);

            var badDuration = Assert.Throws<ApplicationException>(() => WeeklySchedule.FromFile(WriteSchedule(
                @"{ ""Friday"": { ""Enabled"": true, ""StartTime"": ""08:00"", ""DurationMinutes"": -5 } }")));
            Assert.Contains("Friday schedule: invalid time duration -5", badDuration.Message);

            var disabled = WeeklySchedule.FromFile(WriteSchedule(
                @"{ ""Friday"": { ""Enabled"": false, ""StartTime"": ""soon"", ""DurationMinutes"": -5 } }"));
            Assert.False(disabled.IsInSchedule(new DateTime(2030, 1, 11, 8, 0, 0)));
        }

        [Fact]
        public void ServiceSettingsReadModeIgnoringCaseAndShutdownTimeoutOnlyInStartedMode()
        {
            Assert.True(LoadSettings(("Mode", "started"), ("ShutdownTimeout", "45"), ("RuntimeLaunchRetryCount", "2")));
            Assert.Equal((ServiceMode.Started, 45), (AppSettings.ServiceMode, AppSettings.ShutdownTimeout));
            Assert.Equal("2", AppSettings.Settings["runtimelaunchretrycount"]);
            Assert.Equal(AuthenticationType.Basic, AppSettings.AuthenticationType);

            Assert.True(LoadSettings(("Mode", "Started"), ("ShutdownTimeout", "later")));
            Assert.Equal(30, AppSettings.ShutdownTimeout);

            Assert.True(LoadSettings(("Mode", "Dynamic"), ("ShutdownTimeout", "45")));
            Assert.Equal((ServiceMode.Dynamic, 30), (AppSettings.ServiceMode, AppSettings.ShutdownTimeout));

            Assert.True(LoadSettings(("Mode", "Sometimes")));
            Assert.Equal(ServiceMode.Scheduled, AppSettings.ServiceMode);

            File.Delete(mConfigFile);
            Assert.False(AppSettings.TryLoadConfigFiles());
        }

        [Fact]
        public void ServiceSettingsWithABaseUrlAndNoProxyAddressLoad()
        {
            Assert.True(LoadSettings(("BaseURL", "https://manager.test")));
            Assert.Equal(("https://manager.test", ""), (AppSettings.RobotManagerBaseUrl, AppSettings.RobotManagerProxy));
            // back to the common configuration's server for the tests after
            Assert.True(LoadSettings());
        }

        [Fact]
        public void RobotCredentialsAreStoredByWorkgroupEncryptedForTheSchedulerAndRemoved()
        {
            CredentialHelper.AddEntry("WindowsUser", null, "robot", Secure("default-pw"), null, null);
            CredentialHelper.AddEntry("WindowsUser", "CORP", "blue-robot", Secure("blue-pw"), "Blue", null);

            Assert.True(CredentialHelper.GetRobotCredentials("Blue", null, out var domain, out var user, out var password, out var encrypted, out var error));
            Assert.Equal(("CORP", "blue-robot", "blue-pw", null), (domain, user, CredentialHelper.ToStringExtension(password), error));
            var info = JObject.Parse(CredentialHelper.Unprotect(encrypted));
            Assert.Equal("blue-robot", (string)info["windowsUser"]);
            Assert.Equal("blue-pw", CredentialHelper.Unprotect((string)info["windowsPassword"]));

            Assert.True(CredentialHelper.GetCredentials("WindowsUser", null, null, out domain, out user, out _, out _, useDpapi: true));
            Assert.Equal((".", "robot"), (domain, user));

            Assert.True(CredentialHelper.RemoveEntry("WindowsUser", null, "blue-robot", "Blue", null));
            Assert.True(CredentialHelper.RemoveEntry("WindowsUser", null, null, null, null));
            Assert.False(CredentialHelper.GetCredentials("WindowsUser", null, null, out _, out _, out _, out _, useDpapi: true));

            Assert.False(CredentialHelper.GetRobotCredentials("Green", null, out _, out _, out _, out encrypted, out error));
            Assert.Null(encrypted);
            Assert.Contains("Workgroup 'Green'", error);
            Assert.Throws<ArgumentException>(() => CredentialHelper.GetCredentials("Printer", null, null, out _, out _, out _, out _));
            Assert.Throws<ArgumentNullException>(() => CredentialHelper.EncryptCredentials(".", "robot", null));
        }

        [Fact]
        public void SessionManagerChecksItsArgumentsAndStopsWhenTheSchedulerIsNotBesideIt()
        {
            var manager = new SessionManager(false);

            Assert.Throws<ArgumentNullException>(() => manager.Login(null, "op-1", " "));
            Assert.Throws<ArgumentNullException>(() => manager.Logoff(null, "Blue"));
            Assert.Throws<ArgumentNullException>(() => manager.LoginRdp(null, null, 1, ".", "robot", Secure("pw"), "enc", out _));
            Assert.Null(manager.GetSessionIdByOperatorId("op-1"));

            manager.Login("Blue", "op-1", "enc");
            mLogger.Verify(l => l.LogError(It.IsAny<string>(), It.Is<string>(m => m.StartsWith(" - Scheduler application is not found"))), Times.Once);
        }
    }
}
