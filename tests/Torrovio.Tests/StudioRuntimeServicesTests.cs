using System;
using System.Collections.Generic;
using Moq;
using RaltaRix.ApplicationFramework.AssistedSignOn;
using RaltaRix.Design;
using RaltaRix.Events;
using RaltaRix.Security;
using RaltaRix.Server.Events;
using Torrovio.Shared;
using Torrovio.Shared.DependencyInjection;
using Torrovio.Shared.System.Services;
using Xunit;

namespace Torrovio.Tests
{
    /// <summary>
    /// Services the studio's runtime container asks for: operational events, the ASO manager, the system
    /// information and the logger service.
    /// </summary>
    public class StudioRuntimeServicesTests
    {
        private delegate bool StoredCredentials(string application, out SecureDataEntry entry, CredentialParameter parameter);

        [Fact]
        public void OperationalEvents_GoToTheEventBusUntilStopped()
        {
            var sent = new List<EventDataArgs>();
            var bus = new Mock<IEventDataService>();
            bus.Setup(b => b.OnEventDataOccurred(It.IsAny<object>(), It.IsAny<EventDataArgs>())).Callback<object, EventDataArgs>((s, a) => sent.Add(a));
            var events = new OperationalEventService(bus.Object);

            events.SendPackageLoaded("Claims", new ComponentIdentity("pkg-1"), "1.2", null);
            events.Stop();
            events.SendRuntimeShutdown(true);
            events.Start();
            events.SendFatalException(new InvalidOperationException("boom"));

            Assert.Equal(new[] { "PackageLoaded", "FatalException" }, sent.ConvertAll(a => a.EventName));
            Assert.All(sent, a => Assert.Equal(Torrovio.RaltaRix.EventSource.Operational, a.EventSource));
            Assert.Equal("pkg-1", sent[0].Data["PackageId"].MetadataValue);
            Assert.False(sent[0].Data.ContainsMetadataName("ConfigurationName"));
            Assert.Equal(typeof(InvalidOperationException).FullName, sent[1].Data["ExceptionType"].MetadataValue);
        }

        [Fact]
        public void AsoManager_ChangesAddedApplicationsAndReportsFailuresInTheMessageForm()
        {
            var entries = new Dictionary<string, SecureDataEntry>(StringComparer.OrdinalIgnoreCase);
            var store = new Mock<ISecureDataStore>();
            store.Setup(s => s.SetCredentials(It.IsAny<string>(), It.IsAny<SecureDataEntry>())).Callback<string, SecureDataEntry>((k, e) => entries[k] = e);
            store.Setup(s => s.GetCredentials(It.IsAny<string>(), out It.Ref<SecureDataEntry>.IsAny, It.IsAny<CredentialParameter>()))
                .Returns(new StoredCredentials((string k, out SecureDataEntry e, CredentialParameter p) => entries.TryGetValue(k, out e)));
            store.Setup(s => s.ClearCredentials(It.IsAny<string>())).Returns<string>(entries.Remove);
            store.Setup(s => s.ValidateMethod("SaveAsoFile")).Throws(new NotSupportedException("The ASO file is kept by the provider."));
            var container = new DIContainer();
            container.AddSingleton(() => Mock.Of<ISecureDataStoreService>(s => s.GetStore(DataStoreType.User, SourceComponent.AsoManager) == store.Object));
            var aso = new AsoManagerService(container);

            aso.AddApplication("Mail", "corp", "ada", "pw");
            aso.SetPassword("Mail", "n3w!");
            Assert.Equal(("corp", "ada", "n3w!"), (entries["Mail"].Domain, entries["Mail"].UserName, entries["Mail"].Password));

            Assert.False(aso.SetDomain("Portal", "corp", out var message));
            Assert.Contains("Portal", message);
            Assert.Throws<ApplicationException>(() => aso.RemoveApplication("Portal"));
            Assert.False(aso.SaveAsoFile(out message));
            Assert.Equal("The ASO file is kept by the provider.", message);
            Assert.True(aso.RemoveApplication("Mail", out message));
            Assert.Null(message);
            Assert.Empty(entries);
        }

        [Fact]
        public void SystemInformation_BitnessFollowsThePointerSize()
        {
            var information = new SystemInformation();

            Assert.Equal(IntPtr.Size * 8, (int)information.ProcessBitness());
            Assert.NotEqual(information.Is32BitProcess(), information.Is64BitProcess());
            Assert.False(string.IsNullOrEmpty(information.GetOSName()));
        }

        [Fact]
        public void CoreServices_TheLoggerIsTheLoggerService()
        {
            var logger = new Mock<ILogger>().As<ILoggerService>().Object;
            var container = new DIContainer();
            container.AddSingleton(() => (ILogger)logger);
            container.RegisterCoreServices();

            Assert.Same(logger, container.GetInstance<ILoggerService>());
        }
    }
}
