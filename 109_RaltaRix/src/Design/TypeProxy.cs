/*
 * A designer component that stands in for a type and one object instance of it. The instance is
 * exposed as a hidden dynamic property named "Instance", whose declared type follows the proxied
 * type. The type can be given directly, or as a versionless assembly-qualified name that the
 * site's type resolution service resolves. That happens either at once when sited outside build
 * mode, lazily in the ProxiedType getter, or in OnPostDeserialize. Changing the instance raises
 * InstanceChanged, and setting the type raises TypeSet. The component also listens for assembly
 * changes and re-resolves the type when the assembly behind Instance is replaced.
 */
using System;
using System.Reflection;
using System.CodeDom;
using System.ComponentModel;
using System.Runtime.Serialization;

using RaltaRix;
using RaltaRix.DynamicMembers;
using RaltaRix.Serialization;
using RaltaRix.Diagnostics;
using RaltaRix.TypeManagement;
using Newtonsoft.Json;

using Torrovio.RaltaRix.Services;
using System.ComponentModel.Design;
using RaltaRix.Utils;
using RaltaRix.Utils.Extensions;
using RaltaRix.Services;
using Torrovio.RaltaRix;

namespace RaltaRix.Design
{
    /// <summary>
    /// This class is used to proxy a given type or assembly.  This proxy for the item allows
    /// specific type or assembly references to be remapped to controlling assemblies.
	/// </summary>
	[ToolboxItem(false), Scope(ConnectableScope.Local, false)]
	[DesignerCategoryAttribute("Code")]
	[ConnectableType("RaltaRix.Automation.ConnectableTypeProxy","RaltaRix.Automation")]
	public class TypeProxy : Component, IDynamicMemberProvider, IDynamicPropertyHandler, IDynamicEventHandler, IComponentAlias, RaltaRix.Serialization.IPostRuntimeDeserialization, IDeserializationCallback, Torrovio.RaltaRix.ISensitiveControl
	{
        private const string INSTANCE_PROP_NAME = "Instance";

        private ISite mSite;
		private Type mProxiedType;

		//Set when reading xml backwards compatability - for use with c#<3
		private string mProxiedTypeName;
        /// <summary>
        /// Kept so Dispose can unsubscribe. Both subscribe paths check it for null first, so the
        /// handler is attached at most once.
        /// </summary>
        private IAssemblyChangedService mAssemblyChangedService;

		/// <summary>
		/// Created by every constructor through the parameterless one. Dispose sets it to null
		/// unless an undo is in progress.
		/// </summary>
		private DynamicMemberCollection mDynamicMembers;
		private object mInstance;
		private object mParent;

		/// <summary>
		/// For Serialization
		/// </summary>
		public TypeProxy()
		{
			//This is odd but it is because of the initializers in the base. They will be handled by the serialized content
			mDynamicMembers = new DynamicMemberCollection(this);
		}

		/// <summary>
		/// This constructor will construct a Proxy instance using the given type.
		/// </summary>
		/// <param name="proxiedType">The type that is being proxied.</param>
		public TypeProxy(Type proxiedType):this()
		{
			if(proxiedType == null) throw new ArgumentNullException("proxiedType");
			this.ProxiedType = proxiedType;
		}

        //Add support for renaming schema-specific enums.
        private string mAliasName = string.Empty;
        private bool mUseAlias;

        /// <summary>
        /// This constructor will construct a proxy instance using the given type.
        /// </summary>
        /// <param name="proxiedType">The type that is being proxied.</param>
        /// <param name="aliasName">The name which will be used to expose a given enum to the user</param>
        public TypeProxy(Type proxiedType, string aliasName)
            : this()
        {
            if (proxiedType == null) throw new ArgumentNullException("proxiedType");
            // The alias fields are set before ProxiedType, so TypeSet handlers raised by that
            // setter already see them.
            this.mUseAlias = true;
            this.mAliasName = aliasName;
            this.ProxiedType = proxiedType;
        }

		#region IComponent Members


