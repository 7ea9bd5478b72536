using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Moq;
using Torrovio.Core.Shared;
using Torrovio.Core.Shared.Models;
using Torrovio.Core.Shared.Services;
using Torrovio.Shared;
using Torrovio.Shared.DependencyInjection;
using Torrovio.Studio.Models;
using Torrovio.Studio.Services;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Models;
using Torrovio.Studio.Workspace;
using Torrovio.Studio.Workspace.Models;
using Xunit;

namespace Torrovio.Tests
{
    /// <summary>
    /// The studio's services that run without WPF.
    /// </summary>
    public class StudioServicesTests
    {
        // Recent workspaces: on start, entries whose file is gone are dropped; each workspace opened goes first,
        // once whatever the case of its path, the list keeps ten and is saved each time.
        [Fact]
        public void RecentWorkspaces_OpenedWorkspaceGoesFirstAndTheListKeepsTen()
        {
            var stored = new RecentWorkspaceModel();
            stored.Items.Add(new RecentWorkspaceItemModel { Location = @"C:\w\Gone.torrovioProject" });
            stored.Items.Add(new RecentWorkspaceItemModel { Location = @"C:\w\Kept.torrovioProject" });
            var configuration = new Mock<IConfigurationService>();
            configuration.Setup(c => c.Load(out stored)).Returns(true);
            var files = Mock.Of<IFileService>(f => f.FileExists(@"C:\w\Kept.torrovioProject") == true);
            var subscription = new SubscriberService<IWorkspaceEvents>();
            var recent = new RecentWorkspaceService(configuration.Object, Mock.Of<ILogger>(), Mock.Of<IWorkspaceService>(w => w.Subscription == subscription), files);

            recent.Initialize();
            Assert.Equal(new[] { @"C:\w\Kept.torrovioProject" }, recent.Model.Items.Select(i => i.Location));

            for (int i = 0; i < 10; i++)
            {
                subscription.Subscribers.Single().NotifyWorkspaceOpening($@"C:\w\P{i}.torrovioProject");
            }
            Assert.Equal("P9", recent.Model.Items.First().ProjectName);
            Assert.DoesNotContain(recent.Model.Items, i => i.Location == @"C:\w\Kept.torrovioProject");

            subscription.Subscribers.Single().NotifyWorkspaceOpening(@"c:\w\p3.torrovioproject");
            Assert.Equal(10, recent.Model.Items.Count);
            Assert.Equal(new[] { "p3", "P9", "P8" }, recent.Model.Items.Take(3).Select(i => i.ProjectName));
            Assert.Single(recent.Model.Items, i => i.ProjectName.Equals("P3", StringComparison.OrdinalIgnoreCase));
            configuration.Verify(c => c.Save(recent.Model), Times.Exactly(11));
            Assert.Throws<ArgumentNullException>(() => recent.SetMostRecent(""));
        }

