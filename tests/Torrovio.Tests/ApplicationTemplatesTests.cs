using System;
using System.IO;
using System.Linq;
using Moq;
using RaltaRix.Adapters.Text.Host;
using RaltaRix.Adapters.Text.Host.WinHllapi;
using RaltaRix.Adapters.Web.Universal;
using RaltaRix.Adapters.Web.Universal.Service;
using RaltaRix.Adapters.Windows;
using RaltaRix.Design;
using Torrovio.Autopilot.Design.Models;
using Torrovio.Autopilot.Design.Services;
using Torrovio.Core;
using Torrovio.Core.ComponentServices;
using Torrovio.Shared;
using Torrovio.Studio.Models;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Models;
using Torrovio.Studio.Workspace;
using Xunit;
using WizardType = Torrovio.Studio.Workspace.Templates.TemplateWizardType;

namespace Torrovio.Tests
{
    /// <summary>
    /// The application templates and the wizard template the build ships (programs/Studio/Templates), in the studio's container
    /// as its start builds it, the sample project open: a file made from one holds the values its parameters were given.
    /// </summary>
    public class ApplicationTemplatesTests
    {
        [Fact]
        public void TheAutopilotsAddApplicationMakesApplicationsHoldingWhatItFound() => StudioStartTests.RunInOwnDomain(nameof(StudioStart.AddApplicationsAsTheAutopilot));

        [Fact]
        public void TheApplicationWizardOffersEachKindAndMakesTheChosenApplication() => StudioStartTests.RunInOwnDomain(nameof(StudioStart.AddAnApplicationWithTheWizard));
    }

    internal partial class StudioStart
    {
        // The autopilot designer's AutopilotHelper as the autopilot's Add application calls it: an executable's Windows application (3000), a web
        // page's in Edge (3200) and an emulator's text application (3300), each loaded from its file by its id as the studio
        // loads a design component outside its designer (the core's DesignComponentCreator; the adapters' designers are Windows
        // Forms document designers, which Mono does not implement)
        public void AddApplicationsAsTheAutopilot()
        {
            var program = Path.Combine(mTemp, "Orders", "Orders.exe");
            OpenWithTheShippedTemplates();
            var helper = mContainer.GetInstance<IAutopilotHelper>();
            var components = mContainer.GetInstance<IDesignComponentCreator>();

            var windows = Assert.IsType<WindowsAdapter>(components.CreateDesignComponent(helper.CreateOrGetWindowsAdapter(
                new CreateWindowsAdapterModel { Path = program, StartMode = "StartAndWait", InitMode = AdapterInitMode.DoNotOpen }, out _)));
            Assert.Equal(new object[] { program, WindowsProcessStartMethod.StartAndWait, Path.GetDirectoryName(program), "", false },
                new object[] { windows.Path, windows.StartMethod, windows.WorkingDirectory, windows.TargetPath, windows.HookChildProcesses });

            // a value is the attribute's text in the file, whatever it holds
            const string page = "https://orders.example.com/?view=open&sort=\"date\"";
            var web = Assert.IsType<UniversalWebAdapter>(components.CreateDesignComponent(helper.CreateOrGetUniversalWebAdapter(
                new CreateWebAdapterModel { StartPage = page, CreateName = "OrdersWeb", TemplateItemId = "3200", InitMode = AdapterInitMode.DoNotOpen }, out _)));
            Assert.Equal(new object[] { page, BrowserType.Edge, UniversalWebAdapterStartMethod.Start }, new object[] { web.StartPage, web.BrowserType, web.BrowserStartMethod });

            var text = Assert.IsType<WinHllapiAdapter>(components.CreateDesignComponent(helper.CreateOrGetTextAdapter(
                new CreateTextAdapterModel { DllPath = @"C:\Emulator\ehlapi32.dll", HllApiFunctionName = "hllapi", CreateName = "Host", InitMode = AdapterInitMode.DoNotOpen }, out _)));
            Assert.Equal(new object[] { @"C:\Emulator\ehlapi32.dll", HostSessionId.Dynamic, false }, new object[] { text.DllName, text.SessionID, text.UseExtendedFunctions });
        }

