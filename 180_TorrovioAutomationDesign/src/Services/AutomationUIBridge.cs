/*
 * Acts as the bridge that the automation designer calls to reach dialogs, designer windows and
 * component services. Each public method first validates its identifiers, then forwards to one
 * injected service, or to the IAutomationDesigner or IAutomationToolboxBridge taken from the site
 * of the design component looked up by id. Dialog methods pack their inputs into a tuple or object
 * array, plus an optional dictionary of window-placement keys, and return whatever the dialog
 * returns. The only mutable state is a global suppression flag and a list of suppressed component
 * ids; the Suppress and Enable methods write them and ShowComponentErrors reads them.
 * CreateNewSubAutomation chains several services in a fixed order: create the sub-automation,
 * record it as a dependency of the parent, then place a block for its Run method.
 */
using RaltaRix;
using RaltaRix.Design;
using RaltaRix.Automation.Design.Services;
using RaltaRix.Automation.Design;
using Torrovio.Design.Services;
using Torrovio.RaltaRix.Design;
using Torrovio.QuickAdd.UI.Windows;
using Torrovio.Studio.Shared;
using Torrovio.Core.Shared.Services;
using Torrovio.Automation.Design.UI.Windows;
using Torrovio.Studio.Shared.Extensions;
using Torrovio.Container.Design.Services;
using RaltaRix.Reflection;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Linq;
using System.Reflection;
using System.Windows;
using Torrovio.RaltaRix.Models;
using Torrovio.Studio.Shared.Models;
using RaltaRix.DynamicMembers;
using Torrovio.Core.ComponentServices;
using RaltaRix.Automation;
using Torrovio.Shared;
using Torrovio.Core.Shared;

namespace Torrovio.Automation.Design.Services
{
    /// <summary>
    /// Supports bridging of information between the automation designer and various UI components.
    /// </summary>
    [RaltaRix.Service(typeof(global::RaltaRix.Design.IAutomationUIBridge))]
    [RaltaRix.Service(typeof(IToolboxActionService))]
    public class AutomationUIBridge : global::RaltaRix.Design.IAutomationUIBridge, IToolboxActionService
    {
        /// <summary>
        /// Alias compared in CreateNewSubAutomation against each dynamic method of the new
        /// sub-automation. The comparison uses ==, so it is ordinal and case-sensitive: "run" or
        /// "Run " would not match.
        /// </summary>
        private const string ALIAS_NAME_RUN = "Run";
        /// <summary>
        /// These three strings are used only by ShowTextInputWindow. The first two are the leading
        /// arguments to ShowInputWindow, and the last is the message returned by the validator when
        /// the input is blank.
        /// </summary>
        private const string CREATE_COMMENT = "Add comment";
        private const string ADD_COMMENT = "Comment";
        private const string ADD_COMMENT_ERROR = "Comment cannot be empty.";

        /// <summary>
        /// Injected collaborators, assigned once in the constructor and never replaced. Most public
        /// methods delegate to exactly one of them.
        /// </summary>
        private readonly IDialogService mDialogService;
        private readonly IPickTypeWindowService mPickTypeWindowService;
        private readonly IComponentUsagesController mComponentUsagesController;
        private readonly IGlobalContainerChangeServiceFactory mGlobalContainerChangeServiceFactory;
        private readonly IDesignerIndexService mDesignerIndexService;
        private readonly IComponentDictionaryService mComponentDictionaryService;
        private readonly IRecentMemberService mRecentMemberService;
        private readonly IUnitTestsCreatorService mUnitTestsCreatorService;
        private readonly IDebuggerToolsDisplayService mDebuggerToolsDisplayService;
        private readonly IAutomationOverviewBridge mAutomationOverviewBridge;
        private readonly IUIThreadInvoker mUIThreadInvoker;
        private readonly IScopedMemberModelHelper mScopedMemberModelHelper;
        private readonly IMemberService mMemberService;
        private readonly IDesignComponentDependenciesService mDesignComponentDependenciesService;
        private readonly ITextInputWindowService mTextInputWindowService;

        /// <summary>
        /// Global switch read by ShowComponentErrors. While true, that method returns before
        /// looking at individual errors, whatever is in the per-id list. It is set by
        /// SuppressShowComponentErrors() and cleared only by the parameterless
        /// EnableShowComponentErrors().
        /// </summary>
        private bool mSuppressShowComponentErrors;
        /// <summary>
        /// Ids whose errors ShowComponentErrors filters out. SuppressShowComponentErrors(id)
        /// refuses duplicates, so each id appears at most once, and the single Remove in
        /// EnableShowComponentErrors(id) fully re-enables it. Lookups are linear because this is a
        /// List.
        /// </summary>
        private readonly List<ComponentIdentity> mSuppressErrorsAutomationIds = new List<ComponentIdentity>();

