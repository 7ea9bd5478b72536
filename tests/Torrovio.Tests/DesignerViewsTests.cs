using System.Collections.Generic;
using System.Linq;
using Moq;
using RaltaRix.Automation;
using RaltaRix.Design;
using Torrovio.Citrix.Design;
using Torrovio.Citrix.Design.ViewModels;
using Torrovio.Core.Shared;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.UI.Services;
using Torrovio.GlobalContainer.Design.Models;
using Torrovio.GlobalContainer.Design.Services;
using Torrovio.GlobalContainer.Design.ViewModels;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Citrix;
using Torrovio.RaltaRix.Design;
using Torrovio.Scripting.Design.Services;
using Torrovio.Scripting.Design.ViewModels;
using Torrovio.Shared;
using Torrovio.Shared.DependencyInjection;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Shared;
using Xunit;

namespace Torrovio.Tests
{
    /// <summary>
    /// The designers' dialogs run as the core UI's DialogService runs them (arguments in through InitializeDialog, the command,
    /// the Result out), and a script designer's view model initialized as the Studio's ContentProvider initializes it. The
    /// designer view models of the Citrix context, global container and WinForms designers, and the JSON schema
    /// editor's, name WPF's Visibility and do not load under Mono.
    /// </summary>
    public class DesignerViewsTests
    {
        private static ICommandFactory Commands() => new CommandFactory(Mock.Of<IMessageService>(), Mock.Of<ILogger>());

        // The global container's service over a container holding folder "Folder1".
        private static GlobalContainerService Globals()
        {
            var model = new GlobalContainerModel();
            model.Items.Add(new GlobalContainerComponentModel(new ComponentIdentity("Folder1-1"), "Folder1", "Folder", new GlobalContainerFolder(), model));
            var service = new GlobalContainerService(Mock.Of<IGlobalContainerLoaderService>(l => l.GetModel(It.IsAny<IDesignComponent>()) == model), null, null);
            service.Initialize(Mock.Of<IDesignComponent>());
            return service;
        }

        // The new folder dialog (AddFolderExecute's NewItemWindow): it proposes the next free name, refuses one the
        // container holds and stays open, then closes with the name given.
        [Fact]
        public void NewFolderDialog_ProposesAFreeName_RefusesATakenOne()
        {
            var dialog = new NewItemViewModel(Commands(), Mock.Of<INamingRulesService>(n => n.IsValidName(It.IsAny<string>()) == true));
            dialog.InitializeDialog(Globals());
            Assert.Equal("Folder2", dialog.Name);

            dialog.Name = "folder1";
            dialog.AddCommand.Execute(null);
            Assert.False(dialog.CloseWindow);
            Assert.Null(dialog.Result);

            dialog.Name = " Reports ";
            dialog.AddCommand.Execute(null);
            Assert.True(dialog.CloseWindow);
            Assert.Equal("Reports", dialog.Result);
        }

        // A taken name padded with spaces is refused too: the name the dialog would give is the trimmed one.
        [Fact]
        public void NewFolderDialog_RefusesATakenNamePaddedWithSpaces()
        {
            var dialog = new NewItemViewModel(Commands(), Mock.Of<INamingRulesService>(n => n.IsValidName(It.IsAny<string>()) == true));
            dialog.InitializeDialog(Globals());
            dialog.Name = " Folder1 ";
            dialog.AddCommand.Execute(null);
            Assert.False(dialog.CloseWindow);
            Assert.Null(dialog.Result);
        }

        // The rename dialog (InvokeCommand(Rename)'s RenameItemWindow) takes { name, service }; Cancel gives no name.
        [Fact]
        public void RenameItemDialog_GivesTheNewName_CancelGivesNone()
        {
            var naming = Mock.Of<INamingRulesService>(n => n.IsValidName(It.IsAny<string>()) == true);
            var dialog = new RenameItemViewModel(Commands(), naming);
            dialog.InitializeDialog(new object[] { "alpha", Globals() });
            Assert.Equal("Rename alpha", dialog.CurrentName);
            dialog.NewName = "beta";
            dialog.RenameCommand.Execute(null);
            Assert.True(dialog.CloseWindow);
            Assert.Equal("beta", dialog.Result);

            var cancelled = new RenameItemViewModel(Commands(), naming);
            cancelled.InitializeDialog(new object[] { "alpha", Globals() });
            cancelled.CancelCommand.Execute(null);
            Assert.True(cancelled.CloseWindow);
            Assert.Null(cancelled.Result);
        }

