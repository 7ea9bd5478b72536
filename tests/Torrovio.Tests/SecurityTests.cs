using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using RaltaRix.Security;
using RaltaRix.Security.Configuration;
using Xunit;

namespace Torrovio.Tests
{
    /// <summary>
    /// The secure data store reads CommonConfig.xml from the all-users configuration folder: one with the credential
    /// manager off (so the DPAPI stores) is there for the tests, and what was there before is put back after them.
    /// </summary>
    public class SecurityConfigFixture : IDisposable
    {
        /// <summary>CommonConfig.xml with no server on, the user's configurations in the user's application data.</summary>
        internal const string NO_SERVERS =
            "<manifest><ConfigurationLocation>ApplicationData</ConfigurationLocation><ServerConfiguration><Servers>" +
            "<Server name=\"RobotManager\" enabled=\"false\" RPA=\"false\" suppressNotificationsForRPA=\"false\" />" +
            "<Server name=\"CredentialManager\" enabled=\"false\" />" +
            "<Server name=\"IdP\" enabled=\"false\" />" +
            "</Servers></ServerConfiguration></manifest>";

        private readonly MachineFile mCommonConfig = MachineFile.CommonConfig(NO_SERVERS);

        public SecurityConfigFixture()
        {
            Folder = Path.Combine(Path.GetTempPath(), "SecurityTests-" + Guid.NewGuid().ToString("N"));
        }

        public string Folder { get; }

        public void Dispose()
        {
            mCommonConfig.Dispose();
            if (Directory.Exists(Folder))
                Directory.Delete(Folder, true);
        }
    }

    public class SecurityTests : IClassFixture<SecurityConfigFixture>
    {
        private readonly SecurityConfigFixture mFixture;
        private readonly List<string> mErrors = new List<string>();

        public SecurityTests(SecurityConfigFixture fixture)
        {
            mFixture = fixture;
        }

        private ISecureDataStoreService NewService()
        {
            return new SecureDataStoreService(new SecureDataStoreLogger(
                (c, m) => mErrors.Add(m), (c, m) => { }, (c, m) => { }, (c, m) => { },
                (c, e, d) => mErrors.Add(e.Message)));
        }

        private ISecureDataStore UserStore(string subFolder)
        {
            var store = NewService().GetStore(DataStoreType.User, SourceComponent.RegistrationOperator);
            store.StoreLocation = Path.Combine(mFixture.Folder, subFolder);
            return store;
        }

        [Fact]
        public void CredentialSavedThroughServiceIsReadBackByAnotherStore()
        {
            var store = UserStore("job");
            store.SetCredentials("RegistrationOperator", new SecureDataEntry { UserName = "operator", Password = "s3cr3t!", Domain = "." });
            store.Save<CredentialStoreSecureDataEntryCollection>();

            var again = UserStore("job");
            again.Load<CredentialStoreSecureDataEntryCollection>();

            Assert.True(again.GetCredentials("registrationoperator", out var entry));
            Assert.Equal(("operator", "s3cr3t!", "."), (entry.UserName, entry.Password, entry.Domain));
            Assert.DoesNotContain("operator", File.ReadAllText(again.GetFilePath()));
        }

        [Fact]
        public void DpapiProviderResolvesStoresByScopeAndUnknownNamesToNull()
        {
            var service = NewService();

            var user = service.GetStore(DataStoreType.User, SourceComponent.WindowsUser);
            var machine = service.GetStore(DataStoreType.Machine, SourceComponent.WindowsUser);

            Assert.Equal(DataStoreType.User, user.Scope);
            Assert.Equal(DataStoreType.Machine, machine.Scope);
            Assert.Equal(CredentialManagerConfigHelper.GetCommonSingleton().AllUsersPath, machine.StoreLocation);
            Assert.Null(service.GetStore("NoSuchStore", SourceComponent.WindowsUser));
            Assert.Contains(mErrors, m => m.Contains("NoSuchStore"));
        }

