/*
 * Opens the match states editor for a control. Unless the editor is canceled, it writes the edited
 * MatchStates string back and raises a global component change for that property with the old and
 * new strings. MatchStateMonitorService watches that event to detect renamed states and refresh
 * open designers.
 */
using System;
using System.ComponentModel;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Design;
using Torrovio.Applications.Design.Models;
using Torrovio.Applications.Design.UI.Windows;
using Torrovio.Core.Shared.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;

namespace Torrovio.Applications.Design.Services
{
    /// <inheritdoc cref="IMatchStatesViewerService"/>
    [Service(typeof(IMatchStatesViewerService))]
    public class MatchStatesViewerService : IMatchStatesViewerService
    {
        private readonly IDialogService mDialogService;
        private readonly IGlobalComponentChangeService mGlobalComponentChangeService;

        public MatchStatesViewerService(IDialogService dialogService, IGlobalComponentChangeService globalComponentChangeService)
        {
            mDialogService = dialogService;
            mGlobalComponentChangeService = globalComponentChangeService;
        }

        /// <inheritdoc />
        public void ViewMatchStates(ControlBase controlBase)
        {
            if (controlBase == null)
            {
                throw new ArgumentNullException(nameof(controlBase));
            }

            MatchStatesEditorResult editorResult =
                mDialogService.ShowDialog<MatchStatesEditorWindow, MatchStatesEditorResult>(controlBase);
            if (editorResult.Canceled)
            {
                return;
            }

            // The old string must be read before the assignment, since the change event needs both
            // values to compare. The property descriptor is looked up by name so that listeners
            // see Member.Name as "MatchStates".
            string currentStates = controlBase.MatchStates;

            controlBase.MatchStates = editorResult.MatchStates;

            PropertyDescriptorCollection propertyDescriptors = TypeDescriptor.GetProperties(controlBase);
            PropertyDescriptor descriptor = propertyDescriptors["MatchStates"];

            mGlobalComponentChangeService.OnComponentChanged(controlBase, descriptor, currentStates,
                controlBase.MatchStates);
        }
    }
}