        // The workspace of the sample project: opened, its two automations are its items; a file made in a new
        // folder is added with that folder; a rename onto a name the folder holds is refused with a message
        // and changes nothing; a rename to a free name (the path service's) moves the file and its item.
        // A subscriber that refuses keeps the workspace open.
        [Fact]
        public void Workspace_OpenAddRenameAndClose()
        {
            var folder = Path.Combine(Path.GetTempPath(), "ws-" + Guid.NewGuid().ToString("N"));
            try
            {
                var projectFile = SampleProject.Create(folder);
                var root = Path.GetDirectoryName(projectFile);
                var container = NewContainer();
                var files = container.GetInstance<IFileService>();
                var directories = container.GetInstance<IDirectoryService>();
                var messages = new Mock<IMessageService>();
                var events = new Mock<IWorkspaceEvents>();
                events.Setup(e => e.NotifyWorkspaceClosing(It.IsAny<string>())).Returns(true);
                var workspace = NewWorkspaceService(container, messages.Object, events.Object);

                Assert.False(workspace.Open(Path.Combine(root, "Missing.torrovioProject")));
                Assert.True(workspace.Open(projectFile));
                Assert.Equal(WorkspaceState.Opened, workspace.State);
                Assert.Equal(new[] { "Main.pAutomation", "MainTest.pAutomation" }, workspace.Model.Items.Select(i => i.Name));

                var notes = Path.Combine(root, "Docs", "Notes.txt");
                Directory.CreateDirectory(Path.GetDirectoryName(notes));
                File.WriteAllText(notes, "notes");
                var added = workspace.AddItem(notes, ItemType.File);
                Assert.Equal("Docs", ((WorkspaceItemModel)added.Parent).Name);
                events.Verify(e => e.NotifyWorkspaceItemAdded(Path.Combine(root, "Docs"), ItemType.Directory));

                var main = workspace.Model.GetItem(Path.Combine(root, "Main.pAutomation"));
                workspace.RenameItem(main, Path.Combine(root, "MainTest.pAutomation"));
                messages.Verify(m => m.ShowError("A file or folder named 'MainTest.pAutomation' already exists."));
                Assert.True(File.Exists(main.Path));

                var newPath = new WorkspacePathService(files, directories).GetNewFilePath(root, "MainTest.pAutomation");
                Assert.Equal(Path.Combine(root, "MainTest1.pAutomation"), newPath);
                workspace.RenameItem(main, newPath);
                Assert.True(File.Exists(newPath));
                Assert.Same(main, workspace.Model.GetItem(newPath));
                events.Verify(e => e.NotifyWorkspaceItemRenamed(Path.Combine(root, "Main.pAutomation"), newPath, ItemType.File));

                events.Setup(e => e.NotifyWorkspaceClosing(projectFile)).Returns(false);
                Assert.False(workspace.Close());
                events.Verify(e => e.NotifyWorkspaceClosingCancelled(projectFile));
                events.Setup(e => e.NotifyWorkspaceClosing(projectFile)).Returns(true);
                Assert.True(workspace.Close());
                Assert.Null(workspace.Model);
            }
            finally
            {
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
            }
        }

        // A project from a template: the folder, the workspace file and the template's file are made; a second
        // project on the same file is refused. A file from the template in the open project takes the next free
        // name, gets the replacements in its text and joins the project.
        [Fact]
        public void WorkspaceCreator_ProjectAndFileFromTemplate()
        {
            var folder = Path.Combine(Path.GetTempPath(), "wc-" + Guid.NewGuid().ToString("N"));
            try
            {
                Directory.CreateDirectory(Path.Combine(folder, "Template"));
                File.WriteAllText(Path.Combine(folder, "Template", "Main.txt"), "Hello $name$");
                var template = new TemplateModel { Name = "Default", Path = Path.Combine(folder, "Template") };
                template.Items.Add(new TemplateItemModel { Name = "Main", Main = true, Path = "Main.txt", TargetName = "Main.txt" });
                var container = NewContainer();
                var files = container.GetInstance<IFileService>();
                var directories = container.GetInstance<IDirectoryService>();
                var workspace = NewWorkspaceService(container, Mock.Of<IMessageService>(), Mock.Of<IWorkspaceEvents>(e => e.NotifyWorkspaceClosing(It.IsAny<string>()) == true));
                var creator = new WorkspaceCreator(files, directories, container.GetInstance<IPersistenceService>(), new WorkspacePathService(files, directories), workspace, Mock.Of<ILogger>());
                var projectFile = new WorkspacePathService(files, directories).GetNewWorkspacePath(folder, "Demo");

                Assert.True(creator.CreateWorkspace(template, projectFile));
                Assert.False(creator.CreateWorkspace(template, projectFile));
                Assert.True(workspace.Open(projectFile));
                Assert.Equal(new[] { "Main.txt" }, workspace.Model.Items.Select(i => i.Name));

                var created = creator.CreateFile(template, Path.GetDirectoryName(projectFile), true, new Dictionary<string, string> { ["$name$"] = "Ada" });
                Assert.Equal(Path.Combine(folder, "Demo", "Main1.txt"), created);
                Assert.Equal("Hello Ada", File.ReadAllText(created));
                Assert.NotNull(workspace.Model.GetItem(created));
                Assert.True(workspace.Close());
            }
            finally
            {
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
            }
        }

