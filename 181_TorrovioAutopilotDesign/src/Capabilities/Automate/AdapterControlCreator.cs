/*
 * Turns the application steps in a computer-use session's last step response into adapter
 * controls, then aligns each step's control name and type with the component actually found or
 * created. CreateAdapterControls guards and reports. CreateNestedControls walks the step tree
 * level by level and passes each application step, with the centre of its bounding rectangle, to
 * CreateAdapterControl, which does the creation on the UI thread. Two comma-separated name
 * strings, passed by ref through every level, collect the results and decide both the user
 * messages and the return value.
 */
using RaltaRix.Adapters;
using RaltaRix.Design;
using Torrovio.Autopilot.Design.ResponseModels;
using Torrovio.Autopilot.Design.ResponseModels.StepModels;
using Torrovio.Core.ComponentServices;
using Torrovio.Design;
using Torrovio.Design.Models;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using BaseAutomationStep = Torrovio.Design.Models.BaseAutomationStep;

namespace Torrovio.Autopilot.Design.Capabilities.Automate
{
    [Service(typeof(IAdapterControlCreator), ServiceType.Automation, SupportedContainers.VisualStudio)]
    public class AdapterControlCreator : IAdapterControlCreator
    {
        readonly IComponentDictionaryService mComponentDictionary;
        readonly IUIThreadInvoker mUIThreadInvoker;
        readonly IComponentInfoService mComponentInfoService;
        readonly IGlobalInterrogationController mInterrogationController;
        readonly IAutopilotController mAutopilotController;
        readonly ILogger mLogger;
        readonly IAutopilotConfigurationService mAutopilotConfigurationService;
        readonly IHierarchyHelperService mHierarchyHelperService;

        public AdapterControlCreator(IComponentDictionaryService componentDictionary, IUIThreadInvoker uiThreadInvoker,
            IComponentInfoService componentInfoService, IGlobalInterrogationController interrogationController,
            IAutopilotController autopilotController, ILogger logger, IAutopilotConfigurationService autopilotConfigurationService,
            IHierarchyHelperService hierarchyHelperService)
        {
            mComponentDictionary = componentDictionary;
            mUIThreadInvoker = uiThreadInvoker;
            mComponentInfoService = componentInfoService;
            mInterrogationController = interrogationController;
            mAutopilotController = autopilotController;
            mLogger = logger;
            mAutopilotConfigurationService = autopilotConfigurationService;
            mHierarchyHelperService = hierarchyHelperService;
        }

