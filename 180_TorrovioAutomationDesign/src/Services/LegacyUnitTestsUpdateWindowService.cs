/*
 * Prepares and opens the legacy unit tests update window. Open designers with unsaved changes are
 * listed by file name in a confirmation message. Declining returns without showing the window, and
 * accepting saves the designers first. With no dirty designers the window opens straight away,
 * with a null argument.
 */
using System.Linq;
using System.Text;
using Torrovio.Automation.Design.UI.Windows;
using Torrovio.Core.Shared.Services;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using RaltaRix.Utils.Extensions;

namespace Torrovio.Automation.Design.Services
{
    [Service(typeof(ILegacyUnitTestsUpdateWindowService), ServiceType.Transient, SupportedContainers.Studio)]
    public class LegacyUnitTestsUpdateWindowService : ILegacyUnitTestsUpdateWindowService
    {
        private readonly IDialogService mDialogService;
        private readonly IFileSupportService mFileSupportService;
        private readonly IDesignerIndexService mDesignerIndexService;
        private readonly IMessageService mMessageService;
        private readonly IFileService mFileService;

        public LegacyUnitTestsUpdateWindowService(IDialogService dialogService, IFileSupportService fileSupportService, IDesignerIndexService designerIndexService, IMessageService messageService, IFileService fileService)
        {
            mDialogService = dialogService;
            mFileSupportService = fileSupportService;
            mDesignerIndexService = designerIndexService;
            mMessageService = messageService;
            mFileService = fileService;
        }

        public void Show()
        {
            // This is a lazy query, evaluated again by Any and by ForEach below, so the dirty
            // check runs each time.
            var files = mDesignerIndexService
                .GetOpenDesigners()
                .Where(d => mDesignerIndexService.IsDesignerDirty(d.Id))
                .Select(file => mFileService.GetFileNameWithoutExtension(file.Path));

            if (files.Any())
            {
                var message = new StringBuilder("These files have been modified and will be saved for you. Do you want to proceed?" + System.Environment.NewLine + System.Environment.NewLine);
                files.ForEach(file => message.AppendLine(file), false);

                // False when the user declines; then nothing is saved and the window is not shown.
                var result = mMessageService.ShowMessageConfirmation(message.ToString());
                if (!result)
                {
                    return;
                }

                // The save completes before the dialog call below, so the window opens only after
                // the designers are saved.
                mDesignerIndexService.SaveAllDesigners();
            }

            mDialogService.ShowDialog<LegacyUnitTestsUpdateWindow, bool>(null);
        }
    }
}