        // The studio's start: Initialize starts the startup options and the system events once; the window shown,
        // NotifyStarted tells the startup subscribers (IApplicationStartupService.Initialized) once.
        [Fact]
        public void ApplicationInitialization_StartsTheStartupServicesOnceAndTellsTheStartOnce()
        {
            var container = new DIContainer();
            var options = new Mock<IStartupOptionsService>();
            var systemEvents = new Mock<ISystemEventsManager>();
            container.AddSingleton(() => options.Object);
            container.AddSingleton(() => systemEvents.Object);
            var start = new ApplicationInitializationService(container);
            int started = 0;
            ((IApplicationStartupService)start).Initialized += (sender, e) => started++;

            start.Initialize();
            start.Initialize();
            options.Verify(o => o.Initialize(), Times.Once);
            systemEvents.Verify(s => s.Initialize(), Times.Once);

            start.NotifyStarted();
            start.NotifyStarted();
            Assert.Equal(1, started);
        }

        // Templates: none ship, so a new project's default template (an empty project) is made by the service in the
        // user's templates; a project is made from it and opens. A file template of the application's templates is
        // found by its id and makes a file in the project; each template handed out is a copy; a broken template file
        // is logged and left out, the others stay.
        [Fact]
        public void Templates_DefaultProjectMadeByTheServiceAndAFileFromTheApplicationsTemplate()
        {
            var folder = Path.Combine(Path.GetTempPath(), "tp-" + Guid.NewGuid().ToString("N"));
            try
            {
                var application = Path.Combine(folder, "app");
                var note = Path.Combine(application, TemplateService.TEMPLATES_FOLDER, "Note");
                Directory.CreateDirectory(note);
                File.WriteAllText(Path.Combine(note, "Note.txt"), "Note of $name$");
                File.WriteAllText(Path.Combine(note, TemplateService.TEMPLATE_FILE),
                    "{ \"Id\": \"Note\", \"Type\": \"File\", \"Name\": \"Note\", \"Items\": [ { \"Name\": \"Note\", \"Main\": true, \"Path\": \"Note.txt\", \"TargetName\": \"Note.txt\" } ] }");
                var broken = Path.Combine(application, TemplateService.TEMPLATES_FOLDER, "Broken");
                Directory.CreateDirectory(broken);
                File.WriteAllText(Path.Combine(broken, TemplateService.TEMPLATE_FILE), "{ \"Id\": ");
                var locations = Mock.Of<IConfigurationLocationService>(l => l.GetApplicationLocation() == application
                    && l.GetUserLocation(ConfigurationLocation.ApplicationData) == Path.Combine(folder, "user"));
                var container = NewContainer();
                var files = container.GetInstance<IFileService>();
                var directories = container.GetInstance<IDirectoryService>();
                var logger = new Mock<ILogger>();
                using var templates = new TemplateService(locations, files, directories, container.GetInstance<IPersistenceService>(), container, logger.Object);
                var workspace = NewWorkspaceService(container, Mock.Of<IMessageService>(), Mock.Of<IWorkspaceEvents>(e => e.NotifyWorkspaceClosing(It.IsAny<string>()) == true));
                var creator = new WorkspaceCreator(files, directories, container.GetInstance<IPersistenceService>(), new WorkspacePathService(files, directories), workspace, Mock.Of<ILogger>());

                Assert.Equal(new[] { "Note" }, templates.GetWorkspaceTemplates(TemplateType.Any).Select(t => t.Id));
                logger.Verify(l => l.LogError<TemplateService>(ShellLoggerConsts.SHELL, It.IsAny<Exception>(), It.Is<string>(m => m.Contains("Broken"))));
                var project = templates.GetDefaultWorkspaceTemplate(TemplateType.Default);
                Assert.True(File.Exists(Path.Combine(folder, "user", TemplateService.TEMPLATES_FOLDER, "Project", TemplateService.TEMPLATE_FILE)));
                Assert.Equal(TemplateType.Project, project.Type);
                Assert.Equal(new[] { "Project", "Note" }, templates.GetWorkspaceTemplates(TemplateType.Any).Select(t => t.Id).OrderByDescending(i => i));
                Assert.Empty(templates.GetWorkspaceTemplates(TemplateType.CustomFile));

                var projectFile = new WorkspacePathService(files, directories).GetNewWorkspacePath(Path.Combine(folder, "work"), project.TargetName);
                Assert.True(creator.CreateWorkspace(project, projectFile));
                Assert.True(workspace.Open(projectFile));
                Assert.Empty(workspace.Model.Items);

                templates.GetTemplate("Note").Items.Clear();
                var created = creator.CreateFile(templates.GetTemplate("Note"), Path.GetDirectoryName(projectFile), true, new Dictionary<string, string> { ["$name$"] = "Ada" });
                Assert.Equal("Note of Ada", File.ReadAllText(created));
                Assert.Equal(new[] { "Note.txt" }, workspace.Model.Items.Select(i => i.Name));
                Assert.Null(templates.GetTemplate("Missing"));
                Assert.True(workspace.Close());
            }
            finally
            {
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
            }
        }

