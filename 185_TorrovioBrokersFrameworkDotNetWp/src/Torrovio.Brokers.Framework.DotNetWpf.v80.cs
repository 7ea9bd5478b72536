/* WPF pure Framework dll. */
using System;
using System.Windows;

namespace Torrovio.Brokers.Framework.DotNetWpf {
    using System.Collections.Generic;
    using System.Windows.Controls;

    using Torrovio.Xray;

    /// <summary>
    /// Builds and saves the master type attribute dictionary (TAD) for WPF. It passes the
    /// FrameworkElement base type and the WPF master file name to the base class, and overrides
    /// only the synthetic attributes attached to each control type.
    /// </summary>
    public class WpfMasterTypeAttributeDictionary : MasterTypeAttributeDictionaryBase {
        #region Class Fields

        /// <summary>
        /// Prefix for the method names written with every console message in this class.
        /// </summary>
        const string ClassName = "WpfMasterTypeAttributeDictionary";

        /// <summary>
        /// Computed once when the type is initialised and handed to the base constructor, so every
        /// instance writes to the same master file.
        /// </summary>
        private static string JSON_FILE_NAME = TypeAttributeDictionary.GetMasterFileName("WPF");

        /// <summary>
        /// An empty ignore list, so the base class is told to exclude no property names.
        /// </summary>
        private static readonly string[] sIgnorePropertyNames = {};

        /// <summary>
        /// Entry point for the generation of a TAD that includes all known properties and events
        /// for all known .NET Wpf controls.
        /// </summary>
        public static bool GenerateMasterTAD(global::RaltaRix.Services.IProjectXrayContentBridgeService service) {
            // Method label that prefixes every console line written by this call.
            string method = ClassName + ".GenerateMasterTAD";
            string summaryText;

            Console.WriteLine(method + ": Generating new WPF master TAD");

            // Any exception thrown by Generate or Save is caught below and reported with its type,
            // message and stack trace. The caller then gets false instead of an exception.
            try {
                var master = new WpfMasterTypeAttributeDictionary ();
                master.Generate (service);
                Console.WriteLine(method + ": WinForms master TAD generation complete.");
                // PropertiesAdded and TypesAdded are read after Generate has finished, so they
                // reflect the completed run.
                summaryText = (string.Format("{0}: {1} total properties added from {2} types", method, master.PropertiesAdded, master.TypesAdded));
                Console.WriteLine(summaryText);
                // Save runs only after Generate succeeded, and FileName is then reported as the
                // destination.
                master.Save();
                Console.WriteLine(method + ": TAD saved to " + master.FileName);
                return true;
            }
            catch (Exception e) {
                Console.WriteLine(string.Format("{0}: {1} while generating WPF master TAD: {2}", method, e.GetType(), e.Message));
                Console.WriteLine(e.StackTrace);
            }

            // Reached only when the try block threw.
            return false;
        }
        #endregion

        /// <summary>
        /// private constructor
        /// </summary>
        WpfMasterTypeAttributeDictionary() : base(JSON_FILE_NAME, sIgnorePropertyNames, BaseType) {
        }

        /// <summary>
        /// Root type handed to the base constructor; it marks where the control type scan begins in
        /// the WPF hierarchy.
        /// </summary>
        public static readonly Type BaseType = typeof(System.Windows.FrameworkElement);

        /// <summary>
        /// Every control type receives the same 15 layout, automation and child synthetics. Content
        /// controls also get Content Text and Image Path, and headered controls get Header Text.
        /// For example, a type that passes both the ContentControl check and the
        /// HeaderedContentControl check ends up with 15 + 2 + 1 = 18 entries.
        /// </summary>
        protected override List<SyntheticTypeAttribute> AddSyntheticsForControlType (Type controlType) {
            List<SyntheticTypeAttribute> synthetics;

            // A fresh list is built on every call, so callers may modify the result without
            // affecting other control types.
            synthetics = new List<SyntheticTypeAttribute> () {
                new SyntheticTypeAttribute ("Real Type Name"),
                new SyntheticTypeAttribute ("Child Names"),
                new SyntheticTypeAttribute ("Child Count"),
                new SyntheticTypeAttribute ("Initial Text"),
                new SyntheticTypeAttribute ("Z-Order"),
                new SyntheticTypeAttribute ("Dock"),
                new SyntheticTypeAttribute ("Child Index"),
                new SyntheticTypeAttribute ("Row"),
                new SyntheticTypeAttribute ("Row Span"),
                new SyntheticTypeAttribute ("Column"),
                new SyntheticTypeAttribute ("Column Span"),
                new SyntheticTypeAttribute ("Automation Id"),
                new SyntheticTypeAttribute ("Help Text"),
                new SyntheticTypeAttribute ("Labeled By"),
                new SyntheticTypeAttribute ("Access Key"),
            };

            if (IsSameOrSubclass (typeof(ContentControl), controlType)) {
                synthetics.Add (new SyntheticTypeAttribute ("Content Text"));
                synthetics.Add (new SyntheticTypeAttribute ("Image Path"));
            }
            // A single Header Text entry covers both headered item controls and headered content
            // controls, so it is never added twice.
            if (IsSameOrSubclass (typeof(HeaderedItemsControl), controlType) || IsSameOrSubclass (typeof(HeaderedContentControl), controlType)) {
                synthetics.Add (new SyntheticTypeAttribute ("Header Text"));
            }
            return synthetics;
        }
    }
}
namespace Torrovio.MethodDataEnums {
    /// <summary>
    /// All data necessary to run the OnPropertyChanged method on a Wpf Control instance
    /// </summary>
    public enum OnPropertyChangedData {
        /// <summary>
        /// The following information is needed in a dataset just to pull the dependency property value from the Instance.
        /// </summary>
        PropChange_GetValueFromArgument = 100,
        /// <summary>
        /// index into MethodDef that contains the proper dependency property name
        /// </summary>
        DependencyProperty = 101,
        /// <summary>
        /// Old value of the dependency property that is being changed
        /// </summary>
        OldValue = 102,
        /// <summary>
        /// New value of the dependency property that is being changed
        /// </summary>
        NewValue = 103

    }