        // The Citrix context's dialog dismissals (DialogDismissalEditor's window): the context's list in, one added and
        // the first deleted, Done gives the edited list.
        [Fact]
        public void DialogDismissalEditor_GivesTheEditedList()
        {
            var dialog = new DialogDismissalEditorViewModel(Commands());
            dialog.InitializeDialog(new List<DismissalSpecification>
            {
                new DismissalSpecification("Error", CultureInfoData.InvariantCulture, TextMatchStyle.Simple, true, "{Enter}"),
                new DismissalSpecification("Warning", CultureInfoData.InvariantCulture, TextMatchStyle.Contains, false, "{Esc}")
            });
            Assert.Equal(new[] { "Error", "Warning" }, dialog.Specifications.Select(s => s.TitleText));

            dialog.AddCommand.Execute(null);
            dialog.Specifications[2].TitleText = "Save as";
            dialog.Specifications[2].Keys = "{Tab}{Enter}";
            dialog.DeleteCommand.Execute(dialog.Specifications[0]);
            dialog.DoneCommand.Execute(null);

            Assert.True(dialog.CloseWindow);
            DialogDismissalEditorResult result = dialog.Result;
            Assert.True(result.Edited);
            Assert.Equal(new[] { "Warning", "Save as" }, result.DismissalSpecifications.Select(s => s.TitleText));
            Assert.Equal(TextMatchStyle.Contains, result.DismissalSpecifications[0].TitleMatchStyle);
            Assert.Equal("{Tab}{Enter}", result.DismissalSpecifications[1].Keys);
        }

        // The editor's view model is one instance for the whole session: opened and confirmed a second time, Done gives
        // only the list of the second opening.
        [Fact]
        public void DialogDismissalEditor_OpenedTwice_GivesOnlyTheSecondList()
        {
            var dialog = new DialogDismissalEditorViewModel(Commands());
            dialog.InitializeDialog(new List<DismissalSpecification> { new DismissalSpecification("Error", CultureInfoData.InvariantCulture, TextMatchStyle.Simple, true, "{Enter}") });
            dialog.DoneCommand.Execute(null);
            dialog.InitializeDialog(new List<DismissalSpecification> { new DismissalSpecification("Warning", CultureInfoData.InvariantCulture, TextMatchStyle.Simple, true, "{Esc}") });
            dialog.DoneCommand.Execute(null);

            Assert.Equal(new[] { "Warning" }, dialog.Result.DismissalSpecifications.Select(s => s.TitleText));
        }

        // A text file's designer (ScriptTextView's view model, as ContentProvider initializes it): it shows the file's
        // text; loading marks nothing, an edit in the editor marks the designer dirty, and saving writes the edit.
        [Fact]
        public void TextFileDesigner_ShowsTheText_AnEditIsUnsavedUntilSaved()
        {
            var file = new FileInformation("/project/notes.txt", "notes-1", DesignerType.IDE);
            var persistence = new Mock<IPersistenceService>();
            persistence.Setup(p => p.Load(file.Path)).Returns("first line");
            var designers = new Mock<IDesignerIndexService>();
            var index = Mock.Of<IWorkspaceIndexService>(i => i.GetFileById(file.Id) == file);
            var designer = new ScriptTextViewModel(Mock.Of<IEventAggregator>(), Mock.Of<IDIProvider>(), Commands(), Mock.Of<IStateChangeService>(),
                Mock.Of<IDebuggerService>(), designers.Object, Mock.Of<ICommandContextService>(), Mock.Of<IWorkspaceSettingsManager>(), Mock.Of<ILogger>(),
                persistence.Object, index, Mock.Of<INotificationMessageService>(), Mock.Of<IScriptSettingsProvider>(), Mock.Of<ICommandManagerService>());

            designer.Initialize(new DIContainer(), file);
            Assert.Equal("first line", designer.Code);
            Assert.Equal(file.Id, designer.Id);
            designers.Verify(d => d.SetDesignerDirty(It.IsAny<string>()), Times.Never);

            designer.Code = "first line\nsecond line";
            designers.Verify(d => d.SetDesignerDirty(file.Id), Times.Once);

            designers.Raise(d => d.DesignerSaving += null, new FileInformationEventArgs(file));
            persistence.Verify(p => p.Save(file.Path, "first line\nsecond line"));
        }
    }
}
