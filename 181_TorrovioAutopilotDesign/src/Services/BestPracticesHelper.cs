/*
 * Rewrites a list of automation steps in three ways and then renumbers it: it puts a wait step
 * before the first step that uses each top-level container, it folds an application method step
 * that is directly followed by a value step on the same container into a WaitOn step, and it
 * repeats this inside nested steps. ApplyBestPractices drives the work. InternalApplyBestPractices
 * handles one flat list and recurses through ApplyBestPracticesToNestedStep into the branches and
 * loop bodies of decision and loop steps, and a shared set of container names decides which
 * containers already have a wait. When the whole tree has been rewritten, ApplyBestPractices
 * numbers the top level in sequence, and RenumberNestedStep and RenumberSteps give nested steps
 * dotted numbers under their parent. In Recording mode the current import session supplies the
 * enclosing window for non-web steps. In Autopilot mode the step's own top-level container fields
 * are used.
 */
#pragma warning disable S3881 // "IDisposable" should be implemented correctly

using Torrovio.Autopilot.Design.ResponseModels.StepModels;
using Torrovio.Core.ComponentServices;
using Torrovio.Design.Models;
using Torrovio.RaltaRix;
using Torrovio.RASL.Design.Recording.Models;
using Torrovio.RASL.Design.Recording.Services;
using Torrovio.Shared;
using Torrovio.Shared.Extensions;

