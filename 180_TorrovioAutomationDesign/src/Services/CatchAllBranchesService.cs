/*
 * Runs the catch-all branches automation and manages a workspace banner that prompts for it.
 * ProcessAutomations lists the dirty open designers and asks the user to confirm saving them.
 * Declining cancels; accepting saves the designers and then opens the dialog. The banner is shown
 * when a workspace opens while the CatchAllBranches setting is false. Any later setting change
 * hides the banner once that setting is true. The constructor subscribes to both events, and
 * Dispose removes the handlers.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Controls;

namespace Torrovio.Automation.Design.Services
{
    using global::RaltaRix.Utils.Extensions;
    using Torrovio.Automation.Design.Models;
    using Torrovio.Automation.Design.UI.Views;
    using Torrovio.Core.Shared.ViewModels;
    using Torrovio.Design.Services;
    using Torrovio.RaltaRix;
    using Torrovio.Shared;
    using Torrovio.Studio.Exports;
    using Torrovio.Studio.Shared;
    using UI.Windows;

    [Service(typeof(ICatchAllBranchesService), ServiceType.Fundamental, SupportedContainers.Framework)]
    public class CatchAllBranchesService : ICatchAllBranchesService, IDisposable
    {
        /// <summary>
        /// This is the setting key read by both handlers; an absent setting defaults to false,
        /// which keeps the banner visible.
        /// </summary>
        private const String CATCH_ALL_BRANCHES = "CatchAllBranches";

        public void Dispose()
        {
            // A second Dispose call finds both fields null and does nothing.
            if (mWorkspaceIndexService != null)
            {
                mWorkspaceIndexService.Opened -= WorkspaceIndexService_Opened;
                mWorkspaceIndexService = null;
            }

            if (mWorkspaceSettingsService != null)
            {
                mWorkspaceSettingsService.SettingChanged -= WorkspaceSettingsService_SettingChanged;
                mWorkspaceSettingsService = null;
            }
        }

        public bool ProcessAutomations()
        {
            // The query is deferred, so Any and the loop below each run it again and ask the index
            // service for dirty designers each time.
            var dirtyFiles = from file in mDesignerIndexService.GetOpenDesigners()
                             where mDesignerIndexService.IsDesignerDirty(file.Id)
                             select file;

            var dirtyFileNames = from file in dirtyFiles
                                 select mFileService.GetFileNameWithoutExtension(file.Path);

            if (dirtyFileNames.Any())
            {
                // The header is followed by a blank line, then one file name without extension per
                // line.
                var message = new StringBuilder("These files have been modified and will be saved for you. Do you want to proceed?:"+Environment.NewLine+Environment.NewLine);
                dirtyFileNames.ForEach(file => message.AppendLine(file));

                var response = mMessageService.ShowMessageConfirmation(message.ToString());
                // When the user declines, nothing is saved and the dialog never opens.
                if (!response)
                {
                    return false;
                }
                mDesignerIndexService.SaveAllDesigners();
            }

            // The dialog's Boolean result becomes this method's result.
            return mDialogService.ShowDialog<CatchAllBranchesWindow, Boolean>();
        }

        public CatchAllBranchesService(IDIContainer diContainer,
            Core.Shared.Services.IDialogService dialogService,
            Studio.Shared.IDesignerIndexService designerIndexService,
            Torrovio.Shared.IMessageService messageService,
            IFileService fileService,
            Studio.Shared.IWorkspaceIndexService workspaceIndexService,
            IWorkspaceBannerService workspaceBannerService,
            Studio.Exports.IWorkspaceSettingsService workspaceSettingsService)
        {
            mDiContainer = diContainer;
            mDialogService = dialogService;
            mDesignerIndexService = designerIndexService;
            mMessageService = messageService;
            mFileService = fileService;
            mWorkspaceIndexService = workspaceIndexService;
            mWorkspaceBannerService = workspaceBannerService;
            mWorkspaceSettingsService = workspaceSettingsService;
            // These subscriptions are removed only in Dispose; until then the event sources keep a
            // reference to this service.
            mWorkspaceIndexService.Opened += WorkspaceIndexService_Opened;
            mWorkspaceSettingsService.SettingChanged += WorkspaceSettingsService_SettingChanged;
        }

        private void WorkspaceIndexService_Opened(Object sender, WorkspaceOpenedEventArgs e)
        {
            // The banner appears only while the setting is false or absent.
            if (!mWorkspaceSettingsService.GetSettingValue(CATCH_ALL_BRANCHES, false))
            {
                mWorkspaceBannerService.ShowContent(mDiContainer.GetInstance<ICatchAllBannerView>() as ContentControl);
            }
        }

        private void WorkspaceSettingsService_SettingChanged(Object sender, SettingChangedEventArgs e)
        {
            // This check runs on every setting change, whichever setting it is. It can only hide
            // the banner; a change back to false does not show it again.
            if (mWorkspaceSettingsService.GetSettingValue(CATCH_ALL_BRANCHES, false))
            {
                mWorkspaceBannerService.Hide();
            }
        }

        private readonly IDIContainer mDiContainer;
        private readonly Core.Shared.Services.IDialogService mDialogService;
        private readonly Studio.Shared.IDesignerIndexService mDesignerIndexService;
        private readonly Torrovio.Shared.IMessageService mMessageService;
        private readonly IFileService mFileService;
        /// <summary>
        /// This field is not readonly because Dispose clears it after unsubscribing, as it also
        /// does for the settings service field.
        /// </summary>
        private Studio.Shared.IWorkspaceIndexService mWorkspaceIndexService;
        private readonly IWorkspaceBannerService mWorkspaceBannerService;
        private IWorkspaceSettingsService mWorkspaceSettingsService;
    }
}
