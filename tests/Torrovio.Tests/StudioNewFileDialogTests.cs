using System;
using System.IO;
using System.Linq;
using Moq;
using Torrovio.Core.Shared.Services;
using Torrovio.Shared;
using Torrovio.Shared.System.Services;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Services;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Models;
using Torrovio.Studio.ViewModels;
using Xunit;

namespace Torrovio.Tests
{
    public class StudioNewFileDialogTests
    {
        // The new folder dialog (NewFileWindow's view model): it proposes the next free name, refuses a folder that
        // exists and keeps the dialog open, then takes the corrected name and closes with the new folder's path.
        [Fact]
        public void NewFolderDialog_RefusesAnExistingFolderThenTakesTheCorrectedName()
        {
            var folder = Path.Combine(Path.GetTempPath(), "NewFileDialog-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "Data"));
            try
            {
                var logger = Mock.Of<ILogger>();
                var files = new FileService(logger);
                var dialog = new NewFileViewModel(Mock.Of<IDIProvider>(), new CommandFactory(Mock.Of<IMessageService>(), logger),
                    new WorkspacePathService(files, new DirectoryService(logger)), new FileNamingRulesService(), Mock.Of<IFileNameValidationService>(),
                    files, Mock.Of<ICapabilitiesService>(), Mock.Of<IWorkspaceContainerService>());
                dialog.InitializeDialog(new NewFileModel { TemplateId = "500", Name = "Data", Path = folder });
                Assert.Equal("Add new folder", dialog.AddNewHeader);
                Assert.NotEqual("Data", dialog.Name);

                dialog.Name = "Data";
                dialog.AddCommand.Execute(null);
                Assert.False(dialog.CloseWindow);
                Assert.Null(dialog.Result);
                Assert.Contains("Directory already exists", dialog.GetErrors("Name").Cast<string>());

                dialog.Name = "Reports";
                dialog.AddCommand.Execute(null);
                Assert.True(dialog.CloseWindow);
                Assert.Equal(Path.Combine(folder, "Reports"), dialog.Result);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
