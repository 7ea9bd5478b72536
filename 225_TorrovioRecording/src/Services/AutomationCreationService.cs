/*
 * Creates, opens, activates and saves automation designers identified by component identity. The
 * workspace index resolves an id to a file, the file support service confirms it is an automation,
 * the component dictionary supplies the loaded component, and the designer index service opens,
 * activates and saves designers. A new automation is created next to its parent's file under a
 * name the user chooses, and the new id is returned, or Empty if the prompt was cancelled. Saving
 * applications saves the open adapter designers that an automation depends on.
 */
using RaltaRix;
using RaltaRix.Automation;
using RaltaRix.Design;
using Torrovio.Core;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Shared;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Recording.Shared.Services;
using Torrovio.Studio.Shared;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;

namespace Torrovio.Recording.Services
{
    [Service(typeof(IAutomationCreationService))]
    public class AutomationCreationService : IAutomationCreationService
    {
        private readonly IWorkspaceFileCreator mWorkspaceFileCreator;
        private readonly INewFileDialogService mNewFileDialogService;
        private readonly IWorkspaceIndexService mWorkspaceIndexService;
        private readonly IComponentDictionaryService mComponentDictionaryService;
        private readonly IComponentInfoService mComponentInfoService;
        private readonly IFileSupportService mFileSupportService;
        private readonly IDesignerIndexService mDesignerIndexService;
        private readonly IDesignComponentDependenciesService mDesignComponentDependenciesService;

        public AutomationCreationService(IWorkspaceFileCreator workspaceFileCreator, INewFileDialogService newFileDialogService, 
            IWorkspaceIndexService workspaceIndexService, IComponentDictionaryService componentDictionaryService, IComponentInfoService componentInfoService,
            IFileSupportService fileSupportService,
            IDesignerIndexService designerIndexService, IDesignComponentDependenciesService designComponentDependenciesService)
        {
            mWorkspaceFileCreator = workspaceFileCreator;
            mNewFileDialogService = newFileDialogService;
            mWorkspaceIndexService = workspaceIndexService;
            mComponentDictionaryService = componentDictionaryService;
            mComponentInfoService = componentInfoService;
            mFileSupportService = fileSupportService;
            mDesignerIndexService = designerIndexService;
            mDesignComponentDependenciesService = designComponentDependenciesService;
        }
        public ComponentIdentity CreateAutomation(ComponentIdentity parentAutomationId)
        {
            // Null or empty ids raise ArgumentException, not ArgumentNullException.
            if (ComponentIdentity.IsNullOrEmpty(parentAutomationId))
                throw new ArgumentException($"{parentAutomationId} is not a valid component id");

            return NewAutomation(parentAutomationId);
        }

        public void OpenAutomation(ComponentIdentity automationId,  out IComponent automationComp)
        {
            if (ComponentIdentity.IsNullOrEmpty(automationId))
                throw new ArgumentException($"{automationId} is not a valid component id");

            // The checks run in order: the file is indexed, the file is an automation when it has
            // a path, the component is loaded, the component is a design component, and then the
            // designer opens and is activated. Each failure throws ApplicationException.
            var fileInformation = mWorkspaceIndexService.GetFileById(automationId.ToString());
            if (fileInformation == null)
                throw new ApplicationException($"Unable to open automation with Id: {automationId}");

            // A file with a null path skips the type check and goes on to the component lookup.
            if (fileInformation.Path != null && 
                mFileSupportService.GetFileType(fileInformation.Path) != KnownFileType.Automation)
            {
                throw new ApplicationException($"{nameof(AutomationGenerator)}.{nameof(AutomationCreationService)} - " +
                   $"there is already an item with Id: {automationId}.  Cannot overwrite an item that is not an automation");
            }

            if (!mComponentDictionaryService.TryGet(automationId, out automationComp))
                throw new ApplicationException($"Unable to get automation with Id: {automationId}");

            // Only IDesignComponent is required here, while SaveApplications requires IAutomator.
            if (!(automationComp is IDesignComponent automator))
                throw new ApplicationException($"Component with Id: '{automationId}' is not an Automation.");

            // Activate the automation
            if (!mDesignerIndexService.OpenDesigner(automationId.ToString(), activate: true))
                throw new ApplicationException($"{nameof(AutomationGenerator)}.{nameof(AutomationCreationService)} - " +
                   $"did not find {nameof(FileInformation)} for Id: {automationId}");
        }

