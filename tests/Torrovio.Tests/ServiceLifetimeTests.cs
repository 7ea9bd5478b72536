using System;
using System.Linq;
using System.Reflection;
using Moq;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Targets;
using RaltaRix.Design;
using Torrovio.Applications.Recording.Models;
using Torrovio.Applications.Recording.Services;
using Torrovio.Core.ServiceManagement;
using Torrovio.Recording.Services;
using Torrovio.Recording.Shared.Models;
using Torrovio.RaltaRix.Design;
using Torrovio.RaltaRix.Services;
using Xunit;

namespace Torrovio.Tests
{
    /// <summary>
    /// The services a job needs once a container (recording, naming, block colours, RASL, debugging, test explorer, a studio run,
    /// scripts, the assistant's history, monitors): the studio's container, as its start builds it, gives one instance of each and has
    /// started it at load.
    /// </summary>
    public class ServiceLifetimeTests
    {
        [Fact]
        public void TheStudiosSharedServicesAreOneInstanceStartedAtLoad() => StudioStartTests.RunInOwnDomain(nameof(StudioStart.ResolveTheSharedServicesTwice));

        [Fact]
        public void AStepTheStepCreatorMakesGoesIntoTheSessionOfTheRecordingController() => StudioStartTests.RunInOwnDomain(nameof(StudioStart.RecordAStepThroughTheStepCreator));
    }

    internal partial class StudioStart
    {
        public void ResolveTheSharedServicesTwice()
        {
            Start();
            foreach (var type in new[] { typeof(Torrovio.Recording.Shared.Services.IRecordingController), typeof(IParameterInfoService), typeof(IVariableInfoService),
                typeof(IRecordingParameterTypeService), typeof(INamingRulesService), typeof(IInstanceTypeChangedService), typeof(Torrovio.Design.Services.IAutomationDesignerMonitor),
                typeof(Torrovio.RASL.Design.Services.IAutomationCreationSessionQueue), typeof(Torrovio.Testing.Design.Services.ITestExplorerRuntimeService),
                typeof(Torrovio.Testing.Design.Services.ITestCaseChangeService), typeof(global::RaltaRix.Automation.IPlaybackLogger), typeof(Torrovio.Container.Design.Services.IScopedMemberManager),
                typeof(IAssemblyChangedService), typeof(IDisabledAssemblyService), typeof(Torrovio.AI.Design.Services.IBuddyHistoryManagerService), typeof(Torrovio.Design.Services.ISearchTextClearService),
                typeof(global::RaltaRix.Adapters.Design.Service.IAdapterSceenshotService), typeof(IGlobalComponentChangeService), typeof(IDesignerRecordingMonitor),
                typeof(Torrovio.WinForms.Design.Services.IWinFormControlSpecialPropertiesService) })
            {
                Assert.True(ReferenceEquals(mContainer.GetInstance(type), mContainer.GetInstance(type)), type.Name);
            }
            Assert.Same(mContainer.GetInstance<Torrovio.Recording.Shared.Services.IRecordingController>(), mContainer.GetInstance<global::RaltaRix.Automation.Design.IAutomationRecorderBridge>());
            // the naming service is the design host's name creation service
            Assert.Same(mContainer.GetInstance<INamingService>(), mContainer.GetInstance<System.ComponentModel.Design.Serialization.INameCreationService>());
            // started at load: the recording's parameter types are read
            Assert.Contains(typeof(string), mContainer.GetInstance<IRecordingParameterTypeService>().SupportedTypes);

            // the classes that name WPF (Mono loads none: the start stands them in) are singletons of the library
            var library = new ServiceLibraryCreator(null, null, null, null).CreateLibraryForAssembly(new ProductAssemblyView(typeof(ServiceLibraryCreator).Assembly));
            foreach (var name in new[] { "RaltaRix.Automation.Design.Services.AutomationThemeService", "Torrovio.Studio.Debugging.Services.DebuggerService",
                "Torrovio.Studio.Debugging.Services.DebugInitializer", "Torrovio.Deployment.Design.Services.AssetsUpgradeMonitor", "Torrovio.Notifications.Services.NotificationMonitor" })
            {
                var entry = library.AssemblyEntries.Single().ClassEntries.Single(c => c.TypeName == name);
                Assert.True(entry.SingletonEntries.Any() && !entry.TransientEntries.Any(), name);
            }
        }

        public void RecordAStepThroughTheStepCreator()
        {
            var control = Mock.Of<IControl>();
            var click = new MemberData(typeof(IControlTarget).GetMethod("PerformClick", Type.EmptyTypes), MemberUsage.Method, "Click");
            // registered first, the load keeps it: the recorders' configuration is the installed product's
            mContainer.AddSingleton(() => Mock.Of<Torrovio.Container.Design.Services.IPriorityMemberFinder>(f => f.GetActionPriorityMember(control) == click));
            Start();

            // StartRecording (its window is WPF's) sets the session it made on the controller it runs on: the container's
            var session = new Mock<IRecordingSession>();
            typeof(RecordingController).GetField("mSession", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(mContainer.GetInstance<Torrovio.Recording.Shared.Services.IRecordingController>(), session.Object);
            var controlId = new ComponentIdentity(Guid.NewGuid().ToString());
            var target = new TargetData(Mock.Of<ITarget>(t => t.Control == control), Mock.Of<IRecorderDictionary>());

            mContainer.GetInstance<IStepCreator>().AddActionStep(controlId, target, null);

            session.Verify(s => s.AddStep(controlId, It.IsAny<object>(), click, null, null, null));
        }
    }
}