    /// <summary>
    /// All data necessary to run a "set method" on a Wpf Control instance (where "set method" means change the value of any writable .NET property)
    /// </summary>
    enum SetMethodData {
        /// <summary>
        /// The following information is needed in a dataset just to pull the value from the Instance.
        /// </summary>
        Set_GetValueFromArgument = 100,
        /// <summary>
        /// index in MethodDef/args of the property name
        /// </summary>
        PropertyName = 101,
        /// <summary>
        /// index in MethodDef/args of an embedded method definition for getting the value from argument
        /// </summary>
        MethodDef = 102,
        /// <summary>
        /// index in MethodDef/args of an assembly name for getting the value from argument
        /// </summary>
        AssemblyName = 103,
    }

    /// <summary>
    /// All data necessary to run a method on a Wpf Control instance
    /// </summary>
    enum Common {
        /// <summary>
        /// This pointer for instance  (use when func is not static)
        /// </summary>
        ThisPtr = 0,
        /// <summary>
        /// Argument slots start at 1 because slot 0 is reserved for the instance pointer used by
        /// non-static calls.
        /// </summary>
        Arg0 = 1,
        Arg1 = 2,
        Arg2 = 3,
        Arg3 = 4,
        Arg4 = 5,
    }
}
namespace Torrovio.Xray {
    using global::RaltaRix.Diagnostics;
    /// <summary>
    /// Routes every message to the RaltaRix Diagnostic tracer after escaping braces. Critical goes
    /// out at the same error level as Error, and Event at the same verbose level as Verbose.
    /// </summary>
    internal static class Log {
        //
        // LOG MACROS
        //
        // The following macros are used to perform logging to the RaltaRix framework.
        //

        public static void Verbose(string msg) {
            // Doubling braces keeps caller text from being read as composite-format placeholders
            // by the trace methods.
            msg = SafeFormatString(msg);
            Diagnostic.TraceVerbose(msg);
        }

        public static void Info(string msg) {
            msg = SafeFormatString(msg);
            Diagnostic.TraceInfo(msg);
        }

        public static void Warning(string msg) {
            msg = SafeFormatString(msg);
            Diagnostic.TraceWarning(msg);
        }

        public static void Error(string msg) {
            msg = SafeFormatString(msg);
            Diagnostic.TraceError(msg);
        }

        public static void Critical(string msg) {
            msg = SafeFormatString(msg);
            // Critical has no separate level here and is traced exactly like Error.
            Diagnostic.TraceError(msg);
        }

        public static void Event(string msg) {
            msg = SafeFormatString(msg);
            // Events are logged at verbose level, alongside Verbose messages.
            Diagnostic.TraceVerbose(msg);
        }

