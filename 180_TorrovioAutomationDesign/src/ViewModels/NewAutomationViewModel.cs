using System;
using System.IO;
using Torrovio.Core.Shared.Services;
using Torrovio.Shared;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Models;
using Torrovio.Studio.ViewModels;

namespace Torrovio.Automation.Design.ViewModels
{
    /// <summary>
    /// The view model of NewAutomationWindow: the studio's new file dialog for an automation. It is opened with a
    /// <see cref="NewFileModel"/> of the proposed name, the folder and whether the automation is scoped
    /// (NewAutomationDialogService), without a template (the automation's, "1000", unless one is given); its Result is a
    /// <see cref="NewFileModel"/> of the template and the new file's full path, null when cancelled.
    /// </summary>
    public class NewAutomationViewModel : NewFileViewModel, IDialogResultProvider<NewFileModel>, IDialogInitializer
    {
        private const string AUTOMATION_TEMPLATE_ID = "1000";

        private bool mScoped;

        public NewAutomationViewModel(IDIProvider serviceProvider, ICommandFactory commandFactory,
            IWorkspacePathService workspacePathService, IFileNamingRulesService fileNamingRulesService, IFileNameValidationService fileNameValidationService, IFileService fileService,
            ICapabilitiesService capabilitiesService, IWorkspaceContainerService workspaceContainerService)
            : base(serviceProvider, commandFactory, workspacePathService, fileNamingRulesService, fileNameValidationService, fileService, capabilitiesService, workspaceContainerService)
        {
        }

        NewFileModel IDialogResultProvider<NewFileModel>.Result => Result == null ? null
            : new NewFileModel { TemplateId = TemplateId, Name = Path.GetFileName(Result), Path = Result, Scoped = mScoped };

        public new void InitializeDialog(object arguments = null)
        {
            if (!(arguments is NewFileModel model))
            {
                throw new ArgumentException($"Expected argument of {typeof(NewFileModel)} type.", nameof(arguments));
            }

            mScoped = model.Scoped;
            base.InitializeDialog(new NewFileModel { TemplateId = model.TemplateId ?? AUTOMATION_TEMPLATE_ID, Name = model.Name, Path = model.Path, Scoped = model.Scoped });
        }
    }
}