        // Add > Application: the Studio's NewProjectViewModel, on the wizard template, offers its groups (one a wizard type) and makes the
        // chosen item's file in the folder. The view model names WPF's Visibility, which Mono does not load: its Application
        // branch is followed here (the groups as GetTemplateGroups makes them, the choice through the Studio's TemplateGroupModel and
        // TemplateObject as the dialog's fields fill them, the result as GetSelectedTemplate gives it) to the Studio's WorkspaceCreator,
        // as WorkspaceItemCreator hands it over. The quick start's template is the same one.
        public void AddAnApplicationWithTheWizard()
        {
            var program = Path.Combine(mTemp, "Orders", "Orders.exe");
            OpenWithTheShippedTemplates();
            var templates = mContainer.GetInstance<ITemplateService>();
            var wizard = templates.GetWorkspaceWizardTemplate();
            Assert.Equal("200", wizard.Id);
            Assert.Equal("200", templates.GetTemplate("200").Id);

            var groups = wizard.Items.FindAll(i => i.WizardType != WizardType.None).GroupBy(i => i.WizardType).Select(g => new TemplateGroupModel { WizardType = g.Key, Items = g.ToList() }).ToList();
            Assert.Equal(new[] { "WindowsAdapter: Windows.pApplication", "WebAdapter: Chrome.pApplication, Edge.pApplication", "TextAdapter: Text.pTextApplication" },
                groups.Select(g => g.WizardType + ": " + string.Join(", ", g.Items.Select(i => i.Name))));

            var windows = groups[0];
            windows.SelectedItemModel = windows.Items[0];
            Assert.False(windows.IsSelectedTemplateValid);
            windows.SelectedTemplateObject["Name"] = "Orders";
            windows.SelectedTemplateObject["path"] = program;
            Assert.True(windows.IsSelectedTemplateValid);

            wizard.Items.Clear();
            wizard.Items.Add(windows.SelectedItemModel);
            windows.SelectedItemModel.TargetName = windows.SelectedTemplateObject.Name + Path.GetExtension(windows.SelectedItemModel.TargetName);
            wizard.Type = TemplateType.Application;
            var folder = Path.GetDirectoryName(mContainer.GetInstance<IWorkspaceService>().WorkspaceFile);
            var created = mContainer.GetInstance<IWorkspaceCreator>().CreateFile(wizard, folder);

            Assert.Equal(Path.Combine(folder, "Orders.pApplication"), created);
            var file = mContainer.GetInstance<IWorkspaceIndexService>().GetFile(created);
            var adapter = Assert.IsType<WindowsAdapter>(mContainer.GetInstance<IDesignComponentCreator>().CreateDesignComponent(new ComponentIdentity(file.Id)));
            Assert.Equal(new object[] { program, WindowsProcessStartMethod.Start }, new object[] { adapter.Path, adapter.StartMethod });

            // the quick start: a project of the template's items, the wizard's chosen (Chrome) among them, the launcher
            // automation named as asked (GetSelectedTemplate's Wizard branch)
            var quickStart = templates.GetTemplate("200");
            quickStart.Items.RemoveAll(i => i.WizardType != WizardType.None && i.Name != "Chrome.pApplication");
            quickStart.Items.Single(i => i.Type == TemplateItemType.Launcher).TargetName = "Login.pAutomation";
            quickStart.Items.Single(i => i.WizardType == WizardType.WebAdapter).Parameters.Single(p => p.Name == "page").Value = "https://portal.example.com";
            var projectFile = Path.Combine(mTemp, "Quick", "Quick.torrovioProject");
            Assert.True(mContainer.GetInstance<IWorkspaceCreator>().CreateWorkspace(quickStart, projectFile));
            Assert.Equal(new[] { "Chrome.pApplication", "Globals.pGlobals", "Login.pAutomation", "Quick.torrovioProject" },
                Directory.GetFiles(Path.GetDirectoryName(projectFile)).Select(Path.GetFileName).OrderBy(n => n));
            Assert.Contains("<StartPage Value=\"https://portal.example.com\" />", File.ReadAllText(Path.Combine(mTemp, "Quick", "Chrome.pApplication")));
        }

        // the studio started (its start puts the templates the build ships beside its library), the sample project open
        private void OpenWithTheShippedTemplates()
        {
            // the studio's UI is updated through WPF, and its UI thread is WPF's dispatcher: here the calling thread
            mContainer.AddService(typeof(IApplicationUIService), Mock.Of<IApplicationUIService>());
            var uiThread = new Mock<IUIThreadInvoker>();
            uiThread.Setup(i => i.Invoke(It.IsAny<Action>(), It.IsAny<object[]>())).Callback<Action, object[]>((action, args) => action()).Returns(true);
            mContainer.AddService(typeof(IUIThreadInvoker), uiThread.Object);
            OpenSampleProject(null, typeof(ApplicationViewType), typeof(TextApplicationViewType));
        }

        // the application designers' views (the application designers' AdapterDesignerView, the text application designer's TextAdapterDesignerView) are WPF: their file types
        [DesignerView(300, ".pApplication", KnownFileType.Adapter)]
        private class ApplicationViewType
        {
        }

        [DesignerView(350, ".pTextApplication", KnownFileType.TextAdapter)]
        private class TextApplicationViewType
        {
        }
    }
}