        /// <summary>
        /// Constructor for AutomationUIBridge.
        /// </summary>
        /// <param name="dialogService">Instance of IDialogService.</param>
        /// <param name="pickTypeWindowService">Instance of IPickTypeWindowService.</param>
        /// <param name="componentUsagesController">Instance of IComponentUsagesController.</param>
        /// <param name="globalContainerChangeServiceFactory">Instance of IGlobalContainerChangeServiceFactory.</param>
        /// <param name="designerIndexService">Instance of IDesignerIndexService.</param>
        /// <param name="componentDictionaryService">Instance of IComponentDictionaryService.</param>
        /// <param name="recentMemberService">Instance of IRecentMemberService.</param>
        /// <param name="unitTestsCreatorService">Instance of IUnitTestsCreatorService.</param>
        /// <param name="debuggerToolsDisplayService">Instance of IDebuggerToolsDisplayService.</param>
        /// <param name="automationOverviewBridge">Instance of IAutomationOverviewBridge.</param>
        /// <param name="uiThreadInvoker">Instance of IUIThreadInvoker.</param>
        /// <param name="designComponentDependenciesService">Instance of IDesignComponentDependenciesService.</param>
        /// <param name="memberService">Instance of IMemberService.</param>
        /// <param name="scopedMemberModelHelper">Instance of IScopedMemberModelHelper.</param>
        /// <param name="textInputWindowService">Instance of ITextInputWindowService.</param>
        public AutomationUIBridge(IDialogService dialogService, 
            IPickTypeWindowService pickTypeWindowService,
            IComponentUsagesController componentUsagesController, 
            IGlobalContainerChangeServiceFactory globalContainerChangeServiceFactory, 
            IDesignerIndexService designerIndexService, 
            IComponentDictionaryService componentDictionaryService, 
            IRecentMemberService recentMemberService, 
            IUnitTestsCreatorService unitTestsCreatorService, 
            IDebuggerToolsDisplayService debuggerToolsDisplayService, 
            IAutomationOverviewBridge automationOverviewBridge, 
            IUIThreadInvoker uiThreadInvoker,
            IDesignComponentDependenciesService designComponentDependenciesService, 
            IMemberService memberService,
            IScopedMemberModelHelper scopedMemberModelHelper,
            ITextInputWindowService textInputWindowService)
        {
            // Dependencies are stored without null checks. A null service only surfaces when a
            // method that uses it is called.
            mDialogService = dialogService;
            mPickTypeWindowService = pickTypeWindowService;
            mComponentUsagesController = componentUsagesController;
            mGlobalContainerChangeServiceFactory = globalContainerChangeServiceFactory;
            mDesignerIndexService = designerIndexService;
            mComponentDictionaryService = componentDictionaryService;
            mRecentMemberService = recentMemberService;
            mUnitTestsCreatorService = unitTestsCreatorService;
            mDebuggerToolsDisplayService = debuggerToolsDisplayService;
            mAutomationOverviewBridge = automationOverviewBridge;
            mUIThreadInvoker = uiThreadInvoker;
            mDesignComponentDependenciesService = designComponentDependenciesService;
            mMemberService = memberService;
            mScopedMemberModelHelper = scopedMemberModelHelper; 
            mTextInputWindowService = textInputWindowService;
        }

        /// <summary>
        /// This is raised when the user selects 'Show me' while observing a runtime error in the Automation debugger.
        /// </summary>
        public event EventHandler OnShowAutomationValues;

