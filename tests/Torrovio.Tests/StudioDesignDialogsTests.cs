using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Moq;
using RaltaRix.Design;
using RaltaRix.Reflection;
using Torrovio.Automation.Design.Models;
using Torrovio.Automation.Design.Services;
using Torrovio.Automation.Design.ViewModels;
using Torrovio.Component.Usages.Models;
using Torrovio.Component.Usages.Services;
using Torrovio.Component.Usages.ViewModels;
using Torrovio.Container.Design.Models;
using Torrovio.Container.Design.ViewModels;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.TypeManagement;
using Torrovio.Design.Models;
using Torrovio.Design.Services;
using Torrovio.Design.ViewModels;
using Torrovio.QuickAdd.ViewModels;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Shared.DependencyInjection;
using Torrovio.Shared.System.Services;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Models;
using Xunit;

namespace Torrovio.Tests
{
    /// <summary>
    /// The studio's design dialogs (Torrovio.QuickAdd, Torrovio.Automation.Design, Torrovio.Component.Usages, Torrovio.Container.Design, Torrovio.Design) as the core UI's DialogService runs them: the window's view model
    /// is initialized with the service's arguments, its commands run, and its Result is what the service reads.
    /// </summary>
    public class StudioDesignDialogsTests
    {
        private static readonly ICommandFactory Commands = new CommandFactory(Mock.Of<IMessageService>(), Mock.Of<ILogger>());

        public class Mailer
        {
            public string Subject { get; set; }
            public string To { get; set; }
            public void Send() { }
            public event EventHandler Sent { add { } remove { } }
        }