        [Fact]
        public void MachineFileIsNotReadableByTheUserStore()
        {
            var machine = NewService().GetStore(DataStoreType.Machine, SourceComponent.WindowsUser);
            machine.StoreLocation = Path.Combine(mFixture.Folder, "machine");
            machine.SetCredentials("WindowsUser", new SecureDataEntry { UserName = "robot", Password = "pw" });
            machine.Save<CredentialStoreSecureDataEntryCollection>();

            var user = UserStore("machine");

            Assert.Throws<CryptographicException>(() => user.Load<CredentialStoreSecureDataEntryCollection>());
        }

        [Fact]
        public void WorkgroupPicksItsEntryAndFallsBackToTheDefault()
        {
            var store = UserStore("workgroups");
            var entry = new SecureDataEntry { UserName = "default", Password = "d" };
            entry.CredentialEntries.Add(new CredentialStoreSecureDataItem("blue-user", "b", ".", "Blue"));
            store.SetCredentials("WindowsUser", entry);

            var byExtraData = new CredentialParameter(CredentialParameterType.Multiple);
            byExtraData.ExtraData["Workgroup"] = "blue";

            Assert.True(store.GetCredentials("WindowsUser", out var blue, byExtraData));
            Assert.Equal(("blue-user", "Blue"), (blue.UserName, blue.Workgroup));
            Assert.True(store.GetCredentials("WindowsUser", out var other, new CredentialParameter(CredentialParameterType.Workgroup, "Green")));
            Assert.Equal("default", other.UserName);
            Assert.False(store.GetCredentials("RuntimeUser", out _));
        }

        [Fact]
        public void PasswordDateChangesOnlyWithThePassword()
        {
            var store = UserStore("dates");
            var past = new DateTime(2020, 1, 1);
            store.SetCredentials("App", new SecureDataEntry { UserName = "u", Password = "p1" });
            store.CredentialCollection["App"].DatePasswordChanged = past;

            store.SetCredentials("App", new SecureDataEntry { UserName = "u2", Password = "p1" });
            Assert.Equal(past, store.GetDatePasswordChanged("App", out bool set));
            Assert.True(set);

            store.SetCredentials("App", new SecureDataEntry { UserName = "u2", Password = "p2" });
            Assert.True(store.GetDatePasswordChanged("App", out _) > past);
            Assert.Null(store.GetDatePasswordChanged("Other", out bool otherSet));
            Assert.False(otherSet);
        }

        [Fact]
        public void ClearingRemovesOnlyWhatIsNamed()
        {
            var store = UserStore("clear");
            var entry = new SecureDataEntry { UserName = "u", Password = "p" };
            entry.CredentialEntries.Add(new CredentialStoreSecureDataItem("a", "p", ".", "Blue"));
            entry.CredentialEntries.Add(new CredentialStoreSecureDataItem("b", "p", ".", "Green"));
            store.SetCredentials("App", entry);
            store.SetCredentials("Other", new SecureDataEntry { UserName = "o", Password = "p" });

            Assert.True(store.ClearCredentials("App", "blue"));
            Assert.Equal("Green", store.CredentialCollection["App"].CredentialEntries.Single().Workgroup);
            Assert.True(store.ClearCredentials("App"));
            Assert.True(store.IsCredentialsSet("Other"));
            Assert.True(store.ClearCredentials());
            Assert.Empty(store.CredentialCollection);

            Assert.False(store.Clear(out bool notFound, out bool cannotDelete));
            Assert.True(notFound);
            Assert.False(cannotDelete);
        }

        [Fact]
        public void GeneratedRobotPasswordsAndNamesKeepTheAccountRules()
        {
            for (int i = 0; i < 20; i++)
            {
                var password = RobotManagerConfig.GenerateRobotPassword().ToStringExtension();
                Assert.Equal(20, password.Length);
                Assert.DoesNotContain(":", password);
                Assert.Matches("[a-z]", password);
                Assert.Matches("[A-Z]", password);
                Assert.Matches(@"\d", password);
            }

            var name = RobotManagerConfig.FormatRobotName("a@b@c ");
            Assert.StartsWith("a@b_c_", name);
            Assert.DoesNotContain("{MachineName}", name);
        }
    }
}
