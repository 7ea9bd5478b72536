using System.Collections;
using System.Linq;
using System.Resources;
using Moq;
using RaltaRix.Design;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Environments;
using Torrovio.Core.Services;
using Torrovio.Core.Shared.Services;
using Torrovio.Design.Services;
using Torrovio.Environments.Design.Services;
using Torrovio.Environments.Design.ViewModels;
using Torrovio.RaltaRix.Design;
using Torrovio.Shared;
using Torrovio.Shared.DependencyInjection;
using Torrovio.Studio.Shared;
using Xunit;

namespace Torrovio.Tests
{
    /// <summary>
    /// The environments' windows and views (Torrovio.Environments.Design). WPF does not run under Mono: the library holds each one's compiled XAML,
    /// and the active environment window's view model, made by the container as the window's locator makes it, runs as
    /// the core UI's DialogService runs it.
    /// </summary>
    public class EnvironmentsDesignViewsTests
    {
        // Choosing the active environment (EnvironmentSelectionService's SelectEnvironmentWindow, from the test explorer, the
        // project explorer or the overrides designer): the window lists no environment (Default) and the project's
        // environments with the active one selected; the one chosen becomes active and its name is the result.
        [Fact]
        public void EnvironmentWindowsAreBuilt_AndTheChosenEnvironmentBecomesActive()
        {
            using (var resources = new ResourceReader(typeof(SelectEnvironmentViewModel).Assembly.GetManifestResourceStream("Torrovio.Product.g.resources")))
            {
                var baml = resources.Cast<DictionaryEntry>().Select(e => (string)e.Key).ToList();
                Assert.All(new[] { "windows/addenvironmentwindow", "windows/editenvironmentswindow", "windows/selectenvironmentwindow",
                    "windows/editenvironmentoverridewindow", "views/environmentoverridesview", "views/environmentoverridescontrol" },
                    name => Assert.Contains("205_torrovioenvironmentsdesign/src/ui/" + name + ".baml", baml));
            }

            var overrides = new EnvironmentOverrideService(Mock.Of<IComponentInfoService>(), Mock.Of<IEnvironmentOverrideLoader>(),
                Mock.Of<ITypeConversionService>(), Mock.Of<IWorkspaceIndexService>(), Mock.Of<IGlobalComponentChangeService>(),
                Mock.Of<IFileSupportService>(), Mock.Of<IActiveEnvironmentService>());
            overrides.AddEnvironment("Test");
            overrides.AddEnvironment("Production");
            var active = new ActiveEnvironmentService(Mock.Of<ILogger>(), Mock.Of<IProjectContentService>(), Mock.Of<ISerializerService>());
            active.SetActiveEnvironment(overrides.GetEnvironments().First().Id);
            var container = new DIContainer();
            container.AddSingleton<ICommandFactory>(() => new CommandFactory(Mock.Of<IMessageService>(), Mock.Of<ILogger>()));
            container.AddSingleton<IEnvironmentOverrideService>(() => overrides);
            container.AddSingleton<IActiveEnvironmentService>(() => active);

            var dialog = container.GetInstance<SelectEnvironmentViewModel>();
            dialog.InitializeDialog(null);
            Assert.Equal(new[] { "Default", "Test", "Production" }, dialog.Environments.Select(e => e.Name));
            Assert.Equal("Test", dialog.SelectedEnvironment.Name);

            dialog.SelectedEnvironment = dialog.Environments[2];
            dialog.SelectCommand.Execute(null);
            Assert.True(dialog.CloseWindow);
            Assert.Equal("Production", dialog.Result);
            Assert.Equal(overrides.GetEnvironments().Last().Id, active.GetActiveEnvironment());
        }
    }
}