namespace Torrovio.Autopilot.Design.Services
{
    /// <summary>
    /// Applies best practices to automation steps by inserting wait steps and renumbering the steps.
    /// </summary>
    [Service(typeof(IBestPracticesHelper), ServiceType.Transient, SupportedContainers.Container | SupportedContainers.Studio)]
    public class BestPracticesHelper
        : IBestPracticesHelper
    {
        private readonly IComponentDictionaryService mComponentDictionary;
        /// <summary>
        /// Gives the current recording import session, which is only asked for in Recording mode.
        /// </summary>
        private readonly IRecordingImportSessionManager mImportSessionManager;
        private readonly ILogger mLogger;

        /// <summary>
        /// Initializes a new instance of the BestPracticesHelper.
        /// </summary>
        /// <param name="componentDictionaryService">The component dictionary service.</param>
        public BestPracticesHelper(IComponentDictionaryService componentDictionaryService, IRecordingImportSessionManager importSessionManager, ILogger logger)
        {
            mComponentDictionary = componentDictionaryService;
            mImportSessionManager = importSessionManager;
            mLogger = logger;
        }


        #region Public Members

        /// <summary>
        /// The call starts with an empty container set, so each outer top-level container gets its
        /// wait logic once. A null list throws, and an empty list comes back empty.
        /// </summary>
        public IEnumerable<BaseAutomationStep> ApplyBestPractices(IEnumerable<BaseAutomationStep> steps, BestPracticesMode mode)
        {
            if (steps == null)
            {
                throw new ArgumentNullException(nameof(steps));
            }

            IEnumerable<BaseAutomationStep> output = InternalApplyBestPractices(steps, new HashSet<string>(), mode);

            // normalize StepNumber
            int stepNumber = 1;
            // Only non-wait steps use up numbers. For example, [WaitForCreate, Click, WaitOn(setup
            // Click2), Type] gives Click "1", WaitOn "2" with setup "2.1", and Type "3".
            foreach (BaseAutomationStep step in output)
            {
                if (step is WaitForCreateStep || step is WaitForInputAllowedStep)
                {
                    continue; // don't attempt to set a StepNumber on these steps, they are intentionally null :(
                }

                step.StepNumber = (stepNumber++).ToString(); // increment stepNumber

                // if the step is a WaitOn that had a SetupStep, renumber .1 the StepNumber
                if (step is WaitOnStep waitOnStep && waitOnStep.SetupStep != null)
                {
                    // The setup step was replaced in the list by its WaitOn, so it is not
                    // enumerated on its own and gets a sub-number under the WaitOn here.
                    waitOnStep.SetupStep.StepNumber = $"{step.StepNumber}.1";
                }

                if (step is INestedStep nestedStep)
                {
                    // Children are numbered relative to this step, so the children of step "4"
                    // become "4.1", "4.2" and so on.
                    RenumberNestedStep(nestedStep, step.StepNumber);
                }
            }

            return output;
        }

        /// <summary>
        /// The method inserts and replaces steps in the copy called changes while it reads the
        /// original sequence, so the enumeration is never disturbed. It adds to containers, so a
        /// container is handled only for its first step here and in everything nested below. A null
        /// list gives an empty sequence, which turns null nested lists into empty lists for the
        /// callers that store the result.
        /// </summary>
        private IEnumerable<BaseAutomationStep> InternalApplyBestPractices(IEnumerable<BaseAutomationStep> steps, ISet<string> containers, BestPracticesMode mode)
        {
            if (steps == null)
            {
                return Enumerable.Empty<BaseAutomationStep>();
            }

            List<BaseAutomationStep> changes = steps.ToList();

            // The session is fetched once per list and only in Recording mode. In Autopilot mode
            // it stays null, which turns off the element lookup branch below.
            IRecordingImportSession? session = mode switch
            {
                BestPracticesMode.Recording => mImportSessionManager.GetCurrentSession(),
                _ => null // Autopilot
            };

            // Check each BaseApplicationStep to ensure it includes a "wait for" step for the container of the first step that's not already included
            foreach (BaseApplicationStep applicationStep in steps.OfType<BaseApplicationStep>())
            {
                // Only the first application step that names a given TopLevelContainerName decides
                // whether a wait is added. Later steps with the same name are passed over.
                if (!containers.Contains(applicationStep.TopLevelContainerName))
                {
                    containers.Add(applicationStep.TopLevelContainerName);

                    // The name is recorded before this check, so an existing WaitForCreate or
                    // WaitForInputAllowed step counts as covering its container, and no second
                    // wait is added for that container later.
                    if (applicationStep is WaitForCreateStep || applicationStep is WaitForInputAllowedStep)
                    {
                        continue;
                    }

                    // Web detection depends on the mode. Recording checks the Technology enum, and
                    // Autopilot checks the ApplicationType string.
                    bool isWebStep = mode switch
                    {
                        BestPracticesMode.Recording => applicationStep.Technology == TechnologyType.Web,
                        _ => applicationStep.ApplicationType == "Web" // Autopilot
                    };

                    WaitForCreateStep? wait = null;
                    WaitForInputAllowedStep? attach = null;

                    if (isWebStep)
                    {
                        // A web wait targets the step's own control and copies its Id, not the
                        // top-level container.
                        wait = new()
                        {
                            StepType = "WaitForCreateStep",
                            ApplicationId = applicationStep.ApplicationId,
                            ApplicationName = applicationStep.ApplicationName,
                            ApplicationType = "Web",
                            ContainerName = applicationStep.ContainerName,
                            ControlName = applicationStep.ControlName,
                            ControlType = applicationStep.ControlType,
                            StepName = $"Wait for {applicationStep.ControlName} to be created.",
                            StepDescription = $"Wait for control: '{applicationStep.ControlName}' to be created",
                            Depth = applicationStep.ContainerDepth,
                            WindowHandle = applicationStep.ContainerWindowHandle,
                            GlobalBoundingRectangle = applicationStep.GlobalBoundingRectangle,
                            ApplicationBoundingRectangle = applicationStep.ApplicationBoundingRectangle,
                            Id = applicationStep.Id,
                        };
                    }
                    else if (mode == BestPracticesMode.Recording && session != null)
                    {
                        // Get the parent window scope element
                        UIElement? element = session.GetElement(applicationStep.ApplicationName, applicationStep.ControlName, out bool _);
                        // If the control is not found in the session, or it has no window
                        // ancestor, no wait is inserted for this container.
                        if (element != null)
                        {
                            // The element's nearest window ancestor becomes the top-level
                            // container to wait on.
                            UIElement? scopeElement = GetParentOfType(element, "window");
                            if (scopeElement != null)
                            {
                                // The window element's Id is used as both the container name and
                                // the control name.
                                string controlName = scopeElement.Id;
                                wait = new()
                                {
                                    StepType = "WaitForCreateStep",
                                    ApplicationId = applicationStep.ApplicationId,
                                    ApplicationName = applicationStep.ApplicationName,
                                    ApplicationType = "Windows",
                                    ContainerName = controlName, // top-level container
                                    ControlName = controlName, // top-level container
                                    ControlType = scopeElement.ControlTypeName, // top-level container
                                    StepName = $"Wait for {controlName} to be created.",
                                    StepDescription = $"Wait for control: '{controlName}' to be created",
                                    Depth = applicationStep.ContainerDepth,
                                    WindowHandle = scopeElement.Hwnd, // top-level container
                                    GlobalBoundingRectangle = applicationStep.GlobalBoundingRectangle,
                                };
                            }
                        }
                    }
                    else if (mode == BestPracticesMode.Autopilot && applicationStep.ApplicationType == "Windows")
                    {
                        // In Autopilot mode a Windows step is waited on through the top-level
                        // container fields that the step already carries.
                        wait = new()
                        {
                            StepType = "WaitForCreateStep",
                            ApplicationId = applicationStep.ApplicationId,
                            ApplicationName = applicationStep.ApplicationName,
                            ApplicationType = "Windows",
                            ContainerName = applicationStep.TopLevelContainerName,
                            ControlName = applicationStep.TopLevelContainerName,
                            ControlType = applicationStep.TopLevelContainerControlType,
                            StepName = $"Wait for {applicationStep.TopLevelContainerName} to be created.",
                            StepDescription = $"Wait for control: '{applicationStep.TopLevelContainerName}' to be created",
                            Depth = applicationStep.ContainerDepth,
                            WindowHandle = applicationStep.TopLevelContainerWindowHandle,
                            GlobalBoundingRectangle = applicationStep.GlobalBoundingRectangle,
                        };
                    }
                    else if (mode == BestPracticesMode.Autopilot && applicationStep.ApplicationType == "Text")
                    {
                        // Text steps get a pair: a create wait followed by an input-allowed wait.
                        // Both have Depth 0 and Id "0".
                        wait = new()
                        {
                            StepType = "WaitForCreateStep",
                            ApplicationId = applicationStep.ApplicationId,
                            ApplicationName = applicationStep.ApplicationName,
                            ApplicationType = "Text",
                            ContainerName = applicationStep.TopLevelContainerName,
                            ControlName = applicationStep.TopLevelContainerName,
                            ControlType = applicationStep.TopLevelContainerControlType,
                            StepName = $"Wait for {applicationStep.TopLevelContainerName} to be created.",
                            StepDescription = $"Wait for control: '{applicationStep.TopLevelContainerName}' to be created",
                            Depth = 0,
                            WindowHandle = applicationStep.TopLevelContainerWindowHandle,
                            GlobalBoundingRectangle = applicationStep.GlobalBoundingRectangle,
                            Id = "0",
                        };

                        // Unlike the create wait, this step gets no WindowHandle.
                        attach = new()
                        {
                            StepType = "WaitForInputAllowedStep",
                            ApplicationId = applicationStep.ApplicationId,
                            ApplicationName = applicationStep.ApplicationName,
                            ApplicationType = "Text",
                            ContainerName = applicationStep.TopLevelContainerName,
                            ControlName = applicationStep.TopLevelContainerName,
                            ControlType = applicationStep.TopLevelContainerControlType,
                            StepName = "Wait for screen to allow input.",
                            StepDescription = "Wait for screen to allow input",
                            Depth = 0,
                            GlobalBoundingRectangle = applicationStep.GlobalBoundingRectangle,
                            Id = "0",
                        };
                    }

                    // The wait goes in immediately before the application step that triggered it.
                    if (wait != null)
                    {
                        int applicationStepIndex = changes.IndexOf(applicationStep);
                        changes.Insert(applicationStepIndex, wait);
                    }
                    // The index is looked up again after the wait insert, so attach lands between
                    // the wait and the step. For example, [A] becomes [W, A], then A is at index
                    // 1, so inserting there gives [W, At, A].
                    if (attach != null)
                    {
                        int applicationStepIndex = changes.IndexOf(applicationStep);
                        changes.Insert(applicationStepIndex, attach);
                    }
                }
            }

            // From here steps is a snapshot that includes the inserted waits. The WaitOn fixup
            // reads the snapshot and writes to changes, so replacements never change what is read.
            steps = changes.ToArray();

            // fixup WaitOnSteps
            for (int i = 1; i < steps.Count(); i++)
            {
                BaseAutomationStep step = steps.ElementAt(i - 1);
                if (steps.ElementAt(i) is BaseApplicationStep current)
                {
                    if (current.ApplicationType == "Text")
                    {
                        continue; // Text controls aren't wrapped with WaitOn
                    }
                    if (step is ApplicationMethodStep method)
                    {
                        // A null method container makes the comparison null, not false, so the
                        // pair is still processed. Only a non-null container that differs skips
                        // it.
                        if (method.ContainerName?.Equals(current.ContainerName, StringComparison.OrdinalIgnoreCase) == false)
                        {
                            continue;
                        }

                        if (current is ApplicationValueStep value)
                        {
                            bool isWebStep = mode switch
                            {
                                BestPracticesMode.Recording => current.Technology == TechnologyType.Web,
                                _ => current.ApplicationType == "Web" // Autopilot
                            };

                            // Any step that is not web is labelled Windows, including steps from
                            // Recording mode.
                            string applicationType = isWebStep ? "Web" : "Windows";
                            // The WaitOn takes the value step's identity, geometry and container
                            // fields, and it keeps the method step as its SetupStep.
                            WaitOnStep wait = new()
                            {
                                StepType = "WaitOnStep",
                                ApplicationId = current.ApplicationId,
                                ApplicationName = current.ApplicationName,
                                ApplicationType = applicationType,
                                ContainerName = current.ContainerName,
                                ControlName = current.ControlName,
                                ControlType = current.ControlType,
                                StepName = $"Wait on {current.ControlName}",
                                WindowHandle = current.WindowHandle,
                                GlobalBoundingRectangle = current.GlobalBoundingRectangle,
                                ApplicationBoundingRectangle = current.ApplicationBoundingRectangle,
                                Depth = current.Depth,
                                ContainerBoundingRectangle = current.ContainerBoundingRectangle,
                                ContainerWindowHandle = current.ContainerWindowHandle,
                                ContainerDepth = current.ContainerDepth,
                                SetupStep = method,
                                TopLevelContainerName = current.TopLevelContainerName,
                                TopLevelContainerWindowHandle = current.TopLevelContainerWindowHandle,
                                Id = current.Id,
                            };

                            // The method step's slot is overwritten, so [Method M, Value V]
                            // becomes [WaitOn(setup M), V]. The value step stays where it was.
                            int index = changes.IndexOf(wait.SetupStep);
                            changes[index] = wait;
                        }
                    }
                }
            }

            // Fixup nested steps
            foreach (BaseAutomationStep step in steps)
            {
                // Nested steps are the same objects in steps and changes, so changes made in place
                // by the recursion show up in the returned list.
                if (step is INestedStep nestedStep)
                {
                    // The outer containers set is passed in. Each branch below works on its own
                    // copy of it.
                    ApplyBestPracticesToNestedStep(nestedStep, containers, mode);
                }
            }

            // The method returns changes, which holds the inserted waits and the WaitOn
            // replacements.
            return changes;
        }

        /// <summary>
        /// Searches element.Hierarchy from its last entry backwards. It returns the first entry
        /// whose ControlTypeName matches without regard to case, or null when none does.
        /// </summary>
        private UIElement? GetParentOfType(UIElement element, string controlTypeName)
        {
            foreach (UIElement item in Enumerable.Reverse(element.Hierarchy.ToArray()))
            {
                if (controlTypeName.Equals(item.ControlTypeName, StringComparison.OrdinalIgnoreCase))
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// Every branch and loop body gets a copy of containers. A container seen before the nested
        /// step still suppresses waits inside it, but containers first seen in one branch do not
        /// suppress waits in a sibling branch or after the nested step. The processed lists replace
        /// the original properties.
        /// </summary>
        private void ApplyBestPracticesToNestedStep(INestedStep nestedStep, ISet<string> containers, BestPracticesMode mode)
        {
            switch (nestedStep)
            {
                case ApplicationDecisionStep step:
                    // The loop reads keys by position and replaces each case's list with the
                    // processed list. The set of keys stays the same.
                    for (int i = 0; i < step.Cases.Keys.Count; i++)
                    {
                        string key = step.Cases.Keys.ElementAt(i);

                        IEnumerable<BaseAutomationStep> innerSteps = InternalApplyBestPractices(step.Cases[key], new HashSet<string>(containers), mode);
                        step.Cases[key] = innerSteps.ToList();
                    }
                    if (step.DefaultCaseSteps != null)
                    {
                        step.DefaultCaseSteps = InternalApplyBestPractices(step.DefaultCaseSteps, new HashSet<string>(containers), mode).ToList();
                    }
                    break;
                case DecisionStep step:
                    for (int i = 0; i < step.Cases.Keys.Count; i++)
                    {
                        string key = step.Cases.Keys.ElementAt(i);

                        IEnumerable<BaseAutomationStep> innerSteps = InternalApplyBestPractices(step.Cases[key], new HashSet<string>(containers), mode);
                        step.Cases[key] = innerSteps.ToList();
                    }
                    if (step.DefaultCaseSteps != null)
                    {
                        step.DefaultCaseSteps = InternalApplyBestPractices(step.DefaultCaseSteps, new HashSet<string>(containers), mode).ToList();
                    }
                    break;
                case DoWhileLoopStartStep step:
                    // All four do-while lists are processed, and each null list becomes an empty
                    // list.
                    step.DoSteps = InternalApplyBestPractices(step.DoSteps, new HashSet<string>(containers), mode).ToList();
                    step.WhileSteps = InternalApplyBestPractices(step.WhileSteps, new HashSet<string>(containers), mode).ToList();
                    step.LoopBreakSteps = InternalApplyBestPractices(step.LoopBreakSteps, new HashSet<string>(containers), mode).ToList();
                    step.LoopCompleteSteps = InternalApplyBestPractices(step.LoopCompleteSteps, new HashSet<string>(containers), mode).ToList();
                    break;
                case ForLoopStartStep step:
                    step.LoopingSteps = InternalApplyBestPractices(step.LoopingSteps, new HashSet<string>(containers), mode).ToList();
                    step.LoopBreakSteps = InternalApplyBestPractices(step.LoopBreakSteps, new HashSet<string>(containers), mode).ToList();
                    step.LoopCompleteSteps = InternalApplyBestPractices(step.LoopCompleteSteps, new HashSet<string>(containers), mode).ToList();
                    break;
                case ListLoopStartStep step:
                    step.LoopingSteps = InternalApplyBestPractices(step.LoopingSteps, new HashSet<string>(containers), mode).ToList();
                    step.LoopBreakSteps = InternalApplyBestPractices(step.LoopBreakSteps, new HashSet<string>(containers), mode).ToList();
                    step.LoopCompleteSteps = InternalApplyBestPractices(step.LoopCompleteSteps, new HashSet<string>(containers), mode).ToList();
                    break;
                default:
                    // Only the five nested step types above are supported. Any other INestedStep
                    // implementation throws.
                    throw new ApplicationException($"Unexpected StepType: '{nestedStep.GetType()}'");
            }
        }

        /// <summary>
        /// Each child list is numbered from 1 under the parent's number, so sibling branches share
        /// numbers. For example, two cases under "3" both start at "3.1".
        /// </summary>
        private void RenumberNestedStep(INestedStep nestedStep, string baseStepNumber)
        {
            switch (nestedStep)
            {
                case ApplicationDecisionStep step:
                    foreach (List<BaseAutomationStep> cases in step.Cases.Values)
                    {
                        RenumberSteps(cases, baseStepNumber);
                    }
                    if (step.DefaultCaseSteps != null)
                    {
                        RenumberSteps(step.DefaultCaseSteps, baseStepNumber);
                    }
                    break;
                case DecisionStep step:
                    foreach (List<BaseAutomationStep> cases in step.Cases.Values)
                    {
                        RenumberSteps(cases, baseStepNumber);
                    }
                    if (step.DefaultCaseSteps != null)
                    {
                        RenumberSteps(step.DefaultCaseSteps, baseStepNumber);
                    }
                    break;
                case DoWhileLoopStartStep step:
                    RenumberSteps(step.DoSteps, baseStepNumber);
                    RenumberSteps(step.WhileSteps, baseStepNumber);
                    break;
                case ForLoopStartStep step:
                    RenumberSteps(step.LoopingSteps, baseStepNumber);
                    RenumberSteps(step.LoopBreakSteps, baseStepNumber);
                    break;
                case ListLoopStartStep step:
                    RenumberSteps(step.LoopingSteps, baseStepNumber);
                    RenumberSteps(step.LoopBreakSteps, baseStepNumber);
                    RenumberSteps(step.LoopCompleteSteps, baseStepNumber);
                    break;
                default:
                    throw new ApplicationException($"Unexpected StepType: '{nestedStep.GetType()}'");
            }
        }

        /// <summary>
        /// WaitForCreate steps are skipped without using up a number. Nested steps recurse with
        /// their own dotted number, so a child of "3.2" becomes "3.2.1".
        /// </summary>
        private void RenumberSteps(IEnumerable<BaseAutomationStep> steps, string baseStepNumber)
        {
            int innerStepNumber = 1;
            foreach (BaseAutomationStep step in steps)
            {
                if (step is WaitForCreateStep)
                {
                    continue;
                }

                step.StepNumber = $"{baseStepNumber}.{innerStepNumber++}";
                if (step is INestedStep nestedStep)
                {
                    RenumberNestedStep(nestedStep, step.StepNumber);
                }
            }
        }
        #endregion
    }
}
