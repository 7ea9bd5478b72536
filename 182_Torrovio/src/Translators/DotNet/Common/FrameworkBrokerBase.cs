/*
 * Base class for a .NET UI framework broker, linking a framework-specific subclass to the platform
 * broker, the Xray identification engine and adapter settings read from shared memory. The
 * constructor reads the Xray configuration. When Xray vision is enabled and not yet initialized,
 * it chooses a content bridge service, opens the Xray master for the running executable, sets the
 * operation modes and initializes Xray vision, which registers attribute delegates and starts
 * control identification. It then loads the express native types. Attribute reads go through
 * GetAttributeValue, which prefers a registered delegate and falls back to a platform property
 * read; subclasses supply all framework-specific behavior through the abstract members.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using RaltaRix.Services;
using RaltaRix.Translators.DotNet.Virtual;
using RaltaRix.Translators;
using Torrovio.Brokers.Platform.DotNet;
using Torrovio.Memory;
using Torrovio.Interop;
using Torrovio.Xray;
using Torrovio.Xray.Service;
using Torrovio.Xray.DotNet;
using Torrovio.Remoting;
using TraceLevel = Torrovio.Interop.TraceLevel;
using TraceSource = Torrovio.Interop.TraceSource;

namespace Translators.DotNet.Common
{
	public abstract class FrameworkBrokerBase
		: IFrameworkBroker, IFrameworkEvents, IFrameworkServices
	{
		private const string ADAPTER_TAD_BASE_NAME = "Torrovio.Adapter.";

		private const string ClassName = "FrameworkBrokerBase";

		#region Fields

		/// <summary>
		/// Cached semicolon-separated property names from the "Control Id" technique, filled lazily
		/// by ContainerUniqueIdentifierNativePropertyName.
		/// </summary>
		private string mControlIdPropertyNames;
		private string mDefaultTadFileName;

		protected IPlatformBroker mPlatformBroker;

		protected string mAdvancedConfigJson;

		protected string mTemplateTadFileName;

		protected bool mInDesign;
		protected bool mInIdentificationMode;
		protected bool mInVerificationMode;

		protected string mAdapterName;

		protected bool mXrayVisionEnabled;
		protected bool mXrayVisionFrameworkEnabled;
		protected bool mXrayVisionTabEnabled;

		/// <summary>
		/// Maps attribute names to getters shaped like those in WinFormSynthetics. The subclass's
		/// AddAttributeDelegates fills it during InitializeXrayVision, and GetAttributeValue
		/// consults it before any plain property read.
		/// </summary>
		protected Dictionary<string, GetAttributeValueDelegate> mAttributeDelegates
			= new Dictionary<string, GetAttributeValueDelegate>();

		protected IProjectXrayContentBridgeService mProjectXrayContentBridgeService;

		/// <summary>
		/// Flags are combined with |= in the constructor; they stay empty when Xray vision is not
		/// set up.
		/// </summary>
		protected XrayOperationModes mXrayOperationModes;

		#endregion Fields

		public FrameworkBrokerBase()
		{
			const string MethodName = ClassName + "." + nameof(FrameworkBrokerBase);

			// This must be set first, because ReadAdapterProperty and every later step go through
			// mPlatformBroker.VirtualBroker.
			mPlatformBroker = BrokerMain.Instance;
			Trace.WriteLine("**A");

			bool error;
			string adapterName = null;
			string templateTadFileName = null;
			string XrayConfiguration = ReadAdapterProperty<string>(AdapterRequestMessage.ItemName.XrayConfiguration, out error);

			bool enableSelfHealing = false;

			// On a failed read none of the Xray flags are parsed, so mXrayVisionEnabled keeps its
			// default false and the whole Xray setup below is skipped.
			if (error)
			{
				ScoutInterop.Trace(TraceSource.BrokerFramework, TraceLevel.Error, MethodName + ": AdapterRequestMessage failed for XrayConfiguration");
				XrayConfiguration = null;
			}
			else
			{
				Trace.WriteLine("**B");
				XRayConfigurationHelper.ParseBoolConfiguration(XrayConfiguration, "SourceIsPackage", out bool sourceIsPackage);
				XRayConfigurationHelper.ParseStringConfiguration(XrayConfiguration, "XRaySource", ref adapterName);
				XRayConfigurationHelper.ParseStringConfiguration(XrayConfiguration, "DefaultTADSource", ref templateTadFileName);
				XRayConfigurationHelper.ParseBoolConfiguration(XrayConfiguration, "EnableXrayVision", out mXrayVisionEnabled);
				XRayConfigurationHelper.ParseBoolConfiguration(XrayConfiguration, "EnableXrayVisionTab", out mXrayVisionTabEnabled);

				XRayConfigurationHelper.ParseBoolConfiguration(XrayConfiguration, "ShouldSelfHealingBeEnabled", out enableSelfHealing);
				// A configuration that does not name a package source counts as design mode.
				mInDesign = !sourceIsPackage;
			}

			Trace.WriteLine("**C");
			// Failure here is only traced, and construction carries on with mAdvancedConfigJson as
			// the helper left it.
			if (!AdvancedConfigurationHelper.GetAdvancedConfigJson(mPlatformBroker.VirtualBroker.ReponseWindowHandle, out mAdvancedConfigJson))
			{
				ScoutInterop.Trace(TraceSource.BrokerFramework, TraceLevel.Error, MethodName + ": Failed to read the AdvancedConfiguration property, the WinForms IdleTimer will not be used");
			}

			Trace.WriteLine("**D");
			// XrayMain.XrayInitialized stops a second setup, so only the first broker to reach
			// this point opens the master and initializes identification.
			if (mXrayVisionEnabled
				&& !XrayMain.XrayInitialized)
			{
				Trace.WriteLine("**E");
				// Design mode uses the design-file bridge. At runtime an empty adapter name
				// selects the remote service bound to the response window, and a named adapter
				// selects the runtime file service.
				if (InDesign)
				{
					mProjectXrayContentBridgeService = new DesignFileContentBridgeService(adapterName, templateTadFileName);
				}
				else
				{
					if (String.IsNullOrEmpty(adapterName))
					{
						// if no Xray parameter then no archives to share
						mProjectXrayContentBridgeService = new RemoteRuntimeFileContentBridgeService(mPlatformBroker.VirtualBroker.ReponseWindowHandle);
					}
					else
					{
						// There are archives to share
						mProjectXrayContentBridgeService = new RuntimeFileContentBridgeService(adapterName);
					}
				}

				string appExeName = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName;
				XrayFileSearchResult masterFileSearchResult;
				// The master is found or created by the full path of the running executable.
				XrayMaster xrayMaster = XrayMaster.OpenOrCreateByExePath(appExeName, String.Empty, mProjectXrayContentBridgeService, mInDesign, out masterFileSearchResult);
				Trace.WriteLine("**F");

				//if any of this fails, we don't want to be in Xray Vision Mode.
				if (xrayMaster != null)
				{
					// mXrayVisionFrameworkEnabled changes only when the configuration loads, so a
					// load failure leaves Xray vision off for this framework.
					if (XrayConfig.Load(xrayMaster))
					{
						mXrayVisionFrameworkEnabled = XrayConfig.Enabled;
					}

					// Design mode enables all three modes; at runtime identification and health
					// check are turned on only when self healing is configured.
					if (InDesign)
					{
						mXrayOperationModes |= XrayOperationModes.Design;
						mXrayOperationModes |= XrayOperationModes.Identification;
						mXrayOperationModes |= XrayOperationModes.HealthCheck;
					}
					else
					{
						if (!error)
						{
							// self healing
							if (enableSelfHealing)
							{
								mXrayOperationModes |= XrayOperationModes.Identification;
								mXrayOperationModes |= XrayOperationModes.HealthCheck;
							}
						}
						else
						{
							// Push out the failure message
							ScoutInterop.Trace(TraceSource.BrokerFramework, TraceLevel.Error, MethodName + ": AdapterRequestMessage failed for RuntimeSelfHealingEnabled");
							enableSelfHealing = false;
						}
					}

					// InitializeXrayVision also checks mXrayVisionEnabled, which is already true
					// on this path.
					if (mXrayVisionFrameworkEnabled)
					{
						InitializeXrayVision(xrayMaster);
					}
				}
			}

			// This runs whether or not Xray was set up, so the express native types are always
			// refreshed from the adapter.
			SetupExpressNativeTypes();
		}

		#region OSWindowProcEx delegate

		/// <summary>
		/// A static field holds one delegate instance for TranslatorMessageProcEx for the lifetime
		/// of the type.
		/// </summary>
		protected static OSWindowProcEx TranslatorMessageProcExDelegate = TranslatorMessageProcEx;

		#endregion OSWindowProcEx delegate

		#region IFrameworkBroker abstract and new methods

		public abstract void MethodCalledNotification(DotNetUiFramework uiFramework, DotNetMethod method);

		public abstract bool WindowCreatedNotification(IntPtr hwnd, bool beforeAdapter);

		public abstract bool WindowDestroyedNotification(IntPtr hwnd);

		public abstract string Name { get; }

		public abstract DotNetTranslator[] ConfiguredTranslators { get; }

		public abstract bool IsFrameworkWindow(IntPtr hwnd, string className);

		public abstract bool UntrackControl(object o);

		public abstract IntPtr GetTopLevelHwndForObject(ulong objectId);

		public abstract bool AddHostedControls(object control, IpcUri parentUri, IntPtr hwnd);

		public abstract void RemoveHostedControls(object control);

		/// <summary>
		/// Only the WM_OS_IPC_INVOKE message is handled: its WParam is wrapped as an IpcPointer and
		/// passed to the Windows-message invoke service. When that call succeeds, result becomes
		/// the success code and cancel is set so the message goes no further. In every other case,
		/// including a thrown exception that is traced and swallowed, cancel is left as it was and
		/// result is zero.
		/// </summary>
		protected static void TranslatorMessageProcEx(ref MessageNotification notification, ref bool cancel, ref IntPtr result)
		{
			const string MethodName = ClassName + "." + nameof(TranslatorMessageProcEx);
			IPlatformBroker platformBroker = BrokerMain.Instance;
			try
			{
				if (notification.Message == platformBroker.VirtualBroker.WM_OS_IPC_INVOKE)
				{
					if (platformBroker.VirtualBroker.InvokeManagementService is WindowsMessageInvokeManagementService invokeService)
					{
						IpcPointer ipcPointer = new IpcPointer(notification.WParam);
						if (invokeService.HandleMethodInvoke(ipcPointer))
						{
							result = (IntPtr)WindowsMessageInvokeManagementService.SuccessSendMessageLResult;
							cancel = true;
							return;
						}
					}
					else
					{
						ScoutInterop.Trace(TraceSource.BrokerFramework
							, TraceLevel.Error
							, MethodName + ": Unable to find IWindowsMessageInvoke for " + Utilities.HwndToString(notification.WindowHandle));
					}
				}
			}
			catch (Exception exp)
			{
				ScoutInterop.TraceException(TraceSource.BrokerFramework, exp);
			}
			result = IntPtr.Zero;
		}

		public abstract string FrameworkName { get; }

		/// <summary>
		/// Computed from FrameworkName and cached; a null or empty result is recomputed on the next
		/// call.
		/// </summary>
		public virtual string DefaultTadFileName
		{
			get
			{
				if (string.IsNullOrEmpty(mDefaultTadFileName))
				{
					mDefaultTadFileName = TypeAttributeDictionary.GetDefaultFileName(FrameworkName);
				}
				return mDefaultTadFileName;
			}
		}

		public virtual string TemplateTadFileName { get { return mTemplateTadFileName; } }

		public virtual bool InDesign { get { return mInDesign; } }

		public virtual XrayOperationModes XrayOperationModes { get { return mXrayOperationModes; } }

		/// <summary>
		/// Looks up the "Control Id" technique in this framework's Xray configuration and caches
		/// its identifier property name. While the cache is null or empty the lookup repeats on
		/// every call, and the result is null when there is no framework configuration or no such
		/// technique.
		/// </summary>
		public virtual string ContainerUniqueIdentifierNativePropertyName
		{
			get
			{
				if (string.IsNullOrEmpty(mControlIdPropertyNames))
				{
					// Config will be null if xray is disabled.  Then we could use the default
					// Property names that come with the product, UI Controls.
					var config = XrayConfig.GetFramework(FrameworkName);
					if (config != null)
					{
						var controlIdTechnique = config.Techniques.Find(technique => "Control Id".Equals(technique.Name)) as ControlIdTechniqueConfig;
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
				// True only when Xray vision is enabled in the adapter configuration and
				// XrayConfig also enabled it for the framework.
				return (mXrayVisionEnabled)
					? mXrayVisionFrameworkEnabled
					: false;
			}
		}

		public virtual ulong GetAutomationObjectId(object control)
		{
			return mPlatformBroker.GetIdFromObject(control, throwOnError: true);
		}

		public virtual IpcUri GetUri(object control)
		{
			return mPlatformBroker.GetUriFromObject(control);
		}

		public virtual string GetTargetTypeName(object control)
		{
			// Returns string.Empty for a null control or for one with no translator.
			if (control != null)
			{
				CVirtualControlTranslator translator = mPlatformBroker.TranslatorManager.GetTranslator(control);
				if (translator != null)
				{
					return translator.TargetTypeName(control);
				}
			}
			return string.Empty;
		}

		#endregion IFrameworkBroker abstract and new methods

        /// <summary>
        /// A registered delegate for the name wins; otherwise the name is read as a property
        /// through GetPropertyValue. A null value is replaced by TypeAttribute.NullValue and every
        /// value is returned as its string form, so a delegate yielding the int 3 returns "3". On
        /// failure attributeValue stays string.Empty and the method returns false.
        /// </summary>
        public virtual bool GetAttributeValue(object o, string attributeName, out object attributeValue)
		{
			attributeValue = string.Empty;
			object value;
			if (mAttributeDelegates.ContainsKey(attributeName))
			{
				if (!mAttributeDelegates[attributeName](this, o, out value))
				{
					return false;
				}
				else
				{
					if (value == null)
					{
						value = TypeAttribute.NullValue;
					}
					//We are creating variable because 'attributeValue' and 'value' are the same and it complains that they are out parameters
					string attributeValueTemp = new string(value.ToString().ToCharArray());
					attributeValue = attributeValueTemp;
				}
			}
			else
			{
				if (!GetPropertyValue(o, attributeName, out value))
				{
					return false;
				}
				else
				{
					if (value == null)
					{
						value = TypeAttribute.NullValue;
					}
					//We are creating variable because 'attributeValue' and 'value' are the same and it complains that they are out parameters
					string attributeValueTemp = new string(value.ToString().ToCharArray());
					attributeValue = attributeValueTemp;
				}
			}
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

		/// <summary>
		/// Forwards the Ghost's Instance to the object overload, which ignores a null instance.
		/// </summary>
		public void NotifyTorrovioIdChanged(Ghost ghost, int newTorrovioId)
		{
			if (ghost != null)
			{
				// Use the Ghost reference so that the technique class underneath it
				// is recalculated if necessary.
				NotifyTorrovioIdChanged(ghost.Instance, newTorrovioId);
			}
		}

		public void NotifyXrayEvent(string eventName, string eventDetails, System.Diagnostics.TraceLevel traceLevel)
		{
			// The trace level travels as its name, for example "Warning".
			mPlatformBroker.VirtualBroker.RaiseXrayEvent(eventName, eventDetails, traceLevel.ToString());
		}

		/// <summary>
		/// Produces the type's short name, plus ":" and the Text value when that property can be
		/// read: "Button:OK", "Button:" for a null Text, or just "Button" when the read fails.
		/// </summary>
		public string ObjectToString(object o)
		{
			string objectString = o.GetType().Name;
			object textValue = null;
			if (GetPropertyValue(o, "Text", out textValue))
			{
				objectString += ":" + textValue?.ToString();
			}
			return objectString;
		}

		protected void InitializeXrayVision(XrayMaster xrayMaster)
		{
			// The order matters. The framework entry is added to XrayConfig and saved only when
			// AddFramework returns one, then the subclass registers its attribute delegates, and
			// only then is control identification started with this broker.
			if (mXrayVisionEnabled && xrayMaster != null)
			{
				XrayFramework framework = XrayConfig.AddFramework(this.FrameworkName);
				if (framework != null)
				{
					XrayConfig.Save(xrayMaster);
				}

				this.AddAttributeDelegates();

				XrayMain.InitializeControlIdentification(this, xrayMaster);
			}
		}

		/// <summary>
		/// Yields one config per name in IdentificationTechniqueConstants.Techniques. It uses the
		/// framework's own config when one with the same name exists, and otherwise the default
		/// from XrayTechniqueConfig.
		/// </summary>
		public virtual HashSet<XrayTechniqueConfig> GetTechniqueConfigs()
		{
			var configs = new HashSet<XrayTechniqueConfig>();
			var framework = XrayConfig.GetFramework(FrameworkName);
			foreach (var techniqueName in IdentificationTechniqueConstants.Techniques)
			{
				var configToAdd = XrayTechniqueConfig.GetXrayTechniqueConfig(techniqueName);
				if (framework != null)
				{
					var supportedConfig = framework.Techniques.Find(config => configToAdd.Name.Equals(config.Name));
					if (supportedConfig != null)
					{
						configToAdd = supportedConfig;
					}
				}
				configs.Add(configToAdd);
			}
			return configs;
		}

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

		protected abstract void AddAttributeDelegates();

		protected string BrokerDescription
		{
			get
			{
				// Example: broker id 7 gives "(B=7)", which tags trace messages.
				return $"(B={mPlatformBroker.VirtualBroker.BrokerId})";
			}
		}

		/// <summary>
		/// Reads the requested adaptor property from shared memory
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="itemName"></param>
		/// <param name="error"></param>
		/// <returns></returns>
		protected T ReadAdapterProperty<T>(AdapterRequestMessage.ItemName itemName, out bool error)
		{
			Trace.WriteLine($"**RAP{mPlatformBroker}");
			Trace.WriteLine($"**RAP{mPlatformBroker?.VirtualBroker}");
			Trace.WriteLine($"**RAP{mPlatformBroker?.VirtualBroker?.BrokerId}");
			string MethodName = $"{ClassName}.{nameof(ReadAdapterProperty)} ({BrokerDescription})";

			// error stays true until a value is converted, so a missing shared-memory handle
			// returns default(T) with error set.
			error = true;
			IntPtr hFile = AdapterMessageHelper.SendAdapterRequest(AdapterRequestMessage.RequestType.Get, itemName, mPlatformBroker.VirtualBroker.ReponseWindowHandle);
			if (hFile == IntPtr.Zero)
			{
				ScoutInterop.Trace(TraceSource.BrokerFramework, TraceLevel.Error, $"{MethodName}: AdapterRequestMessage did not return a SharedMemory handle for Adapter Property: {itemName}");
				return default(T);
			}
			// With closeOnDispose, the handle returned by the adapter is released when this block
			// ends.
			using (SharedMemory sharedMemory = new SharedMemory(hFile, closeOnDispose: true))
			{
				string sharedMemoryRead = sharedMemory.ReadStringUnicode();
				T memoryResult;
				// Use Enum.Parse to parse the string if this is an enum, the
				// Convert.ChangeType avail to this return type 
				if (typeof(T).IsEnum)
				{
					memoryResult = (T)Enum.Parse(typeof(T), sharedMemoryRead);
				}
				else
				{
					// Example: a string T gets the text unchanged, and a bool T with "True" yields
					// true; text that cannot be converted throws, which leaves error true.
					var dat = Convert.ChangeType(sharedMemoryRead,typeof(T));
					memoryResult = (T)dat;
				}
				error = false;
				return memoryResult;
			}
		}
		/// <summary>
		/// Version defaults to an empty string when it is not given.
		/// </summary>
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

		internal virtual void AddTopLevelHwnd(IntPtr hwnd, object topLevelContainer)
		{
			// addIfNotTracked makes GetObjectId assign an id even if the virtual broker does not
			// track the container yet, so the mapping does not use the untracked value 0.
			ulong handle = GetIdFromObject(topLevelContainer, addIfNotTracked:true);
			ScoutInterop.Trace(TraceSource.BrokerFramework, TraceLevel.Info, String.Format("{0}.{1}: Added mapping from id {2} to {3}", ClassName, nameof(AddTopLevelHwnd), handle, Utilities.HwndToString(hwnd)));
			mPlatformBroker.VirtualBroker.AddTopLevelWindow(handle, hwnd);
		}

		/// <summary>
		/// Returns id for given object
		/// </summary>
		/// <param name="o"></param>
		/// <param name="addIfNotTracked"></param>
		/// <returns></returns>
		protected ulong GetIdFromObject(object o, bool addIfNotTracked)
		{
			ulong objectID = 0;

			// Without addIfNotTracked, an object the virtual broker does not already contain
			// yields 0 and GetObjectId is never called.
			if (addIfNotTracked || mPlatformBroker.VirtualBroker.ContainsObject(o))
			{
				objectID = mPlatformBroker.VirtualBroker.GetObjectId(o);
			}

			return objectID;
		}

		/// <summary>
		/// Returns an list of control id values
		/// </summary>
		/// <param name="control"></param>
		/// <returns></returns>
		protected string[] GetControlIdValues(object control)
		{
			// Expects ContainerUniqueIdentifierNativePropertyName to be set. "Type", in any case,
			// gives the control's short type name, and other names are read as public instance
			// properties matched ignoring case. Names with no such property are skipped, so
			// "Type;Name;Foo" on a Button named okButton gives ["Button", "okButton"].
			List<string> result = new List<string>();

			// This is a semi-colon delimited string of property names.
			string[] controlIdProperties = this.ContainerUniqueIdentifierNativePropertyName.Split(';');
			foreach (string propertyName in controlIdProperties)
			{
				if (string.Compare(propertyName, "Type", true) == 0)
				{
					// Special case, use control type for ControlId:
					result.Add(control.GetType().Name);
				}
				else
				{
					PropertyInfo propInfo = control.GetType().GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase);
					if (propInfo != null)
					{
						// A null property value becomes TypeAttribute.NullValue before ToString.
						string propValue2 = (propInfo.GetValue(control, null) ?? TypeAttribute.NullValue).ToString();
						result.Add(propValue2);
					}
				}
			}
			return result.ToArray();
		}

		private void SetupExpressNativeTypes()
		{
			string MethodName = ClassName + "." + nameof(SetupExpressNativeTypes) + " (" + BrokerDescription + ")";

			string expressNativeTypes = ReadAdapterProperty<string>(AdapterRequestMessage.ItemName.ExpressNativeTypes, out bool error);
			// On a failed read the existing express native types are left as they were.
			if (error)
			{
				ScoutInterop.Trace(TraceSource.BrokerFramework, TraceLevel.Error, $"{MethodName}: Error reading ExpressNativeTypes");
				return;
			}

			// Clearing first means the set holds only the adapter's current list.
			mPlatformBroker.VirtualBroker.ExpressNativeTypes.Clear();

			// Splitting on each newline character separately turns "A\r\nB" into "A", "", "B"; the
			// empty piece is dropped after trimming, leaving A and B.
			foreach (var nativeType in expressNativeTypes.Split(Environment.NewLine.ToCharArray()))
			{
				var trimmedNativeType = nativeType.Trim();

				if (!string.IsNullOrEmpty(trimmedNativeType))
				{
					mPlatformBroker.VirtualBroker.ExpressNativeTypes.Add(trimmedNativeType);
				}
			}
		}
	}
}