        /// <summary>
        /// Turns each brace into a pair of braces. For example, "a{0}b" becomes "a{{0}}b". Null and
        /// empty input is returned unchanged.
        /// </summary>
        private static string SafeFormatString(string unsafeString) {
            if (!string.IsNullOrEmpty(unsafeString)) {
                return unsafeString.Replace("{", "{{").Replace("}", "}}");
            };
            return unsafeString;
        }
    }
}
namespace Translators.DotNet.Common
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Drawing;
    using System.Diagnostics;
    using System.Reflection;

    // internal
    using Torrovio.Brokers.Platform.DotNet;
    using Torrovio.Memory;
    using Torrovio.Xray;
    using Torrovio.Xray.Service;
    using Torrovio.Xray.DotNet;
    using System.Windows.Controls;
    using Newtonsoft.Json.Linq;
    using Torrovio.Remoting;
    using System.Windows;

    using AdapterRequestMessage = Torrovio.Interop.AdapterRequestMessage;
    using ScoutInterop = Torrovio.Interop.ScoutInterop;

    /// <summary>
    /// Abstract base translator class for the creation of different .NET UI Frameworks.
    /// Provides implementation for most DotNet.Virtual.CustomTranslator methods that are
    /// not framework specific
    /// </summary>
    public abstract class FrameworkBrokerBase : IFrameworkBroker, RaltaRix.Translators.IFrameworkEvents, IFrameworkServices {
        /// <summary>
        /// Prefix used for Adapter TAD names.
        /// </summary>
        const string ADAPTER_TAD_BASE_NAME = "Torrovio.Adapter.";
        /// <summary>
        /// Prefix for the method labels used in trace output.
        /// </summary>
        const string ClassName = "FrameworkBrokerBase";

        /// <summary>
        /// Maps an attribute name to a custom getter. GetAttributeValue looks here before falling
        /// back to property reflection. The entries are filled by the subclass's
        /// AddAttributeDelegates during InitializeXrayVision.
        /// </summary>
        protected Dictionary<string, GetAttributeValueDelegate> mAttributeDelegates = new Dictionary<string, GetAttributeValueDelegate>();

        /// <summary>
        /// Lazily filled cache of the semicolon-separated identifier property names from the
        /// "Control Id" technique. It stays empty, and the lookup is retried, until that technique
        /// is found.
        /// </summary>
        string mControlIdPropertyNames;
        /// <summary>
        /// Lazily computed from FrameworkName on first read of DefaultTadFileName.
        /// </summary>
        string mDefaultTadFileName;
        /// <summary>
        /// The broker object.
        /// </summary>
        protected IPlatformBroker mPlatformBroker;
        /// <summary>
        /// Filled by GetAdvancedConfigJson in the constructor; a failed read is only traced.
        /// </summary>
        protected string mAdvancedConfigJson;
        protected string mTemplateTadFileName;
        /// <summary>
        /// Set in the constructor to the inverse of the SourceIsPackage flag, and only when the
        /// XRayConfiguration property was read successfully.
        /// </summary>
        protected bool mInDesign = false;
        /// <summary>
        /// Captures the last Identification Mode requested by the Adapter.
        /// This will be true if we are currently attempting to identify a control
        /// by its XY (meaning the Adapter does not have a cached reference to this
        /// control which it uses when it isn't running Interactive Identification Mode).
        /// The Translator will also read this boolean to see if it should capture the
        /// resulting test elements (while running Interactive Identification Mode).
        /// </summary>
        protected bool mInIdentificationMode = false;
        protected bool mInVerificationMode = false;
        protected string mAdapterName;
        /// <summary>
        /// Set from EnableXrayVision only when the configuration was read. It stays false
        /// otherwise, which skips all Xray setup in the constructor.
        /// </summary>
        protected bool mXrayVisionEnabled;
        /// <summary>
        /// Taken from XrayConfig.Enabled after the master Xray loads. XrayVisionEnabled requires
        /// both this flag and mXrayVisionEnabled.
        /// </summary>
        protected bool mXrayVisionFrameworkEnabled;
        protected bool mXrayVisionTabEnabled;
        /// <summary>
        /// Created in the constructor only when vision is enabled and Xray is not yet initialised.
        /// Which implementation is created depends on design mode and on the Xray source.
        /// </summary>
        protected RaltaRix.Services.IProjectXrayContentBridgeService
            mProjectXrayContentBridgeService;
        /// <summary>
        /// Flags are OR-ed in during construction, based on design mode and the self-healing
        /// setting.
        /// </summary>
        protected XrayOperationModes mXrayOperationModes;

        #region Abstract members

        public abstract void MethodCalledNotification(RaltaRix.Translators.DotNetUiFramework uiFramework, RaltaRix.Translators.DotNetMethod method);
        public abstract bool WindowCreatedNotification(IntPtr hwnd, bool beforeAdapter);
        public abstract bool WindowDestroyedNotification(IntPtr hwnd);
        public abstract string Name { get; }
        public abstract DotNetTranslator[] ConfiguredTranslators { get; }
        public abstract bool IsFrameworkWindow(IntPtr hwnd, string className);
        public abstract bool UntrackControl(object o);
        public abstract IntPtr GetTopLevelHwndForObject(ulong objectId);
        public abstract bool AddHostedControls(object control, IpcUri parentUri, IntPtr hwnd);
        public abstract void RemoveHostedControls(object control);
        public abstract string FrameworkName { get; }
        public abstract string GetContainerUniqueIdentifier(object control);
        public abstract string GetDefaultLabel(object control);
        public abstract bool IsTopLevel(object control);
        public abstract bool IsContainer(object control);
        public abstract bool IsFrameworkContainer(object control);
        public abstract bool GetUnderlyingTypeName(object control, out string realTypeName);
        public abstract bool HasChildControls(object container);
        public abstract object[] GetChildControls(object container);
        public abstract object GetParent(object instance);
        public abstract bool IsVisible(object instance);
        public abstract void DeferToVisible(object instance);
        public abstract bool IsCompatible(Ghost ghost, object instance);
        public abstract Dictionary<object, ControlRect> GetChildRects(object container, out int width, out int height);
        public abstract bool GetRect(object instance, out ControlRect rect);
        /// <summary>
        /// Invoked from InitializeXrayVision just before control identification starts. Any getters
        /// it places in mAttributeDelegates are therefore in place before identification runs.
        /// </summary>
        protected abstract void AddAttributeDelegates();

        #endregion

        #region Constructors

        /// <summary>
        /// Reads the adapter's XRayConfiguration JSON to set design mode and the vision flags. It
        /// then loads the advanced configuration and, when vision is on, creates the content
        /// bridge, opens the master Xray and applies its configuration. Express native types are
        /// loaded last.
        /// </summary>
        public FrameworkBrokerBase() {
            string method = ClassName + ".FrameworkBrokerBase";

            // Must be assigned first, because ReadAdapterProperty and BrokerDescription both
            // dereference the platform broker.
            mPlatformBroker = BrokerMain.Instance;
            Trace.WriteLine("**A");

            bool readPropertyError;

            // Null source defaults survive whenever the matching JSON key is missing, because
            // ParseStringConfiguration takes them by ref and leaves them unchanged on failure.
            string readXraySource = null;
            string readTADSource = null;
            bool workspaceScanFlag;
            bool autoHealingNativeAttributesFlag = false;

            string readXrayConfigProperty = ReadAdapterProperty<string>(
                AdapterRequestMessage.ItemName.XRayConfiguration,
                out readPropertyError);
            
            // On a failed read nothing is parsed, so mInDesign and both vision flags keep their
            // false defaults.
            if (readPropertyError) {
                ScoutInterop.Trace(Torrovio.Interop.TraceSource.AppAndBroker,
                    Torrovio.Interop.TraceLevel.Warning,
                    method + ": AdapterRequestMessage failed for XrayConfiguration");

                // set the readXrayConfigProperty to null, so that the translator doesnt use the older value sent by the Adapter Java class
                readXrayConfigProperty = null;
            }

            else {
                Trace.WriteLine("**B");

                // ParseBoolConfiguration outputs false on any failure. A missing SourceIsPackage
                // key therefore gives workspaceScanFlag false, which makes mInDesign true.
                XRayConfigurationHelper.ParseBoolConfiguration(readXrayConfigProperty,
                    "SourceIsPackage", out workspaceScanFlag);
                XRayConfigurationHelper.ParseStringConfiguration(readXrayConfigProperty,
                    "XRaySource", ref readXraySource);
                XRayConfigurationHelper.ParseStringConfiguration(readXrayConfigProperty,
                    "DefaultTADSource", ref readTADSource);
                XRayConfigurationHelper.ParseBoolConfiguration(readXrayConfigProperty, "EnableXrayVision", out mXrayVisionEnabled);
                XRayConfigurationHelper.ParseBoolConfiguration(readXrayConfigProperty, "EnableXrayVisionTab", out mXrayVisionTabEnabled);
                XRayConfigurationHelper.ParseBoolConfiguration(readXrayConfigProperty, "ShouldSelfHealingBeEnabled", out autoHealingNativeAttributesFlag);

                mInDesign = !workspaceScanFlag;
            }

            Trace.WriteLine("**C");

            // A failure here is only traced; construction continues with mAdvancedConfigJson as
            // the helper left it.
            if (!AdvancedConfigurationHelper.GetAdvancedConfigJson(
                mPlatformBroker.VirtualBroker.ReponseWindowHandle,
                out mAdvancedConfigJson)) {
                ScoutInterop.Trace(Torrovio.Interop.TraceSource.AppAndBroker,
                    Torrovio.Interop.TraceLevel.Warning,
                    method + ": Failed to read the AdvancedConfiguration property, the WinForms IdleTimer will not be used");
            }

            Trace.WriteLine("**D");

            // Guarded by XrayMain.XrayInitialized, so the content bridge and master Xray are set
            // up only while Xray is not yet initialised.
            if (mXrayVisionEnabled && !XrayMain.XrayInitialized) {
                Trace.WriteLine("**E");

                // Only instantiate this XRay's FileContentBridgeService once.
                if (InDesign) {
                    mProjectXrayContentBridgeService = new DesignFileContentBridgeService(
                        readXraySource,
                        readTADSource);
                } else if (string.IsNullOrEmpty(readXraySource)) {
                    mProjectXrayContentBridgeService = new RemoteRuntimeFileContentBridgeService(
                        mPlatformBroker.VirtualBroker.ReponseWindowHandle);
                } else {
                    mProjectXrayContentBridgeService = new RuntimeFileContentBridgeService(
                        readXraySource);
                }

                // The component id is the executable name without its extension; for example,
                // C:\apps\Foo.exe yields "Foo".
                string exeName = Process.GetCurrentProcess().MainModule.FileName;
                XrayFileSearchResult status;
                XrayMaster masterXray = XrayMaster.OpenOrCreateByComponentId(
                    System.IO.Path.GetFileNameWithoutExtension(exeName),
                    mProjectXrayContentBridgeService,
                    mInDesign,
                    true,
                    out status);

                Trace.WriteLine("**F");
                
                // If no master Xray is returned, mXrayVisionFrameworkEnabled stays false, so
                // XrayVisionEnabled reports false.
                if (masterXray != null) {
                    // Only a successful load updates the framework flag from XrayConfig.Enabled.
                    if(XrayConfig.Load(masterXray)) {                
                        mXrayVisionFrameworkEnabled = XrayConfig.Enabled;
                    }

                    // Design mode always turns on both self-healing modes. At runtime they are
                    // turned on only when ShouldSelfHealingBeEnabled parsed as true.
                    if (InDesign) {
                        mXrayOperationModes |= XrayOperationModes.IsDesign |
                            XrayOperationModes.SelfHealPerApp | XrayOperationModes.SelfHealPerSession;
                    }
                    else if (!readPropertyError) {
                        if (autoHealingNativeAttributesFlag) {
                            mXrayOperationModes |= XrayOperationModes.SelfHealPerApp | XrayOperationModes.SelfHealPerSession;
                        }
                    }
                    else {
                        ScoutInterop.Trace(Torrovio.Interop.TraceSource.AppAndBroker,
                            Torrovio.Interop.TraceLevel.Warning,
                            method + ": AdapterRequestMessage failed for RuntimeSelfHealingEnabled");
                        autoHealingNativeAttributesFlag = false;
                    }

                    // Delegate registration and control identification happen only when the loaded
                    // configuration enables the framework.
                    if(mXrayVisionFrameworkEnabled) {
                        InitializeXrayVision(masterXray);
                    }
                }
            }

            // Runs on every construction, whatever the Xray outcome, since it needs only the
            // platform broker.
            SetupExpressNativeTypes();
        }

        /// <summary>
        /// Static field holding a delegate to TranslatorMessageProcEx, typed as an OSWindowProcEx.
        /// </summary>
        protected static RaltaRix.Translators.DotNet.Virtual.OSWindowProcEx
          TranslatorMessageProcExDelegate = TranslatorMessageProcEx;

        /// <summary>
        /// Should go in platform broker translator manager and be called on any top-level
        /// window managed by the platform broker. However right now it's called once in the
        /// DO constructor.
        /// </summary>
        /// <param name="e"></param>
        /// <param name="cancel"></param>
        /// <param name="result"></param>
        protected static void TranslatorMessageProcEx(
          ref RaltaRix.Translators.DotNet.Virtual.MessageNotification e,
          ref bool cancel,
          ref IntPtr result) {

            string method = ClassName + ".TranslatorMessageProcEx";

            try {
                IPlatformBroker brokerMain = BrokerMain.Instance;

                // Only the IPC invoke message is acted on. cancel is set before the invoke service
                // is even looked up, so the message counts as handled even when the invoke service
                // is missing or the call fails.
                if (e.Message == brokerMain.VirtualBroker.WM_OS_IPC_INVOKE) {
                    cancel = true;

                    var invoke = brokerMain.VirtualBroker.InvokeManagementService as IWindowsMessageInvoke;

                    if (invoke != null) {
                        // The message WParam is wrapped as an IpcPointer and passed to the invoke
                        // service as the request.
                        var invokeRequest = new Torrovio.Interop.IpcPointer(e.WParam);

                        if (invoke.HandleMethodInvoke(invokeRequest)) {
                            // A handled invoke returns the fixed value 0xABAB immediately. Every
                            // other path falls through and ends with a zero result.
                            result = new IntPtr(unchecked((int)0xABAB));
                            return;
                        }
                    }
                    else {
                        ScoutInterop.Trace(Torrovio.Interop.TraceSource.AppAndBroker,
                          Torrovio.Interop.TraceLevel.Warning,
                          $"{method}: Unable to find {nameof(IWindowsMessageInvoke)} for {Torrovio.Brokers.Platform.DotNet.Utilities.HwndToString(e.WindowHandle)}",
                          null);
                    }
                }
            }
            catch (Exception ex) {
                // Exceptions are traced and swallowed, so the window procedure always completes
                // with result zero.
                ScoutInterop.TraceException(Torrovio.Interop.TraceSource.AppAndBroker, ex);
            }

            result = IntPtr.Zero;
        }

        #endregion

        /// <summary>
        /// While the cached value is null or empty it is recomputed from FrameworkName on each
        /// read.
        /// </summary>
        public virtual string DefaultTadFileName {
            get {
                if (String.IsNullOrEmpty(mDefaultTadFileName)) {
                    mDefaultTadFileName = TypeAttributeDictionary.GetDefaultFileName(FrameworkName);
                }
                return mDefaultTadFileName;
            }
        }
        public virtual string TemplateTadFileName {
            get { return this.mTemplateTadFileName; }
        }
        public virtual bool InDesign {
            get { return mInDesign; }
        }
        public virtual XrayOperationModes XrayOperationModes {
            get { return mXrayOperationModes; }
        }
        /// <summary>
        /// Looks up the "Control Id" technique in the framework's Xray configuration and caches its
        /// IdentifierPropertyName. It returns null while the framework or that technique is absent.
        /// </summary>
        public virtual string ContainerUniqueIdentifierNativePropertyName {
            get {
                if (string.IsNullOrEmpty(mControlIdPropertyNames)) {
                    XrayFramework framework = XrayConfig.GetFramework(this.FrameworkName);
                    if (framework != null) {
                        ControlIdTechniqueConfig controlIdTechnique =
                            framework.Techniques.Find(
                                delegate (XrayTechniqueConfig technique) {
                                    return "Control Id".Equals(technique.Name);
                                }) as ControlIdTechniqueConfig;
                        mControlIdPropertyNames = controlIdTechnique?.IdentifierPropertyName;
                    }
                }
                return mControlIdPropertyNames;
            }
        }
        /// <summary>
        /// True only when both the adapter setting and the loaded Xray configuration enable vision.
        /// </summary>
        public virtual bool XrayVisionEnabled {
            get {
                if (!mXrayVisionEnabled) {
                    return false;
                }
                return mXrayVisionFrameworkEnabled;
            }
        }
        /// <summary>
        /// Always asks the broker to start tracking the control if it is not tracked yet.
        /// </summary>
        public virtual ulong GetAutomationObjectId(object control) {
            return mPlatformBroker.GetIdFromObject(control, true);
        }
        public virtual IpcUri GetUri(object control) {
            return mPlatformBroker.GetUriFromObject(control);
        }
        /// <summary>
        /// Returns an empty string for a null control or when no translator is registered for it.
        /// </summary>
        public virtual string GetTargetTypeName(object control) {
            if (control != null) {
                RaltaRix.Translators.DotNet.Virtual.CVirtualControlTranslator translator =
                    mPlatformBroker.TranslatorManager.GetTranslator(control);
                if (translator != null) {
                    return translator.TargetTypeName(control);
                }
            }
            return string.Empty;
        }
        /// <summary>
        /// A registered delegate takes precedence, and a delegate that returns false ends the call
        /// without trying the property fallback. Otherwise the value comes from GetPropertyValue.
        /// Null results become TypeAttribute.NullValue. On failure attributeValue stays
        /// String.Empty.
        /// </summary>
        public virtual bool GetAttributeValue(object o, string attributeName, out object attributeValue) {
            attributeValue = String.Empty;
            object val;
            if (mAttributeDelegates.ContainsKey(attributeName)) {
                if (!mAttributeDelegates[attributeName](this, o, out val)) {
                    return false;
                }
                if (val == null) {
                    val = TypeAttribute.NullValue;
                }
                // Stores a newly built string made from the characters of the value's ToString
                // result.
                attributeValue = new string(val.ToString().ToCharArray());
                return true;
            }
            if (!this.GetPropertyValue(o, attributeName, out val)) {
                return false;
            }
            if (val == null) {
                val = TypeAttribute.NullValue;
            }
            attributeValue = new string(val.ToString().ToCharArray());
            return true;
        }
        public virtual bool GetPropertyValue(object o, string propertyName, out object propertyValue) {
            return mPlatformBroker.GetPropertyValue(o, propertyName, out propertyValue);
        }
        public virtual void NotifyTorrovioIdChanged(object control, int newTorrovioId) {
            if (control != null) {
                mPlatformBroker.ThrowTorrovioIdChangedEvent(
                    control, newTorrovioId);
            }
        }
        /// <summary>
        /// Forwards the ghost's Instance to the object overload, which ignores null instances.
        /// </summary>
        public void NotifyTorrovioIdChanged(Ghost ghost, int newTorrovioId) {
            if (ghost != null) {
                this.NotifyTorrovioIdChanged(ghost.Instance, newTorrovioId);
            }
        }
        public void NotifyXrayEvent(string eventName, string eventDetails, TraceLevel traceLevel) {
            mPlatformBroker.VirtualBroker.RaiseXrayEvent(eventName, eventDetails, traceLevel.ToString());
        }
        /// <summary>
        /// Yields the type name, plus ":" and the Text value when that property can be read; for
        /// example "Button:OK", or "Button:" when Text is null. o must not be null, since GetType
        /// is called on it.
        /// </summary>
        public string ObjectToString(object o) {
            string retval = o.GetType().Name;
            object value = null;

            if (this.GetPropertyValue(o, "Text", out value)) {
                retval = retval + ":" + value?.ToString();
            }
            return (retval);
        }
        /// <summary>
        /// The order matters: the framework is registered and saved, then attribute delegates are
        /// added, then control identification is initialised with this broker.
        /// </summary>
        protected void InitializeXrayVision(XrayMaster xrayMaster) {
            if (mXrayVisionEnabled && (xrayMaster != null)) {
                XrayFramework framework = XrayConfig.AddFramework(this.FrameworkName);
                if (framework != null) {
                    XrayConfig.Save(xrayMaster);
                }
                AddAttributeDelegates();
                XrayMain.InitializeControlIdentification(this, xrayMaster);
            }
        }
        /// <summary>
        /// Starts from the default config of each known technique and swaps in the framework's own
        /// config of the same name when the framework defines one.
        /// </summary>
        public virtual HashSet<XrayTechniqueConfig> GetTechniqueConfigs() {
            HashSet<XrayTechniqueConfig> configs = new HashSet<XrayTechniqueConfig>();
            XrayFramework configFramework = XrayConfig.GetFramework(this.FrameworkName);
            foreach (string technique in IdentificationTechniqueConstants.Techniques) {
                XrayTechniqueConfig configToAdd = XrayTechniqueConfig.GetXrayTechniqueConfig(technique);
                if (configFramework != null) {
                    XrayTechniqueConfig frameworkConfig = configFramework.Techniques.Find(delegate (XrayTechniqueConfig config) {
                        return configToAdd.Name.Equals(config.Name);
                    });
                    if (frameworkConfig != null) {
                        configToAdd = frameworkConfig;
                    }
                }
                configs.Add(configToAdd);
            }
            return configs;
        }
        /// <summary>
        /// Logging helper to reduce verbosity and ensure we always identify which broker we are
        /// referring to (if multiple exist).
        /// </summary>
        protected string BrokerDescription {
            // Produces text such as "(B=3)", carrying the virtual broker's id.
            get {
                return $"(B={mPlatformBroker.VirtualBroker.BrokerId})";
            }
        }
        /// <summary>
        /// Read an Adapter property from the Java Adapter.
        /// </summary>
        /// <typeparam name="T">Type of object to return (usually a string)</typeparam>
        protected T ReadAdapterProperty<T>(AdapterRequestMessage.ItemName itemName, out bool error) {
            Trace.WriteLine($"**RAP{mPlatformBroker}");
            Trace.WriteLine($"**RAP{mPlatformBroker?.VirtualBroker}");
            Trace.WriteLine($"**RAP{mPlatformBroker?.VirtualBroker?.BrokerId}");
            string method = $"{ClassName}.{nameof(ReadAdapterProperty)} ({BrokerDescription})";
            // Stays true on every path that does not reach the end of a successful read, including
            // a zero handle and a parse exception.
            error = true;

            IntPtr handle = AdapterMessageHelper.SendAdapterRequest(
                    AdapterRequestMessage.RequestType.AdapterProperty,
                    itemName,
                    mPlatformBroker.VirtualBroker.ReponseWindowHandle);

            // With no shared memory handle the caller receives default(T), for example null for
            // string.
            if (handle == IntPtr.Zero) {
                ScoutInterop.Trace(Torrovio.Interop.TraceSource.AppAndBroker,
                   Torrovio.Interop.TraceLevel.Warning,
                   $"{method}: AdapterRequestMessage did not return a SharedMemory handle for Adapter Property: {itemName}");
                return default(T);
            }

            // The shared memory block is disposed as soon as its Unicode string has been read.
            using (SharedMemory memory = new SharedMemory(handle, true)) {
                string value = memory.ReadStringUnicode();

                T retval;
                // Enum types are parsed by member name, and other types go through
                // Convert.ChangeType; for example, T bool with "True" gives true. A failed
                // conversion throws out of this method with error still true.
                if (typeof(T).IsEnum) {
                    retval = (T)Enum.Parse(typeof(T), value);
                }
                else {
                    retval = (T)Convert.ChangeType(value, typeof(T));
                }
                error = false;
                return retval;
            }
        }

        #region Other

        /// <summary>
        /// Builds a translator descriptor; version defaults to an empty string.
        /// </summary>
        protected DotNetTranslator CreateDotNetTranslator(
           string targetAssembly,
           string className,
           string dll,
           string version = "") {

            return new DotNetTranslator {
                TargetAssembly = targetAssembly,
                TranslatorClassName = className,
                TranslatorDll = dll,
                Version = version
            };
        }

        /// <summary>
        /// Internal helper called by UI Framework specific *.Demand.cs files.  This adds
        /// mappings for hwnds that will be visible to scout operations.
        /// </summary>
        /// <param name="hwnd"></param>
        /// <param name="topLevelContainer"></param>
        internal virtual void AddTopLevelHwnd(IntPtr hwnd, object topLevelContainer) {
            // Passing true assigns an id even if the container was not tracked yet, so the hwnd
            // mapping always has an id.
            ulong automationId = this.GetIdFromObject(topLevelContainer, true);

            ScoutInterop.Trace(
                Torrovio.Interop.TraceSource.AppAndBroker,
                Torrovio.Interop.TraceLevel.Info,
                $"{ClassName}.{nameof(AddTopLevelHwnd)}: Added mapping from id {automationId} to {Torrovio.Brokers.Platform.DotNet.Utilities.HwndToString(hwnd)}");

            mPlatformBroker.VirtualBroker.AddTopLevelWindow(automationId, hwnd);
        }
        /// <summary>
        /// Returns 0 when the object is not tracked and addIfNotTracked is false.
        /// </summary>
        protected ulong GetIdFromObject(object o, bool addIfNotTracked) {
            ulong retval = 0;

            if (addIfNotTracked || mPlatformBroker.VirtualBroker.ContainsObject(o)) {
                retval = mPlatformBroker.VirtualBroker.GetObjectId(o);
            }
            return retval;
        }

        /// <summary>
        /// Each ';'-separated name yields one value. "Type" (case-insensitive) yields the runtime
        /// type name, other names are read as public instance properties ignoring case, and unknown
        /// names are skipped. For "Name;Type" on a Button named ok, the result is ["ok", "Button"].
        /// </summary>
        protected string[] GetControlIdValues(object control) {
            List<string> values = new List<string>();

            string[] identifierPropertyNames = ContainerUniqueIdentifierNativePropertyName.Split(';');

            foreach (string propertyName in identifierPropertyNames) {
                if (String.Compare(propertyName, "Type", true) == 0) {
                    values.Add(control.GetType().Name);
                    continue;
                }

                PropertyInfo info = control.GetType().GetProperty(
                    propertyName,
                    BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (info != null) {
                    // Reads the property with an empty index array; a null value is recorded as
                    // TypeAttribute.NullValue.
                    string value = (info.GetValue(control, new object[0]) ?? TypeAttribute.NullValue).ToString();
                    values.Add(value);
                }
            }

            return values.ToArray();
        }

        /// <summary>
        /// ExpressNativeTypes (while normally a child of TranslatorManager) are tied to the number
        /// of Adapters (and thus Brokers) running, NOT the number of UI Frameworks supported - so
        /// we put the code here for now.
        /// </summary>
        private void SetupExpressNativeTypes() {
            string method = $"{ClassName}.{nameof(SetupExpressNativeTypes)} ({BrokerDescription})";

            bool error;
            string strNativeTypes = ReadAdapterProperty<string>(
               AdapterRequestMessage.ItemName.ExpressNativeTypes,
               out error);
            // On a read error the existing ExpressNativeTypes list is left untouched.
            if (error) {
                ScoutInterop.Trace(Torrovio.Interop.TraceSource.AppAndBroker,
                   Torrovio.Interop.TraceLevel.Warning,
                   $"{method}: Error reading ExpressNativeTypes");
                return;
            }

            // The list is cleared before refilling, so it holds exactly the adapter's current
            // entries.
            mPlatformBroker.VirtualBroker.ExpressNativeTypes.Clear();
            // Splitting on CR and LF separately leaves empty pieces between them, which the trim
            // and empty check drop. For example, "A\r\nB" adds only A and B.
            string[] nativeTypes = strNativeTypes.Split(
               Environment.NewLine.ToCharArray());

            foreach (string strNativeType in nativeTypes) {
                string trimmed = strNativeType.Trim();
                if (!String.IsNullOrEmpty(trimmed)) {
                    mPlatformBroker.VirtualBroker.ExpressNativeTypes.Add(trimmed);
                }
            }
        }
        #endregion
    }
}
namespace Translators.DotNet.Common
{
    using System;
    using System.Windows;
    using System.Diagnostics;
    using System.Collections.Generic;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Reads top-level keys from the JSON object text sent by the adapter. JObject.Parse throws on
    /// malformed or non-object JSON, and none of these methods catch that.
    /// </summary>
    public class XRayConfigurationHelper
    {
        /// <summary>
        /// Returns the raw token for a top-level key; empty content or a missing key yields null
        /// and false.
        /// </summary>
        static bool GetJSONValue(string jsonContent, string jsonKey, out JToken jsonValue)
        {
            if (string.IsNullOrEmpty(jsonContent))
            {
                Torrovio.Interop.ScoutInterop.Trace(Torrovio.Interop.TraceSource.AppAndBroker, Torrovio.Interop.TraceLevel.Info, "AdvancedConfigurationHelper.GetJSONValue: AdvancedConfiguration property is not used");
                jsonValue = null;
                return false;
            }
            JObject obj = JObject.Parse(jsonContent);
            JProperty jsonProperty = obj.Property(jsonKey);
            if (jsonProperty == null)
            {
                Torrovio.Interop.ScoutInterop.Trace(Torrovio.Interop.TraceSource.AppAndBroker, Torrovio.Interop.TraceLevel.Info, "AdvancedConfigurationHelper.GetJSONValue: Key [{0}] not found in Content [{1}]", jsonKey, jsonContent);
                jsonValue = null;
                return false;
            }
            jsonValue = jsonProperty.Value;
            return true;
        }