		/// <summary>
		/// The instance is always dropped after base.Dispose. During an undo the method returns
		/// early, leaving the parent, dynamic members and assembly subscription in place.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			base.Dispose (disposing);

			if(disposing)
			{
				mInstance = null;
                var undoEngineService = Site?.GetService<IUndoEngineService>(false);
                if (undoEngineService != null && undoEngineService.UndoInProgress)
                    return;
               
				mParent = null;
				mDynamicMembers = null;
                if (mAssemblyChangedService != null)
                    mAssemblyChangedService.AssemblyChanged -= mAssemblyChangedService_AssemblyChanged;
			}
		}

		public override ISite Site
		{
			get
			{
				return mSite;
			}
			set
			{
				// Assigning null does not unsubscribe. The first site that supplies the
				// assembly-changed service gets the subscription.
				mSite = value;
                if (mSite != null)
                {
                    if (mAssemblyChangedService == null)
                    {
                        mAssemblyChangedService = Site.GetService<IAssemblyChangedService>(false);
                        if (mAssemblyChangedService != null)
                            mAssemblyChangedService.AssemblyChanged += new EventHandler<AssemblyChangedEventArgs>(mAssemblyChangedService_AssemblyChanged);
                    }
                }
			}
		}

		/// <summary>
		/// Includes the version, unlike ProxiedTypeName. Before resolution it returns the stored
		/// name instead.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), Browsable(false)]
		public string ProxiedAssemblyName
		{
			get
			{
				if(mProxiedType == null)
					return mProxiedTypeName;

				return mProxiedType.AssemblyQualifiedName;
			}
		}

        /// <summary>
        /// Returns a versionless name from the resolved type, or the stored name while the type is
        /// still unresolved.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), Browsable(false)]
        public string ProxiedTypeName
        {
            get
            {
                if (mProxiedType == null)
                    return mProxiedTypeName;
                //use mProxieType
                return TypeHelper.GetVersionlessAssemblyQualifiedName(mProxiedType);
            }
            // The versionless name is always kept first. Resolution happens here only when sited
            // and not in build mode; otherwise it waits for the ProxiedType getter or
            // OnPostDeserialize.
            set
            {
                mProxiedTypeName = TypeHelper.GetVersionlessAssemblyQualifiedName(value);
                //only resolve if in site mode.
                if (Site != null && !ComponentSite.InBuildMode(this))
                {
                    IExtendedTypeResolutionService typeResolutionService = Site.GetService<IExtendedTypeResolutionService>(throwOnError: true);
                    Type newType = typeResolutionService.GetType(value);
                    // The resolved type may be null. The ProxiedType setter still resets the
                    // Instance property to it.
                    ProxiedType = newType;

                    //Only if not in build mode as that would cause things to be added immediately to the project that is far to early in the lifecycle.
                    var undoService = Site.GetService<IUndoEngineService>(false);
                    //Ensure we only add it to the index service if we are in the middle of
                    //and or reforming a project.
                    if(undoService != null && undoService.UndoInProgress)
                    {
                        // The component is added to the index service only while an undo is in
                        // progress.
                        var indexService = Site.GetService<IComponentIndexService>(throwOnError: true);
                        indexService.Add(this);
                    }
                }
				
            }
        }

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual Type ProxiedType
		{
			get
			{
				// Lazy resolution: only when no type is held and a non-blank name is stored. At
				// that point a site is needed for the lookup. A null result leaves the name, so
				// the next read tries again.
				if(mProxiedType==null && !String.IsNullOrWhiteSpace(this.mProxiedTypeName))
				{
					if(mProxiedType == null)
					{
                        IExtendedTypeResolutionService ts = Site.GetService<IExtendedTypeResolutionService>(throwOnError: true);

						Type t = ts.GetType(this.mProxiedTypeName);

						//Set the type
						SetProxiedType(t);

						// Creates the hidden Instance property if it is missing, or retypes and
						// re-hides it if it exists.
						DynamicPropertyInfo info = this.mDynamicMembers.GetProperty("Instance");
						if(info != null)
						{
							info.ChangePropertyType(mProxiedType);
							info.Visibility = MemberVisibilityLevel.AlwaysHidden;
						}
						else
							this.mDynamicMembers.AddProperty("Instance", mProxiedType, true, true, false, MemberVisibilityLevel.AlwaysHidden);

					}

				}

				return mProxiedType;
			}
			set
			{
				// Unlike the getter, this path does no name lookup. Any type, including null, is
				// applied and then synced to the Instance property.
				SetProxiedType(value);

				DynamicPropertyInfo info = this.mDynamicMembers.GetProperty("Instance");
				if(info != null)
				{
					info.ChangePropertyType(mProxiedType);
					info.Visibility = MemberVisibilityLevel.AlwaysHidden;
				}
				else
					this.mDynamicMembers.AddProperty("Instance", mProxiedType, true, true, false, MemberVisibilityLevel.AlwaysHidden);
			}
		}

