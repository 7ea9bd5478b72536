/*
 * Shared base for .NET framework brokers that ties a UI framework to the platform broker and to
 * Xray control identification. The constructor does setup in a fixed order. It reads the adapter's
 * Xray configuration and advanced configuration, picks a content bridge service, and opens or
 * creates the Xray master file for the running executable. It then sets the operation modes,
 * initializes Xray vision, and finally loads the express native types. Derived brokers supply the
 * framework-specific abstract members, including the attribute delegates that GetAttributeValue
 * consults before it falls back to plain property reads. Object ids, URIs, property values and
 * adapter requests are all delegated to the platform broker singleton.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.Serialization.Json;
using RaltaRix.Diagnostics;
using Torrovio.Brokers.Platform.DotNet;
using Torrovio.Interop;
using Torrovio.Memory;
using Torrovio.Remoting;
using RaltaRix.Translators.DotNet.Virtual;
using Torrovio.Xray;
using Translators.DotNet.Common;
using System.Reflection;
using RaltaRix.Services;
using Torrovio.Xray.Service;
using Torrovio.Xray.DotNet;
using RaltaRix.Translators;
using TraceLevel = Torrovio.Interop.TraceLevel;
using TraceSource = Torrovio.Interop.TraceSource;

namespace Translators.DotNet.Common
{
  public abstract class FrameworkBrokerBase : IFrameworkBroker, IFrameworkEvents, IFrameworkServices
  {
    #region Private Constants
    private const string ADAPTER_TAD_BASE_NAME = @"Torrovio.Adapter.";
    private const string ClassName = nameof(FrameworkBrokerBase);
    #endregion Private Constants
    #region Private Data Members
    /// <summary>
    /// Cached semicolon-separated property names from the "Control Id" technique, filled lazily by
    /// ContainerUniqueIdentifierNativePropertyName.
    /// </summary>
    private string mControlIdPropertyNames;
    private string mDefaultTadFileName;
    #endregion Private Data Members

    #region Protected Data Members
    protected IPlatformBroker mPlatformBroker;
    protected string mAdvancedConfigJson;
    protected string mTemplateTadFileName;
    protected bool mInDesign = false;
    protected bool mInIdentificationMode = false;
    protected bool mInVerificationMode = false;
    protected string mAdapterName;
    protected bool mXrayVisionEnabled = false;
    protected bool mXrayVisionFrameworkEnabled = false;
    protected bool mXrayVisionTabEnabled = false;
    protected IProjectXrayContentBridgeService mProjectXrayContentBridgeService;
    protected XrayOperationModes mXrayOperationModes = XrayOperationModes.None;
    #endregion Protected Data Members

    #region Constructors
    /// <summary>
    /// Runs during base construction, so the abstract members it reaches through
    /// InitializeXrayVision execute before any derived constructor body. Those overrides must not
    /// rely on state that the derived constructor body sets.
    /// </summary>
    public FrameworkBrokerBase()
    {
      const string methodName = nameof(FrameworkBrokerBase) + "." + nameof(FrameworkBrokerBase);

      mPlatformBroker = BrokerMain.Instance;

      Trace.WriteLine("**A");
      // read the XRayConfiguration property from our Source Adapter
      // this will tell us where our Xray file will be located
      bool error;
      string xrayConfigurationJson = null;
      string xrayRepositoryPathIpc = null;
      string defaultTadRepositoryPathIpc = null;
      // The error flag from this read also decides the runtime branch when operation modes are
      // chosen further down.
      xrayConfigurationJson = ReadAdapterProperty<string>(AdapterRequestMessage.ItemName.XrayConfiguration, out error);
      bool selfHealingEnabledForRuntime = false;
      if (error)
      {
        ScoutInterop.Trace(TraceSource.Process, TraceLevel.Error, $"{methodName}: AdapterRequestMessage failed for XrayConfiguration");
        xrayConfigurationJson = null;
      }
      else
      {
        Trace.WriteLine("**B");
        bool sourceIsPackage;
        XRayConfigurationHelper.ParseBoolConfiguration(xrayConfigurationJson, "SourceIsPackage", out sourceIsPackage);
        XRayConfigurationHelper.ParseStringConfiguration(xrayConfigurationJson, "XRaySource", ref xrayRepositoryPathIpc);
        XRayConfigurationHelper.ParseStringConfiguration(xrayConfigurationJson, "DefaultTADSource", ref defaultTadRepositoryPathIpc);
        XRayConfigurationHelper.ParseBoolConfiguration(xrayConfigurationJson, "EnableXrayVision", out mXrayVisionEnabled);
        XRayConfigurationHelper.ParseBoolConfiguration(xrayConfigurationJson, "EnableXrayVisionTab", out mXrayVisionTabEnabled);
        XRayConfigurationHelper.ParseBoolConfiguration(xrayConfigurationJson, "ShouldSelfHealingBeEnabled", out selfHealingEnabledForRuntime);
        // Design mode means the Xray source is not a package.
        mInDesign = !sourceIsPackage;
      }

      Trace.WriteLine("**C");

      // read the AdvancedConfiguration property from our Source Adapter
      if (!AdvancedConfigurationHelper.GetAdvancedConfigJson(mPlatformBroker.VirtualBroker.ReponseWindowHandle, out mAdvancedConfigJson))
      {
        ScoutInterop.Trace(TraceSource.Process, TraceLevel.Error,
          $"{methodName}: Failed to read the AdvancedConfiguration property, the WinForms IdleTimer will not be used");
      }

      Trace.WriteLine("**D");

      // Xray setup is skipped entirely when vision is off in the adapter configuration, or when
      // XrayMain reports it is already initialized.
      if (mXrayVisionEnabled && !XrayMain.XrayInitialized)
      {
        Trace.WriteLine("**E");
        // Design time reads from the XRaySource and DefaultTADSource paths. At runtime an empty
        // XRaySource path switches to the remote service, which goes through the response window
        // handle; otherwise the file at that path is used directly.
        if (InDesign)
        {
          mProjectXrayContentBridgeService = new DesignFileContentBridgeService(xrayRepositoryPathIpc,
                                                                                defaultTadRepositoryPathIpc);
        }

        else if (string.IsNullOrEmpty(xrayRepositoryPathIpc))
        {
          mProjectXrayContentBridgeService = new RemoteRuntimeFileContentBridgeService(mPlatformBroker.VirtualBroker
            .ReponseWindowHandle);
        }

        else
        {
          mProjectXrayContentBridgeService = new RuntimeFileContentBridgeService(xrayRepositoryPathIpc);
        }

        // The executable path is what the Xray master file is located or created from.
        string executableFilePath = Process.GetCurrentProcess().MainModule.FileName;
        XrayFileSearchResult searchResult;
        XrayMaster xrayMaster = XrayMaster.OpenOrCreateByExePath(executableFilePath, string.Empty,
          mProjectXrayContentBridgeService, mInDesign,
          out searchResult);

        Trace.WriteLine("**F");

        // get my configuration
        if (xrayMaster != null)
        {
          // get our configuration from the xray file
          if (XrayConfig.Load(xrayMaster))
          {
            mXrayVisionFrameworkEnabled = XrayConfig.Enabled;
          }

          // Design time enables all three identification modes. Runtime enables Primary and
          // Self-Healing only when ShouldSelfHealingBeEnabled was true, and NewElementID never at
          // runtime.
          if (InDesign)
          {
            // design-time is always enabled
            mXrayOperationModes |= (XrayOperationModes.PrimaryID |
                                    XrayOperationModes.SelfHealingID |
                                    XrayOperationModes.NewElementID);
          }
          else if (error == false)
          {
            if (selfHealingEnabledForRuntime == true)
            {
              mXrayOperationModes |= (XrayOperationModes.PrimaryID | XrayOperationModes.SelfHealingID);
            }
          }
          else
          {
            ScoutInterop.Trace(TraceSource.Process, TraceLevel.Error,
              $"{methodName}: AdapterRequestMessage failed for RuntimeSelfHealingEnabled");
            selfHealingEnabledForRuntime = false;
          }

          // Vision setup also needs the framework-level enable flag loaded from the Xray file, not
          // just the adapter flag.
          if (mXrayVisionFrameworkEnabled)
          {
            InitializeXrayVision(xrayMaster);
          }
        }
      }

      // Setup ExpressNative types
      SetupExpressNativeTypes();
    }

    #endregion Constructors
    #region VirtualControl Method Tracking

    public abstract void MethodCalledNotification(DotNetUiFramework uiFramework, DotNetMethod method);

    #endregion VirtualControl Method Tracking

    #region WindowProcEx delegate
    protected static OSWindowProcEx TranslatorMessageProcExDelegate = TranslatorMessageProcEx;
    /// <summary>
    /// Intercepts window messages posted by separate brokers, has to be static because it is a delegate
    /// The whole reason this is here is to handle events for query requests on non UI threads
    /// All query request need to be on the UI thread, since marshalling the objects like handles back and forth is not allowed and throws an exception.
    /// </summary>
    protected static void TranslatorMessageProcEx(ref MessageNotification notification, ref bool cancel, ref IntPtr result)
    {
      const string methodName = nameof(FrameworkBrokerBase) + "." + nameof(TranslatorMessageProcEx);
      try
      {
        // Only the IPC invoke message is handled; any other message leaves cancel and result
        // untouched until the final zero result.
        IPlatformBroker broker = BrokerMain.Instance;
        // need to handle cross thread for our own messages
        if (notification.Message == broker.VirtualBroker.WM_OS_IPC_INVOKE)
        {
          // Cancel is set as soon as the message matches, even if the invoke then fails or no
          // invoke service exists.
          cancel = true;

          if (broker.VirtualBroker.InvokeManagementService is IWindowsMessageInvoke invoke)
          {
            // wParam is a pointer to an InvokeMessage type
            IpcPointer pInvokeMessage = new IpcPointer(notification.WParam);
            if (invoke.HandleMethodInvoke(pInvokeMessage) == true)
            {
              // A fixed nonzero result signals a handled invoke. Every other path, including an
              // exception, ends by setting IntPtr.Zero.
              result = new IntPtr(43947);
              return;
            }
          }
          else
          {
            ScoutInterop.Trace(TraceSource.Process, TraceLevel.Error,
              $"{methodName}: Unable to find {nameof(IWindowsMessageInvoke)} for {Utilities.HwndToString(notification.WindowHandle)}");
          }
        }
      }
      catch (Exception ex)
      {
        ScoutInterop.TraceException(TraceSource.Process, ex);
      }

      result = IntPtr.Zero;
    }
    #endregion WindowProcEx delegate

    #region IFrameworkBroker Implementations
    public abstract string Name { get; }
    public abstract DotNetTranslator[] ConfiguredTranslators { get; }

    public virtual string DefaultTadFileName
    {
      get
      {
        // Built once from FrameworkName and then reused.
        if (string.IsNullOrEmpty(mDefaultTadFileName))
        {
          mDefaultTadFileName = TypeAttributeDictionary.GetDefaultFileName(FrameworkName);
        }
        return mDefaultTadFileName;
      }
    }

    public virtual string TemplateTadFileName
    {
      get
      {
        return mTemplateTadFileName;
      }
    }

    public virtual bool InDesign
    {
      get
      {
        return mInDesign;
      }
    }

    public virtual XrayOperationModes XrayOperationModes
    {
      get
      {
        return mXrayOperationModes;
      }
    }

    public virtual string ContainerUniqueIdentifierNativePropertyName
    {
      get
      {
        // The "Control Id" technique is looked up only while the cache is empty. A missing
        // framework or technique leaves it null, so the lookup repeats on every call.
        if (string.IsNullOrEmpty(mControlIdPropertyNames))
        {
          XrayFramework framework = XrayConfig.GetFramework(FrameworkName);
          if (framework != null)
          {
            ControlIdTechniqueConfig controlIdTechnique = framework.Techniques.Find(technique => "Control Id".Equals(technique.Name)) as ControlIdTechniqueConfig;
            mControlIdPropertyNames = controlIdTechnique?.IdentifierPropertyName;
          }
        }
        return mControlIdPropertyNames;
      }
    }

    public virtual bool XrayVisionEnabled
    {
      get
      {
        // Both the adapter flag and the framework flag from the Xray file must be on.
        if (!mXrayVisionEnabled) return false;
        return mXrayVisionFrameworkEnabled;
      }
    }

    public abstract bool IsFrameworkWindow(IntPtr hwnd, string className);

    public virtual ulong GetAutomationObjectId(object control)
    {
      return mPlatformBroker.GetIdFromObject(control, true);
    }

    public abstract bool UntrackControl(object o);

    public abstract bool WindowCreatedNotification(IntPtr hwnd, bool beforeAdapter);

    public abstract bool WindowDestroyedNotification(IntPtr hwnd);

    public virtual IpcUri GetUri(object control)
    {
      return mPlatformBroker.GetUriFromObject(control);
    }

    public virtual string GetTargetTypeName(object control)
    {
      if (control != null)
      {
        CVirtualControlTranslator translator = mPlatformBroker.TranslatorManager.GetTranslator(control) as CVirtualControlTranslator;
        if (translator != null)
        {
          return translator.TargetTypeName(control);
        }
      }
      return string.Empty;
    }

    public abstract IntPtr GetTopLevelHwndForObject(ulong objectId);

    public abstract bool AddHostedControls(object control, IpcUri parentUri, IntPtr hwnd);
    public abstract void RemoveHostedControls(object control);

    /// <summary>
    /// A registered attribute delegate takes priority over a property of the same name. Null values
    /// become TypeAttribute.NullValue, and the result is always a new string built from ToString.
    /// On failure, attributeValue stays the empty string. Delegates exist only after
    /// InitializeXrayVision, so without vision every lookup is a property read.
    /// </summary>
    public virtual bool GetAttributeValue(object o, string attributeName, out object attributeValue)
    {
      attributeValue = string.Empty;

      object value;
      // check to see if an attribute delegate is needed.
      if (mAttributeDelegates.ContainsKey(attributeName))
      {
        if (!mAttributeDelegates[attributeName](this, o, out value))
        {
          return false;
        }

        if (value == null)
        {
          value = TypeAttribute.NullValue;
        }

        attributeValue = new string(value.ToString().ToCharArray());
        return true;
      }

      // now try getting the property from our object
      if (!GetPropertyValue(o, attributeName, out value))
      {
        return false;
      }

      if (value == null)
      {
        value = TypeAttribute.NullValue;
      }

      attributeValue = new string(value.ToString().ToCharArray());
      return true;
    }

    public virtual bool GetPropertyValue(object o, string propertyName, out object propertyValue)
    {
      return mPlatformBroker.GetPropertyValue(o, propertyName, out propertyValue);
    }

    public virtual void NotifyTorrovioIdChanged(object control, int newTorrovioId)
    {
      if (control != null)
      {
        mPlatformBroker.ThrowTorrovioIdChangedEvent(control, newTorrovioId);
      }
    }

    public abstract bool IsTopLevel(object control);
    public abstract bool IsContainer(object control);
    public abstract bool IsFrameworkContainer(object control);
    public abstract bool GetUnderlyingTypeName(object control, out string realTypeName);
    public abstract bool HasChildControls(object container);
    public abstract object[] GetChildControls(object container);
    public abstract object GetParent(object instance);
    public abstract bool IsVisible(object instance);
    public abstract void DeferToVisible(object instance);
    public abstract string FrameworkName { get; }
    public abstract string GetContainerUniqueIdentifier(object control);
    public abstract string GetDefaultLabel(object control);

    public abstract bool IsCompatible(Ghost ghost, object instance);

    public abstract Dictionary<object, ControlRect> GetChildRects(object container, out int width, out int height);

    public abstract bool GetRect(object instance, out ControlRect rect);

    /// <summary>
    /// Forwards the ghost's Instance; a null ghost is ignored.
    /// </summary>
    public void NotifyTorrovioIdChanged(Ghost ghost, int newTorrovioId)
    {
      if (ghost != null)
      {
        NotifyTorrovioIdChanged(ghost.Instance, newTorrovioId);
      }
    }

    /// <summary>
    /// The trace level is passed as its enum name.
    /// </summary>
    public void NotifyXrayEvent(string eventName, string eventDetails, System.Diagnostics.TraceLevel traceLevel)
    {
      mPlatformBroker.VirtualBroker.RaiseXrayEvent(eventName, eventDetails, traceLevel.ToString());
    }

    #endregion IFrameworkBroker Implementations
    #region IFrameworkServices implementation
    /// <summary>
    /// Returns 0 for an untracked control unless addIfNotTracked asks for it to be tracked.
    /// </summary>
    public ulong GetObjectIdFromControl(object control, bool addIfNotTracked)
    {
      ulong automationObjectId = 0;
      if (addIfNotTracked || mPlatformBroker.VirtualBroker.ContainsObject(control))
      {
        automationObjectId = mPlatformBroker.VirtualBroker.GetObjectId(control);
      }
      return automationObjectId;
    }

    /// <summary>
    /// Produces "TypeName:Text" when a Text property can be read, for example "Button:OK". A null
    /// Text gives "Button:", and an object without Text gives just "Button".
    /// </summary>
    public string ObjectToString(object o)
    {
      string objectDescription = o.GetType().Name;
      object textProperty = null;
      if (GetPropertyValue(o, "Text", out textProperty))
      {
        objectDescription = objectDescription + ":" + textProperty?.ToString();
      }
      return objectDescription;
    }
    #endregion IFrameworkServices implementation
    #region Xray Vision
    /// <summary>
    /// Registers this framework in the Xray config and saves the config when AddFramework returns
    /// one. Attribute delegates are then added before control identification is initialized, so
    /// identification sees them from the start.
    /// </summary>
    protected void InitializeXrayVision(XrayMaster xrayMaster)
    {
      if (mXrayVisionEnabled)
      {
        if (xrayMaster != null)
        {
          XrayFramework framework = XrayConfig.AddFramework(FrameworkName);
          if (framework != null)
          {
            XrayConfig.Save(xrayMaster);
          }
          AddAttributeDelegates();
          XrayMain.InitializeControlIdentification(this, xrayMaster);
        }
      }
    }

    /// <summary>
    /// Keyed by exact attribute name; filled by the derived AddAttributeDelegates.
    /// </summary>
    protected Dictionary<string, GetAttributeValueDelegate> mAttributeDelegates = new Dictionary<string, GetAttributeValueDelegate>();
    protected abstract void AddAttributeDelegates();

    /// <summary>
    /// Starts from the default config for every known technique name and swaps in the framework's
    /// own config when one with the same name exists. Without a framework entry, only defaults are
    /// returned.
    /// </summary>
    public virtual HashSet<XrayTechniqueConfig> GetTechniqueConfigs()
    {
      HashSet<XrayTechniqueConfig> techniques = new HashSet<XrayTechniqueConfig>();

      XrayFramework framework = XrayConfig.GetFramework(FrameworkName);
      foreach (string techniqueName in IdentificationTechniqueConstants.Techniques)
      {
        XrayTechniqueConfig configToAdd = XrayTechniqueConfig.GetXrayTechniqueConfig(techniqueName);
        if (framework != null)
        {
          XrayTechniqueConfig existingConfig = framework.Techniques
                                                        .Find((XrayTechniqueConfig config) => configToAdd.Name.Equals(config.Name));
          if (existingConfig != null)
          {
            configToAdd = existingConfig;
          }
        }

        techniques.Add(configToAdd);
      }

      return techniques;
    }
    #endregion Xray Vision
    #region Protected Methods
    protected string BrokerDescription
    {
      get
      {
        return $"(B={mPlatformBroker.VirtualBroker.BrokerId})";
      }
    }

    /// <summary>
    /// error stays true unless a string is read and converted. A zero shared-memory handle returns
    /// default(T). Enums are parsed by name and other types go through Convert.ChangeType, so a
    /// conversion failure throws out of this method.
    /// </summary>
    protected T ReadAdapterProperty<T>(AdapterRequestMessage.ItemName itemName, out bool error)
    {
      Trace.WriteLine($@"**RAP{mPlatformBroker}");
      Trace.WriteLine($@"**RAP{mPlatformBroker?.VirtualBroker}");
      Trace.WriteLine($@"**RAP{mPlatformBroker?.VirtualBroker?.BrokerId}");

      string methodName = $"{ClassName}.{nameof(ReadAdapterProperty)} ({BrokerDescription})";

      error = true;
      IntPtr sharedMemoryHandle = AdapterMessageHelper.SendAdapterRequest(AdapterRequestMessage.RequestType.GetProperty,
        itemName, mPlatformBroker.VirtualBroker.ReponseWindowHandle);

      if (sharedMemoryHandle == IntPtr.Zero)
      {
        ScoutInterop.Trace(TraceSource.Process, TraceLevel.Error,
          $"{methodName}: AdapterRequestMessage did not return a SharedMemory handle for Adapter Property: {itemName}");
        return default;
      }
      using (SharedMemory sharedMemory = new SharedMemory(sharedMemoryHandle, true))
      {
        string value = sharedMemory.ReadStringUnicode();
        T returnValue;
        if (typeof(T).IsEnum)
        {
          returnValue = (T)Enum.Parse(typeof(T), value);
        }
        else
        {
          returnValue = (T)Convert.ChangeType(value, typeof(T));
        }
        error = false;
        return returnValue;
      }
    }

    protected DotNetTranslator CreateDotNetTranslator(string targetAssembly, string className, string dll, string version = "")
    {
      return new DotNetTranslator()
      {
        TargetAssembly = targetAssembly,
        TranslatorClassName = className,
        TranslatorDll = dll,
        Version = version
      };
    }

    /// <summary>
    /// Forces tracking of the container so a nonzero id can be mapped to the window handle.
    /// </summary>
    internal virtual void AddTopLevelHwnd(IntPtr hwnd, object topLevelContainer)
    {
      const string methodName = nameof(FrameworkBrokerBase) + "." + nameof(AddTopLevelHwnd);

      ulong containerId = GetIdFromObject(topLevelContainer, true);

      // add it to our mapping
      ScoutInterop.Trace(TraceSource.Process, TraceLevel.Info, $"{methodName}: Added mapping from id " + containerId +
                              " to " + Utilities.HwndToString(hwnd));
      mPlatformBroker.VirtualBroker.AddTopLevelWindow(containerId, hwnd);
    }

    /// <summary>
    /// Same rule as GetObjectIdFromControl: 0 for an untracked object unless adding is requested.
    /// </summary>
    protected ulong GetIdFromObject(object o, bool addIfNotTracked)
    {
      ulong objectId = 0;
      if (addIfNotTracked || mPlatformBroker.VirtualBroker.ContainsObject(o))
      {
        objectId = mPlatformBroker.VirtualBroker.GetObjectId(o);
      }
      return objectId;
    }

    /// <summary>
    /// Each name from the Control Id technique produces one value. "Type", case-insensitive, gives
    /// the short type name; any other name is read as a public instance property, ignoring case.
    /// Names with no matching property are skipped, so the array can be shorter than the name list.
    /// For example, "Name;Type" on a Button named btnOk gives ["btnOk", "Button"].
    /// </summary>
    protected string[] GetControlIdValues(object control)
    {
      List<string> controlIdValues = new List<string>();

      string[] propertyNames = ContainerUniqueIdentifierNativePropertyName.Split(';');
      foreach (string propertyName in propertyNames)
      {
        if (string.Compare(propertyName, "Type", true) == 0)
        {
          // add type, type is our default when no id cannot be found
          controlIdValues.Add(control.GetType().Name);
        }
        else
        {
          // get value from control, try FullName first if this prop doesnt exist then switch to name
          var propInfo = control.GetType().GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
          if (propInfo != null)
          {
            string propValue = propInfo.GetValue(control, new object[] { })?.ToString();
            controlIdValues.Add(propValue);
          }
        }
      }

      return controlIdValues.ToArray();
    }

    /// <summary>
    /// On a read error the existing ExpressNativeTypes are kept. Otherwise the list is replaced by
    /// the adapter's lines.
    /// </summary>
    private void SetupExpressNativeTypes()
    {
      string methodName = $"{ClassName}.{nameof(SetupExpressNativeTypes)} ({BrokerDescription})";

      // read ExpressNativeTypes from Source Adapter
      bool error;
      string expressNativeTypes = ReadAdapterProperty<string>(AdapterRequestMessage.ItemName.ExpressNativeTypes, out error);

      if (error)
      {
        ScoutInterop.Trace(TraceSource.Process, TraceLevel.Error,
          $"{methodName}: Error reading ExpressNativeTypes");
        return;
      }

      mPlatformBroker.VirtualBroker.ExpressNativeTypes.Clear();

      // Splitting on the CR and LF characters separately leaves empty entries between them.
      // "A\r\nB" yields "A", "", "B", and the empty one is dropped below after trimming.
      string[] expressNativeTypesSplit = expressNativeTypes.Split(Environment.NewLine.ToCharArray());

      foreach (string nativeType in expressNativeTypesSplit)
      {
        string processed = nativeType.Trim();
        if (!string.IsNullOrEmpty(processed))
        {
          mPlatformBroker.VirtualBroker.ExpressNativeTypes.Add(processed);
        }
      }
    }
    #endregion Protected Methods
  }
}
