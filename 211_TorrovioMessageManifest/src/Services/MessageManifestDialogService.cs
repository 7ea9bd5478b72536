/*
 * Shows the message manifest editor window and, when the user confirms, saves the returned
 * manifest to workspace settings through the loader service before handing it back. A null result
 * from the dialog is treated as a cancel, so nothing is saved and false is returned with a null
 * value.
 */
using Torrovio.Core.Shared.Services;
using Torrovio.Design.Models;
using Torrovio.MessageManifest.UI.Windows;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.Studio.Exports;

namespace Torrovio.MessageManifest.Services
{
    [Service(typeof(IMessageManifestDialogService), RaltaRix.ServiceType.Transient, SupportedContainers.Studio)]
    public class MessageManifestDialogService : IMessageManifestDialogService
    {
        private readonly IDialogService mDialogService;
        private readonly IMessageManifestLoaderService mMessageManifestLoaderService;

        public MessageManifestDialogService(IDialogService dialogService, IMessageManifestLoaderService messageManifestLoaderService)
        {
            mDialogService = dialogService;
            mMessageManifestLoaderService = messageManifestLoaderService;
        }

        public bool ShowMessageManifestDialog(out object value)
        {
            var m = mDialogService.ShowDialog<MessageManifestWindow, MessageManifestModel>(null);

            if(m == null)
            {
                value = null;
                return false;
            }

            // Saving happens before returning, so the caller receives a manifest that is already
            // persisted.
            mMessageManifestLoaderService.Save(m);
            value = m;

            return true;
        }
    }
}
