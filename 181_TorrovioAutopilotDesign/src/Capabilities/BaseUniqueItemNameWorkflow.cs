/*
 * Turns a requested item name into a valid, unique one. It strips invalid characters and
 * re-prompts while the result is blank, then compares the name with the subclass's GetUniqueName.
 * At low verbosity it takes the unique name silently and reports the substitution. Otherwise it
 * loops, letting the user type a new name, accept the suggestion or cancel, and revalidates any
 * typed name. NewName holds the result and stays null after a cancel or abort.
 */
using RaltaRix.Utils.Extensions;
using Torrovio.Design.Services;
using Torrovio.RaltaRix.Services;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using System;

namespace Torrovio.Autopilot.Design.Capabilities
{
    /// <summary>
    /// Base workflow for capability creation operations.
    /// </summary>
    public abstract class BaseUniqueItemNameWorkflow : BaseWorkflow, IBaseUniqueItemNameWorkflow
    {
        #region Constants

        protected internal const string INVALID_NAME_PROMPT = "That name isn't valid. Please enter a new name.";
        protected internal const string UNIQUE_NAME_PROMPT = "Please enter a unique name for your new item.";

        #endregion

        #region Fields

        private readonly INamingService mNamingService;
        /// <summary>
        /// Empty until Execute stores the input, so NameChanged before any run compares against the
        /// empty string.
        /// </summary>
        private string mInitialName;

        #endregion

        #region Constructors

        protected BaseUniqueItemNameWorkflow(IDIProvider dIProvider, INamingService namingService)
            : base(dIProvider)
        {
            mNamingService = namingService;
            mInitialName = string.Empty;
        }

        #endregion

        #region Properties

        protected INamingService NamingService => mNamingService;

        public string NewName { get; private set; }

        public bool NameChanged
        {
            // The comparison ignores case, so changing 'Report' to 'report' does not count as a
            // change.
            get { return !mInitialName.EqualsIgnoreCase(NewName); }
        }

        #endregion

        #region Methods

        protected abstract string GetUniqueName(string name);

        /// <summary>
        /// Expects exactly one input: the requested name as a string. A non-string input fails the
        /// cast.
        /// </summary>
        public override void Execute(params object[] inputs)
        {
            if (inputs is null)
            {
                throw new ArgumentNullException(nameof(inputs));
            }
            if (inputs.Length != 1)
            {
                throw new ArgumentOutOfRangeException("Unexpected number of inputs");
            }

            mInitialName = (string)inputs[0];
            // Reset so that a canceled or aborted run leaves NewName null rather than keeping the
            // previous run's result.
            NewName = null;

            string actualName = GetValidatedInitialName(mInitialName);
            if (IsCanceled || string.IsNullOrWhiteSpace(actualName))
            {
                return;
            }

            // At low verbosity no question is asked. If 'Report' is taken and GetUniqueName
            // returns 'Report1', the response names both and NewName becomes 'Report1'.
            string uniqueName = GetUniqueName(actualName);
            if (VerbosityAtMost(ConfirmationVerbosity.Low))
            {
                if (actualName.EqualsIgnoreCase(uniqueName))
                {
                    NewName = actualName;
                    return;
                }

                AutopilotController.AddResponse($"The name '{actualName}' isn't available. I will use '{uniqueName}' instead");
                NewName = uniqueName;
                return;
            }

            // Repeats until the name is already unique, the user accepts the suggestion, or the
            // user cancels; each typed name is stripped and checked for uniqueness again.
            while (true)
            {
                if (actualName.EqualsIgnoreCase(uniqueName))
                {
                    NewName = actualName;
                    return;
                }

                if (!TryGetReplacementName(actualName, uniqueName, out string name, out bool reValidateName))
                {
                    return;
                }

                if (!reValidateName)
                {
                    NewName = name;
                    return;
                }

                // Must revalidate and get unique name
                actualName = mNamingService.StripInvalidChars(name);
                uniqueName = GetUniqueName(actualName);
            }
        }

        /// <summary>
        /// Re-prompts with INVALID_NAME_PROMPT until stripping leaves non-blank text; returns null
        /// if cancellation is seen after a prompt.
        /// </summary>
        protected virtual string GetValidatedInitialName(string initialName)
        {
            string actualName = mNamingService.StripInvalidChars(initialName);
            while (string.IsNullOrWhiteSpace(actualName))
            {
                string chosenName = AutopilotController.GetUserInput(INVALID_NAME_PROMPT);
                if (IsCanceled)
                {
                    return null;
                }
                actualName = mNamingService.StripInvalidChars(chosenName);
            }
            return actualName;
        }

        /// <summary>
        /// Choice indexes follow the choices array: 0 types a new name, 1 accepts the suggestion, 2
        /// cancels. A negative result is also treated as a cancel.
        /// </summary>
        private bool TryGetReplacementName(string initialName, string uniqueName, out string chosenName, out bool reValidate)
        {
            string[] choices = [
                    "I'll enter a new name",
                    $"Use the name '{uniqueName}' instead",
                    "Cancel request"
                ];

            int option = AutopilotController.GetUserChoice($"The name '{initialName}' isn't available. How do you want to proceed?", choices);
            if (IsCanceled || option < 0 || option == 2)
            {
                reValidate = false;
                chosenName = null;
                return false;
            }

            if (option == 1)
            {
                reValidate = false;
                chosenName = uniqueName;
                return true;
            }

            string userPrompt = UNIQUE_NAME_PROMPT;
            while (true)
            {
                // The raw typed text is returned, not validName; the caller strips it again
                // because reValidate is true.
                chosenName = AutopilotController.GetUserInput(userPrompt);
                if (IsCanceled)
                {
                    reValidate = false;
                    chosenName = null;
                    return false;
                }

                string validName = mNamingService.StripInvalidChars(chosenName);
                if (!string.IsNullOrWhiteSpace(validName))
                {
                    break;
                }

                userPrompt = INVALID_NAME_PROMPT;
            }

            reValidate = true;
            return true;
        }

        #endregion
    }
}
