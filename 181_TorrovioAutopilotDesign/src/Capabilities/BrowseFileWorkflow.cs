/*
 * Asks the user whether to browse for a file and, if they choose Browse, opens a file selection
 * dialog through the UI thread invoker with the given filter, then stores the chosen path.
 * SelectedFilePath is assigned only when the dialog path is taken.
 */
using Torrovio.Core.Shared.Services;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using System;

namespace Torrovio.Autopilot.Design.Capabilities
{
    /// <summary>
    /// Workflow for prompting user and launching a file system browse operation.
    /// </summary>
    [Service(typeof(IBrowseFileWorkflow), ServiceType.Autonomous)]
    public class BrowseFileWorkflow : BaseWorkflow, IBrowseFileWorkflow
    {
        private readonly ISelectionDialogService mSelectionDialogService;
        private readonly IUIThreadInvoker mUIThreadInvoker;

        #region Constructors

        public BrowseFileWorkflow(IDIProvider diProvider, ISelectionDialogService selectionDialogService, IUIThreadInvoker uiThreadInvoker)
            : base(diProvider)
        {
            mSelectionDialogService = selectionDialogService;
            mUIThreadInvoker = uiThreadInvoker;
        }
        #endregion

        #region Properties

        public string SelectedFilePath { get; private set; }

        #endregion

        #region Methods

        public override void Execute(params object[] inputs)
        {
            if (inputs is null)
            {
                throw new ArgumentNullException(nameof(inputs));
            }
            if (inputs.Length != 2)
            {
                // The inputs are the prompt text and the filter passed to the dialog, both cast to
                // string.
                throw new ArgumentOutOfRangeException(nameof(inputs), "Expected 2 inputs: prompt, fileFilter.");
            }

            string prompt = (string)inputs[0];
            string fileFilter = (string)inputs[1];

            // Index 0 is Browse; any other result, or a cancellation seen after the prompt, ends
            // the workflow without touching SelectedFilePath.
            int selectedOption = AutopilotController.GetUserChoice(prompt, ["Browse", "Cancel"]);

            if (IsCanceled || selectedOption != 0)
            {
                return;
            }
            string result = null;
            // The dialog result is written into a captured local so the call made through the
            // invoker can hand it back to this method.
            mUIThreadInvoker.Invoke(() => { result = mSelectionDialogService.GetFileName("Select File", null, fileFilter); });
            SelectedFilePath = result;
        }
        #endregion
    }
}
