/*
 * Shared enums, constant tables and small interfaces used across the program's design, recording
 * and runtime parts. The [Flags] enums (AllowedExecutionType, SupportedContainers,
 * ToolboxCategoryFilter) combine bits; the other enums are plain codes. ServiceType and
 * SupportedContainers map many alias names onto a few underlying values, so each name an attribute
 * uses resolves to one of those few settings. The interfaces are contracts only and fix no call
 * order.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Torrovio.RaltaRix.Query;

namespace Torrovio.RaltaRix
{
    /// <summary>
    /// Indicates allowed execution types for a type supporting the <see cref="ScriptMethodInfo"/>
    /// metadata.
    /// </summary>
    [Flags]
    public enum AllowedExecutionType
    {
        /// <summary>
        /// All = 7 is the OR of Unscoped (1), Application (2) and AutomationSet (4), and Scoped = 6
        /// is Application | AutomationSet. HasFlag(Scoped) therefore needs both bits, while (value
        /// &amp; Scoped) != 0 is already true for Application alone. Runtime reuses 7, so
        /// formatting 7 as text may print either All or Runtime.
        /// </summary>
        All = 7,
        Scoped = 6,
        Unscoped = 1,
        Application = 2,
        AutomationSet = 4,

        // Runs wherever the runtime calls it (the StartMyDay control service): the evaluator reads it as All.
        Runtime = All
    }

    /// <summary>
    /// An indication how to interpret the value of the <see cref="RaltaRixApplicationAttribute"/>
    /// constructor parameter.
    /// </summary>
    public enum ApplicationNameType
    {
        /// <summary>
        /// Indicates that the parameter is a literal value of the application item.
        /// </summary>
        Name,

        /// <summary>
        /// Indicates that the parameter is a property name to query for at runtime from the
        /// <see cref="Torrovio.AppConfigurationSetting"/> indexer.
        /// </summary>
        PropertyName,
    }

    /// <summary>
    /// Defines the different kinds of controls RaltaRix supports.
    /// </summary>
    public enum ControlType
    {
        /// <summary>
        /// Adapter is 0, so a ControlType left at its default is Adapter.
        /// </summary>
        Adapter = 0,
        Factory = 1
    }

    /// <summary>
    /// An indication for the kind of design component represented by a design component identifier.
    /// </summary>
    public enum DesignComponentKind
    {
        /// <summary>
        /// Every member has an explicit initializer, so reordering the declarations changes no
        /// value. The eight kinds here are 0 to 7, the further kinds continue from 8 to 20, and
        /// None is -1. A new kind needs an unused number; the next free one is 21.
        /// </summary>
        Automation = 0,
        Adapter = 1,
        Form = 2,
        GlobalContainer = 3,
        AssetGlobalContainer = 4,
        CitrixContext = 5,
        AutomationSet = 6,
        TestExplorer = 7,

        // Further kinds the project analyzers name; no design component of this version carries them.
        None = -1,
        Xpress = 8,
        ReusableAutomation = 9,
        ReusableAutomationDefinition = 10,

        // The generic (framework) container the runtime helper names; no design component of this version carries it.
        Container = 11,
        // The section of a form the object explorer names; no design component of this version carries it.
        Section = 12,
        // The kinds the RASL design services name (test adapter extensions, list and hash table data types);
        // no design component of this version carries them.
        RaltaRixTestAdapterExtension = 13,
        ListDataType = 14,
        HashTableDataType = 15,
        // The scriptlet and the server-side flow that holds it, which the design component dependencies service names; no design component of this version carries them.
        Scriptlet = 16,
        ServerSideFlow = 17,
        // The kind the studio runtime leaves out of an automation's startup ids; no design component of this version carries it.
        Object = 18,
        // The Citrix adapter and ICA adapter kinds the Citrix design services name; no design component of this version carries them.
        CitrixAdapterDesignComponent = 19,
        IcaAdapterDesignComponent = 20,
    }

    /// <summary>
    /// An indication for the kind of design component represented by a design component identifier
    /// and a sub-kinding for an adapter.
    /// </summary>
    public enum DesignComponentSubKind
    {
        /// <summary>
        /// None is 0, so a default DesignComponentSubKind means no adapter sub-kind. The adapters
        /// at 1 to 4 and the extra Web and WebApp at 5 and 6 are all explicit.
        /// </summary>
        None = 0,
        WindowsAdapter = 1,
        TextAdapter = 2,
        IEAdapter = 3,
        WebAdapter = 4,

        // The sub-kinds the RASL placeholder services name (web, web app); no design component of this version carries them.
        Web = 5,
        WebApp = 6
    }

    /// <summary>
    /// A centralized location for the mapping of RaltaRix drag-drop formats.
    /// </summary>
    public static class DragDropFormats
    {
        /// <summary>
        /// The drag-drop format registered for the Object Explorer.
        /// </summary>
        public const string OBJECT_EXPLORER = "TORROVIO_OE_ITEM";

        /// <summary>
        /// The drag-drop format registered for the Toolbox.
        /// </summary>
        public const string TOOLBOX = "TORROVIO_TB_ITEM";

        /// <summary>
        /// The drag-drop format registered by .NET for the Toolbox.
        /// </summary>
        public const string SYSTEM_TOOLBOX = "CF_TOOLBOXITEMCONTAINER_CONTENTS";

        /// <summary>
        /// The drag-drop format registered for the Global container Editor and View container UI.
        /// </summary>
        public const string GLOBAL_CONTAINER = "TORROVIO_GLOBAL_CONTAINER";

        /// <summary>
        /// The drag-drop format registered for the Recording Assistant palette controls.
        /// </summary>
        public const string RECORDING_ASSISTANT = "TORROVIO_RECORDING_ASSISTANT";

        /// <summary>
        /// The drag-drop format registered for the Manage Properties Editor.
        /// </summary>
        public const string MANAGE_PROPERTIES = "TORROVIO_MANAGE_PROPERTIES";

        /// <summary>
        /// The drag-drop format registered for the Query Editor.
        /// </summary>
        public const string QUERY_EDITOR = "TORROVIO_QUERY_EDITOR";

        /// <summary>
        /// The drag and drop format registered for the Test Cases in the Test Explorer.
        /// </summary>
        public const string TEST_CASE_REORDER = "TORROVIO_TEST_CASE_REORDER";

        /// <summary>
        /// The drag-drop format registered for Review Task control in the Test Explorer.
        /// </summary>
        public const string REVIEW_TASK = "TORROVIO_REVIEW_TASK";
    }

    /// <summary>
    /// EventSource is not a [Flags] enum. Runtime to Operational are the consecutive codes 1 to 9,
    /// so OR-ing two of them yields another code: Runtime | Adapter is 3, which is Custom. All is
    /// the separate code 256, not a union, so only equality tests tell sources apart.
    /// </summary>
    [Serializable]
    public enum EventSource
    {
        Runtime = 0x1,
        Adapter = 0x2,
        Custom = 0x3,
        Process = 0x4,
        HighLevel = 0x5,
        Aspect = 0x6,
        ProcessHighLevel = 0x7,
        ActivityIntelligence = 0x8,
        Operational = 0x9,
        All = 0x100
    }

    /// <summary>
    /// Technology is read-only, and GetHierarchy returns the whole hierarchy as one string.
    /// </summary>
    public interface IAutopilotHierarchyProviderComponent
    {
        string Technology
        {
            get;
        }

        string GetHierarchy();
    }

    /// <summary>
    /// Represents the properties of the executable bridge for an RaltaRix adapter.
    /// </summary>
    public interface IBaseAdapterBridge
    {
        /// <summary>
        /// Gets the path to the executable.
        /// </summary>
        string ExePath { get; }

        /// <summary>
        /// Gets the underlying process Id.
        /// </summary>
        int ProcessId { get; }

        /// <summary>
        /// Gets or sets the setting for Xray Vision.
        /// </summary>
        bool EnableXrayVision { get; set; }

        /// <summary>
        /// Gets or sets advanced configuration settings for adapter.
        /// </summary>
        string AdvancedConfiguration { get; set; }
    }

    /// <summary>
    /// IDelayedInitialization, ILegacyStartupInitialization and IStartupInitialization each declare
    /// only a parameterless Initialize, so one class can implement all three. A single public
    /// Initialize then serves all of them, and explicit interface implementations are needed to
    /// give them separate bodies.
    /// </summary>
    public interface IDelayedInitialization
    {
        void Initialize();
    }

    /// <summary>
    /// A single method that raises the event named by a FabricatedEvent value.
    /// </summary>
    public interface IFabricatedEventSender
    {
        void FireEvent(FabricatedEvent eventName);
    }

    /// <summary>
    /// Indicates whether a design component can be hidden from the toolbox in certain
    /// containers.
    /// </summary>
    public interface IHideableControl
    {
        /// <summary>
        /// PaletteVisibility's values are implicit: Default 0, AlwaysHide 1, AlwaysShow 2. An
        /// implementer that never sets this property reports Default, which forces neither hiding
        /// nor showing.
        /// </summary>
        PaletteVisibility PaletteVisibility { get; set; }
    }

    /// <summary>
    /// Used to provide a second initialization point to preserve backward compatibility.
    /// </summary>
    public interface ILegacyStartupInitialization
    {
        void Initialize();
    }

    /// <summary>
    /// A service to show the LINQ editor.
    /// </summary>
    public interface ILinqEditorService
    {
        /// <summary>
        /// Shows the LINQ method editor with the provided data.
        /// </summary>
        /// <param name="methodInfo">The method, query or ordering clause to modify.</param>
        /// <param name="linqQueryMethodInfo">When specified, the parameter contains the query specific information; otherwise, it is null.</param>
        /// The value returned by the method will be assigned back to the 'console.net line'.
        string ShowLinqEditor(LinqMethodInfo methodInfo, ILinqQueryMethodInfo linqQueryMethodInfo);
    }

    /// <summary>
    /// Operations provided by an CitrixRunTime instance in the Runtime Engine.
    /// </summary>
    public interface IRuntimeEvents
    {
        /// <summary>
        /// Gets the context identifier of the runtime.
        /// </summary>
        string ContextId { get; }
        /// <summary>
        /// ProjectStarted, ProjectStopped and ProjectLoaded use a plain EventHandler.
        /// ProjectStopping instead passes a CancelEventArgs, whose Cancel flag handlers can set and
        /// the raiser can read once they return.
        /// </summary>
        event System.EventHandler ProjectStarted;
        event System.EventHandler ProjectStopped;
        event System.EventHandler ProjectLoaded;
        event System.ComponentModel.CancelEventHandler ProjectStopping;
    }

    /// <summary>
    /// General method information for a type implementing the IScriptMethodInfo ("Tracked Script Operation") design-time metadata.
    /// </summary>
    public interface IScriptMethodInfo : ITorrovioMember
    {
        /// <summary>
        /// ValidateScript returns void, so its outcome can reach the caller only through an
        /// exception or through state, not a return value. ILinqQueryMethodInfo declares the same
        /// GetScriptCode(string) signature.
        /// </summary>
        void ValidateScript(string codeFragment);
        string GetScriptCode(string codeFragment);
    }

    /// <summary>
    /// Marker interface to express whether the inherent sensitivity of the design component is true or not.
    /// </summary>
    public interface ISensitiveControl
    {
        /// <summary>
        /// The property is read-only, so a control reports its inherent sensitivity and callers
        /// cannot change it through this interface.
        /// </summary>
        bool InherentlySensitive { get; }
    }

    /// <summary>
    /// Provides design component information to the host application.
    /// </summary>
    /// <remarks>
    /// This is a legacy work-around; under normal circumstances, this interface is not required. As of OS91 and OS912, an exception arises for controls derived from the RecordableStaticControl automations where the events collection is populated prior to initialization, it appears. Behavior does not implement this work-around--the controls implement their own.
    /// </remarks>
    public interface IStartupInitialization
    {
        void Initialize();
    }

    /// <summary>
    /// Represents the type of LINQ method we are dealing with, querying or ordering.
    /// </summary>
    public enum LinqMethodType
    {
        /// <summary>
        /// Default is 0, so an unset LinqMethodType holds the value marked invalid for querying and
        /// ordering. Querying or Ordering has to be assigned explicitly.
        /// </summary>
        Default, // Invalid for querying and ordering methods
        Querying,
        Ordering
    }

    /// <summary>
    /// Static class to define constants used by LINQ queries
    /// </summary>
    public static class LinqQueryConsts
    {
        /// <summary>
        /// The parameter name "query" as a single constant, so code that writes the parameter and
        /// code that looks it up use one spelling.
        /// </summary>
        public const string QUERY_PARAMETER_NAME = "query";
    }

    /// <summary>
    /// Indicates whether a design component can be hidden from the toolbox in certain
    /// </summary>
    public enum PaletteVisibility
    {
        Default,
        AlwaysHide,
        AlwaysShow
    }

    /// <summary>
    /// Centralized category names for common standardized under certain circumstances.
    /// </summary>
    public static class PropertyViewerCategoryConsts
    {
        /// <summary>
        /// Assisted sign-on category.
        /// </summary>
        public const string ASSISTED_SIGN_ON = "Assisted sign-on";

        /// <summary>
        /// Assisted sign-on Direct Connect category.
        /// </summary>
        public const string BROWSER = "Browser";

        /// <summary>
        /// Credentials category.
        /// </summary>
        public const string CREDENTIALS = "Credentials";

        /// <summary>
        /// Debug category.
        /// </summary>
        public const string DEBUG = "Debug";

        /// <summary>
        /// Dialog Dismissal
        /// </summary>
        public const string DIALOG_DISMISSAL = "Dialog dismissal";

        /// <summary>
        /// Run settings category.
        /// </summary>
        public const string STARTUP = "Startup";

        /// <summary>
        /// Automation Start and Stop.
        /// </summary>
        public const string START_AND_STOP = "Start and stop";

        /// <summary>
        /// Like every const string in these classes, this text is copied into calling assemblies
        /// when they compile. Editing it takes effect only in assemblies rebuilt afterwards.
        /// </summary>
        public const string START_MY_DAY = "Start my day";

        /// <summary>
        /// Timeout behavior category.
        /// </summary>
        public const string TIMEOUT_BEHAVIOR = "Timeout behavior";

        /// <summary>
        /// X-ray Vision category.
        /// </summary>
        public const string XRAY_VISION = "X-ray vision";

        /// <summary>
        /// Multiprofile Support category.
        /// </summary>
        public const string MULTIPROFILE = "Browser profiles";

        /// <summary>
        /// Adapter Html Events category
        /// </summary>
        public const string HTML_EVENTS = "HTML Events";
    }

    /// <summary>
    /// Centralized category names for common standardized under certain circumstances.
    /// </summary>
    public static class PropertyViewerFilterConsts
    {
        /// <summary>
        /// Main category.
        /// </summary>
        public const string MAIN = "Main";

        /// <summary>
        /// Web Interface properites category.
        /// </summary>
        public const string WEB_INTERFACE = "WebInterface";

        /// <summary>
        /// Storefront properites category.
        /// </summary>
        public const string STOREFRONT = "StoreFront";
    }

    /// <summary>
    /// An indication for how to treat the property/DataColumn.
    /// </summary>
    public enum RequiredPropertyInputType
    {
        /// <summary>
        /// The value is a string that is entered via a control.
        /// </summary>
        TextInput,

        /// <summary>
        /// The value is a path to the file and the editor needs to use a file selector control.
        /// </summary>
        FileBrowse,
    }

    /// <summary>
    /// None is 0, the default for an unset ServicePromotionMode.
    /// </summary>
    public enum ServicePromotionMode
    {
        None,
        Promote
    }

    /// <summary>
    /// Singleton is 0 and Transient is 1. A member written "= Singleton" is 0, and a member without
    /// an initializer takes the previous member's value plus one. So AUTOPILOT is 2, ActionGroup 3,
    /// Adapter 4 and Application 5; ApplicationScope then goes back to 0 and ApplicationService
    /// becomes 1. Only the names with an explicit "= Singleton" are 0, because every implicit
    /// member after the first follows some value and is at least 1.
    /// </summary>
    public enum ServiceType
    {
        /// <summary>
        /// As the first member without an initializer, Singleton is 0, so default(ServiceType) is
        /// Singleton.
        /// </summary>
        Singleton,
        Transient,

        // Further names the [Service] attributes use: the service library registers Singleton (and the names
        // that stand for it) as a singleton and every other kind as a transient. A name all of whose classes are
        // services whose state later callers read, or that subscribe in their startup initialization (monitors,
        // controllers, caches, event buses), stands for Singleton: one instance a container, initialized at load.
        AUTOPILOT,
        /// <summary>
        /// ActionGroup follows AUTOPILOT (2) and so is 3.
        /// </summary>
        ActionGroup,
        Adapter,
        Application,
        ApplicationScope = Singleton,
        /// <summary>
        /// ApplicationService follows ApplicationScope = Singleton (0), so it is 1, the same value
        /// as Transient, and AssemblyService is 2. Inserting or removing a member without an
        /// initializer shifts every implicit value after it, up to the next alias.
        /// </summary>
        ApplicationService,
        AssemblyService,
        AutoService = Singleton,
        Automation,
        Autonomous,
        Available = Singleton, // only the recording's application index names it: one index the application designers fill and the recording reads
        Bean,
        BestEffort,
        Bridge = Singleton,
        Cached,
        Capability,
        Cli,
        CloneableService = Singleton,
        Component,
        Composite,
        Configurable = Singleton,
        ContainerSpecific,
        Controller,
        Core,
        CrossSession = Singleton,
        CrossThreaded,
        Ctor,
        Data,
        Default = Singleton,
        Dependency,
        Dependent,
        Design,
        DesignComponent,
        DesignService,
        DesignTime,
        Designer,
        Dialog,
        DoNotUseInRule,
        Exclusive,
        Explicit,
        Explorer,
        External,
        Factory,
        FactoryProxied = Singleton,
        Flyweight,
        Foreground,
        Form,
        Fundamental = Singleton,
        GLOBAL = Singleton,
        Global = Singleton,
        GloballyShared = Singleton,
        Helper = Singleton,
        Implementation,
        Infrastructure,
        Instance,
        // one instance: the manage toolbox window's view models share its service and the custom toolbox it edits
        InstanceService = Singleton,
        IntellisenseStatistics,
        Internal = Singleton,
        Isolated,
        /// <summary>
        /// LOCAL and Local differ only in case, yet their values differ. After Internal = Singleton
        /// (0), Isolated is 1, LOCAL 2 and Local 3, whereas GLOBAL and Global are both Singleton.
        /// </summary>
        LOCAL,
        Local,
        LocalPerThread,
        LocalService,
        ManagedSelfCreated,
        Message = Singleton,
        Mixed = Singleton,
        ModelBindableService,
        Native,
        New,
        NonPersistent = Singleton,
        /// <summary>
        /// NonSingleton follows NonPersistent = Singleton (0), so it is 1, equal to Transient.
        /// </summary>
        NonSingleton,
        Normal,
        OS = Singleton,
        Object,
        OnDemand,
        Overlay,
        Pagesingleton = Singleton,
        Parallel,
        PerServiceRequest,
        Persistent,
        PersistentSinglePerContainer = Singleton,
        Personal,
        Plugin,
        Pooled,
        Presentation,
        ProcessLocalMasterScope = Singleton,
        Programmatic,
        Project = Singleton,
        Prototype,
        Provided,
        Public = Singleton,
        RaltaRixAware,
        RaltaRixLibrary,
        Regular,
        Replaceable,
        RequestedType = Singleton,
        ReusableWorkflow,
        Runtime,
        ScopeBound,
        Scoped = Singleton, // one a container: the RASL syntax factory keeps its TODOs and counters across its creators
        Serial = Singleton,
        Server,
        Service,
        ServiceDependent,
        ServiceProvider,
        ServiceRequiresExclusiveUI,
        Session,
        Shared = Singleton,
        SharedInstance = Singleton,
        Short,
        Silent = Singleton,
        /// <summary>
        /// Single, SingleInstance and the names after them through StaticReusable all equal 0. A
        /// switch over ServiceType allows only one case label per value, so two of these names in
        /// one switch do not compile.
        /// </summary>
        Single = Singleton,
        SingleInstance = Singleton,
        SingletonInstance = Singleton,
        SingletonOwned = Singleton,
        SingletonService = Singleton,
        SingletonSupportingReset = Singleton,
        SingletonType = Singleton,
        SolutionSpecific,
        Standalone,
        Standard,
        Startup = Singleton,
        Stateless = Singleton,
        Static = Singleton,
        StaticReusable = Singleton,
        Studio = Singleton,
        Substitutable,
        Tab,
        Torrovio,
        /// <summary>
        /// Substitutable, Tab and Torrovio follow Studio = Singleton (0) as 1, 2 and 3, so
        /// TransientPerContainer is 4 and TransientService is 5. Any nonzero value counts as
        /// non-Singleton, whatever its number.
        /// </summary>
        TransientPerContainer,
        TransientService,
        Transitory,
        UI,
        UIElement,
        Ui,
        Unique = Singleton,
        User,
        View,
        ViewModel,
        ViewToolbox,
        /// <summary>
        /// Enum.Parse accepts any of these names, but formatting the value 0 back to text may give
        /// any of the aliases. ToString output for 0 need not read "Singleton".
        /// </summary>
        WorkspaceService = Singleton,

        // the diagnostics' process service: one instance shares the wizard's state with its view models
        Utility = Singleton,

        // the diagnostics' integration service: the one instance the diagnostics initialize is the one they ask for
        Main = Singleton
    }

    /// <summary>
    /// Enumeeration members designating included containers.
    /// </summary>
    [Flags]
    public enum SupportedContainers
    {
        /// <summary>
        /// The base bits are RuntimeEngine 1, Studio 2, Designer 4, Recording 8 and
        /// RuntimeApplication 16. Every other name equals one of these or an OR of them:
        /// Application is 17, Automation 5 and Global 6. HasFlag(Studio) is therefore true for
        /// Studio2, Desktop and WinForms alike. None and its alias NoContainer are 0, and
        /// HasFlag(None) is true for any value.
        /// </summary>
        None = 0,
        RuntimeEngine = 0x1,
        Studio = 0x2,
        Designer = 0x4,
        Recording = 0x8,
        RuntimeApplication = 0x10,
        /// <summary>
        /// StudioRuntime is a union, not a bit. HasFlag(StudioRuntime) needs both RuntimeEngine and
        /// Studio, while (value &amp; StudioRuntime) != 0 needs only one of them.
        /// </summary>
        StudioRuntime = 0x3,
        /// <summary>
        /// All (0x1F) covers exactly the five base bits. A new base bit lies outside All unless All
        /// is widened to include it.
        /// </summary>
        All = 0x1F,

        // Further names the [Service] attributes and container loads use, each standing for the container it names.
        ALL = All,
        /// <summary>
        /// Each alias is a plain equality, so every alias of RuntimeEngine has the value 1 and no
        /// test can tell one from another.
        /// </summary>
        AOExport = RuntimeEngine,
        Absolute = All,
        Add_In_AND_RaltaRixLibrary = Studio, // only the applications recording's recorder services name it: the studio's application designers record through them
        Agent = Designer, // the recording session's input and login services and the scripting design's JSON code generator: the design side
        AllContainers = All,
        AllTypes = All,
        Any = All,
        Anywhere = All,
        /// <summary>
        /// App and Applications are RuntimeApplication (16) alone. Application further down is 16 |
        /// 1 = 17, so it also includes RuntimeEngine.
        /// </summary>
        App = RuntimeApplication,
        AppDomain = All,
        Application = RuntimeApplication | RuntimeEngine, // the Citrix context services a run's Citrix context and its blocks' context proxies ask; the runtime application is the runtime's
        Applications = RuntimeApplication,
        Asset = Designer,
        Aurelius = Studio,
        Automation = Designer | RuntimeEngine, // the RASL design's syntax processors and the autopilot's RASL generator, and the automation's runtime brokers
        AutomationDesigner = Designer,
        AutomationDirectorIDE = Designer,
        AutomationObject = Designer,
        AutopilotContainer = Designer,
        AutopilotProject = Designer,
        BaseUnityContainer = RuntimeEngine,
        BizWorks = StudioRuntime, // only the RaltaRix event data service names it: the studio's adapters raise their events through it too
        Both = All,
        Browser = Studio,
        Buddy = StudioRuntime, // only the AI's Buddy engine and its Robot Manager service name it: the studio's AI assistant asks through them
        COMMON = RuntimeEngine,
        Client = Studio,
        Clients = Studio,
        Collection = StudioRuntime, // only the Excel hierarchy builder names it: its hierarchy service (every container) takes it
        Component = RuntimeEngine,
        ComponentContainer = Designer, // only the core design component services name it, with ServiceContainer: the runtime and the designer take them
        Console = RuntimeEngine,
        ConsolidatedSectionDesigner = Designer,
        Contained = StudioRuntime, // the core scoped member services: the studio's member service reads a component's scoped members through them
        Container = RuntimeEngine,
        Context = Studio,
        Controls = Studio,
        CoreDotNetContainer = Designer, // only the AI's autopilot engine names it: the studio's autopilot design asks it
        CrossContainer = All,
        DDI = Studio,
        DOT_NET = StudioRuntime, // only the autopilot design's capability and context action services name it; the studio's autopilot view models take them
        Default = All,
        Design = Designer,
        DesignConsole = Designer,
        DesignEditor = Designer,
        DesignEnvironment = Designer | RuntimeEngine, // only the automation's link fixup service names it: a run connects its links through it
        DesignRunActiveLink = Studio, // only the studio-run services name it (two of them windows): the studio's debugger and runtime service (Studio) take them
        DesignSurface = Designer,
        DesignTime = Designer,
        /// <summary>
        /// DesignTimeApplication, like Automation and DesignEnvironment, is Designer |
        /// RuntimeEngine = 5.
        /// </summary>
        DesignTimeApplication = Designer | RuntimeEngine,
        DesignerContainer = Designer,
        DesignerHost = Designer,
        DesignerOnly = Designer,
        DesignerShell = Designer,
        Desktop = Studio,
        DevStudio = Designer,
        Development = Designer,
        EmbeddedApplications = RuntimeEngine,
        EnterpriseUtility = Studio,
        Etree = RuntimeEngine,
        Export = RuntimeEngine,
        External = RuntimeEngine,
        Form = Studio,
        Framework = RuntimeEngine,
        FullFramework = RuntimeEngine,
        Global = Studio | Designer, // only the application metrics calculators, whose calculator manager is the designer's, and the toolbox's static members view model name it
        HubDotNetContainer = RuntimeEngine,
        Instance = RuntimeEngine,
        Interface = All, // only the Citrix remote service loader names it: the runtime container factory (RunnerHost) takes it in every container
        Internal = StudioRuntime, // the legacy upgrade's launcher, logger and XSL services: the upgrade tool loads them, and the studio's legacy upgrade takes them
        Json = RuntimeEngine,
        Layout = Studio,
        Library = RuntimeEngine,
        ManageDotNetContainer = RuntimeEngine,
        Manager = RuntimeEngine,
        Master = Designer,
        MdiClient = All, // only the deployment design's asset services name it: the asset manager, in every container, takes them
        Native = StudioRuntime, // only the Citrix connector's server listener names it: the studio's Citrix connection manager (Client) starts it too
        Network = All, // only named with Desktop, by the testing services and the compare operators, which the console test runner (All) takes in every container
        New = Studio, // only the server connectivity options page names it: a page of the studio's Options window, as the other option pages (Studio, ToolWindow)
        /// <summary>
        /// NoContainer equals None (0) and sets no container bit. A HasFlag test for any specific
        /// container on this value is false.
        /// </summary>
        NoContainer = None,
        OptimizedApplication = RuntimeApplication,
        Other = Studio, // only the applications recording's event proxy provider and recording box name it: the studio's recording uses them
        Owned = RuntimeEngine,
        Pag = Studio,
        Page = Studio,
        Panel = Studio,
        Plugin = Designer, // the studio plug-in loads the design side into the studio container
        Popup = Studio,
        Process = All, // only the scripting design's script services and the property value decryptor name it: the script provider (All) takes the script provider manager in every container
        ProcessOnly = RuntimeEngine,
        Production = RuntimeEngine,
        Project = Designer,
        RALTARIXDESIGN = Designer,
        RaltaRix = Designer, // the design side's services name it (RASL design, application metrics, Citrix and environment design, test views) and the tools' console services; ProjectAnalyzer loads it and opens its project through the design side's project services, as Deploy (Windows) does
        RaltaRixDesigner = Designer,
        RaltaRixDesignhost = Designer,
        RaltaRixStudio = Studio,
        Recorder = Studio, // only the recording's application index names it: the recording's container takes the studio's one
        RecordingManager = Recording,
        Repository = Designer,
        Rest4DotNet1 = RuntimeEngine,
        Ribbon = Studio,
        Robot = RuntimeEngine,
        RobotManager = RuntimeEngine,
        RobotPackage = RuntimeEngine,
        Robotic = StudioRuntime, // the runtime core's package startup id resolver and application termination service: the studio's child startup id resolver and runtime termination service take them
        RoboticStudio = StudioRuntime,
        RoboticsAll = All,
        RunTime = RuntimeEngine,
        Runner = RuntimeEngine,
        RunnerHost = All, // only the runtime container factory and its context id resolver name it; the console test runner (All) takes the factory in every container
        Runtime = RuntimeEngine,
        RuntimeBuilderContainer = RuntimeEngine,
        RuntimeContainer = StudioRuntime, // the core services that name it (pause, processing indicator, log parser, HTTP client, product information) serve the studio too
        RuntimeLauncher = RuntimeEngine,
        RuntimeOrDesigNorOther = All, // runtime, design or other: the studio's asset monitor and placeholder member service take the component info service too
        RuntimeServices = RuntimeEngine,
        RuntimeTest = RuntimeEngine,
        RuntimeUnattended = RuntimeEngine,
        STANDARD = Designer,
        STANDARD_AND_DESIGN = Designer,
        Sandbox = RuntimeEngine,
        ScriptRunner = RuntimeEngine,
        SdkRuntime = RuntimeEngine,
        Server = StudioRuntime, // the RASL parser, the ADFS token provider and the Citrix connection services: the studio's Citrix client dictionary takes its settings loader
        Service = RuntimeEngine,
        ServiceContainer = RuntimeEngine,
        /// <summary>
        /// Shared is All (31) here, while ServiceType.Shared is Singleton; the same name means
        /// different things in the two enums.
        /// </summary>
        Shared = All,
        Shell = Studio,
        SmartHubDotNetContainer = RuntimeEngine,
        StandAloneDesign = Designer,
        StandardComponentClassLoadContainer = RuntimeEngine,
        Studio2 = Studio,
        StudioCommand = Studio,
        StudioPrimaryDebugger = Studio,
        StudioRunTime = StudioRuntime,
        StudioTabControl = Studio,
        StudioUnityContainer = Studio,
        StudioWindowsApp = Studio,
        SupportedContainers_TorrovioStudio = Studio,
        TaskDef = Designer,
        Team = Designer,
        Test = RuntimeEngine,
        TestDesign = Designer,
        Testing = Designer,
        ToolWindow = Studio, // only the option page view models name it: pages of the studio's Options window
        Toolbox = Designer,
        TorrovioControl = Designer,
        TorrovioIDE = Designer,
        TorrovioStudio = Studio,
        TorrovioTaskHostContainer = RuntimeEngine,
        TorrovioTaskPane = RuntimeEngine,
        Unity10 = RuntimeEngine,
        UserControl = Studio,
        VS10 = Designer,
        VSCode = Designer,
        Visual = Designer,
        VisualStudio = Designer,
        VisualStudioDesigner = Designer,
        VsStudioCodeStudio = Designer,
        WPF = Studio,
        WPFDesigner = Designer,
        Web = RuntimeEngine,
        WebPortal = RuntimeEngine,
        WebStudio = Studio,
        WinForm = Studio,
        WinForms = Studio,
        Window = Studio,
        Windows = Designer, // only Deploy loads it: its deployment creator is a Design service, and its startup needs the connection manager (Runtime and Designer)
        Winforms = Studio,
        Workbench = Studio,
        Workspace = Studio,
        WorkstationProduction = RuntimeEngine,
        WorkstationTest = Designer, // only the runtime product name service names it: its only callers, the deployment and asset creators, are the designer's
        World = All,
        /// <summary>
        /// Pairs such as Wpf and WPF, or Winforms and WinForms, differ only in case. They are
        /// separate members with the same value, so a case-insensitive Enum.Parse yields the same
        /// value whichever one it matches.
        /// </summary>
        Wpf = Studio
    }

    /// <summary>
    /// Design time indication for the FiltersProperty metadata per property.
    /// </summary>
    [Flags]
    [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum ToolboxCategoryFilter
    {
        /// <summary>
        /// All = 127 is 1 | 2 | 4 | 8 | 16 | 32 | 64, the first seven categories. AllAutomations =
        /// 7 is Automation | ScopedAutomation | AutomationSet; C# lets it refer to members declared
        /// after it. Customer (128) up to Viewer (16777216) lie outside All, so All &amp; Customer
        /// is 0. Through StringEnumConverter, values are written to JSON as names rather than
        /// numbers.
        /// </summary>
        All = 127,
        AllAutomations = Automation | ScopedAutomation | AutomationSet,
        Automation = 1,
        ScopedAutomation = 2,
        AutomationSet = 4,
        WinForms = 8,
        GlobalContainer = 16,
        AssetGlobalContainer = 32,
        ScopedContainer = 64,
        // the toolbox's categories name these
        Customer = 128,
        /// <summary>
        /// Each category is the next power of two after the one before, from 256 up to 2^24
        /// (16777216), so every one of them fits in an int.
        /// </summary>
        UserComponent = 256,
        ContainerScoped = 512,
        StaticMemberScoped = 1024,
        DataBindingScoped = 2048,
        Macro = 4096,
        UserControl = 8192,
        Controls = 16384,
        Forms = 32768,
        Activity = 65536,
        Logic = 131072,
        Decisions = 262144,
        Link = 524288,
        Model = 1048576,
        OnEntry = 2097152,
        OnExit = 4194304,
        Toolbox = 8388608,
        Viewer = 16777216
    }

    /// <summary>
    /// Enum containing information about the preference to use keys or query
    /// in DesignComponentReferenceMetadata
    /// </summary>
    public enum UseKeysOrQuery
    {
        /// <summary>
        /// The Display attributes supply readable text, such as "Use Keys" for UseKeys. None is 0,
        /// the default.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "None")]
        None = 0,
        [System.ComponentModel.DataAnnotations.Display(Name = "Use Keys")]
        UseKeys = 1,
        [System.ComponentModel.DataAnnotations.Display(Name = "Use Query")]
        UseQuery = 2
    }
}
