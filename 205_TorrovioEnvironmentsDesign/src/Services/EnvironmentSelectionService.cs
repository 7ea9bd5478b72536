#region Using Directives

using RaltaRix;
using RaltaRix.Design;
using System;
using System.Collections.Generic;
using System.Windows;

using Torrovio.Core;
using Torrovio.Core.Environments;
using Torrovio.Core.Shared.Services;
using Torrovio.Design.Services;
using Torrovio.Environments.Design.UI.Windows;
using Torrovio.RaltaRix;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Shared;


#endregion

namespace Torrovio.Environments.Design.Services
{
    [Service(typeof(IEnvironmentSelectionService), ServiceType.Singleton, SupportedContainers.Studio)]
    public class EnvironmentSelectionService: IEnvironmentSelectionService, IDisposable
    {
        #region Constants

        /// <summary>
        /// Gets the default width of the environment selection window.
        /// </summary>
        private const double SELECTION_WINDOW_WIDTH = 400;

        #endregion

        #region Private members

        private readonly IDialogService mDialogService;
        private readonly IFileSupportService mFileSupportService;
        private IActiveEnvironmentService mActiveEnvironmentService;
        private IDesignerIndexService mDesignerIndexService;
        #endregion

        #region Constructor

        public EnvironmentSelectionService(IDialogService dialogService, IActiveEnvironmentService activeEnvironmentService, IDesignerIndexService designerIndexService, IFileSupportService fileSupportService)
        {
            mDialogService = dialogService;
            mActiveEnvironmentService = activeEnvironmentService;

            mDesignerIndexService = designerIndexService;
            mFileSupportService = fileSupportService;

            mActiveEnvironmentService.ActiveEnvironmentChanged += OnActiveEnvironmentChanged;
            mDesignerIndexService.DesignerSaved += DesignerIndexService_DesignerSaved;
        }

        #endregion

        #region Public members

        /// <inheritdoc />
        public string GetActiveEnvironmentName()
        {
            return mActiveEnvironmentService.GetActiveEnvironmentName();
        }

        /// <inheritdoc />
        public void ResetActiveEnvironment()
        {
            mActiveEnvironmentService.SetActiveEnvironment(ComponentIdentity.Empty);
        }

        /// <inheritdoc />
        public string ShowEnvironmentSelectionDialog(int x, int y)
        {
            Dictionary<string, object> properties = new()
            {
                { "WindowStartupLocation", System.Windows.WindowStartupLocation.Manual },
                { "Left", x - SELECTION_WINDOW_WIDTH + 3 },
                { "Top", y + 3 },
                { "ShowInTaskbar", false }
            };

            string result = mDialogService.ShowDialog<SelectEnvironmentWindow, string>(null, properties);

            if (!string.IsNullOrWhiteSpace(result))
            {
                return result;
            }

            return GetActiveEnvironmentName();
        }

        /// <inheritdoc />
        public event EventHandler ActiveEnvironmentChanged;

        #endregion

        #region Internal members

        /// <inheritdoc />
        public void Dispose()
        {
            if (mActiveEnvironmentService is not null)
            {
                mActiveEnvironmentService.ActiveEnvironmentChanged -= OnActiveEnvironmentChanged;
                mActiveEnvironmentService = null;
            }
            if (mDesignerIndexService is not null)
            {
                mDesignerIndexService.DesignerSaved -= DesignerIndexService_DesignerSaved;
                mDesignerIndexService = null;
            }
        }

        /// <summary>
        /// Handle the active environment changed event from the active environment service.
        /// </summary>
        private void OnActiveEnvironmentChanged(object sender, ComponentIdentityEventArgs e)
        {
            ActiveEnvironmentChanged?.Invoke(this, EventArgs.Empty);
        }

        private void DesignerIndexService_DesignerSaved(object sender, DesignerSavedFileInformationEventArgs e)
        {
            if (mFileSupportService.GetFileType(e.FileInfo.Path) != KnownFileType.EnvironmentConfiguration)
            {
                return;
            }

            ActiveEnvironmentChanged?.Invoke(this, EventArgs.Empty);
        }
        #endregion
    }
}
