/*
 * Guards workspace moves through the workspace index's can-move event, which it subscribes to at
 * startup. It cancels moves of a test explorer item itself, moves of non-automation design files
 * into a test explorer container, and moves of automations that already have test cases into such
 * a container. Initialize must run before any move is checked, and Dispose removes the
 * subscription.
 */
using System;
using Torrovio.Core;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Shared;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using RaltaRix.Design;

namespace Torrovio.Testing.Design.Services
{
    /// <summary>
    /// Registered as a startup service in the Studio container only.
    /// </summary>
    [Service(typeof(IWorkspaceUnitTestMonitor), ServiceType.Startup, SupportedContainers.Studio)]
    public class WorkspaceUnitTestMonitor : IWorkspaceUnitTestMonitor, IStartupInitialization, IDisposable
    {
        private readonly IMessageService mMessageService;
        private readonly IUnitTestsValidationService mUnitTestsValidationService;
        private readonly IWorkspaceContainerService mWorkspaceContainerService;
        private readonly IComponentInfoService mComponentInfoService;
        private readonly IFileSupportService mFileSupportService;
        private readonly IFileService mFileService;
        /// <summary>
        /// Not readonly because Dispose clears it, which also makes a second Dispose call do
        /// nothing.
        /// </summary>
        private IWorkspaceIndexService mWorkspaceIndexService;

        public WorkspaceUnitTestMonitor(IWorkspaceIndexService workspaceIndexService,
                                        IMessageService messageService,
                                        IUnitTestsValidationService unitTestsValidationService,
                                        IWorkspaceContainerService workspaceContainerService,
                                        IComponentInfoService componentInfoService,
                                        IFileSupportService fileSupportService,
                                        IFileService fileService)
        {
            mWorkspaceIndexService = workspaceIndexService;
            mMessageService = messageService;
            mUnitTestsValidationService = unitTestsValidationService;
            mWorkspaceContainerService = workspaceContainerService;
            mComponentInfoService = componentInfoService;
            mFileSupportService = fileSupportService;
            mFileService = fileService;
        }

        public void Initialize()
        {
            // The handler runs for every proposed move and can veto it by setting e.Cancel.
            mWorkspaceIndexService.WorkspaceItemCanMove += WorkspaceIndexService_OnWorkspaceItemCanMove;
        }

        public void Dispose()
        {
            if (mWorkspaceIndexService != null)
            {
                mWorkspaceIndexService.WorkspaceItemCanMove -= WorkspaceIndexService_OnWorkspaceItemCanMove;
                mWorkspaceIndexService = null;
            }
        }

        /// <summary>
        /// Validates the WorkspaceItemCanMove event
        /// </summary>
        /// <remarks>That any tests defined in the moved item, must belong in a project or folder that supports unit tests creation.</remarks><param name="sender">The source of the event</param>
        /// <param name="e">A WorkspaceItemCanMoveEventArgs that contains the event data</param>
        private void WorkspaceIndexService_OnWorkspaceItemCanMove(object sender, WorkspaceItemCanMoveEventArgs e)
        {
            string sourcePath = e.OldPath;
            string destinationPath = e.NewPath;
            // Blank paths throw from inside the event handler instead of cancelling the move.
            if (string.IsNullOrWhiteSpace(sourcePath))
            {
                throw new ArgumentNullException(nameof(sourcePath));
            }

            if (string.IsNullOrWhiteSpace(destinationPath))
            {
                throw new ArgumentNullException(nameof(destinationPath));
            }

            FileInformation fileInformation = mWorkspaceIndexService.GetFile(sourcePath);
            if (fileInformation == null)
            {
                // Items unknown to the index are not checked, and the move is allowed.
                return;
            }

            bool isUnitTestFolder = mComponentInfoService.IsDesignComponentKind(new ComponentIdentity(fileInformation.Id), DesignComponentKind.TestExplorer);
            if (isUnitTestFolder)
            {
                // A test explorer item may never be moved itself, and the user is shown an error.
                mMessageService.ShowError("'Unit tests' folder cannot be moved.");
                e.Cancel = true;
                return;
            }

            if (fileInformation.Type != DesignerType.Design)
            {
                // Only design files are checked further; other files move freely.
                return;
            }

            FileInformation sourceFile = mWorkspaceContainerService.GetContainerFileByPath(sourcePath);
            FileInformation destinationFile = mWorkspaceContainerService.GetContainerFileByPath(destinationPath);

            // Moves with no container at either end, or within the same container, are allowed.
            if ((sourceFile == null) && (destinationFile == null))
            {
                return;
            }

            if ((sourceFile != null) && (destinationFile != null) && (sourceFile.Id == destinationFile.Id))
            {
                return;
            }
            
            //Should not continue if moving out of a project;
            if(destinationFile == null)
            {
                // Moving out of every container is allowed.
                return;
            }

            bool isMovingToUnitTestFolder = mComponentInfoService.IsDesignComponentKind(new ComponentIdentity(destinationFile.Id), DesignComponentKind.TestExplorer);
            // move not supported while moving testable objects to unit test folder
            if (isMovingToUnitTestFolder && mFileSupportService.GetFileType(fileInformation.Path) != KnownFileType.Automation)
            {
                // A non-automation design file is refused without a message when the destination
                // container is the test explorer kind.
                e.Cancel = true;
                return;
            }

            bool ContainsTestsDesign = mUnitTestsValidationService.ContainsTests(new ComponentIdentity(fileInformation.Id));

            // Only an automation with at least one test case moving into a test explorer container
            // reaches the error below; every other case is allowed.
            if (!ContainsTestsDesign || !isMovingToUnitTestFolder)
            {
                return;
            }
            
            string itemName = mFileService.GetFileNameWithoutExtension(sourcePath);
            // If the destination path has an extension, the container name is taken from its
            // directory. Otherwise the destination path's own file name is used.
            string newContainerName = string.IsNullOrWhiteSpace(mFileService.GetFileExtension(destinationPath))
                ? mFileService.GetFileName(destinationPath)
                : mFileService.GetFileName(mFileService.GetDirectoryName(destinationPath));

            string message = $"'{itemName}' cannot be moved to the '{newContainerName}' because it contains test cases.";

            mMessageService.ShowError(message);

            // The move is refused after the error has been shown.
            e.Cancel = true;
        }
    }
}
