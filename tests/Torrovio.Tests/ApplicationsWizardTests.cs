using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Moq;
using Newtonsoft.Json.Linq;
using Torrovio.Applications.Design.Wizard;
using Torrovio.Applications.Shared.Design.Services;
using Torrovio.Applications.Text.Design.Wizard;
using Torrovio.Applications.Web.Design.Wizard;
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
    public class ApplicationsWizardTests
    {
        // The new application wizard: each kind's template extension fills the template's properties from the path
        // given, the application file made from the template joins the open project and is saved with them.
        // The Windows designer holds a field of a type that names WPF: once another test has had Mono fail that type, it
        // cannot load in this domain; a fresh domain has no such memory.
        [Fact]
        public void WindowsTextAndWebApplicationsAddedToAProjectAndSaved()
        {
            AppDomain domain = AppDomain.CreateDomain("wizard", null, AppDomain.CurrentDomain.SetupInformation);
            try { domain.DoCallBack(AddWindowsAndTextApplications); } finally { AppDomain.Unload(domain); }
        }

        private static void AddWindowsAndTextApplications()
        {
            var folder = Path.Combine(Path.GetTempPath(), "aw-" + Guid.NewGuid().ToString("N"));
            try
            {
                var program = Path.Combine(folder, "bin", "Orders.exe");
                Directory.CreateDirectory(Path.GetDirectoryName(program));
                File.WriteAllText(program, "");
                var container = new DIContainer();
                var logger = new Mock<ILogger>();
                container.AddSingleton(() => logger.Object);
                container.RegisterCoreServices();
                container.AddSingleton<ITemplatePropertiesPathEscapingService, TemplatePropertiesPathEscapingService>();
                var escaping = container.GetInstance<ITemplatePropertiesPathEscapingService>();
                var files = container.GetInstance<IFileService>();
                var directories = container.GetInstance<IDirectoryService>();
                var events = new SubscriberService<IWorkspaceEvents>();
                events.SubscribeEvents(Mock.Of<IWorkspaceEvents>(e => e.NotifyWorkspaceClosing(It.IsAny<string>()) == true));
                var workspace = new WorkspaceService(events, new SubscriberService<IWorkspaceSelectionEvents>(),
                    new WorkspaceLoaderService(container.GetInstance<IPersistenceService>(), directories, new FileMatcher()), new WorkspaceMonitorService(),
                    files, directories, Mock.Of<IMessageService>(), Mock.Of<ILogger>(), container);
                var creator = new WorkspaceCreator(files, directories, container.GetInstance<IPersistenceService>(), new WorkspacePathService(files, directories), workspace, Mock.Of<ILogger>(), new Torrovio.Studio.Workspace.Templates.DefaultTemplateProcessor());
                var empty = new TemplateModel { Name = "Project", Path = Path.Combine(folder, "Empty") };
                Directory.CreateDirectory(empty.Path);
                var projectFile = new WorkspacePathService(files, directories).GetNewWorkspacePath(Path.Combine(folder, "work"), "Demo");
                Assert.True(creator.CreateWorkspace(empty, projectFile));
                Assert.True(workspace.Open(projectFile));

                JObject Add(ITemplatePropertiesExtension extension, string designer, string file, string properties, Dictionary<string, string> replacements)
                {
                    var template = new TemplateModel { Name = designer, Path = Path.Combine(folder, designer) };
                    Directory.CreateDirectory(template.Path);
                    File.WriteAllText(Path.Combine(template.Path, file), properties);
                    template.Items.Add(new TemplateItemModel { Name = designer, Main = true, Path = file, TargetName = file });
                    var values = extension.GetValues(designer, replacements) ?? new Dictionary<string, string>();
                    foreach (var pair in replacements.Where(r => !values.ContainsKey(r.Key)).ToList())
                        values.Add(pair.Key, pair.Value);
                    var saved = creator.CreateFile(template, Path.GetDirectoryName(projectFile), true, values.ToDictionary(v => "$" + v.Key + "$", v => v.Value));
                    Assert.NotNull(workspace.Model.GetItem(saved));
                    return JObject.Parse(File.ReadAllText(saved));
                }

                var windows = Add(new WindowsTemplateExtension(container), "WindowsAdapter", "Orders.pApplication",
                    "{ \"path\": \"$path$\", \"start_method\": \"$start_method$\", \"target_path\": \"$target_path$\", \"working_directory\": \"$working_directory$\" }",
                    new Dictionary<string, string> { ["path"] = escaping.Escape(program), ["start_method"] = "Start" });
                // a program under a known folder is saved with the folder's name, so the project moves between machines
                Assert.Equal("%Temporary%" + program.Substring(Path.GetTempPath().TrimEnd('/').Length), (string)windows["path"]);
                Assert.Equal(Path.GetDirectoryName(program), (string)windows["working_directory"]);
                Assert.Equal("Start", (string)windows["start_method"]);

                var text = Add(new TextTemplateExtension(container), "TextAdapter", "Host.pTextApplication",
                    "{ \"dll_path\": \"$dll_path$\" }", new Dictionary<string, string> { ["dll_path"] = @"C:\/Hosts\/ehllapi.dll" });
                Assert.Equal("C:/Hosts/ehllapi.dll", (string)text["dll_path"]);
                // a web application (an Electron program the universal web adapter starts) works in its program's folder
                var portal = Path.Combine(folder, "portal", "Portal.exe");
                Directory.CreateDirectory(Path.GetDirectoryName(portal));
                File.WriteAllText(portal, "");
                var web = Add(new UWATemplateExtension(container), "UniversalWebAdapter", "Portal.pApplication",
                    "{ \"path\": \"$path$\", \"working_directory\": \"$working_directory$\" }",
                    new Dictionary<string, string> { ["path"] = escaping.Escape(portal) });
                Assert.Equal(Path.GetDirectoryName(portal), (string)web["working_directory"]);
                Assert.StartsWith("%Temporary%", (string)web["path"]);

                Assert.Equal(new[] { "Host.pTextApplication", "Orders.pApplication", "Portal.pApplication" }, workspace.Model.Items.Select(i => i.Name).OrderBy(n => n));

                Assert.True(workspace.Close());
            }
            finally
            {
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
            }
        }
    }
}
