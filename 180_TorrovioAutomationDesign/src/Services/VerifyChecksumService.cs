/*
 * Round-trips every automation in the workspace through the designer to see whether opening and
 * saving it changes its RASL file. For each automation it records a checksum of the RASL file,
 * opens and saves the designer, and compares a fresh checksum. Open failures, save failures and
 * changed files are gathered into one message shown at the end. Availability is governed by the
 * VerifyChecksum feature switch through IsEnabled.
 */
using System.IO;
using System.Text;
using Torrovio.Core.ComponentServices;
using Torrovio.RaltaRix;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Shared;
using Torrovio.RaltaRix.Design;
using Torrovio.Container.Design;
using Torrovio.Shared;
using RaltaRix.Design;

namespace Torrovio.Automation.Design.Services
{
    [Service(typeof(IVerifyChecksumService), ServiceType.Singleton, SupportedContainers.StudioRunTime)]
    public class VerifyChecksumService : IVerifyChecksumService
    {
        private readonly IDesignerIndexService mDesignerIndexService;
        private readonly IWorkspaceIndexService mWorkspaceIndexService;
        private readonly IComponentInfoService mComponentInfoService;
        private readonly IChecksumService mChecksumService;
        private readonly IMessageService mMessageService;
        private readonly IFileService mFileService;
        private readonly IFeatureSwitchService mFeatureSwitchService;
        private readonly ICapabilitiesService mCapabilitiesService;

        public VerifyChecksumService(
            IDesignerIndexService designerIndexService,
            IWorkspaceIndexService workspaceIndexService,
            IComponentInfoService componentInfoService,
            IChecksumService checksumService,
            IMessageService messageService,
            IFileService fileService,
            IFeatureSwitchService featureSwitchService,
            ICapabilitiesService capabilitiesService)
        {
            mDesignerIndexService = designerIndexService;
            mWorkspaceIndexService = workspaceIndexService;
            mComponentInfoService = componentInfoService;
            mChecksumService = checksumService;
            mMessageService = messageService;
            mFileService = fileService;
            mFeatureSwitchService = featureSwitchService;
            mCapabilitiesService = capabilitiesService;
        }

        public void VerifyChecksums()
        {
            var corruptFileNames = new StringBuilder("The following RASL files have different checksums than the original file:\n");
            var errorFileNames = new StringBuilder("The following automations have errors when opening:\n");
            var saveErrorFileNames = new StringBuilder("There was an error saving the following automations:\n");
            var isCorrupt = false;
            var hasErrors = false;
            var hasSaveErrors = false;

            // Only files whose component kind is Automation are checked; the query is lazy, so
            // kinds are looked up as the loop runs.
            var automationFilesInfo = mWorkspaceIndexService.GetAllFiles().Where(f => mComponentInfoService.IsDesignComponentKind(new ComponentIdentity(f.Id), DesignComponentKind.Automation));

            foreach (var fileInfo in automationFilesInfo)
            {
                // The RASL path is the automation path with the automation extension reported by
                // the capabilities service replaced by ".rasl".
                var raslPath = fileInfo.Path.Replace(mCapabilitiesService.GetAutomationExtension(), ".rasl");
                var original = mFileService.ReadAllText(raslPath);
                // The current text is copied to a sibling file, with "-backup" appended to the
                // full name, before the designer touches it.
                mFileService.WriteAllText(raslPath + "-backup", original);
                // The baseline is taken before opening, so any rewrite made by the open or the
                // save shows up as a checksum difference.
                var baseChecksum = mChecksumService.GenerateFileChecksum(raslPath);
                // A file that fails to open is listed under the open-error heading and skips the
                // save and the comparison.
                try
                {
                    mDesignerIndexService.OpenDesigner(fileInfo.Id, true);
                }
                catch (Exception)
                {
                    hasErrors = true;
                    errorFileNames.Append($"\n{Path.GetFileName(fileInfo.Path)}");
                    continue; // continue to the next file
                }

                // A file that fails to save is listed under the save-error heading and skips the
                // comparison.
                try
                {
                    mDesignerIndexService.SaveDesigner(fileInfo.Id);
                }
                catch (Exception)
                {
                    hasSaveErrors = true;
                    saveErrorFileNames.Append($"\n{Path.GetFileName(fileInfo.Path)}");
                    continue; // continue to the next file
                }

                var newChecksum = mChecksumService.GenerateFileChecksum(raslPath);

                // Checksums are compared ignoring case; only matching files have their designer
                // closed, and a changed file's designer stays open.
                if (!newChecksum.Equals(baseChecksum, StringComparison.OrdinalIgnoreCase))
                {
                    isCorrupt = true;
                    corruptFileNames.Append($"\n{Path.GetFileName(fileInfo.Path)}");
                }
                else
                {
                    mDesignerIndexService.CloseDesigner(fileInfo.Id);
                }
            }

            // The error lists are appended after the changed-files list, so whenever any problem
            // was found the message starts with the changed-files heading.
            if (hasErrors)
            {
                corruptFileNames.Append($"\n\n{errorFileNames}");
            }

            if (hasSaveErrors)
            {
                corruptFileNames.Append($"\n\n{saveErrorFileNames}");
            }

            // With nothing changed and no failures, the message is just "all good".
            mMessageService.ShowMessage(isCorrupt || hasErrors || hasSaveErrors ? corruptFileNames.ToString() : "all good");
        }

        /// <summary>
        /// Reads the VerifyChecksum feature switch; VerifyChecksums doesn't check this switch
        /// itself.
        /// </summary>
        public bool IsEnabled()
        {
            return mFeatureSwitchService.IsEnabled("VerifyChecksum");
        }
    }
}