        /// <summary>
        /// Returns false only when at least one control could not be created, even if others were.
        /// A null session throws. A response with no steps, or with no application step anywhere in
        /// its tree, counts as success with nothing done.
        /// </summary>
        public bool CreateAdapterControls(IComputerUseSession session)
        {
            if (session == null)
            {
                throw new ArgumentNullException(nameof(session));
            }

            if (session.LastStepResponse?.Steps == null || !session.LastStepResponse.Steps.Any())
            {
                return true;
            }
            // Used only as a guard. The search runs depth-first through nested steps and stops at
            // the first application step, so a tree without one skips creation entirely.
            BaseApplicationStep firstApplicationStep = FindFirstApplicationStep(session.LastStepResponse.Steps);
            if (firstApplicationStep == null)
            {
                return true;
            }
            var componentIdentity = new ComponentIdentity(firstApplicationStep.ApplicationId);
            string createdControls = null;
            string notCreatedControls = null;
           
            // Both strings start null and fill with comma-separated control names across every
            // nesting level, for example "Button1, Text2".
            CreateNestedControls(session.LastStepResponse, session.LastStepResponse.Steps, ref createdControls, ref notCreatedControls);

            if (createdControls != null)
            {
                mLogger.LogInformation<AdapterControlCreator>(StudioLoggerConsts.AUTOPILOT, $"Created the following controls: {createdControls}.");
                // Successful creations are always logged but are shown to the user only above Low
                // verbosity, whereas failures below are always shown.
                if (mAutopilotConfigurationService.ConfirmationVerbosity > ConfirmationVerbosity.Low)
                {
                    mAutopilotController.AddResponse($"Created the following controls: {createdControls}.");
                }
            }
            if (notCreatedControls != null)
            {
                mAutopilotController.AddResponse($"Failed to create the following controls: {notCreatedControls}.\n\nUnable to generate automation.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Handles one level of the step tree: every application step at this level first, then a
        /// recursion into each nested step, so the ref strings collect names in that order.
        /// </summary>
        void CreateNestedControls(CreateStepsResponse createStepsResponse, System.Collections.Generic.IEnumerable<BaseAutomationStep> steps, ref string createdControls, ref string notCreatedControls)
        {
            var applicationSteps = steps.OfType<BaseApplicationStep>().ToList();
            // Wait steps carry their own setup step, which also needs a control, so it joins the
            // same list as the plain application steps.
            applicationSteps.AddRange(steps.OfType<WaitOnStep>().Select(w => w.SetupStep));
            // Steps with smaller Depth are created first. OrderBy is stable, so equal depths keep
            // list order, with plain application steps ahead of wait setup steps.
            foreach (BaseApplicationStep applicationStep in applicationSteps.OrderBy(s => s.Depth))
            {
                var bounds = applicationStep.ApplicationBoundingRectangle;
                // Centre of the application's bounding rectangle, using integer division; X=100,
                // Y=50, Width=200, Height=31 gives (200, 65).
                var point = new Point(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2);
                CreateAdapterControl(createStepsResponse, applicationStep, point, ref createdControls, ref notCreatedControls);
            }
            foreach (var nestedStep in steps.OfType<INestedStep>())
            {
                CreateNestedControls(createStepsResponse, nestedStep.GetAllNestedSteps(), ref createdControls, ref notCreatedControls);
            }
        }

        /// <summary>
        /// Gets or creates one control through the interrogation controller. It then rewrites the
        /// step so its ControlName and ControlType match the component actually used, and appends
        /// the name to createdControls or notCreatedControls.
        /// </summary>
        void CreateAdapterControl(CreateStepsResponse createStepsResponse, BaseApplicationStep applicationStep, Point point, ref string createdControls, ref string notCreatedControls)
        {
            mLogger.LogInformation<AdapterControlCreator>(StudioLoggerConsts.AUTOPILOT, $"{nameof(CreateAdapterControl)} Requesting create control, " +
                $"name:{applicationStep.ControlName} hwnd:{applicationStep.WindowHandle} " +
                $"topLevelContainer:{applicationStep.TopLevelContainerName} topLevelContainerHwnd:{applicationStep.TopLevelContainerWindowHandle}");

            // A zero container handle means the step has no separate top-level window, so the
            // control's own window handle is used as the top level.
            IntPtr topLevelHwnd = applicationStep.TopLevelContainerWindowHandle != 0
                                ? applicationStep.TopLevelContainerWindowHandle
                                : applicationStep.WindowHandle;
            IntPtr controlHwnd = applicationStep.WindowHandle;

            bool success = false;
            bool controlNewlyCreated = false;
            ComponentIdentity compId = null;
            var containerName = string.IsNullOrWhiteSpace(applicationStep.ContainerName) 
                ? string.Empty : applicationStep.ContainerName;
            // success, compId and controlNewlyCreated are written inside the delegate and read
            // after Invoke returns. An exception is logged and swallowed, leaving success false,
            // so the step is reported as not created.
            mUIThreadInvoker.Invoke(() =>
            {
                try
                {
                    var createControlArgs = new CreateControlArgs()
                    {
                        AdapterId = applicationStep.ApplicationId,
                        TopLevelHwnd = topLevelHwnd,
                        ControlHwnd = controlHwnd,
                        Point = point,
                        Id = applicationStep.Id,
                        Position = applicationStep.Position,
                        Length = applicationStep.Length,
                        ControlName = applicationStep.ControlName,
                        ContainerName = containerName
                    };

                    success = mInterrogationController.TryGetOrCreateControl(createControlArgs, out compId, out controlNewlyCreated);
                    mLogger.LogInformation<AdapterControlCreator>(StudioLoggerConsts.AUTOPILOT, $"{nameof(CreateAdapterControl)} Control created: {success}. CompId = {compId}; ControlNewlyCreated = {controlNewlyCreated}");
                }
                catch (Exception ex)
                {
                    mLogger.LogError<AdapterControlCreator>(StudioLoggerConsts.AUTOPILOT, ex, $"Error creating control: {applicationStep.ControlName}");
                }
            });

            if (success)
            {
                var componentName = mComponentInfoService.GetName(compId);
                // A WaitForInputAllowedStep whose resolved component does not implement
                // IWaitForInputAllowed is retargeted to the nearest ancestor that does. If the
                // component is not in the dictionary or already implements it, the rename branch
                // below applies instead.
                if (applicationStep is WaitForInputAllowedStep waitForInputStep && mComponentDictionary.TryGet(compId, out IComponent component)
                        && !typeof(IWaitForInputAllowed).IsAssignableFrom(mComponentInfoService.GetComponentType(component)))
                {
                    IComponent parent = mHierarchyHelperService.GetParent(component);
                    Type parentComponentType = null;
                    // Walks up through GetParent until it finds a parent whose type implements
                    // IWaitForInputAllowed or passes the root. With no such ancestor, parent ends
                    // null and the step is left unchanged.
                    while (parent != null)
                    {
                        parentComponentType = mComponentInfoService.GetComponentType(parent);
                        if (typeof(IWaitForInputAllowed).IsAssignableFrom(parentComponentType))
                        {
                            break;
                        }
                        parent = mHierarchyHelperService.GetParent(parent);
                    }
                    if (parent != null)
                    {
                        string parentName = mComponentInfoService.GetName(parent);
                        string parentTypeName = parentComponentType.FullName;
                        mLogger.LogInformation<AdapterControlCreator>(StudioLoggerConsts.AUTOPILOT, 
                            $"In WaitForInputAllowedStep, renaming control and changing it's type from {applicationStep.ControlName} to {parentName}, type from {applicationStep.ControlType} to {parentTypeName}");
                        applicationStep.ControlName = parentName;
                        // This branch does not record the rename in
                        // ControlsCreatedWithDifferentName, and its type is not overwritten below,
                        // because WaitForInputAllowedStep is excluded there.
                        applicationStep.ControlType = parentTypeName;
                    }                    
                }
                else if (applicationStep.ControlName != componentName)
                {
                    // Maps the name the step asked for to the name the component really has. The
                    // indexer overwrites an earlier entry for the same requested name.
                    createStepsResponse.ControlsCreatedWithDifferentName[applicationStep.ControlName] = componentName;
                    applicationStep.ControlName = componentName;
                }
                // Reused controls are only logged, so createdControls lists just the controls made
                // by this call.
                if (controlNewlyCreated)
                {
                    mLogger.LogInformation<AdapterControlCreator>(StudioLoggerConsts.AUTOPILOT, $"{nameof(CreateAdapterControl)} Newly created control {compId}");
                    if (!string.IsNullOrEmpty(createdControls))
                    {
                        createdControls += ", ";
                    }
                    createdControls += applicationStep.ControlName;
                }
                else
                {
                    mLogger.LogInformation<AdapterControlCreator>(StudioLoggerConsts.AUTOPILOT, $"{nameof(CreateAdapterControl)} Using existing control {compId}");
                }
                // Every other step type takes the component's actual type name, so ControlType
                // matches the resolved component after success.
                if (applicationStep is not WaitForInputAllowedStep)
                {
                    string fullTypeName = mComponentInfoService.GetComponentType(compId).FullName;
                    mLogger.LogInformation<AdapterControlCreator>(StudioLoggerConsts.AUTOPILOT, $"Updating type from {applicationStep.ControlType} to {fullTypeName}");
                    applicationStep.ControlType = fullTypeName;
                }
            }
            else
            {
                mLogger.LogInformation<AdapterControlCreator>(StudioLoggerConsts.AUTOPILOT, $"{nameof(CreateAdapterControl)} Failed to create control " +
                    $"name: {applicationStep.ControlName} hwnd:{applicationStep.WindowHandle} " +
                    $"topLevelContainer:{applicationStep.TopLevelContainerName} topLevelContainerHwnd:{applicationStep.TopLevelContainerWindowHandle}");
                // Uses the same comma joining as createdControls. notCreatedControls stays null
                // until the first failure, which is what CreateAdapterControls tests.
                if (notCreatedControls != null)
                {
                    notCreatedControls += ", ";
                }
                notCreatedControls += applicationStep.ControlName;
            }
        }

        /// <summary>
        /// Depth-first pre-order search. A step is returned as soon as it is an application step;
        /// otherwise its nested steps are searched before its siblings. Returns null when none is
        /// found.
        /// </summary>
        BaseApplicationStep FindFirstApplicationStep(System.Collections.Generic.IEnumerable<BaseAutomationStep> steps)
        {
            foreach (var step in steps)
            {
                if (step is BaseApplicationStep applicationStep)
                {
                    return applicationStep;
                }
                if (step is INestedStep nestedStep)
                {
                    BaseApplicationStep foundStep = FindFirstApplicationStep(nestedStep.GetAllNestedSteps());
                    if (foundStep != null)
                    {
                        return foundStep;
                    }
                }
            }
            return null;
        }
    }

}
