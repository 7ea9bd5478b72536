using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security;
using System.Windows.Forms;
using Accessibility;
using Moq;
using Torrovio.RpaService.Common;
using Torrovio.RpaService.Scheduler;
using Torrovio.RpaService.Scheduler.Configuration;
using Torrovio.Shared;
using Xunit;

namespace Torrovio.Tests
{
    /// <summary>
    /// The RPA service scheduler (programs/Scheduler, Torrovio.RpaService.Scheduler.exe): started for an
    /// operator it schedules the loader for the operator's Windows user; its option checks; the scheduler
    /// definitions and control actions that sign a user in on a locked screen. The exe logs to a temporary
    /// data folder; the definitions file is written to the all-users configuration folder and put back.
    /// </summary>
    public class SchedulerTests : IClassFixture<SecurityConfigFixture>, IDisposable
    {
        private const string EXE = "Torrovio.RpaService.Scheduler.exe";
        private const string LOADER = "Torrovio.RpaService.Loader.exe";

        private readonly string mTemp = Path.Combine(Path.GetTempPath(), "SchedulerTests-" + Guid.NewGuid().ToString("N"));
        private readonly string mRoot;
        private readonly string mExeDir;
        private readonly string mDefinitionsFile;
        private readonly byte[] mOldDefinitions;
        private readonly bool mDefinitionsFolderExisted;

        public SchedulerTests(SecurityConfigFixture fixture)
        {
            Loggers.Initialize(new Mock<ILogger>().Object);
            Directory.CreateDirectory(mTemp);

            string testDir = AppDomain.CurrentDomain.BaseDirectory;
            string configuration = Path.GetFileName(Path.GetDirectoryName(testDir.TrimEnd('/')));
            mRoot = Path.GetFullPath(Path.Combine(testDir, "..", "..", "..", "..", ".."));
            mExeDir = Path.Combine(mRoot, "programs", "Scheduler", "bin", configuration, "net48");

            mDefinitionsFile = Path.Combine(AppSettings.AllUsersPath, "RpaService", "SchedulerDefinitions.xml");
            mDefinitionsFolderExisted = Directory.Exists(Path.GetDirectoryName(mDefinitionsFile));
            mOldDefinitions = File.Exists(mDefinitionsFile) ? File.ReadAllBytes(mDefinitionsFile) : null;
        }

        public void Dispose()
        {
            if (mOldDefinitions != null)
                File.WriteAllBytes(mDefinitionsFile, mOldDefinitions);
            else if (File.Exists(mDefinitionsFile))
                File.Delete(mDefinitionsFile);
            if (!mDefinitionsFolderExisted && Directory.Exists(Path.GetDirectoryName(mDefinitionsFile)))
                Directory.Delete(Path.GetDirectoryName(mDefinitionsFile), true);
            File.Delete(Path.Combine(mExeDir, LOADER));
            Directory.Delete(mTemp, true);
        }

        private static SecureString Secure(string text)
        {
            var secure = new SecureString();
            foreach (char c in text)
                secure.AppendChar(c);
            return secure;
        }

        /// <summary>
        /// Runs the scheduler; gives its exit code and what it logged.
        /// </summary>
        private (int ExitCode, string Log) Run(string arguments)
        {
            var info = new ProcessStartInfo("mono", Path.Combine(mExeDir, EXE) + " " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            info.EnvironmentVariables["XDG_DATA_HOME"] = mTemp;
            info.EnvironmentVariables["MONO_IOMAP"] = "all";

            using (var process = Process.Start(info))
            {
                process.StandardOutput.ReadToEndAsync();
                process.StandardError.ReadToEndAsync();
                Assert.True(process.WaitForExit(120000));
                string log = Path.Combine(mTemp, "Torrovio.RpaService.Scheduler", "Logs", "Log.log");
                return (process.ExitCode, File.Exists(log) ? File.ReadAllText(log) : string.Empty);
            }
        }

        private static string Encrypted(string domain, string user)
        {
            return CredentialHelper.EncryptCredentials(domain, user, Secure("Secret#1"));
        }

        [Fact]
        public void StartForOperatorSchedulesTheLoaderForItsWindowsUser()
        {
            // the loader the task is to start; here the task scheduler is not
            File.WriteAllText(Path.Combine(mExeDir, LOADER), string.Empty);

            var (_, log) = Run($"-r -w Blue -o op1 -e \"{Encrypted(".", Environment.UserName)}\"");

            Assert.Contains($"op1 - Mode: 'start Runtime', Lock status: 'not locked', Robot index: '', Workgroup: 'Blue'", log);
            Assert.Contains($"op1 - Add scheduler task for Windows user '{Environment.MachineName}\\{Environment.UserName}', Operator ID 'op1'", log);
            Assert.Contains("op1 - Failed to setup RPA Service scheduled task", log);
        }

        [Fact]
        public void StartForAnotherWindowsUserWaitsUntilTheSignedInUserLogsOut()
        {
            var (exitCode, log) = Run($"-r -o op2 -e \"{Encrypted("CORP", "robot")}\"");

            Assert.Equal(0, exitCode);
            Assert.Contains($"op2 - Runtime won't be scheduled to run until after {Environment.MachineName}\\{Environment.UserName} user logs out", log);
            Assert.DoesNotContain("Schedule Loader", log);
        }

        [Fact]
        public void LockedScreenThatCannotBeSignedInSchedulesNothing()
        {
            var (exitCode, log) = Run($"-t -l -o op3 -e \"{Encrypted(".", Environment.UserName)}\"");

            Assert.Equal(0, exitCode);
            Assert.Contains($"{Environment.MachineName}\\{Environment.UserName} screen unlock is unsuccessful", log);
            Assert.DoesNotContain("Schedule Loader", log);
        }

        [Theory]
        [InlineData("-r -t -o op1", 2, "Start/Terminate Runtime command line parameters error")]
        [InlineData("-o op1", 2, "Start/Terminate Runtime command line parameters error")]
        [InlineData("-r -o op1 --robotIndex one", 1, "Failed to parse command line arguments")]
        public void BadOptionsStopWithTheirExitCode(string arguments, int expectedExitCode, string expectedError)
        {
            var (exitCode, log) = Run(arguments);

            Assert.Equal(expectedExitCode, exitCode);
            Assert.Contains(expectedError, log);
        }

        [Fact]
        public void ShippedDefinitionsDescribeSignInAndUnlockForEachSessionKind()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(mDefinitionsFile));
            File.Copy(Path.Combine(mRoot, "234_TorrovioRpaServiceScheduler", "src", "Configuration", "SchedulerDefinitions.xml"), mDefinitionsFile, true);

