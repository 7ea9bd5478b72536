using System.ComponentModel.Design;
using Torrovio.Autopilot.Design.Services;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Services;
using Torrovio.RaltaRix.Services;
using Torrovio.Runtime.Core.Services;
using Xunit;

namespace Torrovio.Tests
{
    /// <summary>
    /// The studio's container as its start builds it (StudioStart: the Studio load, the plug-in's load of the design side,
    /// RegisterUI's view models): the design side is there, and where the runtime has a class of its own for an interface,
    /// the studio's answers.
    /// </summary>
    public class StudioContainerTests
    {
        [Fact]
        public void TheDesignSideServesTheAutopilotAndTheAutomationDesigner() => StudioStartTests.RunInOwnDomain(nameof(StudioStart.GetTheDesignSide));

        [Fact]
        public void TheStudiosClassesAnswerWhereTheRuntimeHasItsOwnAndSingletonsStayOne() => StudioStartTests.RunInOwnDomain(nameof(StudioStart.GetTheStudiosClasses));
    }

    internal partial class StudioStart
    {
        public void GetTheDesignSide()
        {
            Start();
            Assert.IsType<Torrovio.Autopilot.Design.Capabilities.Automate.AutomateCapability>(mContainer.GetInstance<ICapabilityProvider>().GetCapability("Automate"));
            Assert.IsType<AutopilotHelper>(mContainer.GetInstance<IAutopilotHelper>());
            Assert.IsType<global::RaltaRix.Automation.Design.Services.ConnectableHelperService>(mContainer.GetInstance<global::RaltaRix.Automation.Design.Services.IConnectableHelperService>());
        }

        public void GetTheStudiosClasses()
        {
            Start();
            Assert.IsType<Torrovio.Design.Services.ProjectContentService>(mContainer.GetInstance<IProjectContentService>());
            Assert.IsType<Torrovio.Design.Services.PublicAssemblyResolver>(mContainer.GetInstance<IPublicAssemblyResolver>());
            Assert.IsType<ComponentDictionaryService>(mContainer.GetInstance<IComponentDictionaryService>());
            Assert.Equal(ContainerType.Studio, mContainer.GetInstance<IContainerTypeService>().GetContainerType());
            Assert.IsType<Torrovio.Scripting.Design.Services.ScriptService>(mContainer.GetInstance<IScriptTypeLoader>());
            Assert.IsType<Torrovio.Automation.Design.Services.StudioScopedAutomationHelper>(mContainer.GetInstance<IScopedAutomationHelper>());
            Assert.IsType<Torrovio.Studio.Runtime.Services.StudioChildRuntimeManager>(mContainer.GetInstance<IChildRuntimeManager>());
            Assert.IsType<Torrovio.Studio.Runtime.Services.StudioChildPackageProvider>(mContainer.GetInstance<IChildPackageProvider>());

            // both loads take the type resolution service (three interfaces) and RegisterUI every view model: one instance each
            Assert.Same(mContainer.GetInstance<ITypeResolutionService>(), mContainer.GetInstance<global::RaltaRix.TypeManagement.IExtendedTypeResolutionService>());
            Assert.Same(mContainer.GetInstance<Torrovio.Options.ViewModels.AutopilotOptionsViewModel>(), mContainer.GetInstance<Torrovio.Options.ViewModels.AutopilotOptionsViewModel>());
        }
    }
}
