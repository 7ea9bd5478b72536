using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Moq;
using RaltaRix.Automation;
using RaltaRix.Design;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Models;
using Torrovio.Core.Services;
using Torrovio.Core.Environments;
using Torrovio.Design.Models;
using Torrovio.Design.Services;
using Torrovio.Environments.Design.Services;
using Torrovio.GlobalContainer.Design.Models;
using Torrovio.GlobalContainer.Design.Services;
using Torrovio.MessageManifest.Services;
using Torrovio.RaltaRix.Design;
using Torrovio.Shared;
using Torrovio.Shared.Persistence;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Shared;
using Xunit;

namespace Torrovio.Tests
{
    /// <summary>
    /// The studio's container designers: the global container's tree, environments and their overrides, a container's message manifest.
    /// </summary>
    public class ContainerDesignTests
    {
        // A global container with a folder (holding "zeta") and a component "alpha" loads as a tree.
        [Fact]
        public void GlobalContainerLoadsItsComponentsAsATree()
        {
            var folder = new GlobalContainerFolder();
            var zeta = new System.ComponentModel.Component();
            var alpha = new System.ComponentModel.Component();
            var (loader, info) = Loader(new Dictionary<IComponent, IComponent[]> { { folder, new IComponent[] { zeta } } },
                ((IComponent)folder, "Folder1", "Folder"), ((IComponent)zeta, "zeta", "Boolean"), ((IComponent)alpha, "alpha", "Component"));
            var container = new Mock<IDesignComponent>().Object;
            Children(container, folder, alpha);

            GlobalContainerModel model = loader.GetModel(container);

            Assert.Same(container, model.Component);
            Assert.Equal(new[] { "Folder1", "alpha" }, model.Items.Select(i => i.Name));
            Assert.Equal(ComponentType.Folder, model.Items[0].ComponentType);
            GlobalContainerComponentModel found = model.FindItem(new ComponentIdentity("zeta-1"));
            Assert.Same(zeta, found.Component);
            Assert.Same(model.Items[0], found.Parent);

            info.Setup(i => i.GetName(It.Is<ComponentIdentity>(id => id == new ComponentIdentity("zeta-1")))).Returns("renamed");
            loader.UpdateComponentModelName(model, new ComponentIdentity("zeta-1"));
            Assert.Equal("renamed", found.Name);
        }

        // A component whose type cannot be named stops the load.
        [Fact]
        public void GlobalContainerLoadFailsOnAComponentWithoutType()
        {
            var broken = new System.ComponentModel.Component();
            var (loader, _) = Loader(new Dictionary<IComponent, IComponent[]>(), ((IComponent)broken, "broken", (string)null));
            var container = new Mock<IDesignComponent>().Object;
            Children(container, broken);

            Assert.Throws<ApplicationException>(() => loader.GetModel(container));
        }

        // The manifest saved beside a container is read back; a container without one has none.
        [Fact]
        public void ScopedMessageManifestIsReadFromTheContainersFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "project", "Billing");
            var saved = new MessageManifestModel();
            saved.MessageDefinitions["E1"] = new MessageDefinition { Code = "E1", Caption = "Error", Message = "Account missing" };
            saved.MessageDefinitions["W2"] = new MessageDefinition { Code = "W2", Caption = "Warning", Message = "Balance low" };
            var serializer = new SerializerService();
            string json = serializer.Serialize(saved);

            var content = new Mock<IProjectContentService>();
            string path = Path.Combine(folder, "Billing.pContainer");
            content.Setup(c => c.TryGetPathById("billing", out path)).Returns(true);
            content.Setup(c => c.TryGetContent(Path.Combine(folder, "MessageManifest.json"), out json)).Returns(true);
            string otherPath = Path.Combine(Path.GetTempPath(), "project", "Other", "Other.pContainer");
            content.Setup(c => c.TryGetPathById("other", out otherPath)).Returns(true);
            var loader = new MessageManifestLoaderService(serializer, new Mock<IWorkspaceSettingsService>().Object, content.Object,
                new Mock<IAssetManager>().Object, new Mock<IStudioScopedAutomationHelper>().Object);

            MessageManifestModel read = loader.GetScopedModel("billing");