		[Browsable(false), HierarchyParent(true)]
		public object Parent
		{
			get
			{
				return mParent;
			}
			set
			{
				mParent = value;
			}
		}
		#endregion

		/// <summary>
		/// This event occurs whhenever the type is set/re-set/changed for this proxy instance
		/// </summary>
		public event EventHandler TypeSet;

		protected void SetProxiedType(Type proxiedType)
		{
			// Leaves mProxiedTypeName untouched. TypeSet fires on every call, even when the type
			// is the same or null.
			this.mProxiedType = proxiedType;
			
			if(TypeSet != null)
				TypeSet(this, EventArgs.Empty);

		}

		/// <summary>
		/// Get the instance of the proxied component
		/// </summary>
		/// <returns>The instance being wrapped</returns>
		public object GetInstance()
		{
			return this.mInstance;
		}

		/// <summary>
		/// Set the instance of the proxied component and raise InstanceChanged for the proxy
		/// </summary>
		/// <param name="instance"></param>
		public void SetInstance(object instance)
		{
			// A reference comparison: an equal but distinct object still counts as a change, while
			// the same object raises no event.
			if((object)instance == this.mInstance) return;

			object oldInstance = mInstance;

			mInstance = instance;

			if(InstanceChanged != null)
				InstanceChanged(this, new ProxyInstanceChangedEventArgs(oldInstance, mInstance));
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content), Browsable(false)]
		public DynamicMemberCollection DynamicMembers
		{
			get{return this.mDynamicMembers;}
		}

		/// <summary>
		/// This event occurs whenever the instance is changed
		/// </summary>
		public event ProxyInstanceChangedEventHandler InstanceChanged;

		#region IDynamicPropertyHandler Members

		/// <summary>
		/// Only the "Instance" name is handled, and source is ignored. Other names read as null and
		/// ignore writes.
		/// </summary>
		public object GetPropertyValue(string propertyName, string source)
		{
			if(propertyName == "Instance")
				return this.mInstance;
			
			return null;
		}

		public void SetPropertyValue(string propertyName, object newValue, string source)
		{
			if(propertyName == "Instance")
				SetInstance(newValue);
		}

		#endregion

		#region IDynamicEventHandler Members

		public void GetInitialServicingEvent ( string name, out object instance, out EventInfo eventInfo, string source)
		{
			instance = mInstance;
			// Reads the field, not the lazy property, so the type must already be resolved.
			// EventInfo is null when no public instance event has that name.
			eventInfo = mProxiedType.GetEvent(name, BindingFlags.Public | BindingFlags.Instance);
		}

		#endregion

        #region IComponentAlias Members
         
        [Browsable(false), MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public string AliasName
        {
            get
            {
                return mAliasName;
            }
            set
            {
               mAliasName = value;
            }
        }

        [Browsable(false), MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public bool UseAlias
        {
            get
            {
                return mUseAlias;
            }
            set
            {
                mUseAlias = value;
            }
        }

        #endregion
     
        #region IPostRuntimeDeserialization Members

        /// <summary>
        /// Type resolution comes from the given provider, but the assembly-changed service comes
        /// from the site. Only the type is set here, and the Instance property is not retyped.
        /// </summary>
        public void OnPostDeserialize(IServiceProvider serviceProvider)
        {
            if (serviceProvider == null)
                throw new ArgumentNullException("serviceProvider");

            if (this.mAssemblyChangedService == null)
            {
                mAssemblyChangedService = Site?.GetService<IAssemblyChangedService>(false);
                if (mAssemblyChangedService != null)
                    mAssemblyChangedService.AssemblyChanged += new EventHandler<AssemblyChangedEventArgs>(mAssemblyChangedService_AssemblyChanged);
            }
            ITypeResolutionService ts = serviceProvider.GetService(typeof(ITypeResolutionService)) as ITypeResolutionService;
            if(ts == null)
                throw new ServiceNotAvailableException(typeof(ITypeResolutionService));

            Type t = ts.GetType(this.mProxiedTypeName);
			//Set the type
            this.SetProxiedType(t);
        }

        #endregion

        #region IDeserializationCallback Members

        /// <summary>
        /// Only visibility is reapplied here. A missing Instance property is not recreated.
        /// </summary>
        public void OnDeserialization(object sender)
        {
            //In .NET 4.0, for some reason we get a null reference exception when we update the instance property
            //member visibility here. This appears to be the fix, though I don't like it. I'd consider changing
            //to a manual serialization and deserialization, or else using another message type to get the desired
            //behavior.
            DynamicPropertyInfo info = this.mDynamicMembers.GetProperty("Instance");
            if (info != null)
            {
                info.Visibility = MemberVisibilityLevel.AlwaysHidden;
            }

        }

        #endregion
        #region ISensitiveControl Members

        [Browsable(false), MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public bool InherentlySensitive
        {
            // A component instance decides for itself and counts as false unless it reports true.
            // Otherwise, with no resolved type the answer is false, and with one the site's
            // sensitive-data service decides.
            get
            {
                IComponent comp = mInstance as IComponent;
                ISensitiveDataService service;
                if (comp != null)
                    return (comp as Torrovio.RaltaRix.ISensitiveControl)?.InherentlySensitive == true;
                if (this.mProxiedType == null)
                    return false;
                service = Site.GetService<ISensitiveDataService>(throwOnError: true);
                return service.IsSensitive(this.mProxiedType);

            }
        }
        #endregion
        /// <summary>
        /// This event handler is triggered whenever the host project triggers the asesmbly change event for this component.
        /// The impact on the object once it receives the message is that we should attempt to locate the new assembly durign the runtime change event and if it exists locally clear the
        /// values and take appropriate action as we would with a visual track change in V6.5
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void mAssemblyChangedService_AssemblyChanged(object sender, AssemblyChangedEventArgs args)
        {
            // Acts only when the Instance property's type lives in the replaced assembly. It then
            // looks the full type name up again so the new assembly can supply it. If nothing is
            // found, the stored name is cleared so the getter will not retry, and the proxy ends
            // up with a null type.
            DynamicPropertyInfo instanceValueInfo = this.mDynamicMembers.GetProperty("Instance");
            if (instanceValueInfo != null && instanceValueInfo.PropertyType != null && instanceValueInfo.PropertyType.Assembly == args.OldAssembly.Assembly)
            {
                //Attempt to load the type that instanceValueInfo.PropertyType will be set when we attempt to find the new type
                Type newType =Site?.GetService< ITypeResolutionService>(throwOnError: true)?.GetType(instanceValueInfo.PropertyType.FullName);
                //If we don't find the old assembly reset the TypeProxy since we won't be able to get it
                if (newType == null)
                    this.mProxiedTypeName = null;
                //Null out the type in TypeProxy so that it is a new one
                this.SetProxiedType(newType);
                // Otherwise ensure the type is the correct type of instanced property i.e. Instance
                instanceValueInfo.ChangePropertyType(newType);
                instanceValueInfo.Visibility = MemberVisibilityLevel.AlwaysHidden;
            }
        }
	}
}