        /// <summary>
        /// The ref value is overwritten only on success, so the caller's default survives an empty
        /// document or a missing key. On success it receives the token's text form.
        /// </summary>
        public static bool ParseStringConfiguration(string jsonContent, string jsonKey, ref string jsonValue)
        {
            if (string.IsNullOrEmpty(jsonContent))
            {
                return false;
            }
            JObject obj = JObject.Parse(jsonContent);
            JProperty jsonProperty = obj.Property(jsonKey);
            if (jsonProperty == null)
            {
                Torrovio.Interop.ScoutInterop.Trace(Torrovio.Interop.TraceSource.AppAndBroker, Torrovio.Interop.TraceLevel.Warning, "XRayConfigurationHelper.ParseStringConfiguration: Null property for Key [{0}] in Content [{1}]", jsonKey, jsonContent);
                return false;
            };
            JToken token = jsonProperty.Value;
            if (token == null)
            {
                Torrovio.Interop.ScoutInterop.Trace(Torrovio.Interop.TraceSource.AppAndBroker, Torrovio.Interop.TraceLevel.Warning, "XRayConfigurationHelper.ParseStringConfiguration: Null token for Key [{0}] in Content [{1}]", jsonKey, jsonContent);
                return false;
            }
            jsonValue = token.ToString();
            return true;
        }

        /// <summary>
        /// Always outputs false unless a value parses; bool.TryParse ignores case, so a JSON true,
        /// rendered as "True", parses.
        /// </summary>
        public static bool ParseBoolConfiguration(string jsonContent, string jsonKey, out bool jsonValue)
        {
            jsonValue = false;
            string tempValue = string.Empty;
            if (ParseStringConfiguration(jsonContent, jsonKey, ref tempValue))
            {
                if (bool.TryParse(tempValue, out jsonValue))
                {
                    return true;
                }
            }

            // Traced for every failure: empty content, a missing key, or text that is not a
            // boolean.
            Torrovio.Interop.ScoutInterop.Trace(Torrovio.Interop.TraceSource.AppAndBroker, Torrovio.Interop.TraceLevel.Warning, "XRayConfigurationHelper.ParseBoolConfiguration: Unable to convert to boolean for Key [{0}] in Content [{1}]", jsonKey, jsonContent);
            return false;
        }
    }
}