        public void Save(ComponentIdentity automationId)
        {
            if (ComponentIdentity.IsNullOrEmpty(automationId))
                throw new ArgumentException($"{automationId} is not a valid component id");

            mDesignerIndexService.SaveDesigner(automationId.ToString());
        }

        public void Activate(ComponentIdentity automationId)
        {
            if (ComponentIdentity.IsNullOrEmpty(automationId))
                throw new ArgumentException($"{automationId} is not a valid component id");

            // Activate the automation
            mDesignerIndexService.OpenDesigner(automationId.ToString(), activate: true);
        }

        public void SaveApplications(ComponentIdentity automationId)
        {
            if (ComponentIdentity.IsNullOrEmpty(automationId))
                throw new ArgumentException($"{automationId} is not a valid component id");

            if (!mComponentDictionaryService.TryGet(automationId, out var automationComp))
                throw new ApplicationException($"Unable to get automation with Id: {automationId}");

            if (!(automationComp is IAutomator automator))
                throw new ApplicationException($"Component with Id: '{automationId}' is not an Automation.");
                
            // Keeps dependencies whose designer is open and whose kind is Adapter. The
            // null-conditional turns a null dependency result into a null appIds, and the Where is
            // lazy, so both checks run as the loop saves.
            var appIds = mDesignComponentDependenciesService.GetDependencies(automator)?
                               .Where( a => mDesignerIndexService.IsDesignerOpen(a) && 
                               mComponentInfoService.IsDesignComponentKind(new ComponentIdentity(a), DesignComponentKind.Adapter)) ;
            
            if (appIds == null)
                return;

            foreach(var appId in appIds)
            {
                mDesignerIndexService.SaveDesigner(appId);
            }
        }

        private ComponentIdentity NewAutomation(ComponentIdentity parentAutomationId)
        {
            // The parent must be an indexed automation; its folder becomes the dialog's starting
            // folder.
            var fileInformation = mWorkspaceIndexService.GetFileById(parentAutomationId.ToString());
            if (fileInformation == null)
                throw new ApplicationException($"Unable to open automation with Id: {parentAutomationId}");

            if(fileInformation.Path != null && 
                mFileSupportService.GetFileType(fileInformation.Path ) != KnownFileType.Automation)
            {
                throw new ApplicationException($"{nameof(AutomationGenerator)}.{nameof(AutomationCreationService)} - " +
                   $"{parentAutomationId} is not an automation");
            }

            // Prompt to create
            var startingFolder = Path.GetDirectoryName(fileInformation.Path);
            // The same designer type id goes to both the dialog and the file creator, so the
            // prompted name and the created file use one designer type.
            var designerTypeId = "1080";
            var fullPath = mNewFileDialogService.PromptForNewFileName(designerTypeId, startingFolder);
            // A cancelled or blank answer returns Empty, so callers must check the result with
            // IsNullOrEmpty.
            if (string.IsNullOrWhiteSpace(fullPath))
            {
                return ComponentIdentity.Empty;
            }

            // Separate into path and file name
            var filename = Path.GetFileName(fullPath);
            // The folder is taken again from the chosen path, which may differ from the parent's
            // folder; for "flows/sub/Next" the name is "Next" and the folder is "flows/sub".
            startingFolder = Path.GetDirectoryName(fullPath);

            // Create file/designer
            var fileId = mWorkspaceFileCreator.CreateFile(designerTypeId, filename, startingFolder);

            // Already opened
            var info = mWorkspaceIndexService.GetFile(fileId);
            // The identity is built from the index entry's Id, looked up by the id the creator
            // returned.
            return new ComponentIdentity(info.Id);
        }
    }
}
