using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Moq;
using RaltaRix.ApplicationFramework.AssistedSignOn;
using RaltaRix.Security;
using Torrovio.Core.Shared;
using Torrovio.Core.Shared.Models;
using Torrovio.Core.Shared.Services;
using Torrovio.Shared;
using Torrovio.Shared.DependencyInjection;
using Torrovio.Shared.System.Services;
using Torrovio.Studio.Plugin.Imports;
using Torrovio.Studio.Plugin.Imports.Data;
using Torrovio.Studio.Models;
using Torrovio.Studio.Services;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Models;
using Torrovio.Studio.ViewModels;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Workspace;
using Torrovio.Studio.Workspace.Models;
using Xunit;
using ICredentialDialogService = Torrovio.RaltaRix.Services.ICredentialDialogService;
using SecureString = System.Security.SecureString;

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
        public void ProjectSettings_ReadAsTheirTypeFromTheOpenProjectWithDefaultsAndFollowTheProject()
        {
            var information = new Mock<IProjectInformationService>();
            var files = new Mock<IWorkspaceFileInformationService>();
            files.Setup(f => f.GetSettingsContent("A.torrovioProject")).Returns("[[\"DeploymentVersion\",\"\\\"1.2\\\"\"],[\"AgileDesktop\",true]]");
            files.Setup(f => f.GetSettingsContent("B.torrovioProject")).Returns("[]");
            var settings = new ProjectSettingsService(information.Object, files.Object);

            information.Setup(i => i.ProjectPath).Returns("A.torrovioProject");
            Assert.Equal(new Version(1, 2), settings.GetSettingValue<Version>("DeploymentVersion"));
            Assert.True(settings.GetSettingValue<bool>("AgileDesktop"));
            Assert.Equal(7, settings.GetSettingValue("Missing", 7));

            // another project open: its own settings
            information.Setup(i => i.ProjectPath).Returns("B.torrovioProject");
            Assert.False(settings.HasSetting("DeploymentVersion"));
            Assert.Null(settings.GetSettingValue<Version>("DeploymentVersion"));
        }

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
                var creator = new WorkspaceCreator(files, directories, container.GetInstance<IPersistenceService>(), new WorkspacePathService(files, directories), workspace, Mock.Of<ILogger>(), new Torrovio.Studio.Workspace.Templates.DefaultTemplateProcessor());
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

        // Templates: a file template of the application's templates is found by its id and makes a file in a project;
        // each template handed out is a copy; a broken template file is logged and left out, the others stay.
        [Fact]
        public void Templates_AFileFromTheApplicationsTemplate()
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
                var creator = new WorkspaceCreator(files, directories, container.GetInstance<IPersistenceService>(), new WorkspacePathService(files, directories), workspace, Mock.Of<ILogger>(), new Torrovio.Studio.Workspace.Templates.DefaultTemplateProcessor());

                Assert.Equal(new[] { "Note" }, templates.GetWorkspaceTemplates(TemplateType.Any).Select(t => t.Id));
                logger.Verify(l => l.LogError<TemplateService>(ShellLoggerConsts.SHELL, It.IsAny<Exception>(), It.Is<string>(m => m.Contains("Broken"))));
                Assert.Empty(templates.GetWorkspaceTemplates(TemplateType.CustomFile));

                var projectFile = new WorkspacePathService(files, directories).GetNewWorkspacePath(Path.Combine(folder, "work"), "Demo");
                Assert.True(creator.CreateWorkspace(new TemplateModel { Name = "Project" }, projectFile));
                Assert.True(workspace.Open(projectFile));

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

        // Add folder: the folder takes the next free name in its directory and joins the open workspace; the new
        // automation dialog proposes the template's file name, none for a template that is not there.
        [Fact]
        public void WorkspaceFolderAndTemplateName_FolderTakesAFreeNameAndJoinsTheWorkspace()
        {
            var folder = Path.Combine(Path.GetTempPath(), "wf-" + Guid.NewGuid().ToString("N"));
            try
            {
                var projectFile = SampleProject.Create(folder);
                var root = Path.GetDirectoryName(projectFile);
                var container = NewContainer();
                var directories = container.GetInstance<IDirectoryService>();
                var workspace = NewWorkspaceService(container, Mock.Of<IMessageService>(), Mock.Of<IWorkspaceEvents>(e => e.NotifyWorkspaceClosing(It.IsAny<string>()) == true));
                var creator = new WorkspaceFolderCreator(new WorkspacePathService(container.GetInstance<IFileService>(), directories), directories, workspace);
                Assert.True(workspace.Open(projectFile));

                Assert.Equal(Path.Combine(root, "Docs"), creator.CreateFolder("Docs", root));
                Assert.Equal(Path.Combine(root, "Docs1"), creator.CreateFolder("Docs", root));
                Assert.True(Directory.Exists(Path.Combine(root, "Docs1")));
                Assert.Equal(ItemType.Directory, workspace.Model.GetItem(Path.Combine(root, "Docs1")).ItemType);
                Assert.True(workspace.Close());

                var template = new TemplateModel { Id = "1000" };
                template.Items.Add(new TemplateItemModel { Main = true, TargetName = "Automation.pAutomation" });
                var names = new TemplateNameService(Mock.Of<ITemplateService>(t => t.GetTemplate("1000") == template));
                Assert.Equal("Automation.pAutomation", names.GetTemplateTargetName("1000"));
                Assert.Null(names.GetTemplateTargetName("42"));
            }
            finally
            {
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
            }
        }

        // A folder added by path (an express translator's project folder): its dotted name is kept whole.
        [Fact]
        public void ProjectItemCreator_AFolderKeepsItsDottedName()
        {
            var folders = new Mock<IWorkspaceFolderCreator>();
            string root = Path.Combine(Path.GetTempPath(), "w");
            new ProjectItemCreator(null, null, folders.Object).AddFolder(Path.Combine(root, "v1.2"));
            folders.Verify(f => f.CreateFolder("v1.2", root));
        }

        // The Add commands: an item is made only where the creator allows it; adding needs an open workspace.
        [Fact]
        public void WorkspaceItemService_AddsOnlyWhereTheCreatorAllows()
        {
            var creator = new Mock<IWorkspaceItemCreator>();
            string path = @"C:\w\Main.pAutomation";
            creator.Setup(c => c.CanAddWorkspaceItem(AddType.Automation, AddToContainerType.Add, AddToSystemFolderType.DoNotAdd)).Returns(true);
            creator.Setup(c => c.AddWorkspaceItem(AddType.Automation, AddToContainerType.Add, out path)).Returns(true);
            var workspace = new Mock<IWorkspaceService>();
            var items = new WorkspaceItemService(creator.Object, workspace.Object);

            Assert.True(items.AddWorkspaceItem(AddType.Automation, AddToContainerType.Add, AddToSystemFolderType.DoNotAdd));
            Assert.False(items.AddWorkspaceItem(AddType.Folder, AddToContainerType.Add, AddToSystemFolderType.DoNotAdd));
            creator.Verify(c => c.AddWorkspaceItem(AddType.Folder, It.IsAny<AddToContainerType>(), out path), Times.Never);
            Assert.False(items.CanAddWorkspaceItem());
            workspace.Setup(w => w.State).Returns(WorkspaceState.Opened);
            Assert.True(items.CanAddWorkspaceItem());
        }

        // The status bar's processing messages: shown ones carry the open group; a clear takes the newest, ending a
        // group clears its messages, a forced clear all; ShowAndClear clears even when its action fails.
        [Fact]
        public void ProcessingIndicator_GroupsAndClears()
        {
            var indicator = new ProcessingIndicator();
            var shown = new List<IndicatorEventArgs>();
            var cleared = new List<ClearIndicatorEventArgs>();
            indicator.ShowIndicator += (s, e) => shown.Add(e);
            indicator.ClearIndicator += (s, e) => cleared.Add(e);

            indicator.Show("Loading");
            var group = indicator.BeginGroup();
            indicator.Show("Running tests", true);
            indicator.EndGroup(group);
            indicator.Show("Saving");
            Assert.Throws<InvalidOperationException>(() => indicator.ShowAndClear("Building", () => throw new InvalidOperationException()));
            indicator.Clear(true);

            Assert.Equal(new string[] { null, group, null, null }, shown.Select(e => e.SessionId));
            Assert.True(shown[1].Blocking);
            Assert.Equal(new[] { group, null, null }, cleared.Select(e => e.GroupId));
            Assert.Equal(new[] { false, false, true }, cleared.Select(e => e.ClearAll));
            Assert.Throws<ArgumentNullException>(() => indicator.EndGroup(null));
        }

        // The system services the studio's menu and templates use: a folder archived and unpacked again; an
        // environment variable set and expanded; a process started, found by id, stopped and then gone.
        [Fact]
        public void SystemServices_ArchiveEnvironmentAndProcess()
        {
            var folder = Path.Combine(Path.GetTempPath(), "fc-" + Guid.NewGuid().ToString("N"));
            try
            {
                Directory.CreateDirectory(Path.Combine(folder, "in", "Sub"));
                File.WriteAllText(Path.Combine(folder, "in", "Sub", "a.txt"), "A");
                var compression = new FileCompressionService();
                compression.CreateArchive(Path.Combine(folder, "in"), Path.Combine(folder, "in.zip"));
                compression.ExtractArchive(Path.Combine(folder, "in.zip"), Path.Combine(folder, "out"));
                Assert.Equal("A", File.ReadAllText(Path.Combine(folder, "out", "Sub", "a.txt")));
                using (var archive = new ReadOnlyZipFileFactory().Open(Path.Combine(folder, "in.zip")))
                {
                    Assert.Equal("A", archive.GetText(archive.GetFileNames().Single()));
                    Assert.Throws<FileNotFoundException>(() => archive.GetText("b.txt"));
                }

                var environment = new EnvironmentVariableService();
                environment.SetEnvironmentVariable("STUDIO_TEST_DIR", folder, VariableTarget.Process);
                Assert.Equal(Path.Combine(folder, "x"), environment.ExpandEnvironmentVariables(Path.Combine("%STUDIO_TEST_DIR%", "x")));
                Assert.Null(environment.GetEnvironmentVariable("STUDIO_TEST_MISSING"));

                var processes = new ProcessService();
                using var process = processes.StartProcess("sleep", "30", new ProcessStartInformation { ShowWindow = false });
                Assert.Equal(process.Id, processes.GetProcessById(process.Id).Id);
                processes.KillProcess(process.Id);
                Assert.True(processes.WaitForExit(process.Id, 5000));
                Assert.True(process.HasExited);
            }
            finally
            {
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
            }
        }

        // A move that overwrites: the destination is replaced by the source; a file moved onto itself stays as it was.
        [Fact]
        public void FileService_MoveWithOverwriteReplacesTheDestinationAndKeepsAFileMovedOntoItself()
        {
            var folder = Path.Combine(Path.GetTempPath(), "mv-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                string a = Path.Combine(folder, "a.txt"), b = Path.Combine(folder, "b.txt");
                File.WriteAllText(a, "A");
                File.WriteAllText(b, "B");
                var files = new FileService(new Mock<ILogger>().Object);

                Assert.True(files.MoveFile(a, b, true, out _));
                Assert.False(File.Exists(a));
                Assert.Equal("A", File.ReadAllText(b));

                Assert.False(files.MoveFile(b, b, true, out _));
                Assert.Equal("A", File.ReadAllText(b));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        // A zip file written by the factory's archive: a text file added and saved reads back from the file on disk.
        [Fact]
        public void ZipFile_SavedArchiveReadsBackItsTextFile()
        {
            var path = Path.Combine(Path.GetTempPath(), "zip-" + Guid.NewGuid().ToString("N") + ".zip");
            try
            {
                using (var zip = new ZipFileFactory().Create(path))
                {
                    zip.AddTextFile("log.txt", "L");
                    zip.Save();
                }

                using (var archive = new System.IO.Compression.ZipArchive(File.OpenRead(path)))
                using (var reader = new StreamReader(archive.GetEntry("log.txt").Open()))
                {
                    Assert.Equal("L", reader.ReadToEnd());
                }
            }
            finally
            {
                File.Delete(path);
            }
        }

        // Names of new projects, files and renames: letters, digits, spaces, '_' and '-'; a dot only where the caller
        // allows it; blank names never.
        [Fact]
        public void FileNamingRules_LettersDigitsSpacesUnderscoreAndHyphen()
        {
            var rules = new FileNamingRulesService();
            Assert.True(rules.IsValidName("Order entry_2-b"));
            Assert.False(rules.IsValidName("Main.pAutomation"));
            Assert.True(rules.IsValidName("Main.pAutomation", '.'));
            Assert.False(rules.IsValidName(@"Docs\Main"));
            Assert.False(rules.IsValidName("  ", ' '));
        }

        // The rename dialog: a name the naming rules refuse keeps the dialog open with its error; the name typed after it
        // renames (the file keeps its extension) and closes the dialog.
        [Fact]
        public void RenameDialog_AMistakeIsShownAndTheNextValidNameRenames()
        {
            string main = Path.Combine(Path.GetTempPath(), "Main.pAutomation"), none = null;
            var validation = new Mock<IFileNameValidationService>();
            validation.Setup(v => v.IsValidFileName("Start", main, "1", out none)).Returns(true);
            var dialog = new RenameFileViewModel(NewContainer(), new CommandFactory(new Mock<IMessageService>().Object, new Mock<ILogger>().Object),
                new FileNamingRulesService(), validation.Object);
            dialog.InitializeDialog(new object[] { main, "File", "1" });
            Assert.Equal("Main", dialog.NewName);

            dialog.NewName = "Start!";
            dialog.RenameCommand.Execute(null);
            Assert.Equal(new[] { "Invalid name" }, dialog.GetErrors(nameof(dialog.NewName)).Cast<string>());
            Assert.False(dialog.CloseWindow);

            dialog.NewName = "Start";
            dialog.RenameCommand.Execute(null);
            Assert.Equal(Path.Combine(Path.GetTempPath(), "Start.pAutomation"), dialog.Result);
            Assert.True(dialog.CloseWindow);
        }

        // Project properties: the grid's object takes the workspace's settings of its properties' names (a setting not set
        // keeps the default); an edited property is written back and saved beside the workspace; a read-only one is refused.
        [Fact]
        public void ProjectProperties_ShowTheWorkspaceSettingsAndSaveAnEditedOne()
        {
            string folder = Path.Combine(Path.GetTempPath(), "ProjectProperties-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                var container = NewContainer();
                var workspace = Mock.Of<IWorkspaceService>(w => w.WorkspaceFile == Path.Combine(folder, "Invoices.torrovioProject"));
                WorkspaceSettingsService Settings() => new WorkspaceSettingsService(workspace, container.GetInstance<IFileService>(), container.GetInstance<ISerializerService>());
                var stored = Settings();
                stored.SetSettingValue("SuppressProjectStarted", true);
                stored.SetSettingValue("DeploymentVersion", new Version(2, 3));
                stored.Save();

                var service = new ProjectPropertiesService(Settings());
                var properties = (ProjectPropertiesObject)service.GetPropertiesObject();
                Assert.True(properties.SuppressProjectStarted);
                Assert.Equal(new Version(2, 3), properties.DeploymentVersion);
                Assert.True(properties.IncrementVersion);
                Assert.False(properties.MultiProfileEnabled);

                properties.MultiProfileEnabled = true;
                service.OnPropertyChange(properties, nameof(ProjectPropertiesObject.MultiProfileEnabled));
                Assert.True(Settings().GetSettingValue<bool>("MultiProfileEnabled"));
                Assert.Throws<ArgumentException>(() => service.OnPropertyChange(properties, nameof(ProjectPropertiesObject.References)));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        private delegate bool StoredCredentials(string application, out SecureDataEntry entry, CredentialParameter parameter);

        private delegate bool EnteredCredentials(string userName, SecureString password, out string enteredUserName, out SecureString enteredPassword);

        // Assisted sign-on over the ASO manager's store: a temporary application stays out of the saved file (and its
        // changes save nothing); an unknown application has no credentials; a registered one whose credentials are not
        // set is asked for, a cancelled dialog gives none; entering the stored credentials again keeps the defaults.
        [Fact]
        public void AssistedSignOn_TemporaryApplicationsAreNotSavedAndUnsetCredentialsAreAskedFor()
        {
            var entries = new Dictionary<string, SecureDataEntry>(StringComparer.OrdinalIgnoreCase);
            var saved = new List<string>();
            var store = new Mock<ISecureDataStore>();
            store.Setup(s => s.CredentialCollection).Returns(entries);
            store.Setup(s => s.SetCredentials(It.IsAny<string>(), It.IsAny<SecureDataEntry>())).Callback<string, SecureDataEntry>((k, e) => entries[k] = e);
            store.Setup(s => s.GetCredentials(It.IsAny<string>(), out It.Ref<SecureDataEntry>.IsAny, It.IsAny<CredentialParameter>()))
                .Returns(new StoredCredentials((string k, out SecureDataEntry e, CredentialParameter p) => entries.TryGetValue(k, out e)));
            store.Setup(s => s.IsCredentialsSet(It.IsAny<string>())).Returns<string>(k => entries[k].UserName != "" && entries[k].Password != "");
            store.Setup(s => s.ClearCredentials(It.IsAny<string>())).Returns<string>(entries.Remove);
            store.Setup(s => s.Save<CredentialStoreSecureDataEntryCollection>()).Callback(() => saved.Add(string.Join(",", entries.Keys.OrderBy(k => k))));
            var container = new DIContainer();
            container.AddSingleton(() => Mock.Of<ISecureDataStoreService>(s => s.GetStore(DataStoreType.User, SourceComponent.AsoManager) == store.Object));
            var entered = ("bob", "b0b!", true);
            var dialog = new Mock<ICredentialDialogService>();
            dialog.Setup(d => d.ShowCredentialDialog(It.IsAny<string>(), It.IsAny<SecureString>(), out It.Ref<string>.IsAny, out It.Ref<SecureString>.IsAny))
                .Returns(new EnteredCredentials((string u, SecureString p, out string user, out SecureString password) =>
                {
                    (user, password) = (entered.Item1, SecureDataEntry.Secure(entered.Item2));
                    return entered.Item3;
                }));
            var aso = new AssistedSignOnService(container, dialog.Object);

            aso.AddApplication("Citrix", "", "", "", "", "Citrix", true);
            aso.AddApplication("Mail", "ada", "pw", "corp", "", "", false);
            Assert.Equal(new[] { "Mail" }, saved);
            Assert.Null(aso.GetCredentials("Unknown", null));

            var citrix = aso.GetCredentials("Citrix", null);
            Assert.Equal(("bob", "b0b!", ""), (citrix.UserName, citrix.Password, citrix.Domain));
            aso.RemoveApplication("Citrix");
            Assert.Single(saved);

            entered = ("ada", "pw", true);
            aso.ShowCredentialDialog("Mail", "Sign in", out bool usedDefaults, out bool cancelled);
            Assert.True(usedDefaults && !cancelled);
            aso.AddApplication("Portal", "", "", "", "", "", false);
            entered = (null, null, false);
            Assert.Null(aso.GetCredentials("Portal", null));
            Assert.Equal(new[] { "Mail", "Mail,Portal" }, saved);
        }

        // Designer settings: a provider that saves its designer's state gets its settings back from the workspace, even
        // in a new session; the others get theirs back while the studio runs. Each designer has its own.
        [Fact]
        public void WorkspaceSettingsManager_DesignerStateComesBackFromTheWorkspaceOtherSettingsForTheSession()
        {
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "wsm-" + Guid.NewGuid().ToString("N"))).FullName;
            try
            {
                var container = NewContainer();
                var workspace = Mock.Of<IWorkspaceService>(w => w.WorkspaceFile == Path.Combine(folder, "Demo.torrovioProject"));
                WorkspaceSettingsManager NewManager() => new WorkspaceSettingsManager(
                    new WorkspaceSettingsService(workspace, container.GetInstance<IFileService>(), container.GetInstance<ISerializerService>()));
                IWorkspaceSettingsProvider Provider(string name, string designer, bool saveState, object value)
                {
                    var settings = new Dictionary<string, object> { ["Value"] = value };
                    return Mock.Of<IWorkspaceSettingsProvider>(p => p.Name == name && p.DesignerId == designer && p.SaveDesignerState == saveState && p.GetSettings() == settings);
                }
                var properties = Provider("Properties", "A", true, true);
                var automation = Provider("AutomationDesigner", "A", false, 10.5);
                var manager = NewManager();

                Assert.Null(manager.RegisterProvider(properties));
                Assert.Null(manager.RegisterProvider(automation));
                manager.UnregisterProvider(properties);
                manager.UnregisterProvider(automation);
                Assert.Equal(10.5, manager.RegisterProvider(automation)["Value"]);
                Assert.Null(manager.RegisterProvider(Provider("Properties", "B", true, false)));

                var reopened = NewManager();
                Assert.Equal(true, reopened.RegisterProvider(properties)["Value"]);
                Assert.Null(reopened.RegisterProvider(automation));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        // The exports' resource managers: the first one added for a file stays; a renamed file's moves (initialized at its
        // new path), saving the designer saves it, closing the workspace drops them all.
        [Fact]
        public void WorkspaceResourceManagers_FollowRenameSaveAndClose()
        {
            var index = new Mock<IWorkspaceIndexService>();
            var designers = new Mock<IDesignerIndexService>();
            var managers = new WorkspaceResourceManagerService(index.Object, designers.Object);
            var resources = new Mock<IResourceManager>();
            resources.Setup(r => r.Path).Returns(@"C:\w\Renamed.pAutomation.resx");
            resources.Setup(r => r.AutoSave).Returns(true);

            managers.AddResourceManager(@"C:\w\Main.pAutomation", resources.Object);
            managers.AddResourceManager(@"c:\w\main.pautomation", Mock.Of<IResourceManager>());
            Assert.Same(resources.Object, managers.GetResourceManager(@"C:\W\MAIN.pAutomation"));

            var file = new FileInformation(@"C:\w\Renamed.pAutomation", "1", DesignerType.Automation);
            index.Raise(i => i.FileRenamed += null, new FileRenamedEventArgs(file, @"C:\w\Main.pAutomation", file.Path));
            resources.Verify(r => r.Initialize(file.Path, true));
            Assert.Null(managers.GetResourceManager(@"C:\w\Main.pAutomation"));
            designers.Raise(d => d.DesignerSaved += null, new DesignerSavedFileInformationEventArgs(file, false));
            resources.Verify(r => r.Save());

            index.Raise(i => i.Closed += null, EventArgs.Empty);
            Assert.Null(managers.GetResourceManager(file.Path));
            Assert.Throws<ArgumentNullException>(() => managers.GetResourceManager(" "));
        }

        // Component names: the rules' valid name, made unique in its container by the first free number after it,
        // whatever the case of the names there; a name the rules refuse is refused.
        [Fact]
        public void NamingService_NamesAreUniqueInTheirContainer()
        {
            var rules = Mock.Of<Torrovio.RaltaRix.Design.INamingRulesService>(r => r.GetValidName("Button") == "Button" && r.GetValidName(typeof(string)) == "str");
            var container = new System.ComponentModel.Container();
            container.Add(new System.ComponentModel.Component(), "Button");
            container.Add(new System.ComponentModel.Component(), "button1");
            var naming = new Torrovio.RaltaRix.Services.NamingService(rules);

            Assert.Equal("Button2", naming.CreateName(container, "Button"));
            Assert.Equal("str", naming.CreateName(container, typeof(string)));
            Assert.Throws<ArgumentException>(() => naming.ValidateName("1 bad"));
        }

        internal static DIContainer NewContainer()
        {
            var container = new DIContainer();
            container.RegisterCoreServices();
            return container;
        }

        internal static WorkspaceService NewWorkspaceService(DIContainer container, IMessageService messages, IWorkspaceEvents events)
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