        /// <summary>
        /// Prompts the user to select a member from its RecentMemberService or its general public members.
        /// </summary>
        /// <param name="automationId">The unique identifier for the automation being designed.</param>
        /// <param name="name">The name to display for the instance or type.</param>
        /// <param name="instanceOrType">The instance or type to be evaluated.</param>
        /// <param name="selected">An array containing members to be bolded in the UI, optional.</param>
        /// <param name="x">The x-coordinate of the final resting position of the members window.</param>
        /// <param name="y">The y-coordinate of the final resting position of the members window.</param>
        /// <returns>Returns a MemberSelection containing a member and belonging type.</returns>
        public MemberSelection PromptUserForMemberSelect(ComponentIdentity automationId, string name, object instanceOrType, MemberInfo[] selected = null, int x = 0, int y = 0)
        {
            // Arguments are checked in order: automationId, then name, then instanceOrType, and
            // the first failure throws. A whitespace-only name is reported as
            // ArgumentNullException as well.
            if(ComponentIdentity.IsNullOrEmpty(automationId))
            {
                throw new ArgumentNullException(nameof(automationId));
            }

            if(string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            if(instanceOrType == null)
            {
                throw new ArgumentNullException(nameof(instanceOrType));
            }

            // Placement options for the dialog service. They stay empty unless explicit
            // coordinates are given, in which case the window's default startup placement is used.
            var options = new Dictionary<string, object>();
            // Manual placement requires both coordinates to be nonzero. For example, x=0, y=300
            // fails the && test, so no options are added and the window opens at its default
            // location.
            if (x != 0 && y != 0)
            {
                options.Add("WindowStartupLocation", WindowStartupLocation.Manual);
                options.Add("Left", x);
                options.Add("Top", y);
            }

            // The four values go to RecentMembersWindow as one tuple, and the MemberSelection
            // produced by the dialog is returned unchanged.
            return mDialogService.ShowDialog<RecentMembersWindow, MemberSelection>((name, instanceOrType, automationId, selected), options);
        }

        /// <summary>
        /// Get the most recently available member
        /// </summary>
        /// <param name="instanceOrType">The instance or type to be evaluated.</param>
        /// <returns>Returns a MemberSelection containing a member and belonging type.</returns>
        public MemberSelection GetRecentAvailableMember(object instanceOrType)
        {
            // Unlike PromptUserForMemberSelect, no automation id or display name is needed here,
            // because nothing is shown to the user.
            if (instanceOrType == null)
            {
                throw new ArgumentNullException(nameof(instanceOrType));
            }

            // Asks the recent member service for recent members of the given instance or type. A
            // null result is tolerated by the ?. on the next line.
            IEnumerable<MemberInfoStatus> members = mRecentMemberService.GetRecentMembers(instanceOrType, 4);
            // Takes the first entry flagged IsAvailable, in the order the service returned them;
            // unavailable entries ahead of it are skipped.
            MemberInfoStatus availableMember = members?.FirstOrDefault(m => m.IsAvailable);
            
            // Returns null when there are no recent members, none are available, or the available
            // entry carries no Member. Otherwise it returns a selection holding exactly that one
            // member, with no type set.
            return availableMember != null && availableMember.Member != null ? 
                new MemberSelection 
                { 
                    SelectedMembers = new List<MemberInfo> { availableMember.Member }
                } : 
                null;
        }

        /// <summary>
        /// Finds usages of the specified DesignComponent within an automation in the IDE
        /// </summary>
        /// <param name="selectedComponentIdentity">The ComponentIdentity of the DesignComponent that is searched for in the IDE.</param>
        /// <param name="isServiceOrStatic">A flag indicating if the DesignComponent is a service or a static class.</param>
        public void FindUsages(ComponentIdentity selectedComponentIdentity, bool isServiceOrStatic)
        {
            // Only the identity is validated; isServiceOrStatic is forwarded untouched to the
            // usages controller.
            if (ComponentIdentity.IsNullOrEmpty(selectedComponentIdentity))
            {
                throw new ArgumentNullException(nameof(selectedComponentIdentity));
            }

            mComponentUsagesController.FindUsages(selectedComponentIdentity, isServiceOrStatic);
        }

        /// <summary>
        /// Creates and returns a component in the IAutomationDesigner component container.
        /// </summary>
        /// <param name="id">The ComponentIdentity of the IAutomationDesigner.</param>
        /// <param name="toolboxItem">The ToolboxItem that describes the subtype in the container.</param>
        /// <returns>An IComponent instance.</returns>
        public IComponent CreateComponentInGlobalContainer(ComponentIdentity id, ToolboxItem toolboxItem)
        {
            // Both arguments are validated before any change service is created, so invalid input
            // never allocates one.
            if (ComponentIdentity.IsNullOrEmpty(id))
            {
                throw new ArgumentNullException(nameof(id));
            }
            if (toolboxItem == null)
            {
                throw new ArgumentNullException(nameof(toolboxItem));
            }

            // A new change service is created on every call for this id, with false as its second
            // argument. The component is created through it, and its result is returned directly.
            var globalContainerChangeService = mGlobalContainerChangeServiceFactory.CreateGlobalContainerChangeService(id, false);
            return globalContainerChangeService.CreateComponent(toolboxItem);
        }

        /// <summary>
        /// Opens the IAutomationDesigner associated to the ComponentIdentity identifier.
        /// </summary>
        /// <param name="id">The ComponentIdentity of the IAutomationDesigner to be opened.</param>
        /// <param name="activate">A flag indicating whether to focus the view within the UI.</param>
        /// <remarks>Activation is primarily used for a file with multiple views (which many views are not supported).</remarks>
        public void OpenDesigner(string id, bool activate = true)
        {
            // This overload takes the id as a plain string. Null or empty throws, but a
            // whitespace-only id is passed through to the index service.
            if (string.IsNullOrEmpty(id))
            {
                throw new ArgumentNullException(nameof(id));
            }

            mDesignerIndexService.OpenDesigner(id, activate);
        }

        /// <summary>
        /// Opens the IAutomationDesigner associated to the ComponentIdentity id within a file that matches the currently active IDE designer.
        /// </summary>
        /// <param name="id">The ComponentIdentity of the IAutomationDesigner to be opened.</param>
        /// <param name="activate">A flag indicating whether to focus on the UI.</param>
        public void OpenDesignerFromActiveDesigner(ComponentIdentity id, bool activate = true)
        {
            // The caller passes a ComponentIdentity here. It is converted to its string form for
            // the index service, matching the string-based OpenDesigner overload.
            if (ComponentIdentity.IsNullOrEmpty(id))
            {
                throw new ArgumentNullException(nameof(id));
            }

            // The active designer is read on the calling thread before the UI-thread invoke. The
            // lambda then works from this captured value rather than querying again.
            FileInformation activeFileInfo = mDesignerIndexService.GetActiveDesigner();
            mUIThreadInvoker.Invoke(() =>
            {
                // With no active designer the automation opens by id alone. Otherwise the path of
                // the active file is passed so the designer opens within that same file.
                if (activeFileInfo == null)
                {
                    mDesignerIndexService.OpenDesigner(id.ToString(), activate);
                }
                else
                {
                    mDesignerIndexService.OpenDesigner(id.ToString(), activeFileInfo.Path, activate);
                }
            });
        }

        /// <summary>
        /// Adds a component from the toolbox into the IAutomationDesigner with supporting the ComponentIdentity.
        /// </summary>
        /// <param name="automationId">The ComponentIdentity of the IAutomationDesigner to add a ComponentBlock.</param>
        /// <param name="toolboxItem">The ToolboxItem that represents the component to be added.</param>
        /// <param name="docPoint">The document point dimensions of where the component should be added.</param>
        public void CreateComponentFromToolbox(ComponentIdentity automationId, ToolboxItem toolboxItem, PointF docPoint)
        {
            if (ComponentIdentity.IsNullOrEmpty(automationId))
            {
                throw new ArgumentNullException(nameof(automationId));
            }

            if (toolboxItem == null)
            {
                throw new ArgumentNullException(nameof(toolboxItem));
            }

            // Looks up the design component registered under automationId; its Site supplies the
            // designer. No null-conditional access is used here, so a missing component, site or
            // designer shows up as a NullReferenceException instead of a return value.
            IDesignComponent designComponent = mComponentDictionaryService.Get<IDesignComponent>(automationId);
            IAutomationDesigner designer = designComponent.Site.GetService(typeof(IAutomationDesigner)) as IAutomationDesigner;
            // Placement at docPoint and creation of the block from the toolbox item are left
            // entirely to the designer.
            designer.CreateComponentFromToolbox(toolboxItem, docPoint);
        }

        /// <summary>
        /// Adds a component from the object explorer into the IAutomationDesigner with supporting the ComponentIdentity.
        /// </summary>
        /// <param name="automationId">The ComponentIdentity of the IAutomationDesigner to add a ComponentBlock.</param>
        /// <param name="componentId">The ComponentIdentity to represents the component to be added.</param>
        /// <param name="docPoint">The document point dimensions of where the component should be added.</param>
        public void CreateComponentFromObjectExplorer(ComponentIdentity automationId, ComponentIdentity componentId, PointF docPoint)
        {
            if (ComponentIdentity.IsNullOrEmpty(automationId))
            {
                throw new ArgumentNullException(nameof(automationId));
            }

            if (ComponentIdentity.IsNullOrEmpty(componentId))
            {
                throw new ArgumentNullException(nameof(componentId));
            }

            // Same lookup pattern as CreateComponentFromToolbox, with the same behaviour when the
            // component, site or designer is missing. The only difference is that the item is
            // named by componentId instead of a ToolboxItem.
            IDesignComponent designComponent = mComponentDictionaryService.Get<IDesignComponent>(automationId);
            IAutomationDesigner designer = designComponent.Site.GetService(typeof(IAutomationDesigner)) as IAutomationDesigner;
            designer.CreateComponentFromObjectExplorer(componentId, docPoint);
        }

        /// <summary>
        /// Shows the PickTypeWindow.
        /// </summary>
        /// <returns>A Type selected.</returns>
        public Type ShowPickTypeWindow()
        {
            // Passing null means no PickTypeFilterModel is supplied, unlike the filtered and
            // placeholder variants below. The selected Type is returned as produced by the
            // service.
            return mPickTypeWindowService.ShowPickTypeWindow(null);
        }

        /// <summary>
        /// Show the PickTypeWindow with a type filter.
        /// </summary>
        /// <param name="filterType">Type whose implementers will show up in the Pick Type Window.</param>
        /// <returns>A Type selected.</returns>
        public Type ShowFilteredPickTypeWindow(Type filterType)
        {
            // Only FilterType is set; every other property of the filter model keeps its default.
            // filterType itself is not validated and may be null.
            var pickTypeFilterModel = new PickTypeFilterModel
            {
                FilterType = filterType
            };
            return mPickTypeWindowService.ShowPickTypeWindow(pickTypeFilterModel);
        }

        /// <summary>
        /// Shows the Placeholder PickTypeWindow.
        /// </summary>
        /// <returns>A Type selected.</returns>
        public Type ShowPlaceholderPickTypeWindow()
        {
            // Restricts the picker to the Custom category and sets ShowAllTypes to false, leaving
            // FilterType at its default.
            var pickTypeFilterModel = new PickTypeFilterModel
            {
                CategoryFilter = CommonTypeCategoryFilter.Custom,
                ShowAllTypes = false
            };
            return mPickTypeWindowService.ShowPickTypeWindow(pickTypeFilterModel);
        }

        /// <summary>
        /// Shows the DesignComponentErrorWindow.
        /// </summary>
        /// <param name="designComponentName">The name to display for the IDesignComponent.</param>
        /// <param name="componentErrors">An array of ComponentError objects.</param>
        public void ShowComponentErrors(string designComponentName, ComponentError[] componentErrors)
        {
            // Both arguments are validated before the suppression checks, so invalid input throws
            // even while errors are suppressed.
            if (string.IsNullOrWhiteSpace(designComponentName))
            {
                throw new ArgumentNullException(nameof(designComponentName));
            }

            if (componentErrors == null)
            {
                throw new ArgumentNullException(nameof(componentErrors));
            }

            // The global flag wins over everything else. While it is set, no error is inspected
            // and no window is shown.
            if (mSuppressShowComponentErrors)
            {
                return;
            }

            // Drops every error whose UniqueId is in the per-id suppression list. For example,
            // errors for ids A, B, A with B suppressed leave the two A errors, in their original
            // order.
            ComponentError[] componentErrorsPruned = 
                componentErrors.Where(e => !mSuppressErrorsAutomationIds.Contains(e.UniqueId)).ToArray();
            // When every error was suppressed, or the input array was empty to begin with, no
            // dialog is shown.
            if (componentErrorsPruned.Length == 0)
            {
                return;
            }

            (ComponentIdentity, string, string)[] errors =
                new (ComponentIdentity, string, string)[componentErrorsPruned.Length];
            // Each remaining error is copied into an (id, message, type) tuple at the same index.
            // The array is then passed, with the component name, to DesignComponentErrorWindow,
            // and the window's bool result is ignored.
            for (int i = 0; i < componentErrorsPruned.Length; i++)
            {
                errors[i] = (componentErrorsPruned[i].UniqueId, componentErrorsPruned[i].ErrorMessage, componentErrorsPruned[i].ErrorType);
            }

            // Show the dialog
            mDialogService.ShowDialog<DesignComponentErrorWindow, bool>((designComponentName, errors));
        }

        /// <summary>
        /// Shows the QuickAddWindow.
        /// </summary>
        /// <param name="designComponent">The IDesignComponent to evaluate quick add members.</param>
        /// <param name="windowDocPoint">The point to represent the Main Window position.</param>
        /// <param name="itemDocPoint">The point to represent the position of the item.</param>
        /// <returns>Returns true if a quick add item should be created as a result of the window being closed, false otherwise.</returns>
        public bool ShowQuickAdd(IDesignComponent designComponent, PointF windowDocPoint, PointF itemDocPoint)
        {
            // Only designComponent is validated; both points are value types and are used as
            // given.
            if (designComponent == null)
            {
                throw new ArgumentNullException(nameof(designComponent));
            }

            // Unlike PromptUserForMemberSelect, manual placement is always applied here, even at
            // (0,0). Left and Top receive the float coordinates of windowDocPoint.
            Dictionary<string, object> options = new Dictionary<string, object>();
            options.Add("WindowStartupLocation", WindowStartupLocation.Manual);
            options.Add("Left", windowDocPoint.X);
            options.Add("Top", windowDocPoint.Y);

            // The window receives the component and the point where the item should go, and its
            // bool result is returned directly.
            return mDialogService.ShowDialog<QuickAddWindow, bool>(new object[] { designComponent, itemDocPoint }, options);
        }

        /// <summary>
        /// Shows the MethodOverloadWindow.
        /// </summary>
        /// <param name="overloads">The overloads of a method.</param>
        /// <returns>Returns the selected method overload to add to the pane.</returns>
        public MethodBase ShowMethodOverloadWindow(MemberInfo[] overloads)
        {
            // Only null is rejected. An empty array passes this check but fails at overloads[0]
            // with IndexOutOfRangeException.
            if (overloads == null)
            {
                throw new ArgumentNullException(nameof(overloads));
            }

            // A single overload needs no choice, so it is returned without a dialog. The cast
            // throws InvalidCastException if that member is not a MethodBase, for example a
            // PropertyInfo.
            if (overloads.Length == 1)
            {
                return (MethodBase)overloads[0];
            }

            // With several overloads the window opens with the first one preselected, and the
            // overload chosen in the dialog is returned.
            return mDialogService.ShowDialog<MethodOverloadWindow, MethodBase>(new object[] { overloads, overloads[0] });
        }

        /// <summary>
        /// Shows the MethodOverloadWindow.
        /// </summary>
        /// <param name="overloads">The overloads of a method.</param>
        /// <param name="selected">The selected method overload to be selected when the window first loads.</param>
        /// <returns>Returns the selected method overload to add to the pane.</returns>
        public MethodBase ShowMethodOverloadWindow(MemberInfo[] overloads, MemberInfo selected)
        {
            if (overloads == null)
            {
                throw new ArgumentNullException(nameof(overloads));
            }

            // selected is required even when only one overload exists; in that case it is checked
            // but then ignored by the shortcut below.
            if (selected == null)
            {
                throw new ArgumentNullException(nameof(selected));
            }

            if (overloads.Length == 1)
            {
                return (MethodBase)overloads[0];
            }

            // Same as the other overload, except that the caller's selected member is preselected
            // instead of overloads[0].
            return mDialogService.ShowDialog<MethodOverloadWindow, MethodBase>(new object[] { overloads, selected });
        }

        /// <summary>
        /// Adds a quick add item into the IAutomationDesigner with supporting the ComponentIdentity.
        /// </summary>
        /// <param name="automationId">The ComponentIdentity of the IAutomationDesigner to add a ComponentBlock.</param>
        /// <param name="toolboxItem">The ToolboxItem that represents the component to be added.</param>
        /// <param name="docPoint">The document point dimensions of where the quick add item should be added.</param>
        /// <returns>Returns true if the quick add was triggered successfully, false otherwise.</returns>
        public bool CreateQuickAddItem(ComponentIdentity automationId, ToolboxItem toolboxItem, PointF docPoint)
        {
            if (ComponentIdentity.IsNullOrEmpty(automationId))
            {
                throw new ArgumentNullException(nameof(automationId));
            }

            if (toolboxItem == null)
            {
                throw new ArgumentNullException(nameof(toolboxItem));
            }

            // Looks up the design component registered under automationId.
            IDesignComponent designComponent = mComponentDictionaryService.Get<IDesignComponent>(automationId);
            // Every step is null-conditional, so a missing component, site or designer yields a
            // null designer instead of an exception.
            IAutomationDesigner designer = designComponent?.Site?.GetService(typeof(IAutomationDesigner)) as IAutomationDesigner;
            // The && short-circuits: with no designer the method returns false without attempting
            // the quick add; otherwise it returns the designer's own result.
            return designer != null && designer.CreateQuickAddItem(toolboxItem, docPoint);
        }

        /// <summary>
        /// Adds a quick add item into the IAutomationDesigner with supporting the ComponentIdentity.
        /// </summary>
        /// <param name="automationId">The ComponentIdentity of the IAutomationDesigner to add a ComponentBlock.</param>
        /// <param name="componentIdentity">The ComponentIdentity to represents the quick add member to be added.</param>
        /// <param name="docPoint">The document point dimensions of where the quick add item should be added.</param>
        /// <returns>Returns true if the quick add was triggered successfully, false otherwise.</returns>
        public bool CreateQuickAddItem(ComponentIdentity automationId, ComponentIdentity componentIdentity, PointF docPoint)
        {
            if (ComponentIdentity.IsNullOrEmpty(automationId))
            {
                throw new ArgumentNullException(nameof(automationId));
            }

            if (ComponentIdentity.IsNullOrEmpty(componentIdentity))
            {
                throw new ArgumentNullException(nameof(componentIdentity));
            }

            // Same lookup as the ToolboxItem overload; here the item to add is identified by
            // componentIdentity.
            IDesignComponent designComponent = mComponentDictionaryService.Get<IDesignComponent>(automationId);
            IAutomationDesigner designer = designComponent?.Site?.GetService(typeof(IAutomationDesigner)) as IAutomationDesigner;
            // Returns false when the designer cannot be resolved, otherwise the designer's result
            // for this identity.
            return designer != null && designer.CreateQuickAddItem(componentIdentity, docPoint);
        }

        /// <summary>
        /// Returns if the IAutomationDesigner associated to the ComponentIdentity is readonly from the IDE.
        /// </summary>
        /// <param name="componentIdentity">The ComponentIdentity to evaluate.</param>
        /// <returns>Returns a value indicating of the IAutomationDesigner is readonly from the IDE.</returns>
        public bool IsDesignerReadOnly(ComponentIdentity componentIdentity)
        {
            if (ComponentIdentity.IsNullOrEmpty(componentIdentity))
            {
                throw new ArgumentNullException(nameof(componentIdentity));
            }

            // The identity is passed in its string form, the same form
            // OpenDesignerFromActiveDesigner passes to OpenDesigner.
            return mDesignerIndexService.IsDesignerReadOnly(componentIdentity.ToString());
        }

        /// <summary>
        /// Shows the ManageProperties window.
        /// </summary>
        /// <param name="connectableProperties">The ConnectableProperties set to be managed.</param>
        /// <returns>Returns an IEnumerable of strings indicating the alias for the property to be connect.</returns>
        public IEnumerable<string> ManageProperties(ConnectableProperties connectableProperties)
        {
            if (connectableProperties == null)
            {
                throw new ArgumentNullException(nameof(connectableProperties));
            }

            // OfType keeps only MemberPrototype entries and drops nulls. If MemberPrototypes is
            // itself null, prototypes becomes null.
            IEnumerable<MemberPrototype> prototypes = connectableProperties.MemberPrototypes?.OfType<MemberPrototype>();
            // A missing collection and a collection with no usable prototypes are both rejected
            // with ArgumentException, not ArgumentNullException.
            if (prototypes == null || !prototypes.Any())
            {
                throw new ArgumentException("connectableProperties does not have any member prototypes.");
            }

            // The window receives the instance name and a lazy sequence of display names. The
            // Select is deferred, so the names are computed only when the window enumerates them,
            // and again on each enumeration.
            return mDialogService.ShowDialog<ManagePropertiesWindow, IEnumerable<string>>(new object[]
            {
                connectableProperties.InstanceName,
                prototypes.Select(mp =>
                {
                    // Prefers the alias of a mutable matching member. For example, a prototype
                    // named Value whose MatchingMember is an IMutableMember aliased Total is shown
                    // as Total; without such a member it is shown as Value.
                    IMutableMember mutableMember = mp.MatchingMember as IMutableMember;
                    return mutableMember == null ? mp.MemberName : mutableMember.AliasName;
                })
            });
        }

        /// <summary>
        /// Shows the ManageEventSources window.
        /// </summary>
        /// <param name="designComponent">The IDesignComponent multicast event.</param>
        /// <param name="eventPrototype">The MemberPrototype of the event.</param>
        /// <param name="instanceId">The ComponentIdentity of the instance to connect.</param>
        /// <param name="initialSources">The event sources to have selected upon load.</param>
        /// <returns>Returns the selected event sources.</returns>
        public List<string> ManageEventSources(IDesignComponent designComponent, MemberPrototype eventPrototype, ComponentIdentity instanceId, List<string> initialSources)
        {
            // initialSources is not validated; it may be null and is passed to the window as
            // given, together with the other three values.
            if (designComponent == null)
            {
                throw new ArgumentNullException(nameof(designComponent));
            }

            if (eventPrototype == null)
            {
                throw new ArgumentNullException(nameof(eventPrototype));
            }

            if (ComponentIdentity.IsNullOrEmpty(instanceId))
            {
                throw new ArgumentNullException(nameof(instanceId));
            }

            return mDialogService.ShowDialog<ManageEventSourcesWindow, List<string>>(new object[]
            {
                designComponent,
                eventPrototype,
                instanceId,
                initialSources
            });
        }

        /// <summary>
        /// Creates a IDesignComponentUnitTest.
        /// </summary>
        /// <param name="automationId">The ComponentIdentity of the IAutomationDesigner in which the IDesignComponentUnitTest is being created from. </param>
        /// <param name="testCaseName">The name of the Unit Test to be created.</param>
        public bool CreateUnitTest(ComponentIdentity automationId, string testCaseName)
        {
            // Only the automation id is checked. testCaseName is forwarded without validation, and
            // the service's bool result is returned.
            if (ComponentIdentity.IsNullOrEmpty(automationId))
            {
                throw new ArgumentNullException(nameof(automationId));
            }

            return mUnitTestsCreatorService.CreateUnitTest(automationId, testCaseName);
        }

        /// <summary>
        /// Shows the automation values tool window.
        /// </summary>
        public void ShowAutomationValues()
        {
            // The debugger tools view is shown first, so handlers of OnShowAutomationValues run
            // after the view exists. With no subscribers, the ?. skips the event.
            mDebuggerToolsDisplayService.ShowDebuggerToolsView();
            OnShowAutomationValues?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Opens the Automation Overview Window and populates it with the given automation's information.
        /// </summary>
        /// <param name="automationId">The identifier of the automation.</param>
        /// <param name="closeOnDesignerClosed">Indicates whether the overview window should automatically close when related designer is closed.</param>
        public void OpenAutomationOverview(ComponentIdentity automationId, bool closeOnDesignerClosed)
        {
            // closeOnDesignerClosed is forwarded to the overview bridge, which decides how to
            // apply it.
            if (ComponentIdentity.IsNullOrEmpty(automationId))
            {
                throw new ArgumentNullException(nameof(automationId));
            }

            mAutomationOverviewBridge.OpenAutomationOverview(automationId, closeOnDesignerClosed);
        }

        /// <summary>
        /// Creates a new sub-automation component with a new IDesignerComponent, and binds it to the input parent component.
        /// </summary>
        /// <param name="parentId">ComponentIdentity of the parent of the new sub-automation component.</param>
        /// <param name="docPoint">PointF value that represents the x,y coordinates of where in the Automation Designer the sub-automation component should be placed on screen.</param>
        /// <returns>The IConnectionBlock representing the block within the Automation Designer where the sub-automation was placed, or null.</returns>
        public object CreateNewSubAutomation(ComponentIdentity parentId, PointF docPoint)
        {
            // Rejects a null or empty parent id before any service is touched.
            if(ComponentIdentity.IsNullOrEmpty(parentId))
            {
                throw new ArgumentNullException($"{parentId} is not a valid component id");
            }

            // Step 1: Get the designer component.
            IDesignComponent parent = mComponentDictionaryService.GetDesignComponent(parentId);

            // Step 2: Create a new IDesignComponent and bind it to the Sub-Automation Component.
            ComponentIdentity newSubAutomationId = mScopedMemberModelHelper.CreateSubAutomationComponent(parentId);
            // When the helper yields no id, null is returned before any dependency is recorded or
            // any block placed.
            if (newSubAutomationId == null)
            {
                return null;
            }

            // Step 3: Add a dependency via a modeledcontainer build file entry to ensure the importing happens between the parent component and the child (sub) component.
            mDesignComponentDependenciesService.AddDependencies(parent, new []{newSubAutomationId.ToString()});
            
            // Step 4: Call Run on the sub-technique so users can just start clicking stuff in the UI.
            IDesignComponent newSubAutomation = mComponentDictionaryService.Get<IDesignComponent>(newSubAutomationId);
            // Only dynamic methods of the new sub-automation are requested, since the alias check
            // below applies only to DynamicMethodInfo.
            MemberFlags memberFlags = MemberFlags.Dynamic;
            var members = mMemberService.GetMethods(newSubAutomation, memberFlags);
            foreach(var member in members)
            {
                // Members that are not DynamicMethodInfo have no AliasName to test and are
                // skipped.
                var methodInfo = member as DynamicMethodInfo;

                if(methodInfo is null)
                {
                    continue;
                }

                // On the first method aliased Run, a block for it is placed in the parent's
                // designer. The coordinates are truncated to int, so 120.7 becomes 120.
                if(methodInfo.AliasName == ALIAS_NAME_RUN)
                {
                    IAutomationDesigner designer = parent.Site?.GetService(typeof(IAutomationDesigner)) as IAutomationDesigner;
                    // Returns the first created block. It returns null if the parent has no site
                    // or designer, or if no block was created; later members are not examined.
                    return designer?.CreateComponentBlock((int)docPoint.X, (int)docPoint.Y, newSubAutomation, new MemberInfo[] { methodInfo }).FirstOrDefault();
                }
            }

            // Reached when no dynamic method carries the Run alias.
            return null;
        }

        /// <summary>
        /// Shows the text input window with standard message and parameters.
        /// </summary>
        /// <returns>Returns the user text input.</returns>
        public string ShowTextInputWindow()
        {
            // The validator rejects null, empty or whitespace-only input with ADD_COMMENT_ERROR
            // and accepts anything else. The true flag and the trailing string.Empty are passed as
            // they stand, and the service's returned text is handed back to the caller.
            return mTextInputWindowService.ShowInputWindow(CREATE_COMMENT, ADD_COMMENT, true, 
                input => string.IsNullOrWhiteSpace(input) ? 
                new InputValidationResultModel
                {
                    Result = false,
                    Message = ADD_COMMENT_ERROR
                } :
                new InputValidationResultModel
                {
                    Result = true
                }, 
                string.Empty);
        }

        /// <summary>
        /// Aligns the connection blocks in the automation designer.
        /// </summary>
        /// <param name="automationId">The ComponentIdentity representing the automation to align the connection blocks for.</param>
        public void ArrangeBlocks(ComponentIdentity automationId)
        {
            if (ComponentIdentity.IsNullOrEmpty(automationId))
            {
                throw new ArgumentNullException(nameof(automationId));
            }

            // Resolves the designer through the generic GetService<IAutomationDesigner>(true)
            // extension, not the cast used elsewhere. A missing component or site still throws
            // before that call.
            IDesignComponent designComponent = mComponentDictionaryService.Get<IDesignComponent>(automationId);
            IAutomationDesigner designer = designComponent.Site.GetService<IAutomationDesigner>(true);
            // The layout itself is done by the designer; this method passes false and returns
            // nothing.
            designer.ArrangeBlocks(false);
        }

        /// <summary>
        /// Determines if a legacy unit test can be converted to a standard unit test.
        /// </summary>
        /// <param name="automationId">The ComponentIdentity of the automation to evaluate the legacy unit tests for conversion.</param>
        /// <returns>Returns true if a legacy unit test can be converted to a standard unit test, false otherwise.</returns>
        public bool UpdateLegacyUnitTest(ComponentIdentity automationId)
        {
            if (ComponentIdentity.IsNullOrEmpty(automationId))
            {
                throw new ArgumentNullException(nameof(automationId));
            }

            // Same resolution as ArrangeBlocks. The designer's bool result is returned unchanged.
            IDesignComponent designComponent = mComponentDictionaryService.Get<IDesignComponent>(automationId);
            IAutomationDesigner designer = designComponent.Site.GetService<IAutomationDesigner>(true);
            return designer.UpdateLegacyUnitTest();
        }

        /// <summary>
        /// If the call is made, any calls to ShowComponentErrors will not result in a visit to the dialog being made.
        /// </summary>
        /// <remarks>This is intended to support performance scenarios in which the user would be consistently prompted with information without much use.</remarks>
        public void SuppressShowComponentErrors()
        {
            // Not a counter: any number of calls is undone by a single parameterless
            // EnableShowComponentErrors call. The per-id list is left untouched.
            mSuppressShowComponentErrors = true;
        }

        /// <summary>
        /// If the call is made, any calls to ShowComponentErrors dependent on the designComponentId will not result in a visit to the dialog being made.
        /// </summary>
        /// <param name="designComponentId">ComponentIdentity to ensure that the dialog will not be shown.</param>
        /// <remarks>This is intended to support performance scenarios in which the user would be consistently prompted with information without much use.</remarks>
        public void SuppressShowComponentErrors(ComponentIdentity designComponentId)
        {
            if (ComponentIdentity.IsNullOrEmpty(designComponentId))
            {
                throw new ArgumentNullException(nameof(designComponentId));
            }

            // Keeps each id in the list at most once, so repeated calls have no further effect.
            if (mSuppressErrorsAutomationIds.Contains(designComponentId))
            {
                // already being suppressed.
                return;
            }

            mSuppressErrorsAutomationIds.Add(designComponentId);
        }

        /// <summary>
        /// Enables the Component Error dialog to show if any errors are found from SuppressShowComponentErrors.
        /// </summary>
        public void EnableShowComponentErrors()
        {
            // Clears only the global flag. Ids suppressed individually stay in the list and remain
            // filtered by ShowComponentErrors.
            mSuppressShowComponentErrors = false;
        }

        /// <summary>
        /// Enables the Component Error dialog to show if any errors are found from SuppressShowComponentErrors for the specific IDesignComponent.
        /// </summary>
        /// <param name="designComponentId">ComponentIdentity to enable the dialog to show.</param>
        /// <returns>Returns true if the id was located and enabling the Component Error dialog to show, false otherwise.</returns>
        public bool EnableShowComponentErrors(ComponentIdentity designComponentId)
        {
            if (ComponentIdentity.IsNullOrEmpty(designComponentId))
            {
                throw new ArgumentNullException(nameof(designComponentId));
            }

            // An id that was never suppressed, or has already been re-enabled, leaves the list
            // unchanged and reports false.
            if (!mSuppressErrorsAutomationIds.Contains(designComponentId))
            {
                return false;
            }

            // Because duplicates are never added, this one Remove fully re-enables the id.
            mSuppressErrorsAutomationIds.Remove(designComponentId);
            return true;
        }

        /// <summary>
        /// Executes a toolbox action that places a block onto the automator.
        /// </summary>
        /// <param name="automatorId">The ComponentIdentity of the IAutomationDesigner to create the block in.</param>
        /// <param name="actionType">The ToolboxActionType of toolbox action to execute.</param>
        /// <param name="docPoint">The point to place the block.</param>
        /// <returns>Returns the Component that was placed onto the automator.</returns>
        public object ExecuteToolboxAction(ComponentIdentity automatorId, ToolboxActionType actionType, PointF docPoint)
        {
            if (ComponentIdentity.IsNullOrEmpty(automatorId))
            {
                throw new ArgumentNullException(nameof(automatorId));
            }

            // Here the service resolved is IAutomationToolboxBridge rather than
            // IAutomationDesigner. A null Site or a missing bridge returns null below, but a
            // missing design component throws at .Site.
            IDesignComponent designComponent = mComponentDictionaryService.Get<IDesignComponent>(automatorId);
            IAutomationToolboxBridge designer = designComponent.Site?.GetService(typeof(IAutomationToolboxBridge)) as IAutomationToolboxBridge;
            if (designer == null)
            {
                return null;
            }

            // Each supported action maps to exactly one bridge method, called with docPoint, and
            // the object it returns is passed back to the caller.
            switch (actionType)
            {
                case ToolboxActionType.AddConstructor:
                    return designer.AddConstructor(docPoint);
                case ToolboxActionType.AddEntryPoint:
                    return designer.AddEntryPoint(docPoint);
                case ToolboxActionType.AddExitPoint:
                    return designer.AddExitPoint(docPoint);
                case ToolboxActionType.AddNewSubAutomation:
                    return designer.AddNewSubAutomation(docPoint);
                case ToolboxActionType.AddComment:
                    return designer.AddComment(docPoint);
                case ToolboxActionType.AddLabel:
                    return designer.AddLabel(docPoint);
                case ToolboxActionType.AddJumpToNewLabel:
                    return designer.AddJumpToNewLabel(docPoint);
                case ToolboxActionType.AddToDo:
                    return designer.AddToDo(docPoint);
                case ToolboxActionType.AddPlaceholder:
                    return designer.AddPlaceholder(docPoint);
                default:
                    // Any action type not listed above throws ApplicationException, with the
                    // action value included in the message.
                    throw new ApplicationException($"{nameof(ToolboxItem)} '{actionType}' is not supported.");
            }
        }
    }
}
