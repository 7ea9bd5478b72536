/*
 * Keeps a named label in the automation designer whose hidden GoToLabel dynamic method carries
 * user-defined parameters. Each parameter is mirrored by a hidden dynamic property and a
 * HiddenTypeProxy child in Controls, and two dictionaries map each parameter to its proxy's id.
 * Initialize must run before the parameter editors: it captures the designer host, creates the
 * empty method on first creation, and rebuilds the maps from the loaded Controls. At run time
 * Execute stores the incoming values per session and pushes them along links, and the value
 * accessors read those values back or write into the session's proxies.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Reflection;

using RaltaRix;
using RaltaRix.Design;
using RaltaRix.Diagnostics;
using RaltaRix.DynamicMembers;
using RaltaRix.Reflection;
using RaltaRix.Serialization;
using RaltaRix.TypeManagement;
using RaltaRix.Utils.Extensions;
using Torrovio.RaltaRix;

namespace RaltaRix.Automation
{
	/// <summary>
	/// Allows for a target to be directed to the location of a Label or back to its start point.
	/// </summary>
	[Serializable]
	[ConnectionBlock("RaltaRix.Automation.Design.ConnectionBlocks.LabelBlock", "RaltaRix.Automation.Design", true)]
	[ObjectExplorer(true)]
	[Fixup(FixupMode.BeforeStart)]
	[Scope(ConnectableScope.Local, true)]
	[ObjectExplorerContainer(true, false)]
	[ObjectExplorerAutoAddChildren(false)]
	[DebuggerShowComponentName(false)]
	[ReplaceableHost(false)]
	[HiddenProxyChildren]
	public class LabelHost : ConnectableWorker, IParamHost, IDynamicMethodHandler, IValidatePaste, IExtendedDynamicPropertyHandler, IComponentAlias
	{
		/// <summary>
		/// Name of the one dynamic method every label exposes; GetMethodInfo, UpdateMethod and
		/// Initialize all look the method up by this name.
		/// </summary>
		public static readonly string METHOD_NAME = "GoToLabel";

		/// <summary>
		/// Captured in Initialize and used to create and destroy proxy components; stays null if
		/// the service provider offers no IDesignerHost, in which case Dispose skips destroying
		/// proxies.
		/// </summary>
		private IDesignerHost mDesignerHost;

		private string mLabelName = string.Empty;
		/// <summary>
		/// Both maps point a parameter at its proxy's unique id; they are filled together in
		/// AddParamProxy, rebuilt together in SyncProxies and trimmed together in RemoveParameter.
		/// </summary>
		private readonly Dictionary<ParameterInfo, ComponentIdentity> mProxyIdFromParamInfo = new();
		/// <summary>
		/// Keyed by the parameter's internal Name rather than its alias; GetParamProxyId and
		/// SetPropertyValue look proxies up through this map.
		/// </summary>
		private readonly Dictionary<string, ComponentIdentity> mProxyIdFromParamName = new();

		/// <summary>
		/// Observable so ControlList_CollectionChanged can set the Parent of every proxy added,
		/// including proxies restored from serialized Controls content.
		/// </summary>
		private readonly ObservableCollection<object> mControlList = new();

		public LabelHost()
		{
			// The subscription is removed again in Dispose.
			this.mControlList.CollectionChanged += ControlList_CollectionChanged;
		}

		public event EventHandler? LabelNameChanged;

		/// <summary>
		/// Gets or sets the unique id for this instance.
		/// </summary>
		public override ComponentIdentity InstanceUniqueId
		{
			// Reads go through ExtendedProperty rather than the base value, while writes still go
			// to the base.
			get => ExtendedProperty.GetUniqueId(this);
			set => base.InstanceUniqueId = value;
		}

		/// <summary>
		/// Gets or sets the LabelHost's name.
		/// </summary>
		[Browsable(false)]
		public string LabelName
		{
			get => this.mLabelName;
			set
			{
				// The event fires only on a real change, so assigning the same name twice raises
				// it once.
				if (this.mLabelName != value)
				{
					this.mLabelName = value;
					this.LabelNameChanged?.Invoke(this, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Gets the name of this instance.
		/// </summary>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override string InstanceName => this.LabelName;

		/// <summary>
		/// Gets or sets the name to use when displaying this instance in the host.
		/// </summary>
		[Browsable(false)]
		public override string? DisplayName
		{
			get => this.LabelName;
			set
			{
				// Routes through LabelName so LabelNameChanged fires, then keeps the base value in
				// step.
				this.LabelName = value!;
				base.DisplayName = value;
			}
		}

		/// <summary>
		/// Gets or sets the member details.
		/// </summary>
		[Browsable(false), MemberVisibility(MemberVisibilityLevel.Hidden)]
		public override string MemberDetails
		{
			// For a label named Start this yields ".Start".
			get => "." + this.LabelName;
			set => base.MemberDetails = value;
		}

		/// <summary>
		/// Gets a list of controls that belongs to this LabelHost.
		/// </summary>
		[ControlList()]
		[MemberVisibility(MemberVisibilityLevel.Hidden), Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public IList Controls => this.mControlList!;

		#region Private Methods

		private object? InternalGetDataValue(string propertyName, ExecutionEventArgs executionArgs, bool throwIfNotFound)
		{
			Hashtable valueHash;
			// The per-session table is locked because Execute writes to it under the same lock.
			lock (this.mValuesFromKey)
			{
				// The as-cast yields null both when the session has no entry and when the entry is
				// not a Hashtable, so both cases count as not executed.
				valueHash = (this.mValuesFromKey[executionArgs.SessionId] as Hashtable)!;
			}
			if (null == valueHash)
			{
				if (throwIfNotFound)
				{
					var msg = "LabelHost - " + this.mLabelName + " has not been executed for this key.";
					throw new KeyNotExecutedException(msg, this.CloneContextId, executionArgs.SessionId);
				}

				return null;
			}

			// Returns null when the session ran but holds no value under this name.
			return valueHash[propertyName];
		}

		private void UpdateMethod(DynamicParameterInfo[] paramInfos)
		{
			// Re-adds GoToLabel with the full parameter array each time, so callers must pass
			// every parameter, not only the changed one.
			this.DynamicMembers.AddDynamicMethod(METHOD_NAME, paramInfos, typeof(void), true, MemberVisibilityLevel.Hidden, null);

			foreach (var paramInfo in paramInfos)
			{
				var prop = Reflector.GetDynamicProperty(paramInfo.Name, this) as DynamicPropertyInfo;
				if (null == prop)
				{
					// A new property is created under the internal parameter name and then renamed
					// to the alias the user sees.
					prop = this.DynamicMembers.AddProperty(paramInfo.Name, paramInfo.ParameterType, true, true, MemberVisibilityLevel.Hidden)!;
					this.DynamicMembers.RenameProperty(prop.Name, paramInfo.AliasName, false);
				}
				else if (prop.PropertyType != paramInfo.ParameterType)
				{
					// An existing property keeps its name and only has its type brought in line
					// with the parameter.
					this.DynamicMembers.ChangePropertyType(paramInfo.Name, paramInfo.ParameterType);
				}
			}
		}

		private TypeProxy AddParamProxy(DynamicParameterInfo paramInfo)
		{
			// The order must match what CreateTypeProxy reads back: index 0 is the parameter type,
			// index 1 the alias.
			var args = new object[] { paramInfo.ParameterType, paramInfo.AliasName };
			// The finally keeps BeginIgnoreChanges and EndIgnoreChanges paired even when component
			// creation throws.
			UndoMonitor.BeginIgnoreChanges();

			TypeProxy typeProxy;
			try
			{
				typeProxy = (TypeProxy)DesignerHostHelper.CreateComponent(this.mDesignerHost, typeof(HiddenTypeProxy), this.CreateTypeProxy, args)!;
			}
			finally
			{
				UndoMonitor.EndIgnoreChanges();
			}
			// Adding to the list also sets the proxy's Parent through the collection handler.
			this.mControlList.Add(typeProxy);

			this.mProxyIdFromParamInfo[paramInfo] = ExtendedProperty.GetUniqueId(typeProxy);
			this.mProxyIdFromParamName[paramInfo.Name] = ExtendedProperty.GetUniqueId(typeProxy);
			return typeProxy;
		}

		private IComponent? CreateTypeProxy(Type type, object[] callbackInfo)
		{
			// Serves as the creation callback for DesignerHostHelper; any other requested type is
			// declined with null.
			if (type != typeof(HiddenTypeProxy))
			{
				return null;
			}

			var paramType = (Type)callbackInfo[0];
			var proxyName = (string)callbackInfo[1];
			var typeResService = this.Site.GetService(typeof(ITypeResolutionService)) as ITypeResolutionService;
			if (typeResService == null)
			{
				throw new ServiceNotAvailableException(typeof(ITypeResolutionService));
			}

            // The parameter type is resolved again through the site's type resolution service by
            // its assembly-qualified name, so the proxy holds the type as that service sees it.
            var resolvedType = typeResService.GetType(paramType.AssemblyQualifiedName ?? string.Empty)!;
			var typeProxy = new HiddenTypeProxy(resolvedType, proxyName) { Parent = this };
			return typeProxy;
		}

		private void SyncProxies()
		{
			// Both maps are rebuilt from the proxies in Controls, matched to current parameters by
			// alias.
			this.mProxyIdFromParamName.Clear();
			this.mProxyIdFromParamInfo.Clear();
			// Every item in Controls must be a TypeProxy, since the foreach cast throws otherwise.
			foreach (TypeProxy typeProxy in this.Controls)
			{
				var paramInfo = GetParameter(typeProxy.AliasName);
				// A proxy whose alias matches no current parameter stays in Controls but gets no
				// mapping.
				if (null == paramInfo)
					continue;

				// Add throws on a duplicate key, so two proxies matching the same parameter raise
				// an ArgumentException here.
				this.mProxyIdFromParamInfo.Add(paramInfo, ExtendedProperty.GetUniqueId(typeProxy));
				this.mProxyIdFromParamName.Add(paramInfo.Name, ExtendedProperty.GetUniqueId(typeProxy));

				CheckErrors(typeProxy, paramInfo);
			}
		}

		private void CheckErrors(TypeProxy typeProxy, DynamicParameterInfo paramInfo)
		{
			// A resolvable proxy type needs no report; an unresolvable one is reported only when
			// an IDesignComponentErrorProvider is available, and otherwise passes silently.
			if (ValidateProxyType(typeProxy))
				return;

			var compProvider = ServiceProvider.GetService<IDesignComponent>(false) as IDesignComponentErrorProvider;
			if (null != compProvider)
				compProvider.AddComponentError(this.UniqueId, $"Invalid Type: '{paramInfo.AliasName}' ({typeProxy.ProxiedTypeName})", "Invalid Label Parameter");
		}

		private bool ValidateProxyType(TypeProxy typeProxy)
		{
			var typeResService = ServiceProvider.GetService<IExtendedTypeResolutionService>(true);
			var type = typeResService.GetType(typeProxy.ProxiedTypeName, ExtendedProperty.GetUniqueId(typeProxy), false);
			// A null result from the type lookup marks the proxy's type as invalid.
			return type != null;
		}

		private TypeProxy? GetProxyPrototype(ParameterInfo paramInfo)
		{
			// The index service is required even for a parameter with no mapping, because this
			// check runs before the map lookup.
			var indexService = Site.GetService(typeof(IComponentIndexService)) as IComponentIndexService;
			if (indexService == null)
			{
				throw new ServiceNotAvailableException(typeof(IComponentIndexService));
			}

			if (!this.mProxyIdFromParamInfo.ContainsKey(paramInfo))
			{
				return null;
			}

			// Null is also returned when the indexed instance is not a TypeProxy.
			return indexService.GetInstance(this.mProxyIdFromParamInfo[paramInfo]) as TypeProxy;
		}

		private PropertyDescriptor? GetNameProperty()
		{
			// Finds the Name descriptor of the designer's IDesignComponent; RenameParameter passes
			// it as the changed member when announcing a proxy rename.
			foreach (PropertyDescriptor propD in TypeDescriptor.GetProperties(this.mDesignerHost!.GetService<IDesignComponent>(true)))
				if ("Name" == propD.Name)
					return propD;

			return null;
		}

		private void ControlList_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
		{
			// Only additions are handled; removals, resets and replacements leave Parent
			// untouched.
			if (NotifyCollectionChangedAction.Add != e.Action || null == e.NewItems)
				return;
			foreach (object newItem in e.NewItems)
			{
				if (newItem is HiddenTypeProxy proxy && proxy.Parent != this)
				{
					proxy.Parent = this;
				}
			}
		}

		private void ValidateLabelName()
		{
			var listNames = new List<string>();
			// Collects the names of every other label in the same container.
			foreach (var comp in Site.Container.Components)
			{
				if (comp is LabelHost label && label != this)
				{
					listNames.Add(label.LabelName);
				}
			}
			// Example: if other labels are named Start and Label1 and this one is Start, Label1 is
			// skipped and this label becomes Label2, raising LabelNameChanged; a name that is
			// already unique is kept.
			if (listNames.Contains(this.LabelName))
			{
				var rootName = $"Label";
				var count = 1;
				while (true)
				{
					if (!listNames.Contains(rootName + count.ToString()))
					{
						this.LabelName = rootName + count.ToString();
						break;
					}
					count++;
				}
			}
		}

		#endregion

		#region Protected Methods

		protected override void DoCustomWork(object instance, Hashtable inputValueHash, Hashtable outputValueHash, ExecutionEventArgs e)
		{
		}

		protected override void CreateDataFittings()
		{
		}

		#endregion

		/// <summary>
		/// Gets all the parameters for this method.
		/// </summary>
		/// <returns></returns>
		[MemberVisibility(MemberVisibilityLevel.Hidden)]
		public DynamicParameterInfo[] GetParameters()
		{
			// With no GoToLabel method, as before Initialize has created one, an empty array is
			// returned.
			var method = GetMethodInfo();
			if (null == method)
				return new DynamicParameterInfo[0];

			// The parameters are sorted with ParamComparer into a new array.
			var paramList = new ArrayList(method.GetParameters());
			paramList.Sort(new ParamComparer());
			return (DynamicParameterInfo[])paramList.ToArray(typeof(DynamicParameterInfo));
		}

		/// <summary>
		/// Adds a Parameter to this instance.
		/// </summary>
		/// <param name="paramName">The name of the parameter to add.</param>
		/// <param name="paramType">The original type of the parameter to add.</param>
		/// <param name="isIn">Whether this method is in.</param>
		/// <param name="isOut">Whether this method is out.</param>
		[MemberVisibility(MemberVisibilityLevel.Hidden)]
		public void AddParameter(string paramName, Type paramType, bool isIn, bool isOut)
		{
			// make sure the property name will not be already be used (on a method param)
			foreach (DynamicPropertyInfo prop in this.DynamicMembers.GetProperties())
			{
				// Compares against the aliases of all dynamic properties, so a name already used
				// by any hidden property is rejected too.
				if (prop.AliasName == paramName)
				{
					throw new ArgumentException("Label already has a parameter named: " + paramName);
				}
			}

			// initially use a dummy paramName (to make sure that it will not be used for anything else), we'll rename it at the end
			var methodParamName = "_param1";
			var number = 1;
			// Example: if _param1 and _param2 already exist as properties, the loop settles on
			// _param3.
			while (null != this.DynamicMembers.GetProperty(methodParamName))
			{
				number++;
				methodParamName = "_param" + number.ToString();
			}

			// add the new parameter
			var methodParams = GetParameters();
			// The position equals the current count, so the new parameter goes last; with two
			// existing parameters it gets position 2.
			var newParam = new DynamicParameterInfo(methodParamName, paramType, isIn, isOut, methodParams.Length);

			// rename the parameter to the user's choice
			if (methodParamName != paramName)
				newParam.Rename(paramName);

			// update the dynamic method with the newly added parameter
			var newParams = new DynamicParameterInfo[methodParams.Length + 1];
			methodParams.CopyTo(newParams, 0);
			newParams[newParams.Length - 1] = newParam;
			UpdateMethod(newParams);
			AddParamProxy(newParam);
		}

		/// <summary>
		/// Changes a Parameter's type.
		/// </summary>
		/// <param name="paramName">The name of the parameter to change.</param>
		/// <param name="newType">The new type of the parameter.</param>
		[MemberVisibility(MemberVisibilityLevel.Hidden)]
		public bool ChangeParameterType(string paramName, Type newType)
		{
			DynamicParameterInfo? oldParam = null;

			// find the param info for this parameter
			var methodParams = GetParameters();
			foreach (var param in methodParams)
			{
				// Matches the internal Name here, whereas RemoveParameter, RenameParameter and
				// GetParameter match the alias.
				if (param.Name == paramName)
				{
					oldParam = param;
					break;
				}
			}

			// if not found throw
			if (null == oldParam)
			{
				throw new ArgumentException("A parameter named: " + paramName + " does not exist.");
			}

			// return false if same type
			if (oldParam.ParameterType == newType)
			{
				// When the type is unchanged, no proxy, method or property is touched, and false
				// tells the caller nothing happened.
				return false;
			}

			// change the type of the proxy
			var typeProxy = GetProxyPrototype(oldParam);
			// A parameter with no mapped proxy still has its type changed below.
			if (typeProxy != null)
			{
				typeProxy.ProxiedType = newType;
			}

			// change the parameter type
			oldParam.SetParameterType(newType);

			// update the method with the new params
			UpdateMethod(methodParams);

			// update the property
			var prop = this.DynamicMembers.GetProperty(paramName);
			if (prop != null)
			{
				((SerializablePropertyInfo)prop).ChangePropertyType(newType);
			}
			return true;
		}

		/// <summary>
		/// Removes a parameter from this instance.
		/// </summary>
		/// <param name="paramName">The name of the parameter to remove.</param>
		[MemberVisibility(MemberVisibilityLevel.Hidden)]
		public void RemoveParameter(string paramName)
		{
			// remove the member from the method info
			var paramList = new ArrayList(GetParameters());
			DynamicParameterInfo? info = null;
			foreach (DynamicParameterInfo param in paramList)
			{
				if (param.AliasName == paramName)
				{
					info = param;
					break;
				}
			}
			// An unknown alias is ignored rather than raising an error, unlike in RenameParameter.
			if (null == info)
			{
				return;
			}

			// get the index of the old param
			var index = info.Position;

			// sync the new indices
			paramList.Remove(info);
			// Renumbers the parameters after the removed one. Example: with positions 0, 1 and 2
			// and position 1 removed, two entries remain and the loop sets the former position 2
			// to 1. This relies on each list index equaling that parameter's position.
			for (var i = index; i < paramList.Count; i++)
			{
				var param = (DynamicParameterInfo)paramList[i];
				param.SetPosition(i);
			}

			// remove the proxy for the parameter
			var proxyPrototype = GetProxyPrototype(info);
			if (proxyPrototype != null)
			{
				// The proxy leaves Controls before the designer is asked to destroy it.
				this.mControlList.Remove(proxyPrototype);

				UndoMonitor.BeginIgnoreChanges();
				try
				{
					// If the designer does not destroy the proxy, the method returns here with the
					// proxy already out of Controls, while the maps, method and property stay as
					// they were.
					if (!DesignerHostHelper.DestroyComponent(this.mDesignerHost!, proxyPrototype)!)
					{
						return;
					}
				}
				finally
				{
					UndoMonitor.EndIgnoreChanges();
				}

				this.mProxyIdFromParamName.Remove(info.Name);
				this.mProxyIdFromParamInfo.Remove(info);
			}

			var paramInfos = (DynamicParameterInfo[])paramList.ToArray(typeof(DynamicParameterInfo));
			UpdateMethod(paramInfos);

			// The property is found by alias because its internal name differs from the name the
			// user passes.
			var propInfo = this.DynamicMembers.GetPropertyByAlias(paramName);
			if (null != propInfo)
			{
				this.DynamicMembers.RemoveProperty(propInfo.Name);
			}
		}

		/// <summary>
		/// Renames a parameter from this instance.
		/// </summary>
		/// <param name="oldName">The old name of the parameter.</param>
		/// <param name="newName">The new name of the parameter.</param>
		[MemberVisibility(MemberVisibilityLevel.Hidden)]
		public void RenameParameter(string oldName, string newName)
		{
			// find the parameter with the old name and make sure the new name isn't taken
			DynamicParameterInfo? pinfo = null;
			var paramList = GetParameters();
			foreach (DynamicParameterInfo param in paramList)
			{
				// The whole list is scanned, so a clash with newName is caught wherever it
				// appears. Renaming to the same name also throws, because the parameter itself
				// then matches newName.
				if (param.AliasName == newName)
				{
					throw new ArgumentException("A parameter named: " + newName + " already exists.");
				}
				else if (param.AliasName == oldName)
				{
					pinfo = param;
				}
			}

			// if null then we can assume that no parameter with that name exists
			if (null == pinfo)
			{
				throw new ArgumentException("A parameter named: " + oldName + " does not exist.");
			}

			// rename it
			GetMethodInfo()!.RenameParameter(oldName, newName);

			// rename the proxy
			var pinfoProxy = GetProxyPrototype(pinfo);
			if (null != pinfoProxy)
			{
				pinfoProxy.AliasName = newName;

				// The change is announced through IComponentChangeService so designer listeners
				// see the proxy's name move from oldName to newName.
				var changeService = Site!.GetService<IComponentChangeService>(true);
				changeService!.OnComponentChanged(
					pinfoProxy,
					this.GetNameProperty()!,
					oldName,
					newName);
			}

			// change the name of the property
			this.DynamicMembers.RenameProperty(pinfo.Name, newName, false);
		}

		/// <summary>
		/// Gets a param with a specific name.
		/// </summary>
		/// <param name="paramName"></param>
		/// <returns></returns>
		[MemberVisibility(MemberVisibilityLevel.Hidden)]
		public DynamicParameterInfo ?GetParameter(string paramName)
		{
			// Matches by alias and returns the first hit, or null when none matches.
			foreach (var param in GetParameters())
			{
				if (param.AliasName == paramName)
				{
					return param;
				}
			}
			return null;
		}

		public ComponentIdentity GetParamProxyId(string paramName)
		{
			// Keyed by internal parameter Name; an unknown name returns ComponentIdentity.Empty
			// instead of throwing.
			if (this.mProxyIdFromParamName.TryGetValue(paramName, out var id))
			{
				return id;
			}

			return ComponentIdentity.Empty;
		}

		public DynamicMethodInfo ?GetMethodInfo()
        {
            return this.DynamicMembers.GetMethod(METHOD_NAME);
		}

		#region Protected Methods

		protected override void Initialize(IServiceProvider serviceProvider, bool initialCreate)
		{
			base.Initialize(serviceProvider, initialCreate);
			// May stay null when no IDesignerHost service is offered.
			this.mDesignerHost = serviceProvider.GetService(typeof(IDesignerHost)) as IDesignerHost;

			// Only a brand-new label gets the empty GoToLabel method here; later initializations
			// do not re-add it.
			if (initialCreate)
			{
				this.DynamicMembers.AddDynamicMethod(METHOD_NAME, new DynamicParameterInfo[0],
					typeof(void), true, MemberVisibilityLevel.Hidden, METHOD_NAME);
			}

			// The name is made unique before the proxy maps are rebuilt from Controls.
			ValidateLabelName();
			SyncProxies();
		}

		#endregion

		/// <summary>
		/// Executes this instance.
		/// </summary>
		/// <param name="e"></param>
		/// <param name="valueHash"></param>
		[MemberVisibility(MemberVisibilityLevel.Hidden)]
		public void Execute(ExecutionEventArgs e, Hashtable valueHash)
		{
			// connect the links
			ConnectableHost.ConnectRuntimeLinks(this);

			// record the result
			lock (this.mValuesFromKey)
			{
				// Values are stored before the push and the decision links run, so reads for this
				// session during those steps find this run's values; a repeated run in the same
				// session overwrites the earlier values.
				this.mValuesFromKey[e.SessionId] = valueHash;
			}

			// cache the output values
			CacheOutputValues(valueHash);

			// push the values
			ConnectableHost.PushValues(this, valueHash, e);

			// any decisions from this label?
			var decLinks = ConnectableHost.GetDecisionLinksToFire(this, e);
			if (null != decLinks)
			{
				foreach (var decLink in decLinks)
				{
					// Every decision link runs in turn before FireComplete, so completion is
					// signalled only after all of them have executed.
					decLink.Execute(this, e);
				}
			}

			// fire complete for this label
			FireComplete(e);
		}

		[MemberVisibility(MemberVisibilityLevel.Hidden)]
		public override object? GetDataValue(string outputName, ExecutionEventArgs executionArgs)
		{
			if (string.IsNullOrEmpty(outputName))
			{
				throw new ArgumentNullException(outputName);
			}
			if (executionArgs == null)
			{
				throw new ArgumentNullException("executionArgs");
			}

			// Unlike GetPropertyValue, a session that has not executed this label raises
			// KeyNotExecutedException here.
			return InternalGetDataValue(outputName, executionArgs, true);
		}

		#region Protected Methods

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (this.mDesignerHost != null)
				{
					// Proxies are destroyed through the designer unless the site is a
					// ComponentSite in build mode; in either case the list is cleared below.
					if ((!(Site is ComponentSite) || !((ComponentSite)Site).BuildMode))
					{
						UndoMonitor.BeginIgnoreChanges();
						try
						{
							foreach (TypeProxy typeProxy in this.mControlList)
							{
								DesignerHostHelper.DestroyComponent(this.mDesignerHost, typeProxy);
							}
						}
						finally
						{
							UndoMonitor.EndIgnoreChanges();
						}
					}
				}

				this.mControlList.Clear();
				// Unsubscribing pairs with the subscription made in the constructor.
				this.mControlList.CollectionChanged -= ControlList_CollectionChanged;
			}

			base.Dispose(disposing);
		}

		#endregion

		/// <summary>
		/// Gets the playback description for this instance.
		/// </summary>
		/// <param name="eventLink">Whether this request was initiated by an EventLink.</param>
		/// <returns>The description.</returns>
		[MemberVisibility(MemberVisibilityLevel.Hidden)]
		public override string GetPlaybackDescription(bool eventLink)
		{
			// An empty string is returned when DisplayName is null.
			return DisplayName ?? "";
		}

		[MemberVisibility(MemberVisibilityLevel.Hidden)]
		public object? InvokeMethod(string methodName, object[] parameters, string source)
		{
			// Dynamic method calls are not handled; any invocation throws NotSupportedException.
			throw new NotSupportedException();
		}

		[MemberVisibility(MemberVisibilityLevel.Hidden)]
		public bool CanPaste(IDesignerHost? designerHost)
		{
			// Pasting is always allowed, but the label is first renamed if its name clashes with
			// another label in the container.
			ValidateLabelName();
			return true;
		}

		[MemberVisibility(MemberVisibilityLevel.Hidden)]
		public bool CheckBeforeAddToContainer()
		{
			return false;
		}

		public object? GetPropertyValue(string propertyName, ExecutionEventArgs executionArgs)
		{
			if (string.IsNullOrEmpty(propertyName))
			{
				throw new ArgumentNullException(propertyName);
			}
			if (executionArgs == null)
			{
				throw new ArgumentNullException("executionArgs");
			}

			// Returns null both when the session has not executed this label and when the name
			// holds no value.
			return InternalGetDataValue(propertyName, executionArgs, false);
		}

		public void SetPropertyValue(string propertyName, object? newValue, ExecutionEventArgs executionArgs)
		{
			if (string.IsNullOrEmpty(propertyName))
			{
				throw new ArgumentNullException(propertyName);
			}
			// A name with no mapped proxy is ignored without any message.
			if (this.mProxyIdFromParamName.TryGetValue(propertyName, out var proxyId))
			{
				// The running session's proxy is fetched from its local stack by id; if none is
				// found, only a warning is traced and the value is dropped.
				var proxy = executionArgs.LocalStack.GetLocal(proxyId) as TypeProxy;
				if(null != proxy)
					proxy.SetInstance(newValue);
				else
					Diagnostic.TraceWarning(TraceCategory.AUTOMATION, $"Error getting Type Proxy for id {proxyId}");
			}
		}

		[Browsable(false), MemberVisibility(MemberVisibilityLevel.Hidden)]
		public bool UseAlias
		{
			// Always true; the setter discards assignments.
			get => true;
			set
			{
			}
		}

		[Browsable(false), MemberVisibility(MemberVisibilityLevel.Hidden)]
		public string AliasName
		{
			// Always mirrors LabelName; the setter discards assignments.
			get => this.LabelName;
			set
			{
			}
		}
	}
}
