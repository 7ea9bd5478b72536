/*
 * Maintains the callable method of an automation and runs it. At design time the method lives on
 * the Automator as a dynamic method, with a matching dynamic property on this component for each
 * parameter and for Result, and a hidden TypeProxy in Controls for each added parameter and for a
 * non-void result. AddParameter, RenameParameter, ChangeParameterType, RemoveParameter and
 * SetReturnType all pass through UpdateMethod, which rewrites the method, syncs properties and the
 * result proxy, and raises MethodSignatureChanged so exit points can resync. At run time
 * InvokeMethod primes position-to-name maps and places inputs on a fresh local stack. It pushes
 * output links, fires Complete, then blocks on a per-session AutoResetEvent that OnSessionComplete
 * sets. Finally it reads proxied parameters and the Result proxy back, and rethrows any exception
 * stored by SetException.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Threading;

using RaltaRix.Design;
using RaltaRix.DynamicMembers;
using RaltaRix.Diagnostics;
using RaltaRix.Reflection;
using RaltaRix.TypeManagement;
using RaltaRix.Utils;
using RaltaRix.Utils.Extensions;
using RaltaRix.Automation.Links;
using RaltaRix.Services;
using RaltaRix.Serialization;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;

namespace RaltaRix.Automation
{
    /// <summary>
    /// EntryPoint
    /// </summary>
    [Serializable]
    [ObjectExplorer(true)]
    [DesignerAttribute("RaltaRix.Automation.Design.SuppressNameDesigner, RaltaRix.Automation.Design")]
    [ConnectionBlock("RaltaRix.Automation.Design.ConnectionBlocks.EntryPointBlock", "RaltaRix.Automation.Design", true)]
    [ToolboxBitmap(typeof(EntryPoint), "EntryPoint.bmp")]
    [Scope(ConnectableScope.Global, true, false)]
    [ObjectExplorerContainer(true, false)]
    [ObjectExplorerAutoAddChildren(false)]
    [DebuggerShowComponentName(false)]
    [HiddenProxyChildren]    
    public class EntryPoint : ConnectableWorker, IEntryPoint, IParamHost, IComponentAlias, IAutomationObjectCleanup, IValidatePaste, ICustomCompleteEvents, IExtendedDynamicPropertyHandler,
        IResultHost
    {
        /// <summary>
        /// ACTUAL_ENTRY_POINT is the starting value of mMethodName, the internal key of the dynamic
        /// method on the Automator. RESULT_NAME is both the dynamic property name for the return
        /// value and the alias that GetResultProxy matches on.
        /// </summary>
        public const string
            ACTUAL_ENTRY_POINT = "_EntryPointExecute",
            RESULT_NAME = "Result";

        /// <summary>
        /// Holds the same text as the name of the public MethodComplete handler defined further
        /// down.
        /// </summary>
        public static readonly string COMPLETE_METHOD = "MethodComplete";
        

        #region Consts
        /// <summary>
        /// DEFAULT_ALIAS is both the starting alias and the alias passed to AddDynamicMethod. The
        /// two event texts take the alias as {0}. INPUT_TAG and OUTPUT_TAG are stored in each
        /// parameter property's Tag, which GetMethodInfo searches case-insensitively to rebuild
        /// parameter direction.
        /// </summary>
        private const string
            DEFAULT_ALIAS = "Run",
            ENTRY_POINT_EXECUTION_STARTED_EVENT = "Entry point '{0}' execution started",
            ENTRY_POINT_EXECUTION_STOP_EVENT = "Entry point '{0}' execution completed",
            INPUT_TAG = "Input",
            OUTPUT_TAG = "Output";
        #endregion

        #region Fields
        /// <summary>
        /// mMethodName is the key used to find the method on the Automator and never changes
        /// through this class. Renaming only changes mAliasName and the method's alias.
        /// </summary>
        private string mMethodName = ACTUAL_ENTRY_POINT;
        private string mAliasName = DEFAULT_ALIAS;

        /// <summary>
        /// Tri-state cache: null means scoping has not been worked out yet. It is set at most once,
        /// in InvokeMethod, and only for external automations that are not the context instance.
        /// mContainerDesignComp is found at the same time.
        /// </summary>
        private Nullable<bool> mIsScoped;
        private IDesignComponent mContainerDesignComp;

        /// <summary>
        /// Maps each parameter's Position (int) to its actual Name. Both this map and
        /// mParamInfoFromParamName are rebuilt by PrimeToRun and by Initialize at run time.
        /// InvokeMethod uses them to pair the positional paramValues array with names and
        /// directions.
        /// </summary>
        private Hashtable mParamNameFromPosition;
        private Dictionary<string, ParameterInfo> mParamInfoFromParamName;
        /// <summary>
        /// Values of non-proxied parameters, per session. SetDataValue creates a session entry
        /// lazily, GetDataValue reads it, and OnSessionComplete drops it. The wait handles are one
        /// per running invocation: added before the run fires, set on session completion, removed
        /// after the wait.
        /// </summary>
        private Dictionary<Guid, Hashtable> mParamValuesFromSessionId;
        private Dictionary<Guid, AutoResetEvent> mWaitHandleFromSessionId = new Dictionary<Guid, AutoResetEvent>();

        /// <summary>
        /// Holds only the hidden TypeProxy components: one per proxied parameter plus the optional
        /// Result proxy. Both id maps below are keyed by the parameter itself and by its actual
        /// name, not its alias, so a rename leaves them valid. SyncProxies rebuilds them;
        /// AddParamProxy and RemoveParameter keep them current.
        /// </summary>
        private readonly ObservableCollection<object> mControlList = new ObservableCollection<object>();
        private readonly Dictionary<ParameterInfo, ComponentIdentity> mProxyIdFromParamInfo = new Dictionary<ParameterInfo, ComponentIdentity>();
        private readonly Dictionary<string, ComponentIdentity> mProxyIdFromParamName = new Dictionary<string, ComponentIdentity>();

        /// <summary>
        /// Link exceptions recorded per session by SetException. The end of InvokeMethod removes
        /// and rethrows them. Every access locks on this dictionary.
        /// </summary>
        private Dictionary<Guid, LinkExceptionEventArgs> mExceptionFromSessionId = new Dictionary<Guid, LinkExceptionEventArgs>();

        /// <summary>
        /// Cached in Initialize and used to destroy proxies and to find the designer Name property.
        /// </summary>
        private IDesignerHost mDesignerHost;
        private bool mRemoving;
        private bool mUnitTest;
        /// <summary>
        /// Maps a caller's execution args to the EntryPointExecutionArgs of the nested run it
        /// started. InvokeMethod adds an entry only when there is a caller, and
        /// FireBeforeCompleteEvents consumes it once to route completion back to the caller's
        /// links.
        /// </summary>
        private Dictionary<ExecutionEventArgs, EntryPointExecutionArgs> mEntryPointArgsFromCallingArgs = new Dictionary<ExecutionEventArgs, EntryPointExecutionArgs>();

        #region Log Methods
        /// <summary>
        /// Event log entries 5001 and 5002 are written only when this flag is true and the service
        /// was found. The service is fetched in Initialize or PrimeToRun and cleared on Dispose.
        /// </summary>
        private bool mLogEvents;
        private IEventLoggingService mEventLoggingService;
        #endregion

        #region Related

        /// <summary>
        /// Filled lazily by GetNameProperty.
        /// </summary>
        private PropertyDescriptor mNameProp;

        /// <summary>
        /// Makes Initialize run its body once per instance, even though InvokeMethod calls
        /// Initialize on every invocation.
        /// </summary>
        private bool mInitialized;
        #endregion

        #endregion

        #region Life Cycle
        /// <summary>
        /// The subscription makes any HiddenTypeProxy added to Controls take this entry point as
        /// its Parent.
        /// </summary>
        public EntryPoint()
        {
            RequiresExecution = false;
            mControlList.CollectionChanged += ControlList_CollectionChanged;
        }

        /// <summary>
        /// When a designer host exists, destroys every proxy in Controls unless the site is a
        /// ComponentSite in build mode. Undo suppression is ended in finally, so a failing
        /// DestroyComponent still closes it. Clearing and unsubscribing happen in every disposing
        /// case.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (mDesignerHost != null)
                {
                    ComponentSite cSite = Site as ComponentSite;
                    if (cSite == null || !cSite.BuildMode)
                    {
                        // Begin a suppression of undo
                        UndoMonitor.BeginIgnoreChanges();
                        try
                        {
                            // The loop casts each item to TypeProxy, so Controls must hold only
                            // proxies.
                            foreach (TypeProxy c in mControlList)
                            {
                                DesignerHostHelper.DestroyComponent(mDesignerHost,c);
                            }
                        }
                        finally
                        {
                            // End a suppression of undo
                            UndoMonitor.EndIgnoreChanges(); 
                        }

                    }
                }

                // Clear raises a Reset action, which ControlList_CollectionChanged ignores; the
                // handler is detached afterwards.
                mControlList.Clear();
                mControlList.CollectionChanged -= ControlList_CollectionChanged;
                mEventLoggingService = null;
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Properties

        #region Public Properties

        [MemberVisibility(MemberVisibilityLevel.Project)]
        public override ComponentIdentity InstanceUniqueId
        {
            get 
            {
                // The getter reads the identity recorded through ExtendedProperty, while the
                // setter writes to the base property.
                return ExtendedProperty.GetUniqueId(this);
            }
            set { base.InstanceUniqueId = value; }
        }

        /// <summary>
        /// Controls
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [Browsable(false)]
        [ControlListAttribute]
        [MemberVisibility(MemberVisibilityLevel.Project)]
        public IList Controls
        {
            // Returns the live collection rather than a copy, so items added by the designer
            // serializer go through ControlList_CollectionChanged.
            get { return mControlList; }
        }

        [DefaultValue(false)]
        [ExtendedMetadata(true)]
        [MemberVisibility(MemberVisibilityLevel.Project)]
        [Description("Indicates that the EntryPoint may be run as a Unit Test.")]
        public bool UnitTest
        {
            get { return mUnitTest; }
            set { mUnitTest = value; }
        }

        #region MethodName Property
        /// <summary>
        /// MethodName
        /// </summary>
        [Browsable(false)]
        [ExtendedMetadata(true)]
        [MemberVisibility(MemberVisibilityLevel.Project)]
        public string MethodName
        {
            get { return mMethodName; }
            set { mMethodName = value; }
        }
        #endregion

        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Project)]
        public bool Removing
        {
            get { return mRemoving; }
            set { mRemoving = value; }
        }

        #region ExitPointIds Property
        [Obsolete]
        [Browsable(false)]  
        [MemberVisibility(MemberVisibilityLevel.Project)]
        public List<ComponentIdentity> ExitPointIds
        {
            // Always returns a new empty list; no exit point ids are stored.
            get { return new List<ComponentIdentity>(); }
        }
        #endregion

        #region LogEvents
        [Browsable(true)]
        [DefaultValue(false)]
        [Description("Controls if entry point execution and exit are logged to the event log")]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        public bool LogEvents
        {
            get { return mLogEvents; }
            set { mLogEvents = value; }
        }

        #endregion

        #endregion

        #region Proxies
          #region IComponentAlias Properties
          /// <summary>
          /// UseAlias
          /// </summary>
          [MemberVisibility(MemberVisibilityLevel.Project)]
          [Browsable(false)]
          public bool UseAlias
          {
              // Always true; the setter discards whatever it is given.
              get { return true; }
              set {}
          }


        /// <summary>
        /// AliasName
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Project)]
        [Browsable(false)]
        public string AliasName
        {
            get { return mAliasName; }
            set { mAliasName = value; }
        }
        #endregion
        #endregion

        #region Project Properties

        [MemberVisibility(MemberVisibilityLevel.Project)]
        [Browsable(false)]
        public override string MemberDetails
        {
            get
            {
                // For example, InstanceName "EntryPoint1" yields ".EntryPoint1". The setter stores
                // into the base property and does not change what the getter returns.
                return "." + InstanceName;
            }
            set
            {
                base.MemberDetails = value;
            }
        }
        #endregion

        #endregion

        #region Event Delegates

        /// <summary>
        /// Indicates that the method signature of this entry point has changed
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Project)]
        public event EventHandler MethodSignatureChanged;
        #endregion

        #region Methods

        #region Private/Friend Methods

        #region General Helpers

        /// <summary>
        /// Makes every ExitPoint in the container point at this entry point. Before rebinding,
        /// every handler on the previous entry point's MethodSignatureChanged is added to this
        /// one's event, so existing subscribers keep hearing signature changes. When the previous
        /// EntryPoint is null, nothing is copied. SyncWithSignature then aligns the exit point with
        /// this signature.
        /// </summary>
        private void UpdateExitPoints()
        {
            IEnumerable<ExitPoint> exitPoints = Container.Components.OfType<ExitPoint>();
            foreach (ExitPoint e in exitPoints)
            {
                if (e.EntryPoint != this)
                {
                    IEnumerable<Delegate> handlers = e.EntryPoint?.MethodSignatureChanged?.GetInvocationList();
                    handlers?.ForEach(handler => { MethodSignatureChanged += (EventHandler)handler; }, false);

                    e.EntryPoint = this;
                    e.SyncWithSignature();
                }
            }
        }

        /// <summary>
        /// Validates proxy information is synced with the root endpoint method signature
        /// </summary>
        private void ValidateProxies()
        {
            // Walks backwards because RemoveParameter can shrink mDynamicMembers while the loop
            // runs. Only writable dynamic properties are checked. One is kept only if some exit
            // point of the Automator has a property with the same Name, CanWrite and CanRead;
            // otherwise it is removed by its AliasName.
            for (int i = mDynamicMembers.Count - 1; i >= 0; i--)
            {
                DynamicPropertyInfo paramInfo = mDynamicMembers[i] as DynamicPropertyInfo;
                if (paramInfo == null || !(paramInfo.CanWrite))
                {
                    continue;
                }

                bool found = false;
                IEnumerable<ExitPoint> exitPoints = Automator.GetExitPoints();
                foreach (ExitPoint exitPoint in exitPoints)
                {
                    IEnumerable<DynamicPropertyInfo> exitDynamicMembers = exitPoint.DynamicMembers.OfType<DynamicPropertyInfo>();
                    foreach (DynamicPropertyInfo pInfo in exitDynamicMembers)
                    {
                        if (pInfo.Name == paramInfo.Name
                            && pInfo.CanWrite == paramInfo.CanWrite
                            && pInfo.CanRead == paramInfo.CanRead)
                        {
                            found = true;
                            break;
                        }
                    }
                    if (found)
                    {
                        break;
                    }
                }

                if (!found)
                {
                    RemoveParameter(paramInfo.AliasName);
                }
            }
        }

        /// <summary>
        /// Fills two parallel lists in GetParameters' sorted order, one of actual names and one of
        /// aliases. AddParameter checks both because renames change only the alias.
        /// </summary>
        private void GetParamNames(out ArrayList actualParamNames, out ArrayList aliasNames)
        {
            actualParamNames = new ArrayList();
            aliasNames = new ArrayList();
            DynamicParameterInfo[] pInfos = GetParameters();
            foreach (DynamicParameterInfo pInfo in pInfos)
            {
                actualParamNames.Add(pInfo.Name);
                aliasNames.Add(pInfo.AliasName);
            }
        }

        private DynamicMethodInfo UpdateMethod(DynamicParameterInfo[] paramInfos, Type returnType)
        {
          // The method must be written first. Later steps (AddResultProxy, then GetReturnType,
          // then GetMethodInfo) read it back, and if it were missing GetMethodInfo would take its
          // rebuild path again.
          DynamicMethodInfo method = Automator.DynamicMembers.AddDynamicMethod(MethodName, paramInfos, returnType, true, DEFAULT_ALIAS);

          // Re-applies the stored alias when the written method carries DEFAULT_ALIAS, so the
          // method keeps a custom name across signature edits.
          if (method.AliasName != AliasName)
          {
            RenameMethod(AliasName);
          }
        
          DynamicPropertyInfo pInfoEx;
          foreach (DynamicParameterInfo paramInfo in paramInfos)
          {
            // Each parameter needs a dynamic property named by its actual name. A new property is
            // renamed to the parameter's alias. An existing one only gets its type changed; alias
            // changes are applied by RenameParameter.
            pInfoEx = Reflector.GetDynamicProperty(paramInfo.Name, this) as DynamicPropertyInfo;
            if (pInfoEx == null)
            {
              pInfoEx = DynamicMembers.AddProperty(paramInfo.Name, paramInfo.ParameterType, true, !(paramInfo.IsIn));
              pInfoEx.Rename(paramInfo.AliasName);
            }
            else if (pInfoEx.PropertyType != paramInfo.ParameterType)
            {
              DynamicMembers.ChangePropertyType(paramInfo.Name, paramInfo.ParameterType);
            }

            // IsIn is tested first, so a parameter that is both in and out is tagged Input.
            pInfoEx.Tag = paramInfo.IsIn ? INPUT_TAG : OUTPUT_TAG;
          }

          // The Result property is created or retyped with the return type even when that type is
          // void.
          pInfoEx = Reflector.GetDynamicProperty(RESULT_NAME, this) as DynamicPropertyInfo;
          if (pInfoEx == null)
          {
            DynamicMembers.AddProperty(RESULT_NAME, returnType, true, true, MemberVisibilityLevel.Project);
          }
          else if (pInfoEx.PropertyType != returnType)
          {
            DynamicMembers.ChangePropertyType(RESULT_NAME, returnType);
          }

          // The result proxy follows the return type: removed for void, otherwise created or
          // retyped by AddResultProxy, which reads the type back through GetReturnType.
          if (returnType == typeof(void))
          {
            RemoveResultProxy();
          }
          else
          {
            AddResultProxy();
          }

          // Raised after properties and proxies are updated, so subscribers see the finished
          // signature.
          if (MethodSignatureChanged != null)
          {
            MethodSignatureChanged(this, EventArgs.Empty);
          }

          method.BlockTypeName = "RaltaRix.Automation.Design.ConnectionBlocks.EntryPointExecuteBlock";
          return method;
        }

        /// <summary>
        /// Keeps the current parameters and changes only the return type.
        /// </summary>
        private DynamicMethodInfo UpdateMethod(Type returnType)
        {
            return UpdateMethod(GetParameters(), returnType);
        }

        private DynamicMethodInfo UpdateMethod(DynamicParameterInfo[] paramInfos)
        {
            // Keeps the current return type and changes only the parameters.
            return UpdateMethod(paramInfos, GetReturnType());
        }

        /// <summary>
        /// Rebuilds both proxy maps from Controls by matching each proxy's alias to a parameter
        /// alias. Proxies with no matching parameter, normally the Result proxy, are skipped.
        /// Dictionary.Add throws if two proxies match parameters with the same actual name. Each
        /// matched proxy is also type-checked.
        /// </summary>
        private void SyncProxies()
        {
            mProxyIdFromParamName.Clear();
            mProxyIdFromParamInfo.Clear();

            foreach (TypeProxy c in Controls)
            {
                DynamicParameterInfo paramInfo = GetParameter(c.AliasName);
                if (paramInfo != null)
                {
                    mProxyIdFromParamInfo.Add(paramInfo, ExtendedProperty.GetUniqueId(c));
                    mProxyIdFromParamName.Add(paramInfo.Name, ExtendedProperty.GetUniqueId(c));
                    CheckErrors(c, paramInfo);
                }
            }
        }

        private void CheckErrors(TypeProxy typeProxy, DynamicParameterInfo paramInfo)
        {
            // Nothing is reported when the proxied type name resolves.
            if (ValidateProxyType(typeProxy))
            {
                return;
            }

            IDesignComponentErrorProvider errorProvider = ServiceProvider.GetService<IDesignComponent>(false) as IDesignComponentErrorProvider;
            // The IsOut test decides the label, so an in-out parameter is reported as Output. For
            // example, alias "count" proxying an unresolvable "Foo" gives "Invalid Type: 'count'
            // (Foo)" with the message "Invalid Output Parameter" if it is an out parameter.
            string message = "Invalid " + (paramInfo.IsOut ? OUTPUT_TAG : INPUT_TAG) + " Parameter";
            errorProvider.AddComponentError(base.UniqueId, "Invalid Type: '" + paramInfo.AliasName + "' (" + typeProxy.ProxiedTypeName + ")", message);
        }

        /// <summary>
        /// True only when the extended type resolution service returns a non-null Type for the
        /// proxy's ProxiedTypeName under the proxy's unique id.
        /// </summary>
        private bool ValidateProxyType(TypeProxy typeProxy)
        {
            IExtendedTypeResolutionService tResolve = ServiceProvider.GetService<IExtendedTypeResolutionService>(true);
            Type resolvedType = tResolve.GetType(typeProxy.ProxiedTypeName, ExtendedProperty.GetUniqueId(typeProxy), false);
            return resolvedType != null;
        }

        private TypeProxy GetProxyPrototype(ParameterInfo paramInfo)
        {
            // The service is required before the map is even consulted, so a missing index service
            // throws even for a parameter that has no proxy.
            IComponentIndexService idxService = Site.GetService(typeof(IComponentIndexService)) as IComponentIndexService;
            if (idxService == null)
            {
                throw new ServiceNotAvailableException(typeof(IComponentIndexService));
            }

            // Returns null when no proxy was recorded for this parameter.
            if (!mProxyIdFromParamInfo.ContainsKey(paramInfo))
            {
                return null;
            }

            return idxService.GetInstance(mProxyIdFromParamInfo[paramInfo]) as TypeProxy;
        }

        /// <summary>
        /// Creates a HiddenTypeProxy through the designer host, with CreateTypeProxy as the factory
        /// receiving [type, alias]. Creation is kept out of the undo history. The proxy is added to
        /// Controls and recorded under both the parameter and its actual name. The indexers replace
        /// any earlier mapping instead of throwing.
        /// </summary>
        private TypeProxy AddParamProxy(DynamicParameterInfo paramInfo)
        {
            IDesignerHost host = (IDesignerHost)Site.GetService(typeof(IDesignerHost));
            object[] callbackInfo = new object[] { paramInfo.ParameterType, paramInfo.AliasName };
            TypeProxy proxy;
            // Begin a suppression of undo
            UndoMonitor.BeginIgnoreChanges();
            try
            {
                proxy = (TypeProxy)DesignerHostHelper.CreateComponent(host, typeof(HiddenTypeProxy), CreateTypeProxy, callbackInfo);
            }
            finally
            {
                // End a suppression of undo
                UndoMonitor.EndIgnoreChanges(); 
            }
            mControlList.Add(proxy);
            mProxyIdFromParamInfo[paramInfo] = ExtendedProperty.GetUniqueId(proxy);
            mProxyIdFromParamName[paramInfo.Name] = ExtendedProperty.GetUniqueId(proxy);
            return proxy;
        }

        /// <summary>
        /// Has three outcomes. With a void return type, any existing result proxy is removed. With
        /// an existing proxy, it is retyped in place and keeps its identity. Otherwise a new proxy
        /// aliased Result is created. The result proxy is never put in the parameter proxy maps; it
        /// is always found by alias.
        /// </summary>
        private void AddResultProxy()
        {
            TypeProxy resultProxy = GetResultProxy();
            Type returnType = GetReturnType();
            if (returnType == typeof(void))
            {
                if (resultProxy != null)
                {
                    RemoveResultProxy();
                }
                return;
            }
            else if (resultProxy != null)
            {
                resultProxy.ProxiedType = returnType;
                return;
            }
            IDesignerHost host = (IDesignerHost)Site.GetService(typeof(IDesignerHost));
            object[] callbackInfo = new object[] { returnType, RESULT_NAME };
            TypeProxy proxy;
            // Begin a suppression of undo
            UndoMonitor.BeginIgnoreChanges();
            try
            {
                proxy = (TypeProxy)DesignerHostHelper.CreateComponent(host, typeof(HiddenTypeProxy), CreateTypeProxy, callbackInfo);
            }
            finally
            {
                // End a suppression of undo
                UndoMonitor.EndIgnoreChanges();
            }
            mControlList.Add(proxy);
        }

        private void RemoveResultProxy()
        {
            // Does nothing when there is no result proxy; otherwise the proxy leaves Controls
            // before it is destroyed.
            TypeProxy resultProxy = GetResultProxy();
            if (resultProxy == null)
            {
                return;
            }

            mControlList.Remove(resultProxy);
            // Begin a suppression of undo
            UndoMonitor.BeginIgnoreChanges();
            try
            {
                DesignerHostHelper.DestroyComponent(mDesignerHost,resultProxy);
            }
            finally
            {
                // End a suppression of undo
                UndoMonitor.EndIgnoreChanges(); 
            }
        }

        private TypeProxy GetResultProxy()
        {
            // Returns the first item in Controls whose AliasName is Result, or null.
            return mControlList.Cast<IComponent>().FirstOrDefault(c =>
            {
                TypeProxy proxy = c as TypeProxy;
                return proxy != null && proxy.AliasName == RESULT_NAME;
            }) as TypeProxy;
        }

        /// <summary>
        /// Factory callback for DesignerHostHelper.CreateComponent. It returns null for any type
        /// other than HiddenTypeProxy. The proxied type is resolved again by assembly-qualified
        /// name through the site's ITypeResolutionService, which must be present.
        /// </summary>
        private IComponent CreateTypeProxy(Type type, object[] callbackInfo)
        {
            if (type != typeof(HiddenTypeProxy))
            {
                return null;
            }

            Type proxiedType = (Type)callbackInfo[0];
            string aliasName = (string)callbackInfo[1];

            ITypeResolutionService svc = Site.GetService(typeof(ITypeResolutionService))
                as ITypeResolutionService;
            if (svc == null)
            {
                throw new ServiceNotAvailableException(typeof(ITypeResolutionService));
            }

            Type t = svc.GetType(proxiedType.AssemblyQualifiedName);
            HiddenTypeProxy proxy = new HiddenTypeProxy(t, aliasName);
            // Parent is set here, so ControlList_CollectionChanged leaves this proxy alone when it
            // is added to Controls.
            proxy.Parent = this;
            return proxy;
        }

        /// <summary>
        /// Looks up the "Name" property of the design component registered with the designer host
        /// and caches it. When none is found it returns null and searches again on the next call.
        /// </summary>
        private PropertyDescriptor GetNameProperty()
        {
            if (mNameProp != null)
            {
                return mNameProp;
            }

            PropertyDescriptorCollection propDescs = TypeDescriptor.GetProperties(mDesignerHost.GetService<IDesignComponent>(true));
            foreach (PropertyDescriptor propDesc in propDescs)
            {
                if (propDesc.Name == "Name")
                {
                    mNameProp = propDesc;
                    break;
                }
            }
            return mNameProp;
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// Reacts only to Add actions. Any added HiddenTypeProxy whose Parent is not yet this entry
        /// point is adopted; other objects are ignored.
        /// </summary>
        private void ControlList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action != NotifyCollectionChangedAction.Add
                 || e.NewItems == null)
            {
                return;
            }

            foreach (object obj in e.NewItems)
            {
                if (!(obj is HiddenTypeProxy tProxy) || tProxy.Parent == this)
                {
                    continue;
                }
                tProxy.Parent = this;
            }
        }
        #endregion

        #endregion

        #region IExternalComponent Members
        /// <summary>
        /// The order matters. The entry point is registered with the Automator first. Exit points
        /// are then rebound and synced to this signature. Finally, parameters with no matching exit
        /// point property are pruned through Automator.GetExitPoints.
        /// </summary>
        public override void OnDeserialization(object sender)
        {
            base.OnDeserialization(sender);
            // Register the Entry Point
            Automator.RegisterEntryPoint(this);
            UpdateExitPoints();
            ValidateProxies();
        }
        #endregion

        #region Overridden Methods

        /// <summary>
        /// Runs once per instance. Fixup with the Automator's service container happens before base
        /// initialization.
        /// </summary>
        protected override void Initialize(IServiceProvider serviceProvider, bool initialCreate)
        {
            if (mInitialized)
            {
                return;
            }

            mInitialized = true;

            Fixup(Automator.ServiceContainer);

            base.Initialize(serviceProvider, initialCreate);

            mDesignerHost = serviceProvider.GetService(typeof(IDesignerHost)) as IDesignerHost;     
       
            // On first creation the method is written with no parameters and a void return, which
            // also raises MethodSignatureChanged. On later loads the proxy maps are rebuilt from
            // Controls and the method is given its block type again.
            if (initialCreate)
            {   // Since an initial creation only occurs once
                // with a new Service Provider - we have to 
                // rely on use aliased parameters - and this
                // is why we don't expose this property only
                // internally on the component
                mAliasName = DEFAULT_ALIAS;
                UpdateMethod(new DynamicParameterInfo[0], typeof(void));
            }
            else
            {
                SyncProxies();

                DynamicMethodInfo epInfo = GetMethodInfo();
                epInfo.BlockTypeName = "RaltaRix.Automation.Design.ConnectionBlocks.EntryPointExecuteBlock";
            }

            // Only at run time, outside build mode, are the position and name maps built and the
            // session store created. Hashtable.Add and Dictionary.Add throw if two parameters
            // share a Position or a Name.
            if (!DesignMode && Site is ComponentSite)
            {
                ComponentSite cSite = (ComponentSite)Site;
                if (!cSite.BuildMode)
                {
                    DynamicParameterInfo[] paramInfos = GetParameters();
                    mParamNameFromPosition = new Hashtable(paramInfos.Length);
                    mParamInfoFromParamName = new Dictionary<string, ParameterInfo>();
                    mParamValuesFromSessionId = new Dictionary<Guid, Hashtable>();

                    foreach (DynamicParameterInfo p in paramInfos)
                    {
                        mParamNameFromPosition.Add(p.Position, p.Name);
                        mParamInfoFromParamName.Add(p.Name, p);
                    }
                    mEventLoggingService = serviceProvider.GetService(typeof(IEventLoggingService)) as IEventLoggingService;
                }
            }
        }

        /// <summary>
        /// Wakes the InvokeMethod call waiting on this session, then drops the session's
        /// non-proxied values. The handle stays in the dictionary; InvokeMethod removes it after
        /// waking.
        /// </summary>
        protected override void OnSessionComplete(Guid sessionId)
        {
            AutoResetEvent outputReady;
            mWaitHandleFromSessionId.TryGetValue(sessionId, out outputReady);
            if (outputReady != null)
            {
                outputReady.Set();
            }

            if (mParamValuesFromSessionId.ContainsKey(sessionId))
            {
                mParamValuesFromSessionId.Remove(sessionId);
            }
        }

        /// <summary>
        /// The entry point does no work of its own; its run is driven by FireComplete in
        /// InvokeMethod.
        /// </summary>
        protected override void DoCustomWork(object instance, Hashtable inputValueHash, Hashtable outputValueHash, RaltaRix.Automation.ExecutionEventArgs e)
        {
        }

        protected override void CreateDataFittings()
        {
            // We do NOT want to expose any data elements to any containing hosts!
            // What would we even paste into? There would be no current scope, and thus
            // no local stack. We HAVE to shield any containing scopes as we provide our
            // own newly created scope.
        }

        /// <summary>
        /// Does nothing unless MethodComplete recorded an exit point for this run. Otherwise only
        /// the exit point's complete handlers whose EventLink source host is the calling method are
        /// invoked. They get the caller's original execution args, so the caller's flow resumes
        /// from its own links and other callers' links stay silent.
        /// </summary>
        protected void FireExitPointComplete(EntryPointExecutionArgs args)
        {
            if (args.ExitPointExecuted == null)
            {
                return;
            }

            ConnectableMethod originalCallingMethod = args.CallingMethod;
            ExecutionEventArgs originalCallingEventArgs = args.CallingExecutionArgs;
            foreach (Delegate d in args.ExitPointExecuted.GetCompleteEventInvocationList())
            {
                EventLink eLink = d.Target as EventLink;
                if (eLink != null
                    && eLink.RuntimeLink.SourcePortInfo.ConnectableHost == originalCallingMethod)
                {
                    d.DynamicInvoke(new object[] { args.ExitPointExecuted, originalCallingEventArgs });
                }
            }
        }

        /// <summary>
        /// The last exception recorded for a session wins; InvokeMethod rethrows it after its wait.
        /// </summary>
        internal void SetException(LinkExceptionEventArgs exceptionArgs, EntryPointExecutionArgs args)
        {
            lock (mExceptionFromSessionId)
            {
                mExceptionFromSessionId[args.SessionId] = exceptionArgs;
            }
        }

        internal void RemoveException(EntryPointExecutionArgs args)
        {
            lock (mExceptionFromSessionId)
            {
                mExceptionFromSessionId.Remove(args.SessionId);
            }
        }
        #endregion

        #region Public Friend Methods

        [MemberVisibility(MemberVisibilityLevel.Project)]
        public ComponentIdentity GetParamProxyId(string paramName)
        {
            // Keyed by actual parameter name; ComponentIdentity.Empty means the parameter has no
            // proxy.
            if (mProxyIdFromParamName.TryGetValue(paramName, out var proxyId))
            {
                return proxyId;
            }
            return ComponentIdentity.Empty;
        }

        [MemberVisibility(MemberVisibilityLevel.Project)]
        public DynamicMethodInfo GetMethodInfo()
        {
            // first, attempt to get the entry point method info
            DynamicMethodInfo info = Reflector.GetDynamicMethod(mMethodName, base.Automator);
            // When the method is missing, a signature is rebuilt from this component's dynamic
            // properties. Result supplies the return type. Every other property becomes a
            // parameter in enumeration order, with direction taken from its Tag and its alias
            // restored. For example, a (Input), Result (int) and b (Output) yield a at 0 (in), b
            // at 1 (out), returning int. UpdateMethod then writes it, so later calls find it
            // directly.
            if (info == null)
            {
                // the EP doesn't have a method defined, so we probably deserialized from version 3.1 and have no
                // method info, so we need to construct one from the properties we've saved 
                ArrayList parameters = new ArrayList();

                // by default no result, but if we find one we'll update it
                Type returnType = typeof(void);

                int paramPosition = 0;
                foreach (DynamicPropertyInfo prop in DynamicMembers.GetProperties())
                {
                    // First search for Result property
                    // we ignore this because UpdateMthod adds it back in
                    if (prop.Name == EntryPoint.RESULT_NAME)
                    {
                        returnType = prop.PropertyType;
                    }
                    else
                    {
                        bool isInput = prop.Tag.ContainsIgnoreCase(EntryPoint.INPUT_TAG);
                        bool isOutput = prop.Tag.ContainsIgnoreCase(EntryPoint.OUTPUT_TAG);
                        // create our new param info
                        DynamicParameterInfo param = new DynamicParameterInfo(prop.Name, prop.PropertyType, isInput, isOutput, paramPosition);
                        param.Rename(prop.AliasName);
                        parameters.Add(param);
                        paramPosition++;
                    }
                }

                // now update the method 
                info = UpdateMethod(parameters.ToArray(typeof(DynamicParameterInfo)) as DynamicParameterInfo[], returnType);
            }

            return info;
        }

        /// <summary>
        /// Renames the associated method.
        /// </summary>
        /// <param name="newName">The new method name</param>
        /// <returns><b>true</b> if the rename succeeds, otherwise <b>false</b></returns>
        [MemberVisibility(MemberVisibilityLevel.Project)]
        public bool RenameMethod(string newName)
        {
            // Only the alias changes; the internal method key mMethodName stays. The change
            // notification passes the new name as both old and new value so the designer
            // refreshes. The method always returns true.
            mAliasName = newName;
            Automator.DynamicMembers.RenameMethod(mMethodName, newName);
        
            IComponentChangeService chtSvc = Site.GetService<IComponentChangeService>(true);
            chtSvc.OnComponentChanged(this, GetNameProperty(), newName, newName);

            return true;
        }

        /// <summary>
        /// Gets the next unused parameter name.
        /// </summary>
        /// <returns>The parameter name</returns>
        [MemberVisibility(MemberVisibilityLevel.Project)]
        public string GetNextParamName()
        {
            // Finds the smallest "paramN" from 1 not used as an alias; for example, aliases param1
            // and param3 give "param2". Actual names are not consulted.
            int i = 1;
            bool found = false;
            ArrayList aliases = new ArrayList();

            DynamicParameterInfo[] pInfos = GetParameters();
            foreach (DynamicParameterInfo pInfo in pInfos)
            {
                aliases.Add(pInfo.AliasName);
            }

            while (!found)
            {
                if (aliases.Contains("param" + i.ToString()))
                {
                    i++;
                }
                else
                {
                    found = true;
                }
            }

            return "param" + i.ToString();
        }

        /// <summary>
        /// Gets the parameters.
        /// </summary>
        /// <returns>The parameter infos</returns>
        [MemberVisibility(MemberVisibilityLevel.Project)]
        public DynamicParameterInfo[] GetParameters()
        {
            // Every call goes through GetMethodInfo, then sorts with ParamComparer.
            ArrayList paramList = new ArrayList(GetMethodInfo().GetParameters());
            paramList.Sort(new ParamComparer());
            return paramList.ToArray(typeof(DynamicParameterInfo)) as DynamicParameterInfo[];  
        }

        /// <summary>
        /// Gets the input parameters.
        /// </summary>
        /// <returns>The parameter infos</returns>
        [MemberVisibility(MemberVisibilityLevel.Project)]
        public virtual DynamicParameterInfo[] GetInputParameters()
        {
            // Keeps parameters with IsIn, in-out ones included, removing backwards so indices stay
            // valid during the loop.
            ArrayList parameters = new ArrayList(GetMethodInfo().GetParameters());
            for (int i = parameters.Count - 1; i >= 0; i--)
            {
                DynamicParameterInfo param = (DynamicParameterInfo)parameters[i];
                if (!(param.IsIn))
                {
                    parameters.Remove(param);
                }
            }

            parameters.Sort(new ParamComparer());

            return parameters.ToArray(typeof(DynamicParameterInfo)) as DynamicParameterInfo[];  
        }

        /// <summary>
        /// Gets the output parameters.
        /// </summary>
        /// <returns>The parameter infos</returns>
        [MemberVisibility(MemberVisibilityLevel.Project)]
        public virtual DynamicParameterInfo[] GetOutputParameters()
        {
            // Keeps parameters with IsOut, in-out ones included, in the same backwards way.
            ArrayList parameters = new ArrayList(GetMethodInfo().GetParameters());

            for (int i = parameters.Count - 1; i >= 0; i--)
            {
                DynamicParameterInfo param = (DynamicParameterInfo)parameters[i];
                if (!(param.IsOut))
                {
                    parameters.Remove(param);
                }
            }

            parameters.Sort(new ParamComparer());

            return parameters.ToArray(typeof(DynamicParameterInfo)) as DynamicParameterInfo[];  
        }


        /// <summary>
        /// Adds a parameter to the entry point method.
        /// </summary>
        /// <param name="paramName">The parameter name</param>
        /// <param name="paramType">The parameter type</param>
        /// <param name="isIn">Whether the parameter is an input</param>
        /// <param name="isOut">Whether the parameter is an output</param>
        [MemberVisibility(MemberVisibilityLevel.Project)]
        public void AddParameter(string paramName, Type paramType, bool isIn, bool isOut)
        {
            ArrayList actualParamNames;
            ArrayList aliasNames;

            GetParamNames(out actualParamNames, out aliasNames);

            // A second parameter with the same alias is refused.
            if (aliasNames.Contains(paramName))
            {
                throw new ArgumentException("Entry Point method already has a parameter named: " + paramName);
            }

            string actualParamName = paramName;
            // Renames change only aliases, so a requested name can still be taken as an actual
            // name. In that case the first free "_paramN" becomes the actual name and the
            // requested name becomes the alias. For example, after "x" is renamed to alias "y",
            // adding "x" gives actual "_param1" with alias "x".
            if (actualParamNames.Contains(paramName))
            {
                for (int i = 1; true; i++)
                {
                    actualParamName = "_param" + i.ToString();
                    if (!actualParamNames.Contains(actualParamName))
                    {
                        break;
                    }
                }
            }

            DynamicParameterInfo[] paramInfos = GetParameters();
            DynamicParameterInfo paramInfo = new DynamicParameterInfo(actualParamName, paramType, isIn, isOut, 0);
            if (actualParamName != paramName)
            {
                paramInfo.Rename(paramName);
            }
            
            int i0;

            // Rebuilds the list in three groups: input-only, then in-out, then output-only. The
            // new parameter goes at the end of its group and positions are renumbered from 0. For
            // example, existing [a in, b out] plus a new input c gives a at 0, c at 1, b at 2.
            DynamicParameterInfo[] newParams = new DynamicParameterInfo[paramInfos.Length + 1];
            int index = 0;

            for (i0 = 0; i0 < paramInfos.Length; i0++)
            {
                if (paramInfos[i0].IsIn
                    && !(paramInfos[i0].IsOut))
                {
                    newParams[index] = paramInfos[i0];
                    newParams[index].SetPosition(index);
                    index++;
                }
            }

            if (paramInfo.IsIn
                && !(paramInfo.IsOut))
            {
                newParams[index] = paramInfo;
                newParams[index].SetPosition(index);
                index++;
            }

            for (i0 = 0; i0 < paramInfos.Length; i0++)
            {
                if (paramInfos[i0].IsIn
                    && paramInfos[i0].IsOut)
                {
                    newParams[index] = paramInfos[i0];
                    newParams[index].SetPosition(index);
                    index++;
                }
            }

            if (paramInfo.IsIn
                && paramInfo.IsOut)
            {
                newParams[index] = paramInfo;
                newParams[index].SetPosition(index);
                index++;
            }

            for (i0 = 0; i0 < paramInfos.Length; i0++)
            {
                if (!(paramInfos[i0].IsIn)
                    && paramInfos[i0].IsOut)
                {
                    newParams[index] = paramInfos[i0];
                    newParams[index].SetPosition(index);
                    index++;
                }
            }

            if (!(paramInfo.IsIn)
                && paramInfo.IsOut)
            {
                newParams[index] = paramInfo;
                newParams[index].SetPosition(index);
                index++;
            }

            // The signature is written before the proxy is created; every added parameter gets a
            // proxy.
            UpdateMethod(newParams);
            AddParamProxy(paramInfo);
      }

        [MemberVisibility(MemberVisibilityLevel.Project)]
        public DynamicParameterInfo GetParameter(string paramName)
        {
            // Matches by alias; returns null when none matches.
            DynamicParameterInfo[] paramInfos = GetParameters();
            foreach (DynamicParameterInfo paramInfo in paramInfos)
            {
                if (paramInfo.AliasName == paramName)
                {
                    return paramInfo;
                }
            }
            return null;
        }

        [MemberVisibility(MemberVisibilityLevel.Project)]
        public void RenameParameter(string oldName, string newName)
        {
            DynamicParameterInfo[] paramInfos = GetParameters();
            DynamicParameterInfo paramInfo = null;

            // The whole list is checked for newName before existence is confirmed. Renaming a
            // parameter to its current alias therefore throws, because the check sees the
            // parameter itself.
            foreach (DynamicParameterInfo p in paramInfos)
            {
                if (p.AliasName == newName)
                {
                    throw new ArgumentException("A parameter named: " + newName + " already exists.");
                }
                if (p.AliasName == oldName)
                {
                    paramInfo = p;
                }
            }

            if (paramInfo == null)
            {
                throw new ArgumentException("A parameter named: " + oldName + " does not exist.");
            }

            // The method info, the proxy alias (with a change notification) and the dynamic
            // property are all renamed. The actual name stays, so the proxy maps remain valid.
            GetMethodInfo().RenameParameter(oldName, newName);

            TypeProxy typeProxy = GetProxyPrototype(paramInfo);
            if (typeProxy != null)
            {
                typeProxy.AliasName = newName;

                IComponentChangeService chtSvc = Site.GetService<IComponentChangeService>(true);
                chtSvc.OnComponentChanged(typeProxy, GetNameProperty(), oldName, newName);
            }

            DynamicMembers.RenameProperty(paramInfo.Name, newName, false);
        }

        /// <summary>
        /// Gets the return type of the method.
        /// </summary>
        /// <returns>The return type</returns>
        [MemberVisibility(MemberVisibilityLevel.Project)]
        public Type GetReturnType()
        {
            return GetMethodInfo().ReturnType;
        }

        [MemberVisibility(MemberVisibilityLevel.Project)]
        public void SetReturnType(Type returnType)
        {
            UpdateMethod(returnType);
        }

        /// <summary>
        /// Unlike RenameParameter and RemoveParameter, this matches by actual Name, not alias. It
        /// returns false when the type is already the requested one.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Project)]
        public bool ChangeParameterType(string paramName, Type newType)
        {
            DynamicParameterInfo paramInfo = null;
            DynamicParameterInfo[] paramInfos = GetParameters();
            foreach (DynamicParameterInfo p in paramInfos)
            {
                if (p.Name == paramName)
                {
                    paramInfo = p;
                    break;
                }
            }

            if (paramInfo == null)
            {
                throw new ArgumentException("A parameter named: " + paramName + " does not exist.");
            }

            if (paramInfo.ParameterType == newType)
            {
                return false; // no change required
            }

            TypeProxy typeProxy = GetProxyPrototype(paramInfo);

            // The proxy's Sensitive property is wrapped in changing and changed notifications
            // around the retype. If the proxy's current type name no longer resolves, Sensitive is
            // cleared before the new type is set. The notification reports the value before and
            // after.
            if (typeProxy != null)
            {
                IComponentChangeService chtSvc = Site.GetService<IComponentChangeService>(true);
                PropertyDescriptor sensitiveProp = TypeDescriptor.GetProperties(typeProxy)[ExtendedProperty.Sensitive];
                chtSvc.OnComponentChanging(typeProxy, sensitiveProp);
                bool sensitive = ExtendedProperty.GetSensitive(typeProxy);

                if (!(ValidateProxyType(typeProxy)))
                {
                    ExtendedProperty.SetValue(typeProxy, ExtendedProperty.Sensitive, false);
                }

                typeProxy.ProxiedType = newType;

                bool newSensitive = ExtendedProperty.GetSensitive(typeProxy);
                chtSvc.OnComponentChanged(typeProxy, sensitiveProp, sensitive, newSensitive);
            }

            // The dynamic property is retyped directly. The parameter in the array from
            // GetParameters is then retyped, and that array is written back through UpdateMethod.
            DynamicPropertyInfo propInfo = DynamicMembers.GetProperty(paramName);

            if (propInfo != null)
            {
                ((SerializablePropertyInfo)propInfo).ChangePropertyType(newType);
            }

            paramInfo.SetParameterType(newType);
            UpdateMethod(paramInfos);

            return true;
        }

        /// <summary>
        /// Matches by alias and returns silently when no parameter has that alias.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Project)]
        public void RemoveParameter(string paramName)
        {
            ArrayList paramInfos = new ArrayList(GetParameters());

            DynamicParameterInfo paramInfo = null;

            foreach (DynamicParameterInfo p in paramInfos)
            {
                if (p.AliasName == paramName)
                {
                    paramInfo = p;
                    break;
                }
            }

            if (paramInfo == null)
            {
                return;
            }

            // Parameters after the removed one are renumbered from its position; for example,
            // removing position 1 of 0, 1, 2 moves the old 2 to 1.
            int pos = paramInfo.Position;
            paramInfos.Remove(paramInfo);

            for (int i = pos; i < paramInfos.Count; i++)
            {
                DynamicParameterInfo p = (DynamicParameterInfo)paramInfos[i];
                p.SetPosition(i);
            }

            // The proxy leaves Controls first. If DestroyComponent reports failure, the method
            // returns before updating the maps, the signature and the dynamic property.
            TypeProxy typeProxy = GetProxyPrototype(paramInfo);
            if (typeProxy != null)
            {                
                mControlList.Remove(typeProxy);
                // Begin a suppression of undo
                UndoMonitor.BeginIgnoreChanges();
                try
                {
                    if (!(DesignerHostHelper.DestroyComponent(mDesignerHost,typeProxy)))
                    {
                        return;
                    }
                }
                finally
                {
                    // End a suppression of undo
                    UndoMonitor.EndIgnoreChanges(); 
                }
                mProxyIdFromParamName.Remove(paramInfo.Name);
                mProxyIdFromParamInfo.Remove(paramInfo);
            }


            // The signature is written before the dynamic property, which is removed by actual
            // name.
            DynamicParameterInfo[] newParamInfos = paramInfos.ToArray(typeof(DynamicParameterInfo)) as DynamicParameterInfo[];
            UpdateMethod(newParamInfos);
            DynamicMembers.RemoveProperty(paramInfo.Name);
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Invokes the entry point with the given parameter values
        /// </summary>
        /// <param name="paramValues">The parameter values</param>
        /// <param name="callingMethodId">The id of the calling method</param>
        /// <param name="callingExecutionArgs">The calling execution args</param>
        /// <returns>The result</returns>
        [MemberVisibility(MemberVisibilityLevel.Project)]
        public object InvokeMethod(object[] paramValues, ComponentIdentity callingMethodId, ExecutionEventArgs callingExecutionArgs)
        {
            // Discards the execution args and keeps preferLinkExceptions false, so link exceptions
            // are rethrown unwrapped.
            return InvokeMethod(paramValues, callingMethodId, callingExecutionArgs, out _);
        }

        [MemberVisibility(MemberVisibilityLevel.Project)]
        public object InvokeMethod(object[] paramValues, ComponentIdentity callingMethodId, ExecutionEventArgs callingExecutionArgs, out EntryPointExecutionArgs entryPointArgs, bool preferLinkExceptions = false)
        {
            // Initialize runs its body only once, but PrimeToRun rebuilds the position and name
            // maps on every call, so signature edits made after initialization are picked up.
            Initialize(Site, false);

            PrimeToRun();

            // The entry point must resolve to an Automator, which is started if it is not running.
            Automator automator = HierarchyHelper.GetDesignComponentForInstance(this) as Automator;
            if (automator == null)
            {
                throw new NullReferenceException("Could not resolve Entry Point's automator");
            }

            if (!automator.IsRunning)
            {
                automator.Start();
            }

            // A null array is treated as no arguments.
            if (paramValues == null)
            {
                paramValues = new object[0];
            }

            ConnectableHost.ConnectRuntimeLinks(this);

            ConnectableMethod callingMethod;
            // With no caller id there is no calling method. Otherwise the id is looked up in this
            // host's index first, then in the index from the caller's service provider.
            if (ComponentIdentity.IsNullOrEmpty(callingMethodId))
            {
                callingMethod = null;
            }
            else
            {
                callingMethod = ConnectableHost.GetComponentIndexService(this).GetInstance(callingMethodId) as ConnectableMethod;
                
                if (callingMethod == null && callingExecutionArgs.ServiceProvider != null)
                {
                    IComponentIndexService cIndex = callingExecutionArgs.ServiceProvider.GetService<IComponentIndexService>(true);
                    callingMethod = cIndex.GetInstance(callingMethodId) as ConnectableMethod;
                }
            }

            IClonedInstanceBroker clonedInstanceBroker = Site.GetService<IClonedInstanceBroker>(true);
            KeyContainer container = new KeyContainer(clonedInstanceBroker);

            if (mEventLoggingService != null && mLogEvents)
            {
                mEventLoggingService.WriteLog(string.Format(ENTRY_POINT_EXECUTION_STARTED_EVENT, mAliasName), 
                   EventLogEntryType.Information, 5001);
            }

            // Everything that reads proxies, including the wait and the result read, stays inside
            // this using, because the proxies live on this local stack.
            using (LocalStack ls = new LocalStack(Automator))
            {
                // When there is a caller, its initiating event args are carried into the nested
                // run.
                if (callingExecutionArgs != null)
                {
                    entryPointArgs = new EntryPointExecutionArgs(this, container, callingMethod, callingExecutionArgs, 
                       callingExecutionArgs.InitiatingEventArgs, ls);
                }
                else
                {
                    entryPointArgs = new EntryPointExecutionArgs(this, container, callingMethod, callingExecutionArgs, ls);
                }

                // Recorded for FireBeforeCompleteEvents; Dictionary.Add throws if the same calling
                // args are already in flight.
                if (callingExecutionArgs != null)
                {
                    lock (mEntryPointArgsFromCallingArgs)
                    {
                        mEntryPointArgsFromCallingArgs.Add(callingExecutionArgs, entryPointArgs);
                    }
                }

                string paramLogging = string.Empty;
                Hashtable paramInputValues = new Hashtable(paramValues.Length);
                Dictionary<string, TypeProxy> paramInputProxies = new Dictionary<string, TypeProxy>(paramValues.Length);
                // Values are paired with names by index through mParamNameFromPosition, so
                // paramValues must follow parameter Position order. Every value goes into
                // paramInputValues, but only inputs are applied. Proxied inputs go into this
                // stack's copy of the proxy; others go through SetDataValue into the session
                // store. The log text masks SensitiveData and nulls, for example "a: 5, b:
                // [NULL]".
                for (int i = 0; i < paramValues.Length; i++)
                {
                    string paramName = (string)mParamNameFromPosition[i];

                    paramInputValues[paramName] = paramValues[i];

                    if (mParamInfoFromParamName.TryGetValue(paramName, out var pInfo) && pInfo.IsIn)
                    {
                        object paramValue = paramValues[i];

                        if (mProxyIdFromParamName.ContainsKey(paramName))
                        {
                            // This parameter is proxied - and is expecting a value from a 
                            // Type Proxy - So we need to create a results region on the calling
                            // local stack (which we destroy  when it's cleaned up) - which will 
                            // contain the type proxy-------THIS IS INTERESTING. Actually the type
                            // proxy creation is off in it's own thing - but that's okay- because it
                            // is just going to live on the local stack for the duration of our 
                            // execution AND the output's execution - s what we want
                            ComponentIdentity id = mProxyIdFromParamName[paramName];
                            TypeProxy proxy = (TypeProxy)entryPointArgs.LocalStack.GetLocal(id);
                            proxy.SetInstance(paramValue);
                            paramInputProxies.Add(paramName, proxy);
                        }
                        else
                        {
                            SetDataValue(paramName, paramValue, entryPointArgs);
                        }

                        string val;
                        if (pInfo.ParameterType == typeof(Torrovio.RaltaRix.SensitiveData))
                        {
                            val = "[SENSITIVE]";
                        }
                        else if (paramValue == null)
                        {
                            val = "[NULL]";
                        }
                        else
                        {
                            val = paramValue.ToString();
                        }

                        if (!string.IsNullOrEmpty(paramLogging))
                        {
                            paramLogging += ", ";
                        }
                        paramLogging += paramName + ": " + val;
                    }
                }

                // Caches every passed value, outputs included.
                CacheOutputValues(paramInputValues);

                ConnectableHost.InitializePushPlan(this);

                IExecutionTracker execTracker = Site.GetService<IExecutionTracker>(true);
                execTracker.RegisterArgs(entryPointArgs);
                // The wait handle is registered before FireComplete. OnSessionComplete can then
                // find it even if the session ends during that call, and the AutoResetEvent stays
                // set until the wait below consumes it.
                lock (mWaitHandleFromSessionId)
                {
                    mWaitHandleFromSessionId.Add(entryPointArgs.SessionId, new AutoResetEvent(false));
                }

                try
                {   // Since we're not going to return (yet), we can be sure
                    // that the entry point data got pushed through the links by calling our
                    // OutputLinksToPush 
                    foreach (PropertyLink pLink in OutputLinksToPush)
                    {
                        object outputData = paramInputProxies[pLink.SourceMember.Name].GetInstance();
                        pLink.PushValue(outputData, entryPointArgs);
                    }

                    string containerDesignDetails = null;

                    // if this automation is in an asset and marked as external, lets check our token for another logging scheme
                    if (this.Automator.ComponentInfo.IsExternal && !mIsScoped.HasValue)
                    {
                        IContextHelperService contextHelperService = Site.GetService<IContextHelperService>(true);
                        // determine if this automator has a context instance - its only the parent asset context instances that are scoped
                        bool isContextInstance = contextHelperService.IsContextInstance();

                        if (!isContextInstance)
                        {
                            // this is not the parent context instance, these should actually be scoped all the time
                            IScopedAutomationHelper scopedAutomationHelper =
                                Site.GetService<IScopedAutomationHelper>(true);
                            mIsScoped = scopedAutomationHelper.IsScoped(this.Automator.UniqueId.ToString(), out var scopedContainerId);

                            if (string.IsNullOrEmpty(scopedContainerId))
                            {
                                Diagnostic.TraceWarning(TraceCategory.AUTOMATION,
                                    this.Automator,
                                    this,
                                    string.Format("Automation with ID: '{0}' is marked as external, but has no container id.",
                                        this.Automator.UniqueId));
                            }
                            else
                            {
                                // get our host asset design component
                                IComponentIndexService cIndex = Site.GetService<IComponentIndexService>(true);
                                mContainerDesignComp = cIndex.GetInstance(new ComponentIdentity(scopedContainerId)) as IDesignComponent;
                            }
                        }
                    }


                    // For example, with container "Orders", automation "Submit" and one input a =
                    // 5, the trace reads "Asset method Orders.Submit called with params - a: 5".
                    if (mIsScoped.HasValue && mIsScoped.Value)
                    {
                        containerDesignDetails = "Asset method " + mContainerDesignComp?.Name + "." + this.Automator.Name;

                        string callDetails = containerDesignDetails;

                        if (string.IsNullOrEmpty(paramLogging))
                        {
                            callDetails += " called with no parameters";
                        }
                        else
                        {
                            callDetails += " called with params - " + paramLogging;
                        }

                        Diagnostic.TraceInfo(TraceCategory.AUTOMATION, this.Automator, this, callDetails);
                    }

                    // Runs the flow connected to this entry point's completion.
                    FireComplete(Automator, entryPointArgs);

                    if (mEventLoggingService != null && mLogEvents)
                    {
                        mEventLoggingService.WriteLog(string.Format(ENTRY_POINT_EXECUTION_STOP_EVENT, mAliasName), EventLogEntryType.Information, 5002);
                    }

                    if (containerDesignDetails != null)
                    {
                        Diagnostic.TraceInfo(TraceCategory.AUTOMATION, mContainerDesignComp, 
                           null, containerDesignDetails + " completed");
                    }
                }
                finally
                {
                    // Even if the run throws, the caller's args get this entry point as their
                    // custom complete handler. The run's args are also unregistered from the
                    // execution tracker.
                    if (callingExecutionArgs != null)
                    {
                        callingExecutionArgs.CustomCompleteEvents = this; 
                    }
                    execTracker.UnregisterArgs(entryPointArgs);
                }

                // In order to allow the Result to be what it needs to be - we
                // need to block until the exit point has set its results through the
                // output links
                ThreadHelper.WaitWithoutUIBlock(mWaitHandleFromSessionId[entryPointArgs.SessionId]);

                // Update the parameters
                for (int i = 0; i < paramValues.Length; i++)
                {
                    // Look for a type proxy in the current Local Stack
                    string paramName = (string)mParamNameFromPosition[i];
                    // Proxied parameters are copied back into the caller's array. A component
                    // sited on a LocalComponentSite that is also ICloneable is cloned, since the
                    // local stack is disposed on return; anything else is returned as is.
                    // Non-proxied entries keep the values passed in.
                    if (mProxyIdFromParamName.TryGetValue(paramName, out ComponentIdentity id))
                    {
                        if (entryPointArgs.LocalStack.GetLocal(id) is TypeProxy proxy)
                        {
                            object proxyInstance = proxy.GetInstance();

                            if (proxyInstance is IComponent component
                                 && component.Site is LocalComponentSite
                                 && proxyInstance is ICloneable cloneProxy)
                            {
                                paramValues[i] = cloneProxy.Clone();
                            }
                            else
                            {
                                paramValues[i] = proxyInstance;
                            }
                        }
                    }
                }

                // Result
                TypeProxy resultProxy = GetResultProxy();
                // Null when there is no result proxy, which is the case for a void method.
                object result = resultProxy == null ? null : resultProxy.GetInstance();

                lock (mWaitHandleFromSessionId)
                {
                    // Clean up
                    mWaitHandleFromSessionId.Remove(entryPointArgs.SessionId);
                }

                // A recorded link exception is removed and thrown once. With preferLinkExceptions
                // it is wrapped in a LinkException naming the link part id and automation id;
                // otherwise the recorded exception itself is thrown.
                lock (mExceptionFromSessionId)
                {

                    if (mExceptionFromSessionId.ContainsKey(entryPointArgs.SessionId))
                    {
                        LinkExceptionEventArgs lEventArgs = mExceptionFromSessionId[entryPointArgs.SessionId];
                        mExceptionFromSessionId.Remove(entryPointArgs.SessionId);

                        // optionally provide some link exception context before forwarding on
                        if (preferLinkExceptions)
                        {
                            string msg =
                                $"Error executing link id: {lEventArgs.EventLink.RuntimeLink.PartId} " +
                                $"AutomationId: {lEventArgs.EventLink.AutomationId}.";

                            throw new LinkException(msg, lEventArgs.EventLink.AutomationId, lEventArgs.EventLink.RuntimeLink.PartId, lEventArgs.Exception);
                        }

                        throw lEventArgs.Exception;
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Completion handler for an exit point. Without entry point args for this execution it
        /// only traces. Otherwise every pulled value is written through SetPropertyValue, so only
        /// Result and proxied parameters are stored. The exit point is then recorded, or a new
        /// ExitPoint when the sender is not one, which lets FireExitPointComplete proceed.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Project)]
        public void MethodComplete(object sender, ExecutionEventArgs e)
        {
            EntryPointExecutionArgs entryPointArgs = EntryPointExecutionArgs.GetEntryPointArgs(e, this);
            if (entryPointArgs == null)
            {
                Diagnostic.TraceVerbose(TraceCategory.AUTOMATION, "ExitPoint executed but automation was on initiated by EntryPoint");
                return;
            }
            Hashtable result = ConnectableHost.PullData(this, e);
            foreach (string actualParamName in result.Keys)
            {
                SetPropertyValue(actualParamName, result[actualParamName], e);
            }

            entryPointArgs.ExitPointExecuted = sender as ExitPoint ?? new ExitPoint();
        }

        public override object GetDataValue(string outputName, ExecutionEventArgs executionArgs)
        {
            // A proxied parameter is read from this execution's local-stack proxy. Any other
            // parameter is read from the session store, giving null when the session has stored
            // nothing.
            if (mProxyIdFromParamName.ContainsKey(outputName))
            {
                // First we need to see if there has been any input values pushed in, which 
                // will land in a type proxy on our stack
                ComponentIdentity id = mProxyIdFromParamName[outputName];
                TypeProxy proxy = (TypeProxy)executionArgs.LocalStack.GetLocal(id);

                return proxy.GetInstance();
            }
            if (!mParamValuesFromSessionId.ContainsKey(executionArgs.SessionId))
            {
                return null;
            }
            return mParamValuesFromSessionId[executionArgs.SessionId][outputName];
            // Subtle - but this is essentially Direct Value - since we've already
            // created it - and we only leave it until send back the results
        }

        public override object GetDataValue(string outputName, ExecutionEventArgs executionArgs, bool watchEvaluation)
        {
            // watchEvaluation is ignored.
            return GetDataValue(outputName, executionArgs);
        }

        public override void SetDataValue(string inputName, object value, ExecutionEventArgs executionArgs)
        {
            // Mirrors GetDataValue. The session table is created on first write, sized to the
            // parameter count.
            if (mProxyIdFromParamName.ContainsKey(inputName))
            {
                ComponentIdentity id = mProxyIdFromParamName[inputName];
                TypeProxy proxy = (TypeProxy)executionArgs.LocalStack.GetLocal(id);
                proxy.SetInstance(value);
            }
            else
            {
                Hashtable paramData;
                if (!mParamValuesFromSessionId.ContainsKey(executionArgs.SessionId))
                {
                    paramData = new Hashtable(mParamNameFromPosition.Count);
                    mParamValuesFromSessionId[executionArgs.SessionId] = paramData;
                }
                else
                {
                    paramData = mParamValuesFromSessionId[executionArgs.SessionId];
                }

                paramData[inputName] = value;
            }
        }

        /// <summary>
        /// Rebuilds the position and name maps from the current parameters on every call. The
        /// session store is created only when missing, so values of other sessions survive.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Project)]
        public override void PrimeToRun()
        {
            base.PrimeToRun();

            DynamicParameterInfo[] paramInfos = GetParameters();
            mParamNameFromPosition = new Hashtable(paramInfos.Length);
            mParamInfoFromParamName = new Dictionary<string, ParameterInfo>();
            if (mParamValuesFromSessionId == null)
            {
                mParamValuesFromSessionId = new Dictionary<Guid, Hashtable>();
            }

            foreach (DynamicParameterInfo p in paramInfos)
            {
                mParamNameFromPosition.Add(p.Position, p.Name);
                mParamInfoFromParamName.Add(p.Name, p);
            }
            mEventLoggingService = Site.GetService(typeof(IEventLoggingService)) as IEventLoggingService;
        }

        /// <summary>
        /// Every execution uses this same instance.
        /// </summary>
        public override object GetInstance(ExecutionEventArgs executionArgs)
        {
            return this;
        }

        /// <summary>
        /// For example, Automator "Orders" with DisplayName "Run" gives "Orders.Run()".
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Project)]
        public override string GetPlaybackDescription(bool eventLink)
        {	// Entry Points should always return the method it invokes,
            // since that's what will be replayed
            return Automator.Name + "." + DisplayName + "()";
        }

        #region IEntryPoint Members
        IAutomator IEntryPoint.Automator
        {
            get
            {
                // Exposes the worker's Automator through IEntryPoint.
                return this.Automator;
            }
        }

        #endregion

        [MemberVisibility(MemberVisibilityLevel.Project)]
        public void DoCleanup()
        {
            // Removes the dynamic method by its internal key, not its alias.
            Automator.DynamicMembers.RemoveMethod(mMethodName);
        }

        /// <summary>
        /// Refuses the paste and shows a message box when the target container already holds any
        /// other EntryPoint.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Project)]
        public bool CanPaste(IDesignerHost designerHost)
        {
            foreach (IComponent comp in designerHost.Container.Components)
            {
                if (comp is EntryPoint
                    && comp != this)
                {
                    System.Windows.Forms.MessageBox.Show("It is invalid to paste an Entry Point into an automation with an Entry Point. This operation is canceled.");
                    return false;
                }
            }
            return true;
        }

        [MemberVisibility(MemberVisibilityLevel.Project)]
        public bool CheckBeforeAddToContainer()
        {
            // Never blocks adding to a container.
            return true;
        }
        #endregion

        #region ICustomCompleteEvents Members
        /// <summary>
        /// Runs once per calling args, because the mapping is removed on the first call; later
        /// calls only trace. Decision links run with the caller's host and args, and then the exit
        /// point's matching completion handlers fire.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Project)]
        public void FireBeforeCompleteEvents(object sender, ExecutionEventArgs args, ICollection<EventLink> decisionLinks, IConnectableHost connectableHost)
        {
            if (!(mEntryPointArgsFromCallingArgs.ContainsKey(args)))
            {
                Diagnostic.TraceWarning(TraceCategory.AUTOMATION, "EntryPoint has already completed for SessionId: " + args.SessionId);
                return;
            }

            EntryPointExecutionArgs entryPointArgs = mEntryPointArgsFromCallingArgs[args];

            lock (mEntryPointArgsFromCallingArgs)
            {
                mEntryPointArgsFromCallingArgs.Remove(args);
            }

            foreach (EventLink eLink in decisionLinks)
            {
                eLink.Execute(connectableHost, args);
            }

            FireExitPointComplete(entryPointArgs);
        }

        [MemberVisibility(MemberVisibilityLevel.Project)]
        public void FireAfterCompleteEvents(object sender, ExecutionEventArgs args)
        {
            // NOP
        }
        #endregion
        #region IExtendedDynamicPropertyHandler Members

        /// <summary>
        /// Only proxied parameters, by actual name, are read from this execution's local stack.
        /// Result is not in the proxy map. Unknown names give null, as does a missing local proxy,
        /// which also logs a warning.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Project)]
        public object GetPropertyValue(string propertyName, ExecutionEventArgs executionArgs)
        {
            if (string.IsNullOrEmpty(propertyName))
            {
                throw new ArgumentNullException(propertyName);
            }
            if (!mProxyIdFromParamName.TryGetValue(propertyName, out var id))
            {
                return null;
            }
            if (executionArgs.LocalStack.GetLocal(id) is TypeProxy proxy)
            {
                return proxy.GetInstance();
            }

            Diagnostic.TraceWarning(TraceCategory.AUTOMATION, $"Error getting Type Proxy for id {id}");
            return null;
        }

        [MemberVisibility(MemberVisibilityLevel.Project)]
        public void SetPropertyValue(string propertyName, object newValue, ExecutionEventArgs executionArgs)
        {
            if (string.IsNullOrEmpty(propertyName))
            {
                throw new ArgumentNullException(propertyName);
            }

            // Result goes to the shared result proxy in Controls, not a local-stack copy. Other
            // names go to this execution's proxy, and names without a proxy are ignored.
            if (propertyName == RESULT_NAME)
            {
                TypeProxy resultProxy = GetResultProxy();
                if (resultProxy != null)
                {
                    resultProxy.SetInstance(newValue);
                }
            }
            else
            {
                if (mProxyIdFromParamName.TryGetValue(propertyName, out var id))
                {
                    if (executionArgs.LocalStack.GetLocal(id) is TypeProxy proxy)
                    {
                        proxy.SetInstance(newValue);
                    }
                    else
                    {
                        Diagnostic.TraceWarning(TraceCategory.AUTOMATION, $"Error getting Type Proxy for id {id}");
                    }
                }
            }
        }
        #endregion

        #region IResultHost Members
        /// <summary>
        /// Returns ComponentIdentity.Empty when there is no result proxy, as for a void method.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Project)]
        public ComponentIdentity GetResultProxyId()
        {
            TypeProxy resultProxy = GetResultProxy();
            if (resultProxy == null)
            {
                return ComponentIdentity.Empty;
            }

            return ExtendedProperty.GetUniqueId(resultProxy);
        }
        #endregion
        #endregion
    }
}