        // NewAutomationDialogService passes no template: the dialog is the automation's, proposes a free name and
        // hands back the template with the new file's full path.
        [Fact]
        public void NewAutomation_GivesTheAutomationTemplateAndTheNewFilesPath()
        {
            var folder = Path.Combine(Path.GetTempPath(), "NewAutomation-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                File.WriteAllText(Path.Combine(folder, "Automation.pAutomation"), "");
                var logger = Mock.Of<ILogger>();
                var files = new FileService(logger);
                string error;
                var validation = new Mock<IFileNameValidationService>();
                validation.Setup(v => v.IsValidFileName(It.IsAny<string>(), It.IsAny<string>(), out error)).Returns(true);
                var dialog = new NewAutomationViewModel(Mock.Of<IDIProvider>(), Commands, new WorkspacePathService(files, new DirectoryService(logger)),
                    new Torrovio.Studio.Services.FileNamingRulesService(), validation.Object, files, Mock.Of<ICapabilitiesService>(), Mock.Of<IWorkspaceContainerService>());

                ((IDialogInitializer)dialog).InitializeDialog(new NewFileModel { Name = "Automation.pAutomation", Path = folder, Scoped = true });
                Assert.Equal("Add new automation", dialog.AddNewHeader);
                Assert.NotEqual("Automation", dialog.Name);
                Assert.Null(((IDialogResultProvider<NewFileModel>)dialog).Result);

                dialog.Name = "Invoices";
                dialog.AddCommand.Execute(null);
                var result = ((IDialogResultProvider<NewFileModel>)dialog).Result;
                Assert.True(dialog.CloseWindow);
                Assert.Equal("1000", result.TemplateId);
                Assert.Equal(Path.Combine(folder, "Invoices.pAutomation"), result.Path);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        // The placeholder pick (ShowAllTypes false) offers the common types only; a namespace is no answer, a type is.
        [Fact]
        public void PickType_OffersTheCommonTypesOnlyWhenAskedAndAnswersWithTheTypePicked()
        {
            var common = new PickTypeModel();
            var ns = new PickTypeNamespaceModel { DisplayName = "System" };
            var item = new PickTypeItemModel { DisplayName = "ArgumentException", Type = typeof(ArgumentException), Parent = ns };
            ns.Items.Add(item);
            common.Namespaces.Add(ns);
            var filter = new PickTypeFilterModel { CategoryFilter = CommonTypeCategoryFilter.Custom, ShowAllTypes = false };
            var service = new Mock<IPickTypeService>();
            service.Setup(s => s.GetCommonTypesModel(filter)).Returns(common);
            var dialog = new PickTypeViewModel(Commands, service.Object);

            dialog.InitializeDialog(filter);
            Assert.Same(common, dialog.CommonTypes);
            Assert.Null(dialog.AllTypes);
            service.Verify(s => s.Initialize());
            service.Verify(s => s.GetModel(It.IsAny<PickTypeFilterModel>()), Times.Never);

            dialog.SelectedItemChangedCommand.Execute(ns);
            Assert.False(dialog.OkCommand.CanExecute(null));
            dialog.SelectedItemChangedCommand.Execute(item);
            dialog.OkCommand.Execute(null);
            Assert.True(dialog.CloseWindow);
            Assert.Equal(typeof(ArgumentException), dialog.Result);
        }

        // AutomationUIBridge.ShowMethodOverloadWindow: the overload given is selected first; the one chosen comes back.
        [Fact]
        public void MethodOverload_StartsOnTheGivenOverloadAndAnswersWithTheOneChosen()
        {
            var overloads = typeof(string).GetMember(nameof(string.IndexOf));
            var dialog = new MethodOverloadViewModel(Commands);

            dialog.InitializeDialog(new object[] { overloads, overloads[2] });
            Assert.Equal(overloads.Length, dialog.Overloads.Count);
            Assert.Same(overloads[2], dialog.Overloads.Single(o => o.Selected).MethodBase);
            Assert.StartsWith("IndexOf(", dialog.Overloads[0].SignatureText);

            dialog.Overloads[2].Selected = false;
            dialog.Overloads[0].Selected = true;
            dialog.OkCommand.Execute(null);
            Assert.True(dialog.CloseWindow);
            Assert.Same(overloads[0], dialog.Result);
        }

        // PromptUserForMemberSelect: the members of the type, checked properties answered together; what was picked
        // comes first the next time (the recent member service), other members by name.
        [Fact]
        public void RecentMembers_AnswerWithTheCheckedPropertiesAndListThemFirstNextTime()
        {
            var reflector = new ReflectorService();
            var attributes = new Mock<IAttributeDictionaryService>();
            attributes.Setup(a => a.GetCustomAttributes(It.IsAny<MemberInfo>(), It.IsAny<Type>(), It.IsAny<bool>()))
                .Returns((MemberInfo m, Type t, bool inherit) => m.GetCustomAttributes(inherit));
            var members = new MemberService(reflector, null, attributes.Object, null, null, null, null, new DIContainer());
            var recent = new RecentMemberService(Mock.Of<IConfigurationService>(), Mock.Of<ILogger>(), members, reflector);
            RecentMembersViewModel Open(MemberInfo[] checkedMembers)
            {
                var dialog = new RecentMembersViewModel(Commands, members, new RecentMemberPrioritizationService(recent), recent, reflector);
                dialog.InitializeDialog(("mailer1", (object)typeof(Mailer), new ComponentIdentity("Main"), checkedMembers));
                return dialog;
            }

            var first = Open(new MemberInfo[] { typeof(Mailer).GetProperty(nameof(Mailer.To)) });
            Assert.Equal(new[] { "Send", "Sent", "Subject", "To" }, first.Members.Select(m => m.DisplayName).Intersect(new[] { "Send", "Sent", "Subject", "To" }).OrderBy(n => n));
            Assert.True(first.Members.OfType<RecentPropertyItemModel>().Single(p => p.DisplayName == "To").IsChecked);
            first.Members.OfType<RecentPropertyItemModel>().Single(p => p.DisplayName == "Subject").IsChecked = true;
            first.OkCommand.Execute(null);
            Assert.True(first.CloseWindow);
            Assert.Equal(new[] { "Subject", "To" }, first.Result.SelectedMembers.Select(m => m.Name).OrderBy(n => n));

            var second = Open(null);
            Assert.Equal(new[] { "Subject", "To" }, second.Members.Take(2).Select(m => m.DisplayName).OrderBy(n => n));
            second.SelectedItem = second.Members.Single(m => m.DisplayName == "Send");
            second.OkCommand.Execute(null);
            Assert.Equal("Send", second.Result.SelectedMembers.Single().Name);
        }

        // ShowComponentErrors: each error with its component's name where the component stands; OK is the answer.
        [Fact]
        public void DesignComponentErrors_AreListedByComponentAndOkAnswersTrue()
        {
            var button = new ComponentIdentity("Form1\\Button1");
            IComponent component = Mock.Of<IComponent>();
            var dictionary = new Mock<IComponentDictionaryService>();
            dictionary.Setup(d => d.TryGet(button, out component)).Returns(true);
            string name = "Button1";
            var info = new Mock<IComponentInfoService>();
            info.Setup(i => i.TryGetName(component, out name)).Returns(true);
            var dialog = new DesignComponentErrorViewModel(Commands, dictionary.Object, info.Object);

            dialog.InitializeDialog(("Main", new[] { (new ComponentIdentity("Gone"), "Not found", "Load"), (button, "Bad value", "Property") }));
            Assert.Equal("Main", dialog.DesignComponentName);
            Assert.Equal(new[] { "Bad value", "Not found" }, dialog.Errors.Select(e => e.ErrorMessage).OrderBy(m => m));
            Assert.Equal("Button1", dialog.Errors.Single(e => e.ErrorMessage == "Bad value").ComponentName);
            Assert.Null(dialog.Errors.Single(e => e.ErrorMessage == "Not found").ComponentName);

            dialog.OkCommand.Execute(null);
            Assert.True(dialog.Result);
            Assert.True(dialog.CloseWindow);
        }

        // ComponentUsagesController.FindUsages for a service: its usages are listed; Replace puts the replacement in
        // and marks each usage by its host's outcome.
        [Fact]
        public void ComponentUsages_ListsTheUsagesFoundAndMarksThoseReplaced()
        {
            var mailer = new ComponentIdentity("Mailer");
            var replacement = new ComponentIdentity("Mailer2");
            var sent = new ComponentUsage(new ComponentIdentity("Main"), "Main", new ComponentIdentity("Main\\1"), "Mailer", ".Send() Method");
            var failed = new ComponentUsage(new ComponentIdentity("Report"), "Report", new ComponentIdentity("Report\\4"), "Mailer", "Subject");
            var navigation = new Mock<IComponentNavigationService>();
            navigation.Setup(n => n.GetUsages(mailer, false, true)).Returns(new[] { sent, failed });
            var replace = new Mock<IReplaceService>();
            replace.Setup(r => r.CanReplace(It.IsAny<System.Collections.Generic.IEnumerable<ComponentUsage>>(), mailer, replacement)).Returns(true);
            replace.Setup(r => r.ReplaceUsages(It.IsAny<System.Collections.Generic.IEnumerable<ComponentUsage>>(), mailer, replacement)).Returns(new[]
            {
                new ReplaceResult { ConnectableHostId = sent.ConnectableHostId, IsSuccessful = true },
                new ReplaceResult { ConnectableHostId = failed.ConnectableHostId, IsSuccessful = false }
            });
            var replaceId = new Mock<IReplaceIdManager>();
            var dialog = new ComponentUsagesViewModel(Commands, navigation.Object, replace.Object, replaceId.Object);

            dialog.InitializeDialog(new FindUsagesOptions { ActiveSearchId = mailer, FindUsagesMode = FindUsagesMode.ServiceOrStatic });
            Assert.Equal(new[] { sent, failed }, dialog.Usages);
            Assert.False(dialog.ReplaceCommand.CanExecute(null));

            replaceId.Setup(r => r.ReplaceId).Returns(replacement);
            dialog.ReplaceCommand.Execute(null);
            Assert.Equal(ReplaceStatus.Success, sent.ReplaceStatus);
            Assert.Equal(ReplaceStatus.Fail, failed.ReplaceStatus);
        }

        // CustomTreeViewDesigner's "Edit Nodes...": a copy of the tree is edited; OK hands back the edited nodes and
        // leaves the designed tree as it was (the designer copies them in).
        [Fact]
        public void TreeViewEditor_EditsACopyOfTheNodesAndOkHandsThemBack()
        {
            var designed = new TreeView();
            designed.Nodes.Add("A").Nodes.Add("A1");
            var dialog = new TreeViewEditorViewModel(Commands);

            dialog.InitializeDialog(designed);
            dialog.SelectedItemChangedCommand.Execute(dialog.Nodes[0].Items[0]);
            dialog.AddChildCommand.Execute(null);
            Assert.Equal("Node2", dialog.SelectedNode.TreeNode.Text);
            dialog.SelectedNode.TreeNode.Text = "B";
            dialog.AddRootCommand.Execute(null);
            dialog.DeleteCommand.Execute(null);
            dialog.OkCommand.Execute(null);

            Assert.True(dialog.CloseWindow);
            Assert.Equal(DialogResult.OK, dialog.Result.Result);
            Assert.Equal("A", dialog.Result.Nodes.Cast<TreeNode>().Single().Text);
            Assert.Equal("B", dialog.Result.Nodes[0].Nodes[0].Nodes[0].Text);
            Assert.Empty(designed.Nodes[0].Nodes[0].Nodes);
        }

        // ScopedMemberModelHelper.CreateScopedEventModel: the dialog's header names the container's kind; a name the
        // validator refuses keeps it open with the validator's message.
        [Fact]
        public void CreateInterfaceMember_AnswersWithANameTheValidatorTakes()
        {
            var owner = new ComponentIdentity("Crm");
            string refused = "Name already used", none = null;
            var validator = new Mock<IInterfaceMemberNameValidator>();
            validator.Setup(v => v.IsValidMemberName("Crm", "Saved", out refused)).Returns(false);
            validator.Setup(v => v.IsValidMemberName("Crm", "Closed", out none)).Returns(true);
            var dialog = new CreateInterfaceMemberViewModel(Commands, validator.Object);

            dialog.InitializeDialog(new InterfaceMemberArgsModel(InterfaceMemberType.Event, DesignComponentKind.Adapter, owner));
            Assert.Equal("Add new application event", dialog.Header);
            dialog.MemberName = "Saved";
            dialog.AddCommand.Execute(null);
            Assert.False(dialog.CloseWindow);
            Assert.Contains(refused, dialog.GetErrors(nameof(dialog.MemberName)).Cast<string>());

            dialog.MemberName = " Closed ";
            dialog.AddCommand.Execute(null);
            Assert.True(dialog.CloseWindow);
            Assert.Equal("Closed", dialog.Result);
        }

        // AutomationUIBridge.ShowQuickAdd: the design component reaches the palette and toolbox by the initialized message;
        // Add creates the item selected in the open tab at the item's position.
        [Fact]
        public void QuickAdd_CreatesTheItemSelectedAtItsPosition()
        {
            var automation = new ComponentIdentity("Main");
            var selected = new ComponentIdentity("Mailer");
            var position = new PointF(40, 80);
            var bridge = new Mock<IAutomationUIBridge>();
            bridge.Setup(b => b.CreateQuickAddItem(automation, selected, position)).Returns(true);
            var site = new Mock<ISite>();
            site.Setup(s => s.GetService(typeof(IAutomationUIBridge))).Returns(bridge.Object);
            site.Setup(s => s.GetService(typeof(IDIScopedContainer))).Returns(Mock.Of<IDIScopedContainer>());
            var component = new Mock<IDesignComponent>();
            component.Setup(c => c.Site).Returns(site.Object);
            component.Setup(c => c.UniqueId).Returns(automation);
            var events = new Mock<IEventAggregator>();
            var palette = new Mock<IQuickAddViewModel>();
            palette.Setup(p => p.GetSelectedItem()).Returns(selected);
            var dialog = new QuickAddViewModel(Commands, events.Object);

            dialog.InitializeDialog(new object[] { component.Object, position });
            events.Verify(e => e.SendMessage(It.Is<Torrovio.Design.Messages.DesignComponentViewModelInitializedMessage>(m => m.DesignComponent == component.Object)));
            dialog.SelectionChangedCommand.Execute(palette.Object);
            dialog.AddCommand.Execute(null);

            Assert.True(dialog.Result);
            Assert.True(dialog.CloseWindow);
        }

        // The LINQ editor's condition: Parameter with no parameter chosen is refused; switched to Value, the constant is submitted.
        [Fact]
        public void LinqCondition_SubmitsAValueAfterAParameterWasRefused()
        {
            var dialog = new LinqConditionViewModel(Commands, null, null, null, null, Mock.Of<IDIProvider>());

            dialog.ValueSource = ValueSource.Parameter;
            dialog.SubmitCommand.Execute(null);
            Assert.False(dialog.CloseWindow);

            dialog.ValueSource = ValueSource.Constant;
            dialog.SubmitCommand.Execute(null);
            Assert.True(dialog.CloseWindow);
            Assert.Equal(ValueSource.Constant, dialog.Result.ValueSource);
        }

        // WhatsNewSettingsService shows the dialog for the configured what's-new version.
        [Fact]
        public void WhatsNew_ShowsTheConfiguredVersion()
        {
            var model = new WhatsNewDialogModel { WhatsNewVersion = new Version(4, 2) };
            var configuration = new Mock<IConfigurationService>();
            configuration.Setup(c => c.Load(out model)).Returns(true);
            var dialog = new WhatsNewDialogViewModel(configuration.Object);

            dialog.InitializeDialog();
            Assert.Equal(new Version(4, 2), dialog.Model.WhatsNewVersion);
        }
    }
}