            Assert.Equal(new[] { "E1", "W2" }, read.MessageDefinitions.Keys.OrderBy(k => k));
            Assert.Equal("Balance low", read.MessageDefinitions["W2"].Message);
            Assert.Null(loader.GetScopedModel("other"));
            Assert.Throws<ArgumentNullException>(() => loader.GetScopedModel(""));
        }

        // The project's manifest saved in the workspace settings file is read back by the message service the automations call;
        // a code the manifest does not hold is refused.
        [Fact]
        public void MessageManifestSavedIsReadBackByTheMessageService()
        {
            var serializer = new SerializerService();
            var workspace = new Mock<Torrovio.Studio.Workspace.IWorkspaceService>();
            workspace.Setup(w => w.WorkspaceFile).Returns(Path.Combine(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "mm-" + Guid.NewGuid().ToString("N"))).FullName, "P.torrovioProject"));
            var files = new Torrovio.Shared.System.Services.FileService(new Mock<ILogger>().Object);
            var changed = new List<string>();
            MessageManifestLoaderService Loader()
            {
                var settings = new Torrovio.Studio.Workspace.WorkspaceSettingsService(workspace.Object, files, serializer);
                settings.SettingChanged += (s, e) => changed.Add(e.SettingName);
                return new MessageManifestLoaderService(serializer, settings, new Mock<IProjectContentService>().Object,
                    new Mock<IAssetManager>().Object, new Mock<IStudioScopedAutomationHelper>().Object);
            }
            var model = new MessageManifestModel();
            model.MessageDefinitions["E1"] = new MessageDefinition { Code = "E1", IncludeCode = true, Caption = "Error", IconName = "error", Message = "Account {0} missing" };
            model.MessageDefinitions["W2"] = new MessageDefinition { Code = "W2", Caption = "Warning", IconName = "Warning", Message = "Balance low" };
            Loader().Save(model);
            Assert.Equal(new[] { "MessageManifest" }, changed);

            var messages = new Torrovio.Controls.Services.MessageManifestService(
                new StudioMessageManifestProvider(Loader(), new Mock<IRuntimeService>().Object, new Mock<IAssetManager>().Object),
                new Mock<Torrovio.Controls.Services.IMessageBoxService>().Object);

            var e1 = messages.GetMessageDetails("E1", "42");
            Assert.Equal(new object[] { "Code: E1\nAccount 42 missing", "Error", System.Windows.Forms.MessageBoxIcon.Error }, new object[] { e1.Message, e1.Caption, e1.Icon });
            Assert.Equal("Balance low", messages.GetMessageDetails("W2").Message);
            Assert.Throws<ApplicationException>(() => messages.GetMessageDetails("X9"));
        }

        // A message whose text holds double quotes is exported to CSV as one field and read back with the same text.
        [Fact]
        public void MessageDefinitionWithQuotesIsExportedAsOneCsvField()
        {
            var file = Path.Combine(Path.GetTempPath(), "mm-" + Guid.NewGuid().ToString("N") + ".csv");
            var dialogs = Mock.Of<Torrovio.Core.Shared.Services.ISelectionDialogService>(d => d.GetSaveFileName(It.IsAny<string>(), It.IsAny<string>(), It.IsAny<string>()) == file);
            var files = new Mock<IFileService>();
            files.Setup(f => f.WriteAllText(file, It.IsAny<string>())).Callback<string, string>(File.WriteAllText);
            var service = new MessageManifestDataService(new Mock<ILogger>().Object, dialogs, new Mock<IMessageService>().Object, files.Object, new MessageManifestReader());
            try
            {
                Assert.True(service.Export(new[] { new Torrovio.MessageManifest.Models.MessageDefinitionModel { Code = "E1", Caption = "Say \"hi\"", Message = "Press \"OK\", then wait" } }));
                string[] fields = new MessageManifestReader().GetFields(file).Last().Fields;
                Assert.Equal(new[] { "E1", "Say \"hi\"", "Press \"OK\", then wait" }, new[] { fields[0], fields[2], fields[6] });
            }
            finally
            {
                File.Delete(file);
            }
        }

        // Two environments are kept with their override values; a second environment of the same name is refused.
        [Fact]
        public void EnvironmentsKeepTheirOverrideValues()
        {
            var conversion = new Mock<ITypeConversionService>();
            conversion.Setup(t => t.Convert<string>(It.IsAny<object>())).Returns((object value) => Convert.ToString(value));
            var service = new EnvironmentOverrideService(new Mock<IComponentInfoService>().Object, new Mock<IEnvironmentOverrideLoader>().Object,
                conversion.Object, new Mock<IWorkspaceIndexService>().Object, new Mock<IGlobalComponentChangeService>().Object,
                new Mock<IFileSupportService>().Object, new Mock<IActiveEnvironmentService>().Object);
            service.AddEnvironment("Test");
            service.AddEnvironment("Production");
            var test = service.GetEnvironments().Single(e => e.Name == "Test").Id;
            var production = service.GetEnvironments().Single(e => e.Name == "Production").Id;
            var url = new ComponentIdentity("connector-1");

            service.AddOverride(test, url, "Url", "http://test");
            service.AddOverride(production, url, "Url", "http://production");
            service.SetOverrideValue(production, url, "Url", 8080);

            Assert.Equal("http://test", service.GetOverrideValue(test, url, "Url"));
            Assert.Equal("8080", service.GetOverrideValue(production, url, "Url"));
            Assert.Throws<ArgumentException>(() => service.AddEnvironment("Test"));
            Assert.Throws<ArgumentException>(() => service.GetOverrideValue(test, url, "Timeout"));
        }

        // The overrides of two environments, saved to the project's environments file, are read back by a fresh service
        // and by the runtime's active environment service; an override for an environment that is not there is refused.
        [Fact]
        public void EnvironmentOverridesSavedAreReadBack()
        {
            var serializer = new SerializerService();
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "env-" + Guid.NewGuid().ToString("N"))).FullName;
            var projectFile = Path.Combine(folder, "P.torrovioProject");
            File.WriteAllText(projectFile, "{}");
            var info = new Mock<IProjectInformationService>();
            info.Setup(i => i.ProjectPath).Returns(projectFile);
            var files = new Torrovio.Shared.System.Services.FileService(new Mock<ILogger>().Object);
            var content = new ProjectContentService(null, null, info.Object, files, null, null, null);
            var loader = new EnvironmentOverrideLoader(content, info.Object, serializer, files);
            var conversion = new Mock<ITypeConversionService>();
            conversion.Setup(t => t.Convert<string>(It.IsAny<object>())).Returns((object value) => Convert.ToString(value));
            EnvironmentOverrideService Service() => new EnvironmentOverrideService(new Mock<IComponentInfoService>().Object, loader,
                conversion.Object, new Mock<IWorkspaceIndexService>().Object, new Mock<IGlobalComponentChangeService>().Object,
                new Mock<IFileSupportService>().Object, new Mock<IActiveEnvironmentService>().Object);
            Assert.Empty(loader.GetModel().Environments);
            var service = Service();
            service.AddEnvironment("Test");
            service.AddEnvironment("Production");
            var url = new ComponentIdentity("connector-1");
            foreach (var e in service.GetEnvironments().ToList())
            {
                service.AddOverride(e.Id, url, "Url", "http://" + e.Name.ToLowerInvariant());
            }

            service.NotifyEnvironmentsChanged();
            service.SaveEnvironments();
            Assert.False(service.HasUnsavedEnvironments);
            var read = Service();
            read.ReloadModel();

            Assert.Equal(new[] { "Test http://test", "Production http://production" },
                read.GetEnvironments().Select(e => e.Name + " " + read.GetOverrideValue(e.Id, url, "Url")));
            Assert.Throws<ArgumentException>(() => read.AddOverride(new ComponentIdentity("EnvironmentInformation-9"), url, "Url", "x"));
            var active = new ActiveEnvironmentService(new Mock<ILogger>().Object, content, serializer);
            active.SetActiveEnvironment("Production");
            Assert.Equal("Production", active.GetActiveEnvironmentName());
        }

        private static Dictionary<IComponent, IComponent[]> sChildren;

        private static (GlobalContainerLoaderService, Mock<IComponentInfoService>) Loader(
            Dictionary<IComponent, IComponent[]> children, params (IComponent Component, string Name, string Type)[] components)
        {
            sChildren = children;
            var info = new Mock<IComponentInfoService>();
            var hierarchy = new Mock<IHierarchyHelperService>();
            foreach (var c in components)
            {
                string name = c.Name;
                var id = new ComponentIdentity(c.Name + "-1");
                info.Setup(i => i.TryGetName(c.Component, out name)).Returns(true);
                info.Setup(i => i.TryGetUniqueId(c.Component, out id)).Returns(true);
                info.Setup(i => i.GetComponentTypeName(c.Component)).Returns(c.Type);
            }

            hierarchy.Setup(h => h.GetChildren(It.IsAny<IComponent>()))
                     .Returns((IComponent parent) => sChildren.TryGetValue(parent, out var list) ? list : new IComponent[0]);
            return (new GlobalContainerLoaderService(info.Object, hierarchy.Object, new Mock<ILogger>().Object), info);
        }

        private static void Children(IComponent parent, params IComponent[] children) => sChildren[parent] = children;
    }
}
