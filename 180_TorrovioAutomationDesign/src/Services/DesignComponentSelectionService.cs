/*
 * Checks the component and opens the design component selection window modally. The file type and
 * component are passed together as one tuple argument, and the window's bool result is returned.
 */
using System;
using Torrovio.Automation.Design.UI.Windows;
using Torrovio.Core;
using Torrovio.Core.Shared.Services;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using RaltaRix.Design;

namespace Torrovio.Automation.Design.Services
{
    [Service(typeof(IDesignComponentSelectionService), ServiceType.Transient, SupportedContainers.Studio)]
    public class DesignComponentSelectionService : IDesignComponentSelectionService
    {
        private readonly IDialogService mDialogService;

        public DesignComponentSelectionService(IDialogService dialogService)
        {
            mDialogService = dialogService;
        }

        public bool ShowSelectionDialog(IDesignComponent designComponent, KnownFileType type)
        {
            if (designComponent == null)
            {
                throw new ArgumentNullException(nameof(designComponent));
            }

            // A null component is rejected above, so the tuple always carries a non-null
            // component.
            return mDialogService.ShowDialog<DesignComponentSelectionWindow, bool>((type, designComponent));
        }
    }
}