        private static DIContainer NewContainer()
        {
            var container = new DIContainer();
            container.RegisterCoreServices();
            return container;
        }

        private static WorkspaceService NewWorkspaceService(DIContainer container, IMessageService messages, IWorkspaceEvents events)
        {
            var subscription = new SubscriberService<IWorkspaceEvents>();
            subscription.SubscribeEvents(events);
            var directories = container.GetInstance<IDirectoryService>();
            var loader = new WorkspaceLoaderService(container.GetInstance<IPersistenceService>(), directories, new FileMatcher());
            return new WorkspaceService(subscription, new SubscriberService<IWorkspaceSelectionEvents>(), loader, new WorkspaceMonitorService(), container.GetInstance<IFileService>(),
                directories, messages, Mock.Of<ILogger>(), container);
        }

        // Plug-in discovery: the Shell setting names an assembly of the application folder, which is loaded and must hold a
        // public IPluginService entry point; a plug-in that is not there is logged and not loaded, a setting with a folder refused.
        [Fact]
        public void PluginDiscovery_AnAssemblyInTheApplicationFolderIsLoadedButNeedsAnEntryPointAndAMissingOneIsNotLoaded()
        {
            const string source = "public class Helper { }";
            string name = "NoPlugin" + Guid.NewGuid().ToString("N");
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name + ".dll");
            var emitted = CSharpCompilation.Create(name, new[] { CSharpSyntaxTree.ParseText(source) }, new[] { MetadataReference.CreateFromFile(typeof(object).Assembly.Location) },
                new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary)).Emit(path);
            Assert.True(emitted.Success, string.Join("\n", emitted.Diagnostics));
            PluginDiscoveryService Discovery(string pluginAssembly, ILogger logger)
            {
                var shell = new ShellConfigModel { PluginAssembly = pluginAssembly };
                var configuration = new Mock<IConfigurationService>();
                configuration.Setup(c => c.Load("Shell", out shell)).Returns(true);
                return new PluginDiscoveryService(logger, configuration.Object);
            }
            try
            {
                var noEntry = Assert.Throws<ApplicationException>(() => Discovery(name + ".DLL", Mock.Of<ILogger>()).LoadPlugin(new DIContainer()));
                Assert.Equal("Plugin does not implement IPluginService entry point service.", noEntry.Message);
                Assert.Contains(AppDomain.CurrentDomain.GetAssemblies(), a => a.GetName().Name == name);

                var logger = new Mock<ILogger>();
                Assert.False(Discovery("NoSuchPlugin.dll", logger.Object).LoadPlugin(new DIContainer()));
                logger.Verify(l => l.LogError<PluginDiscoveryService>(ShellLoggerConsts.SHELL, It.IsAny<FileNotFoundException>(), "Plugin file is not found: NoSuchPlugin"));
                var folder = Assert.Throws<ApplicationException>(() => Discovery("plugins/" + name + ".dll", Mock.Of<ILogger>()).LoadPlugin(new DIContainer()));
                Assert.Equal("'pluginAssembly' setting cannot include file path.", folder.Message);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
