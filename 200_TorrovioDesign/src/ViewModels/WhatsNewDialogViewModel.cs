using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Design.Models;
using Torrovio.Shared;

namespace Torrovio.Design.ViewModels
{
    /// <summary>
    /// The view model of WhatsNewDialogWindow (WhatsNewDialogService, shown by WhatsNewSettingsService when the
    /// configured what's-new version is newer than the one last seen): the configured <see cref="WhatsNewDialogModel"/>.
    /// </summary>
    public class WhatsNewDialogViewModel : BindableBase, IDialogInitializer
    {
        private readonly IConfigurationService mConfigurationService;

        public WhatsNewDialogViewModel(IConfigurationService configurationService)
        {
            mConfigurationService = configurationService;
        }

        public WhatsNewDialogModel Model { get; private set; }

        public void InitializeDialog(object arguments = null)
        {
            mConfigurationService.Load(out WhatsNewDialogModel model);
            Model = model ?? new WhatsNewDialogModel();
            RaisePropertyChanged(nameof(Model));
        }
    }
}
