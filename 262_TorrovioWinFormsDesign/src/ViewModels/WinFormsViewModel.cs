/*
 * Runs the WinForms form designer for one design component. InitializeLegacyDesignComponentView
 * takes the root designer's default view, registers this object on the designer host as the
 * toolbox component creator, and caches the undo engine and menu command services. The studio's
 * generic commands are then served by those services. Initialize selects the root form, locks a
 * read-only view and hooks the special property service. Toolbox drops and double clicks go
 * through the ToolPicked overloads, which create components inside a designer transaction, cascade
 * their positions and parent them under the nearest ParentControlDesigner. A global Name change on
 * the form renames its workspace file, and Dispose removes every handler hooked by the constructor
 * and ProcessSpecialProperties.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Design;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Control = System.Windows.Forms.Control;
using RaltaRix;
using RaltaRix.Design;
using RaltaRix.Utils.Extensions;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Shared;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.UI.Services;
using Torrovio.Design;
using Torrovio.Design.Services;
using Torrovio.Design.ViewModels;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.RaltaRix.Services;
using Torrovio.Shared;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Shared;
using Torrovio.Studio.UI.ViewModels;
using Torrovio.WinForms.Design.Services;

namespace Torrovio.WinForms.Design.ViewModels
{
    /// <summary>WinForms design viewmodel.</summary>
    [Service(typeof(WinFormsViewModel), ServiceType.Singleton, SupportedContainers.All)]
    public class WinFormsViewModel : DesignComponentViewModel, IToolboxComponentCreator, IToolboxComponentCreatorCallback
    {
        /// <summary>
        /// Logger kept for reporting failures when a toolbox item cannot create its components.
        /// </summary>
        private readonly ILogger mLogger;
        /// <summary>
        /// Parent control that received the last double-click placement; ToolPicked compares it
        /// with the current parent to decide whether to keep cascading or restart at the default
        /// location, and clears it when the picked component is not a Control.
        /// </summary>
        private Control? mParentSelected = null;

        /// <summary>
        /// Location given to the last cascaded control; it holds (0,0) until the first double click
        /// sets it to the default location.
        /// </summary>
        private Point mWinFormCurrentControlSpacing;

        /// <summary>
        /// Offset added to the previous location for each further double-click placement under the
        /// same parent.
        /// </summary>
        private readonly Point mSpacingFromLastControl = new(10, 10);

        /// <summary>
        /// Start location for cascading, and the location used again once a control would reach
        /// past the parent's edge.
        /// </summary>
        private readonly Point mWinformControlDefaultLocation = new(20, 20);

        /// <summary>
        /// Assigned in InitializeLegacyDesignComponentView; IsCommandSupported and InvokeCommand
        /// dereference it for Undo and Redo.
        /// </summary>
        private IUndoEngineService? mUndoEngineService;

        private IMenuCommandService? mMenuCommandService;

        private IThemeService? mThemeService;

        private readonly IWorkspaceIndexService mWorkspaceIndexService;

        private readonly IWinFormControlSpecialPropertiesService mControlSpecialPropertiesService;

        private IGlobalComponentChangeService? mGlobalComponentChangeService;

        /// <summary>
        /// Component change service of this designer's own site, obtained in
        /// ProcessSpecialProperties so that controls added later also get the special property
        /// handling.
        /// </summary>
        private IComponentChangeService? mLocalComponentChangeService;

        private IDesignComponentLoader? mDesignComponentLoader;

        /// <summary>
        /// Used by CanInvokeStandardCommand as a fallback for Delete when the menu command service
        /// does not offer an enabled Delete command.
        /// </summary>
        private IDeleteCommandInvoker? mDeleteCommandInvoker;

        /// <summary>Initializes a new instance of the <see cref="WinFormsViewModel" /> class.</summary>
        [ExcludeFromCodeCoverage]
        public WinFormsViewModel()
        {
            // This constructor sets only the capability flags; no services are stored and no
            // events are hooked.
            SupportsDebugger = true;
            SupportsZoom = false;
        }

        /// <summary>Initializes a new instance of the <see cref="WinFormsViewModel" /> class.</summary>
        /// <param name="eventAggregator">IEventAggregator</param>
        /// <param name="diProvider">IDIProvider</param>
        /// <param name="commandFactory">ICommandFactory</param>
        /// <param name="stateChangeService">IStateChangeService</param>
        /// <param name="debuggerService">IDebuggerService</param>
        /// <param name="designerIndexService">IDesignerIndexService</param>
        /// <param name="workspaceSettingsManager">IWorkspaceSettingsManager</param>
        /// <param name="logger">ILogger</param>
        /// <param name="notificationService">INotificationMessageService</param>
        /// <param name="themeService">IThemeService</param>
        /// <param name="globalComponentChangeService">IGlobalComponentChangeService</param>
        /// <param name="workspaceIndexService">IWorkspaceIndexService</param>
        /// <param name="controlSpecialPropertiesService">IWinFormControlSpecialPropertiesService</param>
        /// <param name="designComponentLoader">IDesignComponentLoader</param>
        /// <param name="commandManagerService">ICommandManagerService</param>
        public WinFormsViewModel(IEventAggregator eventAggregator, IDIProvider diProvider, ICommandFactory commandFactory, IStateChangeService stateChangeService, IDebuggerService debuggerService, IDesignerIndexService designerIndexService, IWorkspaceSettingsManager workspaceSettingsManager, ILogger logger, INotificationMessageService notificationService, IThemeService themeService, IGlobalComponentChangeService globalComponentChangeService, IWorkspaceIndexService workspaceIndexService, IWinFormControlSpecialPropertiesService controlSpecialPropertiesService, IDesignComponentLoader designComponentLoader, ICommandManagerService commandManagerService)
                                                                : base(eventAggregator, diProvider, commandFactory, stateChangeService, debuggerService, designerIndexService, workspaceSettingsManager, logger, notificationService, commandManagerService)
        {
            SupportsDebugger = true;
            SupportsZoom = false;
            mLogger = logger;
            mThemeService = themeService;
            mWorkspaceIndexService = workspaceIndexService;
            mControlSpecialPropertiesService = controlSpecialPropertiesService;
            mGlobalComponentChangeService = globalComponentChangeService;
            mDesignComponentLoader = designComponentLoader;
            // Dispose removes this handler with an equal delegate; delegates with the same target
            // and method compare equal, so the -= matches this +=.
            mThemeService!.ThemeChanged += new EventHandler<EventArgs>(ThemeService_ThemeChanged);
            mGlobalComponentChangeService!.ComponentChanged += GlobalComponentChangeService_ComponentChanged;
            // The loader's Initialized event is used to show the form again when a designer is
            // bound to an already opened form.
            mDesignComponentLoader!.Initialized += DesignComponentLoader_Initialized;
        }

        /// <summary>
        /// This is the interface used by the TorrovioDropDocHost to callback to the designViewModel when a toolboxitem has been dropped.
        /// </summary>
        /// <param name="toolboxItem">ToolboxItem</param>
        public void CreateComponentFromToolbox(ToolboxItem toolboxItem)
        {
            if (toolboxItem == null)
            {
                throw new ArgumentNullException(nameof(toolboxItem));
            }

            // Routes drops through the same transactional path as double clicks, so a dropped item
            // is also created, parented and selected.
            ToolPicked(toolboxItem);
        }

        /// <summary>
        /// This is the interface used by the TorrovioDropDocHost to callback to the designViewModel when a component has been created(only those components have implemented impicitCreation mode).
        /// </summary>
        /// <param name="component">IComponent</param>
        public void OnComponentCreated(IComponent component)
        {
            if (component == null)
            {
                throw new ArgumentNullException(nameof(component));
            }

            // Passes false so no cascading location is applied; the component keeps its own
            // location and is only reparented and brought to the front.
            ToolPicked(component, false);
        }

        /// <summary>Initializes the viewmodel with the given container and data.</summary>
        /// <param name="container">IDIContainer</param>
        /// <param name="data">object</param>
        public override void Initialize(IDIContainer container, object data)
        {
            base.Initialize(container, data);
            // Cached so CanInvokeStandardCommand can ask it whether Delete is possible.
            mDeleteCommandInvoker = DesignComponent.Site.GetService<IDeleteCommandInvoker>(true);

            var host = DesignComponent.Site.GetService<IDesignerHost>(true);
            // Makes this object reachable through the host, so the drop host can call back into
            // CreateComponentFromToolbox and OnComponentCreated.
            host.AddService<IToolboxComponentCreatorCallback>(this, false);

            // The designer context menu verb provider needs the winformsDesigner so creating service and resolving it in viewmodel.
            Container.AddSingleton<IDesignerContextMenuVerbProvider, WinFormDesignerContextMenuVerbProvider>();
            // The provider is registered on the container first and then resolved here, so it is
            // built by the container and receives the current read-only state.
            var designerContextMenuProvider = Container.GetInstance<IDesignerContextMenuVerbProvider>();
            designerContextMenuProvider.Initialize(IsReadOnly);

            var sercvice = DesignComponent.Site.GetService<ISelectionService>(true);
            // The selection is emptied and then set to the root component, leaving the form as
            // PrimarySelection; ToolPicked(ToolboxItem) adds nothing while no component is
            // primary-selected.
            sercvice.SetSelectedComponents(new object[0]);
            sercvice.SetSelectedComponents(new IDesignComponent[] { DesignComponent });

            if (IsReadOnly)
            {
                // Sets the Locked property, where one exists, on the view and on every child
                // control, and hides the component tray.
                LockControl(LegacyDesignComponentView as Control);
            }

            // Works on WinForm, which InitializeLegacyDesignComponentView assigns, and subscribes
            // to the local ComponentAdded event.
            ProcessSpecialProperties();
        }

        /// <summary>This method is called when the LegacyDesignComponentView is being initialized.</summary>
        /// <returns>The view.</returns>
        protected override IComponent InitializeLegacyDesignComponentView()
        {
            // Only a Form can be the root here; any other component stops initialization with an
            // exception.
            if (DesignComponent is not Form)
            {
                throw new ApplicationException($"{DesignComponent} must be of {typeof(Form)} type");
            }

            var host = DesignComponent.Site.GetService<IDesignerHost>(true);
            var designer = host.GetDesigner(DesignComponent) as IRootDesigner;
            // The root designer's default view technology gives the design surface control that is
            // returned as the legacy view.
            var view = designer!.GetView(ViewTechnology.Default) as IComponent;

            // Add the toolbox service to the host container
            host.AddService(typeof(IToolboxComponentCreator), this);
            // Both services are cached here rather than in the constructor because they come from
            // this component's designer host.
            mUndoEngineService = host.GetService<IUndoEngineService>(true);
            mMenuCommandService = host.GetService<IMenuCommandService>(true);

            // WinForm is set only here and cleared in Dispose.
            WinForm = (Form)DesignComponent;

            return view!;
        }

        /// <summary>This method is called when the WinFormDesigner is being initialized.</summary>
        /// <returns>The design view.</returns>
        protected override ContentControl? InitializeDesignComponentView()
        {
            // No WPF content view is supplied; only the legacy WinForms view is shown.
            return null;
        }

        /// <summary>
        /// Dispose the object 
        /// </summary>
        public override void Dispose()
        {
            // References are dropped before base disposal so command checks made after this point
            // find no services.
            WinForm = null;
            mUndoEngineService = null;
            mMenuCommandService = null;
            mDeleteCommandInvoker = null;
            if (mThemeService != null)
            {
                // Each handler is removed only if its service is still held, so calling Dispose
                // twice does not unsubscribe again.
                mThemeService.ThemeChanged -= new EventHandler<EventArgs>(ThemeService_ThemeChanged);
                mThemeService = null;
            }

            if (mGlobalComponentChangeService != null)
            {
                mGlobalComponentChangeService!.ComponentChanged -= GlobalComponentChangeService_ComponentChanged;
                mGlobalComponentChangeService = null;
            }

            if (mLocalComponentChangeService != null)
            {
                mLocalComponentChangeService!.ComponentAdded -= OnLocalComponentAdded;
                mLocalComponentChangeService = null;
            }

            if (mDesignComponentLoader != null)
            {
                mDesignComponentLoader!.Initialized -= DesignComponentLoader_Initialized;
                mDesignComponentLoader = null;
            }

            // Base disposal runs last, after all event handlers of this class are removed.
            base.Dispose();
        }

        /// <summary>
        /// Gets the WinForm associated with this view model.
        /// The WinForm is a <see cref="DesignForm"/> that may be displayed only during design time in the WinFormDesigner.
        /// </summary>
        protected internal Form? WinForm
        {
            get;
            private set;
        }

        /// <summary>
        /// Handles the logic when a tool is picked from the toolbox, that action needs to be executed without dragging the tool into the designsurface.
        /// </summary>
        /// <param name="toolboxItem">tool box item inside the winform designer</param>
        protected internal void ToolPicked(ToolboxItem toolboxItem)
        {
            if (toolboxItem == null)
            {
                throw new ArgumentNullException(nameof(toolboxItem));
            }

            var host = DesignComponent.Site.GetService<IDesignerHost>(true);
            var selectionService = host.GetService<ISelectionService>(true);
            // The primary selection is only checked for being a component here; the overload below
            // finds the real parent from it.
            if (selectionService.PrimarySelection is not IComponent component)
            {
                // If the component is not a valid parent and no specific parent was given, don't add it.
                return;
            }

            // Everything created and moved for one toolbox item is grouped into one named
            // transaction, so a single undo step reverses it.
            DesignerTransaction? t = host.CreateTransaction("Double Click Add " + toolboxItem.DisplayName);
            try
            {
                IComponent[] components;
                try
                {
                    // A failure while creating components is logged with the item's display name
                    // and rethrown, which reaches the outer catch and cancels the transaction.
                    components = toolboxItem.CreateComponents(host);
                }
                catch (Exception ex)
                {
                    mLogger!.LogError<WinFormsViewModel>(StudioLoggerConsts.DESIGNER, ex, "Error creating control " + toolboxItem.DisplayName + ".");
                    throw;
                }

                // The components may have been null, such as when the user cancelled setting properties.
                if (components == null || components.Any() == false)
                {
                    // Returning inside the try still runs the finally block, so the transaction is
                    // committed with no changes.
                    return;
                }

                // Only the first created component is positioned and parented with double-click
                // cascading; all created components become the new selection.
                ToolPicked(components.FirstOrDefault()!, true);

                selectionService.SetSelectedComponents(components);
            }
            catch
            {
                // The transaction is cancelled and then set to null so that the finally block does
                // not commit it as well.
                t?.Cancel();
                t = null;

                throw;
            }
            finally
            {
                // Reached on success and on the early return; after a failure t is null and
                // nothing is committed.
                t?.Commit();
            }
        }

        /// <summary>
        /// Adds the given component to the design surface.
        /// </summary>
        /// <param name="component">design component</param>
        /// <param name="designSurfaceDoubleClick">is the designsurface double clicked</param>
        protected internal void ToolPicked(IComponent? component, bool designSurfaceDoubleClick)
        {
            // A non-control cannot be placed, and clearing the remembered parent makes the next
            // double click start again at the default location.
            if (component is not Control control)
            {
                mParentSelected = null;
                return;
            }

            var host = DesignComponent.Site.GetService<IDesignerHost>(true);
            var change = host.GetService<IComponentChangeService>(true);
            var selectionService = host.GetService<ISelectionService>(true);

            // Try to enclose the component in a parent, if possible.
            var selectedComponent = selectionService.PrimarySelection as IComponent;
            // The parent is the selected control itself or its nearest ancestor that has a
            // ParentControlDesigner, or the root form if there is none.
            var parentControl = GetParentControlDesigner(selectedComponent);

            Point location = Point.Empty;
            if (designSurfaceDoubleClick)
            {
                // Placing again under the same parent continues the cascade; a different parent
                // restarts it.
                if (mParentSelected == parentControl)
                {
                    // With spacing (30,30) and a control of size (100,23), the bottom-right corner
                    // is (130,53); in a parent 120 wide, 130 >= 120 resets the location to
                    // (20,20), otherwise it becomes (40,40). The test uses the location before the
                    // step is added, and with a null parent both lifted comparisons are false, so
                    // the step is added.
                    Point bottomRightControl = Point.Add(mWinFormCurrentControlSpacing, control.Size);
                    if (bottomRightControl.X >= parentControl?.Width || bottomRightControl.Y >= parentControl?.Height)
                    {
                        mWinFormCurrentControlSpacing = mWinformControlDefaultLocation;
                    }
                    else
                    {
                        mWinFormCurrentControlSpacing.X += mSpacingFromLastControl.X;
                        mWinFormCurrentControlSpacing.Y += mSpacingFromLastControl.Y;
                    }

                    location = mWinFormCurrentControlSpacing;
                }
                else
                {
                    // When a new parent is selected on design surface clear the spacing.
                    mParentSelected = parentControl;
                    // A new parent always starts the cascade at (20,20).
                    mWinFormCurrentControlSpacing = mWinformControlDefaultLocation;
                    location = mWinFormCurrentControlSpacing;
                }
            }

            // A control is never added to itself, and the root form is never added as a child.
            if ((control != parentControl) && (control != DesignComponent))
            {
                // Wrapping the Location change in Changing and Changed notifications lets the undo
                // engine and serializer record it.
                PropertyDescriptor controlLocation = TypeDescriptor.GetProperties(control)["Location"]!;
                change.OnComponentChanging(control, controlLocation);

                // Point.Empty means no double-click position was computed, so the location the
                // component was created with is kept.
                if (location != Point.Empty)
                {
                    control.Location = location;
                }

                change.OnComponentChanged(control, controlLocation, null, control.Location);

                PropertyDescriptor parentControls = TypeDescriptor.GetProperties(parentControl!)["Controls"]!;
                change.OnComponentChanging(parentControl!, parentControls);
                // Adding the control to the parent's Controls collection reparents it;
                // BringToFront puts it on top of its siblings' z-order.
                parentControl!.Controls.Add(control);
                control.BringToFront();
                // The Controls change is reported with a null old value and the parent's live
                // collection as the new value.
                change.OnComponentChanged(parentControl, parentControls, null, parentControl.Controls);
            }
        }

        /// <summary>
        /// Returns the control designer to which the passed component can gets added as a child.
        /// </summary>
        /// <param name="component">design component</param>
        /// <returns>Control that is applicable as a parent</returns>
        protected internal Control? GetParentControlDesigner(IComponent? component)
        {
            var host = DesignComponent.Site.GetService<IDesignerHost>(true);

            // A null or non-control selection falls back to the root form.
            if (component is not Control control)
            {
                // Default to the root component.
                return host.RootComponent as Control;
            }
            else
            {
                // Walk the chain until we hit a valid parent designer.
                var controlDesigner = control as Control;
                ParentControlDesigner? parentControlDesigner = null;
                // Walks up the Parent chain to the first control whose designer is a
                // ParentControlDesigner. For a Button in a Panel, the Button's designer is not a
                // parent designer, so the loop moves to the Panel and returns it.
                while (controlDesigner != null)
                {
                    ParentControlDesigner? testsubject = host.GetDesigner(controlDesigner) as ParentControlDesigner;
                    if (testsubject != null)
                    {
                        parentControlDesigner = testsubject;
                        break;
                    }

                    controlDesigner = controlDesigner.Parent;
                }

                if (parentControlDesigner == null)
                {
                   // The chain ran out with no container designer, so the root form is used.
                   return host.RootComponent as Control;
                }

                return parentControlDesigner.Control;
            }
        }

        /// <summary>Invokes the given standard command.</summary>
        /// <param name="commandId">The command being invoked.</param>
        protected internal void InvokeStandardCommand(CommandID commandId)
        {
            // Does nothing until the menu command service is cached, and after Dispose.
            mMenuCommandService?.GlobalInvoke(commandId);
        }

        /// <summary>
        /// Checks if a standard command can be invoked.
        /// </summary>
        /// <param name="commandId">The command type.</param>
        /// <returns>The result.</returns>
        protected internal bool CanInvokeStandardCommand(CommandID commandId)
        {
            // A read-only designer reports every standard command as unavailable, Delete included.
            if (IsReadOnly)
            {
                return false;
            }

            MenuCommand? command = mMenuCommandService?.FindCommand(commandId);
            if (command != null && command.Enabled)
            {
                return true;
            }

            // Delete may still be offered through the delete command invoker when the menu command
            // is missing or disabled.
            return commandId == StandardCommands.Delete && mDeleteCommandInvoker != null && mDeleteCommandInvoker.CanInvokeDelete();
        }

        protected internal void ThemeService_ThemeChanged(object? sender, EventArgs e)
        {
            // Theme changes that arrive before the legacy view exists are ignored.
            if (LegacyDesignComponentView == null)
            {
                return;
            }

            ApplyTheme();
        }

        public override bool IsCommandSupported(CommandType command)
        {
            switch (command)
            {
                case CommandType.Undo:
                    // Undo and Redo availability comes straight from the undo engine, without the
                    // read-only check that CanInvokeStandardCommand applies.
                    return mUndoEngineService!.CanUndo;
                case CommandType.Redo:
                    return mUndoEngineService!.CanRedo;
                case CommandType.SelectAll:
                    return CanInvokeStandardCommand(StandardCommands.SelectAll);
                case CommandType.Cut:
                    return CanInvokeStandardCommand(StandardCommands.Cut);
                case CommandType.Copy:
                    return CanInvokeStandardCommand(StandardCommands.Copy);
                case CommandType.Paste:
                    return CanInvokeStandardCommand(StandardCommands.Paste);
                case CommandType.Delete:
                    return CanInvokeStandardCommand(StandardCommands.Delete);
                default:
                    return base.IsCommandSupported(command);
            }
        }

        public override void InvokeCommand(CommandType command)
        {
            switch (command)
            {
                // Clipboard and selection commands go to the menu command service; Undo and Redo
                // go to the undo engine; anything else goes to the base class.
                case CommandType.SelectAll:
                    InvokeStandardCommand(StandardCommands.SelectAll);
                    break;
                case CommandType.Cut:
                    InvokeStandardCommand(StandardCommands.Cut);
                    break;
                case CommandType.Copy:
                    InvokeStandardCommand(StandardCommands.Copy);
                    break;
                case CommandType.Paste:
                    InvokeStandardCommand(StandardCommands.Paste);
                    break;
                case CommandType.Delete:
                    InvokeStandardCommand(StandardCommands.Delete);
                    break;
                case CommandType.Undo:
                    mUndoEngineService!.Undo();
                    break;
                case CommandType.Redo:
                    mUndoEngineService!.Redo();
                    break;
                default:
                    base.InvokeCommand(command);
                    break;
            }
        }

        /// <summary>
        /// A helper method. If a control has the "Locked" property, the method set it's value to True.
        /// </summary>
        /// <param name="control">Control </param>
        [ExcludeFromCodeCoverage]
        private void LockControl(Control? control)
        {
            if (control == null)
            {
                return;
            }

            // The component tray is hidden rather than locked, and its children are not visited.
            if (control is System.Windows.Forms.Design.ComponentTray)
            {
                control.Visible = false;
                return;
            }

            PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(control);
            // The Locked property is found by display name among the control's design-time
            // properties; controls without it are skipped but their children are still visited.
            PropertyDescriptor? lockedProperty = properties.OfType<PropertyDescriptor>().FirstOrDefault(d => d.DisplayName == "Locked");
            if (lockedProperty != null)
            {
                lockedProperty.SetValue(control, true);
            }

            if (!control.HasChildren)
            {
                return;
            }

            // Recurses depth-first so every nested control in the view is locked.
            foreach (Control c in control.Controls)
            {
                LockControl(c);
            }
        }

        private void ApplyTheme()
        {
            // A null, empty or whitespace color from the theme resource leaves the current colors
            // unchanged.
            string? themeColor = mThemeService!.GetColorFromResource("TorrovioSecondaryBackgroundBrush");
            if (string.IsNullOrWhiteSpace(themeColor))
            {
                return;
            }

            ApplyColor(themeColor);
        }

        /// <summary>
        /// Keeps the workspace file name in step with the form: only a non-empty new Name on this
        /// viewmodel's own Data component leads to a rename.
        /// </summary>
        private void GlobalComponentChangeService_ComponentChanged(object? sender, ComponentChangedEventArgs e)
        {
            if (e.Component == null)
            {
                return;
            }

            if (e.Member?.Name != nameof(Form.Name))
            {
                return;
            }

            if (e.Component != Data)
            {
                return;
            }

            var newValue = e.NewValue as string;
            if (string.IsNullOrEmpty(newValue))
            {
                return;
            }

            // The W3Form name may not equal the file name so get the file path. 
            ComponentIdentity uid = ExtendedProperty.GetUniqueId((IComponent)e.Component)!;
            // The file is looked up by the component's unique id rather than by name, because the
            // old name may not match the file name.
            FileInformation file = mWorkspaceIndexService!.GetFileById(uid.ToString())!;
            string oldPath = file.Path;

            // The directory and extension are kept and only the base name changes; renaming to
            // "Orders" turns dir/Form1.ext into dir/Orders.ext.
            string newPath = Path.Combine(Path.GetDirectoryName(oldPath)!, newValue + Path.GetExtension(oldPath));
            mWorkspaceIndexService.RenameFile(oldPath, newPath);
        }

        private void OnLocalComponentAdded(object? sender, ComponentEventArgs e)
        {
            // Only handle newly added controls
            if (e.Component is not Control newControl)
            {
                return;
            }

            // Each control added after initialization gets the same Enabled handling that
            // ProcessSpecialProperties gives the form.
            mControlSpecialPropertiesService.EnableEnabledProperty(e.Component as Control);
        }
        /// <summary>
        /// Order: enable the Enabled property on the form, copy shadow values into the real
        /// properties, then hook ComponentAdded for later controls; Dispose removes that hook.
        /// </summary>
        private void ProcessSpecialProperties()
        {
            // Enable Enabled property when applicable
            mControlSpecialPropertiesService.EnableEnabledProperty(WinForm);

            // Sync shadow properties to actual control properties
            mControlSpecialPropertiesService.SyncFromShadowProperties(WinForm);

            // Subscribe to component added event to enable Enabled property for newly added controls
            mLocalComponentChangeService = DesignComponent.Site.GetService<IComponentChangeService>(true);
            mLocalComponentChangeService.ComponentAdded += OnLocalComponentAdded;
        }

        /// <summary>
        /// Workaround to make the WinForms designer visible when the Designer is binded from an already opened designer,
        /// when the WinForms designer is opened for the first time Designer is binded from BindDesigner Method.
        /// </summary>
        /// <param name="sender">Sender Object</param>
        /// <param name="e">DesignComponentEventArgs</param>
        private void DesignComponentLoader_Initialized(object? sender, DesignComponentEventArgs e)
        {
            // The loader reports every design component it initializes, so only this viewmodel's
            // own form is made visible.
            if (e.DesignComponent != WinForm)
            {
                return;
            }

            WinForm!.Visible = true;
        }
    }
}
