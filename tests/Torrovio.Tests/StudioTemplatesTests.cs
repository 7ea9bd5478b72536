using System.Collections.Generic;
using System.IO;
using System.Linq;
using Moq;
using RaltaRix.Design;
using Torrovio.Automation.Design.ViewModels;
using Torrovio.Core.Shared;
using Torrovio.Core.Shared.Services;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Models;
using Torrovio.Studio.ViewModels;
using Torrovio.Studio.Workspace;
using Xunit;

namespace Torrovio.Tests
{
    /// <summary>
    /// The Add commands (the Studio's WorkspaceItemCreator) and New project in the studio's container as its start builds it, on the
    /// templates the build ships beside the studio. The new file dialogs are WPF windows: each is answered as the dialog
    /// service gives it, by its view model given the dialog's model, its Add pressed.
    /// </summary>
    public class StudioTemplatesTests
    {
        [Fact]
        public void AddAutomationTwice_TwoAutomationsOfTheirOwnIdsBothLoadIntoTheirDesigners() => StudioStartTests.RunInOwnDomain(nameof(StudioStart.AddAutomationTwice));

        [Fact]
        public void AddFormAndGlobals_MakeTheirFiles_AnIdNoTemplateHasIsLoggedAndGivesNothing() => StudioStartTests.RunInOwnDomain(nameof(StudioStart.AddFormAndGlobals));
    }

    internal partial class StudioStart
    {
        public void AddAutomationTwice()
        {
            var dialog = new Mock<INewAutomationDialogService>();
            dialog.Setup(d => d.PromptForNewAutomation(It.IsAny<string>(), It.IsAny<string>(), false))
                .Returns((string name, string folder, bool scoped) => Answer<NewAutomationViewModel, NewFileModel>(new NewFileModel { Name = name, Path = folder, Scoped = scoped }));
            mContainer.AddService(typeof(INewAutomationDialogService), dialog.Object);
            var loaded = new List<IDesignComponent>();
            OpenWithTheAddCommands();
            mContainer.GetInstance<IDesignerIndexService>().DesignerOpening += (sender, e) => loaded.Add(Load(d => d.Initialize(e.FileInfo.Path), e.FileInfo.Id));
            var creator = mContainer.GetInstance<IWorkspaceItemCreator>();

            Assert.True(creator.AddWorkspaceItem(AddType.Automation, AddToContainerType.Add, out string first));
            Assert.True(creator.AddWorkspaceItem(AddType.Automation, AddToContainerType.Add, out string second));

            var folder = Path.GetDirectoryName(mContainer.GetInstance<IWorkspaceService>().WorkspaceFile);
            Assert.Equal(new[] { Path.Combine(folder, "Automation.pAutomation"), Path.Combine(folder, "Automation1.pAutomation") }, new[] { first, second });
            var ids = new[] { first, second }.Select(p => mContainer.GetInstance<IWorkspaceIndexService>().GetFile(p).Id).ToList();
            Assert.NotEqual(ids[0], ids[1]);
            Assert.Equal(ids, loaded.Select(a => a.Id.ToString()));
        }

        public void AddFormAndGlobals()
        {
            // the new file dialog's model as NewFileDialogService makes it, from the TestBatch template of the id
            var dialog = new Mock<INewFileDialogService>();
            dialog.Setup(d => d.PromptForNewFileName(It.IsAny<string>(), It.IsAny<string>(), It.IsAny<bool>()))
                .Returns((string id, string folder, bool scoped) => Answer<NewFileViewModel, string>(new NewFileModel
                {
                    TemplateId = id, Path = folder, Scoped = scoped,
                    Name = mContainer.GetInstance<ITemplateService>().GetWorkspaceTemplates(TemplateType.TestBatch).Single(t => t.Id == id).MainItem.TargetName
                }));
            mContainer.AddService(typeof(INewFileDialogService), dialog.Object);
            var logger = new Mock<ILogger>();
            mContainer.AddService(typeof(ILogger), logger.Object);
            OpenWithTheAddCommands();
            var creator = mContainer.GetInstance<IWorkspaceItemCreator>();
            var folder = Path.GetDirectoryName(mContainer.GetInstance<IWorkspaceService>().WorkspaceFile);

            Assert.True(creator.AddWorkspaceItem(AddType.WinForm, AddToContainerType.Add, out string form));
            Assert.Equal(Path.Combine(folder, "Form.pWinForm"), form);
            Assert.True(creator.AddWorkspaceItem(AddType.Container, AddToContainerType.Add, out string globals));
            Assert.Equal(Path.Combine(folder, "Globals.pGlobals"), globals);
            Assert.All(new[] { form, globals }, f => Assert.True(File.Exists(f) && mContainer.GetInstance<IWorkspaceService>().Model.GetItem(f) != null, f));

            Assert.Null(mContainer.GetInstance<IWorkspaceFileCreator>().CreateFile("9999", "Other", folder));
            logger.Verify(l => l.LogError<WorkspaceFileCreator>(ShellLoggerConsts.SHELL, "Template '9999' not found."));
        }

        // a new project, as New project makes it: the default template's, made by the studio's workspace creator
        private string NewProject()
        {
            var project = Path.Combine(mTemp, "New", "New.torrovioProject");
            Assert.True(mContainer.GetInstance<IWorkspaceCreator>().CreateWorkspace(mContainer.GetInstance<ITemplateService>().GetDefaultWorkspaceTemplate(TemplateType.Default), project));
            return project;
        }

        // the sample project open in the started studio. The item creator's dialog service, notifications and existing item
        // creator (its project upgrade review window) name WPF windows: none of the Add commands here calls them; the studio's
        // UI, which a designer opening updates, is WPF's
        private void OpenWithTheAddCommands()
        {
            mContainer.AddService(typeof(IApplicationUIService), Mock.Of<IApplicationUIService>());
            mContainer.AddSingleton<IDialogService>(() => null, false);
            mContainer.AddService(typeof(Torrovio.Core.UI.Services.INotificationMessageService), Mock.Of<Torrovio.Core.UI.Services.INotificationMessageService>());
            mContainer.AddService(typeof(IWorkspaceExistingItemCreator), Mock.Of<IWorkspaceExistingItemCreator>());
            OpenSampleProject();
        }

        // a dialog's answer as the dialog service gives it: its view model initialized with the arguments, Add pressed
        private TResult Answer<TViewModel, TResult>(NewFileModel arguments) where TViewModel : NewFileViewModel, IDialogResultProvider<TResult>
        {
            var dialog = mContainer.GetInstance<TViewModel>();
            ((IDialogInitializer)dialog).InitializeDialog(arguments);
            dialog.AddCommand.Execute(null);
            return ((IDialogResultProvider<TResult>)dialog).Result;
        }
    }
}