            var manager = new SessionConfigurationManager();
            manager.LoadConfiguration();

            Assert.Equal(4, manager.Sessions.Count);
            foreach (var session in manager.Sessions)
            {
                Assert.Contains(new Version(10, 0), session.Versions);
                Assert.Equal(new[] { LogonMode.Disclaimer, LogonMode.SignIn, LogonMode.Unlock }, session.MatchSets.Select(m => m.Mode).ToArray());
            }

            var signIn = manager.Sessions.Single(s => s.Type == SessionType.Desktop && s.UserType == SessionUserType.Domain).MatchSets[1];
            Assert.Equal(MatchStatus.Stop, signIn.OnSuccess);
            Assert.Equal(MatchStatus.Continue, signIn.OnFailure);
            Assert.True(signIn.MatchControls[0].Optional);
            Assert.IsType<ActionExecute>(signIn.MatchControls[0].Action);
            Assert.Equal(AccessibleRole.Text, signIn.MatchControls[2].Type);
            Assert.Equal("{Password}", Assert.IsType<ActionSet>(signIn.MatchControls[2].Action).Value);
        }

        [Theory]
        [InlineData("<Session name='S' version='10.0' type='Desktop' userType='Local' />", "must have at least one MatchSet")]
        [InlineData("<Session name='S' version='10.0' type='Phone' userType='Local'><MatchSet name='M' mode='SignIn' matchSuccess='Stop' matchFailure='Stop'><Match type='Text' name='Password' /></MatchSet></Session>", "'type' value [Phone] is invalid")]
        [InlineData("<Session name='S' version='10.0' type='Desktop' userType='Local'><MatchSet name='M' mode='SignIn' matchSuccess='Stop' matchFailure='Stop' /></Session>", "must have at least one control Match")]
        [InlineData("<Session name='S' version='10.0' type='Desktop' userType='Local'><MatchSet name='M' mode='SignIn' matchSuccess='Stop' matchFailure='Stop'><Match type='TextBox' name='Password' /></MatchSet></Session>", "'type' value [TextBox] is invalid")]
        [InlineData("<Session name='S' version='10.0' type='Desktop' userType='Local'><MatchSet name='M' mode='SignIn' matchSuccess='Stop' matchFailure='Stop'><Match type='Text' name='Password'><Action type='type' value='x' /></Match></MatchSet></Session>", "unknown action [type]")]
        public void DefinitionsThatBreakARuleAreRejected(string session, string expectedError)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(mDefinitionsFile));
            File.WriteAllText(mDefinitionsFile, "<Sessions>" + session + "</Sessions>");

            var error = Assert.Throws<ApplicationException>(() => new SessionConfigurationManager().LoadConfiguration());

            Assert.Contains(expectedError, error.Message);
        }

        [Fact]
        public void ActionsSetTheControlsValueOrDoItsDefaultAction()
        {
            var accessible = new Mock<IAccessible>();
            accessible.Setup(a => a.get_accName(ControlProvider.CHILDID_SELF)).Returns("Password");
            accessible.Setup(a => a.get_accRole(ControlProvider.CHILDID_SELF)).Returns((int)AccessibleRole.Text);
            var control = new AccessibleInfo(accessible.Object);

            IControlAction set = new ActionSet("{Password}");
            set.DoAction(control, "Secret#1");
            set.DoAction(control, null);
            ((IControlAction)new ActionExecute()).DoAction(control, null);

            accessible.Verify(a => a.set_accValue(ControlProvider.CHILDID_SELF, "Secret#1"), Times.Once);
            accessible.Verify(a => a.set_accValue(It.IsAny<object>(), It.IsAny<string>()), Times.Once);
            accessible.Verify(a => a.accDoDefaultAction(ControlProvider.CHILDID_SELF), Times.Once);
            Assert.Throws<ArgumentNullException>(() => new ActionWait(-1));
        }
    }
}
