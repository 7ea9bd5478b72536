/*
 * Declares the contracts that design-time code uses to reach its host: workspace files and
 * settings, debugging, navigation, selection, theming, interrogation, copy and paste,
 * notifications, edit status and designer lifecycle events. It also declares the delegates and
 * enums those contracts need. Only signatures appear here, so all behaviour belongs to
 * implementers. The ObjectExplorerGroupName enum ties each group to metadata through attributes:
 * either an icon source or a component type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Design;
using System.Reflection;
using RaltaRix.Adapters;
using RaltaRix.Automation;

namespace RaltaRix.Design;

public delegate void DependentWorkspaceItemEventHandler(object sender, DependentWorkspaceItemEventArgs e);

/// <summary>
/// RenameFile reports its outcome as a bool.
/// </summary>
public interface IWorkspaceIndexBridge {
    event DependentWorkspaceItemEventHandler DependentFileAdded;

    string GetPath(string id);

    bool RenameFile(string uri, string newUri);
}

public interface IWorkspaceSettingsBridge {
    event EventHandler<SettingBridgeChangedEventArgs> SettingChanged;
}

/// <summary>
/// Stop, Resume and the step commands return nothing, so IsDebugging is the only state a caller can
/// read back.
/// </summary>
public interface IAutomationDebuggerBridge {
    bool IsDebugging { get; }

    void Stop();

    void Resume();

    void StepInto();

    void StepOver();

    void StepOut();
}

public interface IProjectInformationBridge {
    string ProjectPath { get; }
}

/// <summary>
/// The values are implicit: SelectAll is 0 and Delete is 1.
/// </summary>
public enum CustomCommandType {
    SelectAll, Delete
}

/// <summary>
/// HandlesCommand and IsCommandSupported have identical signatures, and the interface sets no
/// relation between their answers.
/// </summary>
public interface ICustomCommandInvoker {
    bool HandlesCommand(CustomCommandType command);

    bool IsCommandSupported(CustomCommandType command);

    void InvokeCommand(CustomCommandType command);
}

public interface IRuntimeServiceBridge {
    /// <summary>
    /// contextId defaults to null, so callers may omit it; T is unconstrained and chosen by the
    /// caller.
    /// </summary>
    T GetRuntimeService<T>(string contextId = null);
}

public interface ISelectionControlBridge {
    IEnumerable<IComponent> GetChildComponents(IComponent component);

    IEnumerable<IComponent> GetChildComponentsByType(IComponent component, Type type);

    /// <summary>
    /// GetGlobalContainer has two overloads: one takes no key and the other is keyed by a
    /// ComponentIdentity.
    /// </summary>
    IDesignComponent GetGlobalContainer();

    IDesignComponent GetGlobalContainer(ComponentIdentity designComponentId);
}

public interface INavigatorService {
    void NavigateTo(ComponentIdentity uniqueId);

    /// <summary>
    /// A call that passes only an id binds to the single-argument overload, because C# prefers a
    /// normal form over an expanded form with an empty params array.
    /// </summary>
    void NavigateTo(ComponentIdentity uniqueId, params MemberInfo[] memberInfos);

    void NavigateToBrokenConnections();

    void Open(ComponentIdentity uniqueId);

    event EventHandler Navigated;

    bool ValidConnections(bool updateTaskList);
}

public interface IShellThemeService {
    event EventHandler ThemeChanged;

    Color GetAutomationColor(AutomationColors color);
}

/// <summary>
/// This is the argument type of GetAutomationColor and is separate from ShellColors, so the two are
/// not interchangeable: AutomationColors.DesignerBack is 0, while ShellColors.DesignerBack is 18.
/// </summary>
public enum AutomationColors {
    DesignerBack, DesignerReadonlyBack
}

public interface IStateChangeBridge {
    event EventHandler StateChangeDefault;

    event EventHandler StateChangeDesigning;

    event EventHandler StateChangeRunningDebugging;
}

public interface IDeleteCommandInvoker {
    bool CanInvokeDelete();

    void InvokeDelete();
}

public interface IEditStatusService {
    DesignerEditStatus Status { get; }

    void Suspend();

    void Resume();

    event DesignerEditStatusChangedEventHandler StatusChanged;
}

public interface IDesignerIndexBridge {
    event ActiveDesignerEventHandler ActiveDesignerChanged;

    event DesignerEventHandler DesignerOpened;

    event DesignerEventHandler DesignerSaved;

    /// <summary>
    /// Unlike the other three events, DesignerCanClose uses CancellableDesignerEventHandler, which
    /// is declared below.
    /// </summary>
    event CancellableDesignerEventHandler DesignerCanClose;
}

public delegate void CancellableDesignerEventHandler(object sender, CancellableDesignerEventArgs e);

public interface IToolboxComponentCreator {
    void CreateComponentFromToolbox(ToolboxItem toolboxItem);
}

/// <summary>
/// Every member has an explicit value from 1 to 15 and none is 0, so
/// default(ObjectExplorerGroupName) is an unnamed value. Manual groups carry a caption and two
/// strings for their icon, while typed groups carry a caption and a type.
/// </summary>
public enum ObjectExplorerGroupName {

    [ObjectExplorerManualGroup("Advanced", "RaltaRix.IDE", "RaltaRix.IDE.Tools.AdvancedGroup.ico")]
    Advanced = 1,

    [ObjectExplorerManualGroup("Comparison", "RaltaRix.Controls", "RaltaRix.Controls.Compare.bmp")]
    Comparison = 2,

    [ObjectExplorerManualGroup("Connectors", "RaltaRix.IDE", "RaltaRix.IDE.Tools.ConnectorGroup.ico")]
    Connectors = 3,

    [ObjectExplorerManualGroup("Data", "RaltaRix.IDE", "RaltaRix.IDE.Tools.DataGroup.ico")]
    Data = 4,

    [ObjectExplorerManualGroup("Events", "RaltaRix.IDE", "RaltaRix.IDE.Tools.EventsGroup.ico")]
    Events = 5,

    [ObjectExplorerManualGroup("Messaging", "RaltaRix.IDE", "RaltaRix.IDE.Tools.MessagingGroup.ico")]
    Messaging = 6,

    [ObjectExplorerManualGroup("Variables", "RaltaRix.Automation", "RaltaRix.Automation.ConnectableVariable.ico")]
    Variables = 7,

    /// <summary>
    /// Control derives from Component, so a control's type fits both this group and Components.
    /// </summary>
    [ObjectExplorerTypedGroup("Controls", typeof(System.Windows.Forms.Control))]
    Controls = 8,

    [ObjectExplorerTypedGroup("Components", typeof(System.ComponentModel.Component))]
    Components = 9,

    /// <summary>
    /// These typed groups name their type as an assembly-qualified string rather than through
    /// typeof, so this enum compiles without referencing those assemblies.
    /// </summary>
    [ObjectExplorerTypedGroup("Target Factories", "RaltaRix.Adapters.Windows.WindowsTargetFactory, RaltaRix.Adapters.Windows")]
    TargetFactories = 10,

    [ObjectExplorerTypedGroup("Forms", "RaltaRix.Adapters.Controls.FormBase, RaltaRix.Adapters")]
    Forms = 11,

    [ObjectExplorerTypedGroup("Global Web Pages", "RaltaRix.Adapters.Web.Controls.WebPage, RaltaRix.Adapters.Web")]
    GlobalWebPages = 12,

    [ObjectExplorerTypedGroup("Applications", "RaltaRix.Adapters.Windows.WindowsAdapter, RaltaRix.Adapters.Windows")]
    Applications = 13,

    [ObjectExplorerTypedGroup("Screens", "RaltaRix.Adapters.Text.Automation.Screen, RaltaRix.Adapters.Text")]
    Screens = 14,

    [ObjectExplorerTypedGroup("Partial Screens", "RaltaRix.Adapters.Text.Automation.PartialScreen, RaltaRix.Adapters.Text")]
    PartialScreens = 15
}

public delegate void ObjectExplorerFilterEventHandler(object sender, ObjectExplorerFilterEventArgs e);

/// <summary>
/// InterrogationStarting is a CancelEventHandler, so its args carry a Cancel flag that a subscriber
/// can set; the other four events pass plain EventArgs.
/// </summary>
public interface IInterrogationService {
    bool IsVisible { get; }

    string SelectedMode { get; set; }

    string[] Modes { get; }

    bool Interrogating { get; }

    bool IsCreatingControls { get; }

    bool ShowCreateGlobalWebPageOption { get; set; }

    bool CreateGlobalWebPage { get; }

    bool ShowCreateGlobalDocumentOption { get; set; }

    bool CreateGlobalDocument { get; }

    bool Recording { get; set; }

    bool FormCreated { get; }

    string RevertToLegacyMatchRulesPrompt { get; }

    void AddMode(string mode);

    void RemoveMode(string mode);

    bool StartInterrogation(bool showForm, bool showErrors);

    bool StopInterrogation();

    /// <summary>
    /// Follows the Try pattern: the bool is the outcome, compId receives the identity, and
    /// compNewlyCreated tells whether the control was created during the call.
    /// </summary>
    bool TryGetOrCreateControl(CreateControlArgs args, out ComponentIdentity compId, out bool compNewlyCreated);

    ISuspendResumer SuspendInterrogation(string title, bool allowInterrogation, bool allowSuspendDelay);

    bool RevertToLegacyMatchRules(IControlBase control);

    void FlashHighlightControl(ComponentIdentity compId);

    event CancelEventHandler InterrogationStarting;

    event EventHandler InterrogationStarted;

    event EventHandler InterrogationStopped;

    event EventHandler InterrogationFailed;

    event EventHandler VisibilityChanged;
}

/// <summary>
/// The Start and End members come in three pairs: paste transaction, paste deserialization and copy
/// serialization. Only the two paste phases have in-progress properties.
/// </summary>
public interface ICopyPasteSerialization {
    void StartPasteTransaction();

    void EndPasteTransaction();

    void StartPasteDeserialization();

    void EndPasteDeserialization();

    void StartCopySerialization();

    void EndCopySerialization();

    /// <summary>
    /// Uses the non-generic ICollection for both the argument and the result.
    /// </summary>
    System.Collections.ICollection GetSelectedComponents(System.Collections.ICollection objects);

    bool PasteTransactionInProgress { get; }

    bool PasteDeserializationInProgress { get; }
}

public interface INotificationMessageBridge {
    void ShowNotification(string message);

    void ShowNotification(string message, Action closeAction, bool topMost);

    void ClearNotifications();
}

public interface IAutopilotBridge {
    void ShowWindow(ComponentIdentity automationId);
}

/// <summary>
/// The 22 members take implicit values 0 to 21; for example, DesignerBack is 18.
/// </summary>
public enum ShellColors {
    TreeViewFore,

    TreeViewBack,

    TreeViewSelectedNodeFore,

    TreeViewSelectedNodeBack,

    ListViewFore,

    ListViewBack,

    ListViewSelectedNodeFore,

    ListViewSelectedNodeBack,

    ComponentTrayFore,

    ComponentTrayBack,

    ButtonDisabledFore,

    TextBoxFore,

    TextBoxBack,

    TextBoxDisabledFore,

    DebuggerItemActiveFore,

    DebuggerItemActiveBack,

    DebuggerItemInactiveFore,

    DebuggerItemInactiveBack,

    DesignerBack,

    SplitterBack,

    HighlightBack,

    Gridline
}

/// <summary>
/// The eight members take implicit values 0 to 7.
/// </summary>
public enum ShellKnownColors {
    Environment,

    CommonControls,

    ThemedDialog,

    SearchControl,

    TreeView,

    Header,

    InfoBar,

    ProgressBar
}

/// <summary>
/// The bits are 1, 2 and 4, so members combine with |. Default is an alias of DontInvalidate with
/// the value 1, and the forward reference is legal in C#.
/// </summary>
[Flags]
public enum ThemeControlFlags {

    Default = DontInvalidate,

    DontInvalidate = 1,

    Invalidate = 2,

    ExcludeSubControls = 4
}
