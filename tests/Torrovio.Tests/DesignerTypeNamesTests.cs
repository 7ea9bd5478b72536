using System;
using System.ComponentModel.Design;
using System.Windows.Forms.Design;
using Moq;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters.Windows.Design;
using RaltaRix.Automation;
using RaltaRix.Design;
using RaltaRix.Serialization;
using RaltaRix.Serialization.Wrappers;
using RaltaRix.Services;
using RaltaRix.TypeManagement;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Shared;
using Torrovio.Scripting;
using Torrovio.Scripting.Design;
using Torrovio.Shared.DependencyInjection;
using Torrovio.Studio.Shared;
using Torrovio.Updater.TypeManagement;
using Xunit;

namespace Torrovio.Tests
{
    /// <summary>
    /// Designers that their components' [Designer] attributes name by string: found where the design host and the
    /// design-time target container look for them.
    /// </summary>
    public class DesignerTypeNamesTests
    {
        // A Script put on an automation's design surface (as SampleProject builds one) gets its ScriptDesigner, which its
        // [Designer] names by the former assembly Torrovio.Scripting.Design (resolved to the library by the product assembly
        // resolver, as the programs make it); when the automation is saved, the designer makes the script's code file.
        [Fact]
        public void AScriptOnAnAutomationGetsItsDesignerWhichMakesItsCodeFileWhenTheAutomationIsSaved()
        {
            var container = new DIContainer();
            container.RegisterCoreServices();
            container.StubSingleton<IDesignerShell>();
            container.StubSingleton<IUIService>();
            container.StubSingleton<ISensitiveDataService>();
            container.AddSingleton<ITypeResolutionService>(() => new TypeResolutionService(container));
            var ids = new Mock<IComponentInfoService>();
            ids.Setup(i => i.GetUniqueId(It.IsAny<Script>())).Returns(new ComponentIdentity("main-id\\script-id"));
            var designers = new Mock<IDesignerIndexService>();
            var dependencies = new Mock<IWorkspaceFileDependencyService>();

            string product = Environment.GetEnvironmentVariable("TORROVIO_PRODUCT_Runtime3");
            Environment.SetEnvironmentVariable("TORROVIO_PRODUCT_Runtime3", AppDomain.CurrentDomain.BaseDirectory);
            try
            {
                using (new ProductAssemblyResolver("Runtime3", "NativeFoundation"))
                using (var surface = new DesignSurface(container))
                {
                    var host = (IDesignerHost)surface.GetService(typeof(IDesignerHost));
                    host.AddService(typeof(IComponentInfoService), ids.Object);
                    host.AddService(typeof(IDesignerIndexService), designers.Object);
                    host.AddService(typeof(IWorkspaceFileDependencyService), dependencies.Object);
                    host.AddService(typeof(IWorkspaceIndexService), Mock.Of<IWorkspaceIndexService>());
                    var creator = new DesignerHostComponentCreator(container.GetInstance<ITypeResolutionService>(), host);
                    var automation = (Automator)creator.CreateComponent(typeof(Automator), "Main");
                    host.AddService(typeof(IDesignComponent), automation);
                    ((IPostInitialization)automation).OnInitializationComplete(automation);

                    var script = creator.CreateComponent(typeof(Script), "script1");
                    Assert.IsType<ScriptDesigner>(host.GetDesigner(script));

                    designers.Raise(d => d.DesignerSaved += null, new DesignerSavedFileInformationEventArgs(new FileInformation("Main.pAutomation", "main-id", DesignerType.Automation), false));
                    dependencies.Verify(d => d.AddDependencyById("main-id", "script-id", ".cs", "6000"));
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("TORROVIO_PRODUCT_Runtime3", product);
            }
        }
    }
}
