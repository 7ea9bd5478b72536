/*
 * Shows the user a menu of applications and records which one was picked. Execute builds the menu
 * in a fixed order: an optional entry for all open applications, then the applications by
 * scope-qualified name (open ones first when asked), then an optional entry to add a new
 * application, and always a final Cancel. The chosen index is mapped back to the open-applications
 * flag, to the identity created by the add-application capability, or to the listed application.
 * Callers read the outcome from ChosenApplicationId, OpenApplicationsChosen and AnyAppChosen.
 */
using RaltaRix.Design;
using Torrovio.Core.Shared;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using Torrovio.Autopilot.Design.Capabilities.AddApplication;

namespace Torrovio.Autopilot.Design.Capabilities.Automate
{
    [Service(typeof(IChooseApplicationWorkflow))]
    public class ChooseApplicationWorkflow : BaseWorkflow, IChooseApplicationWorkflow
    {
        private readonly IDesignerShell mDesignerShell;
        private readonly IStudioScopedAutomationHelper mStudioScopedAutomationHelper;

        /// <summary>
        /// Marks an optional menu entry that was not added. It differs from -1, which is handled as
        /// a cancel first, so an absent entry never matches a returned choice.
        /// </summary>
        private const int INVALID_CHOICE_INDEX = -2;

        public ChooseApplicationWorkflow(IDIProvider diProvider, IDesignerShell designerShell, IStudioScopedAutomationHelper studioScopedAutomationHelper) : base(diProvider)
        {
            mDesignerShell = designerShell;
            mStudioScopedAutomationHelper = studioScopedAutomationHelper;
        }

        public ComponentIdentity ChosenApplicationId
        {
            get;
            private set;
        }

        public bool OpenApplicationsChosen
        {
            get;
            private set;
        }

        public bool AnyAppChosen
        {
            get
            {
                return OpenApplicationsChosen || !ComponentIdentity.IsNullOrEmpty(ChosenApplicationId);
            }
        }

        public override void Execute(params object[] inputs)
        {
            if (inputs == null)
            {
                throw new ArgumentNullException(nameof(inputs));
            }
            if (inputs.Length != 1)
            {
                throw new ArgumentOutOfRangeException("Unexpected number of inputs");
            }

            // A single input that is not a ChooseApplicationWorkflowArgs fails here with an
            // InvalidCastException.
            var args = (ChooseApplicationWorkflowArgs)inputs[0];
            var choices = new List<string>();
            var openAppChoiceIndex = INVALID_CHOICE_INDEX;

            // Allow (openChoice) AND there are at least two open apps to chose from (not needed if only 1)
            if (args.AllowOpenChoice && args.AppChoices.Count(a => mDesignerShell.IsDesignerOpen(new ComponentIdentity(a.Id)))
                >= 2)
            {
                choices.Add("Open applications");
                // The open-applications entry is always first, which is why a real application
                // choice is shifted down by one further on.
                openAppChoiceIndex = 0;
            }

            // Get the choices to display
            var filteredChoices = args.AppChoices.Select(a => (new ComponentIdentity(a.Id), mStudioScopedAutomationHelper.GetScopeQualifiedName(a.Id))).ToArray();
            // bring the open apps to the top of the list
            if (args.OpenAppChoicesFirst)
            {
                filteredChoices = GetOrderedChoices(filteredChoices);
            }

            choices.AddRange(filteredChoices.Select(c => c.Item2));

            var addAppChoiceIndex = INVALID_CHOICE_INDEX;
            if (args.AllowAddChoice)
            {
                choices.Add("Add new application");
                addAppChoiceIndex = choices.Count - 1;
            }

            choices.Add("Cancel");
            var cancelChoiceIndex = choices.Count - 1;

            var choice = AutopilotController.GetUserChoice(args.Prompt, choices.ToArray());
            // A returned -1, a canceled workflow or the Cancel entry all leave both outcomes
            // unset, so AnyAppChosen stays false.
            if (IsCanceled || choice == -1 || choice == cancelChoiceIndex)
            {
                return;
            }
            if (choice == openAppChoiceIndex)
            {
                OpenApplicationsChosen = true;
                return;
            }
            if (choice == addAppChoiceIndex)
            {
                // Runs the add-application capability. If it produced no adapter identity, nothing
                // is chosen.
                var capability = ExecuteCapability<IAddApplicationCapability>();
                if (ComponentIdentity.IsNullOrEmpty(capability.CreatedAdapterId))
                {
                    return;
                }
                ChosenApplicationId = capability.CreatedAdapterId;
                return;
            }

            // Removes the offset of the open-applications entry so that the index points into
            // filteredChoices. For example, with that entry present, choice 2 selects
            // filteredChoices[1].
            if (openAppChoiceIndex != INVALID_CHOICE_INDEX)
            {
                choice--;
            }
            ChosenApplicationId = filteredChoices[choice].Item1;
        }

        /// <summary>
        /// Sorts by display name, then walks from the end and moves each open application to the
        /// front. i only moves back when the item stays, because moving an item to the front shifts
        /// the earlier ones one place to the right. With A, B, C sorted and B, C open, the list
        /// becomes C, A, B and then B, C, A: open ones first, and each group still alphabetical.
        /// </summary>
        private (ComponentIdentity, string)[] GetOrderedChoices(IEnumerable<(ComponentIdentity, string)> adapters)
        {
            var sortedAdapters = adapters.OrderBy(a => a.Item2).ToList();
            var i = sortedAdapters.Count - 1;
            for (int j = 0; j < sortedAdapters.Count; j++)
            {
                var item = sortedAdapters[i];
                if (!mDesignerShell.IsDesignerOpen(item.Item1))
                {
                    i--;
                }
                else
                {
                    sortedAdapters.Remove(item);
                    sortedAdapters.Insert(0, item);
                }
            }

            return sortedAdapters.ToArray();
        }
    }

    /// <summary>
    /// Input to Execute. Each entry in AppChoices supplies the Id used both for the open-designer
    /// check and for the display name.
    /// </summary>
    public class ChooseApplicationWorkflowArgs
    {
        public string Prompt { get; set; }
        public FileInformation[] AppChoices { get; set; }
        public bool AllowOpenChoice { get; set; }
        public bool AllowAddChoice { get; set; }
        public bool OpenAppChoicesFirst { get; set; }
    }
}
