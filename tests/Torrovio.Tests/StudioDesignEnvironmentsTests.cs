using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Moq;
using RaltaRix.Design;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Environments;
using Torrovio.Core.Services;
using Torrovio.Design.Models;
using Torrovio.Design.Services;
using Torrovio.Environments.Design.Services;
using Torrovio.RaltaRix.Design;
using Torrovio.Shared;
using Torrovio.Shared.DependencyInjection;
using Torrovio.Shared.System.Services;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Models;
using Torrovio.Studio.Workspace;
using Xunit;

namespace Torrovio.Tests
{
    /// <summary>
    /// The design services of the studio's container that run without WPF: the automation format, the common types,
    /// saving an automation as a template and the environment override editor's object.
    /// </summary>
    public class StudioDesignEnvironmentsTests
    {
        // An automation whose RASL file stands beside it is in RASL, another one in XML; a path is required.
        [Fact]
        public void AutomationCapabilities_RaslWhenTheRaslFileStandsBesideTheAutomation()
        {
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "fmt-" + Guid.NewGuid().ToString("N"))).FullName;
            try
            {
                File.WriteAllText(Path.Combine(folder, "Main.pAutomation"), "<Automation/>");
                File.WriteAllText(Path.Combine(folder, "Main.rasl"), "entryPoint Main() { }");
                File.WriteAllText(Path.Combine(folder, "Other.pAutomation"), "<Automation/>");
                var capabilities = new AutomationCapabilitiesService(new FileService(Mock.Of<ILogger>()));

                Assert.True(capabilities.IsRaslAutomationFormat(Path.Combine(folder, "Main.pAutomation")));
                Assert.False(capabilities.IsXmlAutomationFormat(Path.Combine(folder, "Main.pAutomation")));
                Assert.True(capabilities.IsXmlAutomationFormat(Path.Combine(folder, "Other.pAutomation")));
                Assert.Equal(AutomationFormat.Xml, capabilities.GetAutomationFormat());
                Assert.Throws<ArgumentNullException>(() => capabilities.IsRaslAutomationFormat(" "));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        // The common types are loaded once; a configuration that cannot be read is logged and gives an empty model.
        [Fact]
        public void CommonTypes_LoadedOnceAndAnUnreadableConfigurationGivesAnEmptyModel()
        {
            var stored = new CommonTypesModel();
            stored.Categories.Add(new CommonTypeCategoryModel { Name = "Text" });
            var configuration = new Mock<IConfigurationService>();
            configuration.Setup(c => c.Load(out stored)).Returns(true);
            var loader = new CommonTypesLoaderService(configuration.Object, Mock.Of<ILogger>());
            Assert.Same(loader.GetModel(), loader.GetModel());
            Assert.Equal("Text", loader.GetModel().Categories.Single().Name);
            configuration.Verify(c => c.Load(out stored), Times.Once);

            var broken = new Mock<IConfigurationService>();
            broken.Setup(c => c.Load(out stored)).Throws(new IOException("locked"));
            var logger = new Mock<ILogger>();
            Assert.Empty(new CommonTypesLoaderService(broken.Object, logger.Object).GetModel().Categories);
            logger.Verify(l => l.LogError<CommonTypesLoaderService>(Torrovio.Design.StudioLoggerConsts.DESIGN, It.IsAny<IOException>(), It.IsAny<string>()));
        }

        // Save as template: the automation is saved in the chosen location; the template service lists it among the
        // configured custom file templates and a file made from it has the automation's content. A second template
        // of the same name, or a name a folder cannot have, is refused with a message.
        [Fact]
        public void SaveAsTemplate_TheTemplateIsListedAndMakesFilesAndADuplicateNameIsRefused()
        {
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "tpl-" + Guid.NewGuid().ToString("N"))).FullName;
            try
            {
                var automation = Path.Combine(folder, "work", "Login.pAutomation");
                Directory.CreateDirectory(Path.GetDirectoryName(automation));
                File.WriteAllText(automation, "<Automation Name=\"Login\"/>");
                var location = Path.Combine(folder, "saved");
                var container = new DIContainer();
                container.RegisterCoreServices();
                container.AddSingleton(() => Mock.Of<ITemplateConfigService>(t => t.GetSaveLocations(TemplateItemType.CustomFile) == new[] { location }));
                var files = container.GetInstance<IFileService>();
                var directories = container.GetInstance<IDirectoryService>();
                var persistence = container.GetInstance<IPersistenceService>();
                var serializer = new AutomationTemplateSerializer(files, directories, persistence, new EnvironmentVariableService(), Mock.Of<ILogger>());

                Assert.True(serializer.SaveAsTemplate(automation, location, "Sign in", "Signs in to the portal", out string error));
                Assert.Null(error);
                Assert.False(serializer.SaveAsTemplate(automation, location, "Sign in", "again", out error));
                Assert.Contains("already exists", error);
                Assert.False(serializer.SaveAsTemplate(automation, location, "Sign/in", null, out error));
                Assert.False(serializer.SaveAsTemplate(Path.Combine(folder, "Missing.pAutomation"), location, "Other", null, out error));

                var locations = Mock.Of<IConfigurationLocationService>(l => l.GetApplicationLocation() == Path.Combine(folder, "app")
                    && l.GetUserLocation(ConfigurationLocation.ApplicationData) == Path.Combine(folder, "user"));
                using var templates = new TemplateService(locations, files, directories, persistence, container, Mock.Of<ILogger>());
                var template = templates.GetConfiguredTemplates(TemplateItemType.CustomFile).Single();
                Assert.Equal(new[] { "Sign in", "Signs in to the portal", "Login.pAutomation" }, new[] { template.Name, template.Description, template.MainItem.TargetName });

                var creator = new WorkspaceCreator(files, directories, persistence, new WorkspacePathService(files, directories), Mock.Of<IWorkspaceService>(), Mock.Of<ILogger>(), new Torrovio.Studio.Workspace.Templates.DefaultTemplateProcessor());
                var made = creator.CreateFile(template, Path.GetDirectoryName(automation), false, null);
                Assert.Equal(Path.Combine(folder, "work", "Login1.pAutomation"), made);
                Assert.Equal("<Automation Name=\"Login\"/>", File.ReadAllText(made));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        // The override editor's object for a component's Url: one value an environment, the environment's override
        // where it has one, else the component's current value, to which a reset goes back.
        [Fact]
        public void EnvironmentObject_OneValueAnEnvironmentFromItsOverrideOrTheCurrentValue()
        {
            var conversion = new Mock<ITypeConversionService>();
            conversion.Setup(t => t.Convert<string>(It.IsAny<object>())).Returns((object value) => Convert.ToString(value));
            var loader = Mock.Of<IEnvironmentOverrideLoader>(l => l.GetModel() == new EnvironmentOverrideModel());
            var overrides = new EnvironmentOverrideService(Mock.Of<IComponentInfoService>(), loader, conversion.Object, Mock.Of<IWorkspaceIndexService>(),
                Mock.Of<IGlobalComponentChangeService>(), Mock.Of<IFileSupportService>(), Mock.Of<IActiveEnvironmentService>());
            overrides.AddEnvironment("Test");
            overrides.AddEnvironment("Production");
            var endpoint = new Endpoint { Url = "http://local" };
            var id = new ComponentIdentity("Endpoint-1");
            var test = overrides.GetEnvironments().First().Id;
            overrides.AddOverride(test, id, "Url", "http://test");
            var info = new Mock<IComponentInfoService>();
            info.Setup(i => i.TryGetUniqueId(endpoint, out id)).Returns(true);
            var provider = new EnvironmentObjectProviderService(overrides, info.Object);

            var item = provider.GetOverrideItem(endpoint, TypeDescriptor.GetProperties(endpoint)["Url"]);
            Assert.Equal(new[] { "Test http://test False", "Production http://local True" }, item.Parameters.Select(p => $"{p.Description} {p.Value} {p.IsDefault}"));
            Assert.Equal(test.ToString(), item.Parameters.First().Name);
            Assert.Equal("http://test", item["Test"]);
            item.Parameters.First().Reset();
            Assert.Equal("http://local", item["Test"]);

            var other = provider.GetOverrideItem(new Endpoint { Url = "http://other" }, TypeDescriptor.GetProperties(endpoint)["Url"]);
            Assert.All(other.Parameters, p => Assert.True(p.IsDefault && (string)p.Value == "http://other"));
            Assert.Throws<ArgumentNullException>(() => provider.GetOverrideItem(endpoint, null));
        }

        public class Endpoint : System.ComponentModel.Component
        {
            public string Url { get; set; }
        }
    }
}
