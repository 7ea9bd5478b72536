/*
 * Describes a component type for design time. It keeps a design name in step with the runtime name
 * and the site name. Once it is sited, Initialize must run: it fetches the type resolution service
 * and builds a component info from four reference collections created against the same site. The
 * reference properties read from that component info and fall back to fresh collections until it
 * exists. The lifecycle, reference-service, extender and serialization members answer with fixed
 * values, events or exceptions instead of keeping state.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using RaltaRix;
using RaltaRix.Design;
using RaltaRix.Serialization;
using RaltaRix.Serialization.CodeDom;
using RaltaRix.TypeManagement;
using RaltaRix.Utils;


namespace RaltaRix.Reflection
{
	public class DesignComponentTypeInfo : ComponentTypeInfo, IDesignComponent, IReferenceService, IExtenderProvider, IPostDeserialization, IPostInitialization, System.Runtime.Serialization.IDeserializationCallback, IPostRuntimeDeserialization, ICodeDomDataProvider, IExtenderProviderService
	{
		/// <summary>
		/// Null until Initialize runs or the ComponentInfo setter assigns it; the four reference
		/// getters below test it before reading through it.
		/// </summary>
		private IComponentInfo mComponentInfo;

		// Name for design-time; TypeInfo.Name is for runtime (can't use "new" on property, because attributes would be removed)
		protected String mDesignName;

		/// <summary>
		/// Filled by Initialize from the site and dropped again when disposing.
		/// </summary>
		protected ITypeResolutionService mTypeResolutionService;
		protected IDesignerHost mDesignerHost;

		public DesignComponentTypeInfo(Type type, String name, IServiceProvider serviceProvider)
			: base(type, name, serviceProvider)
		{
		}

		/// <summary>
		/// Only the managed branch clears the resolution service reference, and base cleanup always
		/// runs afterwards.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				mTypeResolutionService = null;
			}

			base.Dispose(disposing);
		}

		[Browsable(false)]
		public IDesignerHost DesignerHost => mDesignerHost;

		public bool AllowScope(ConnectableScope scope)
		{
			throw new NotImplementedException();
		}

		[Browsable(false)]
		public IComponentInfo ComponentInfo
		{
			get => mComponentInfo;
			set => mComponentInfo = value;
		}

		[Browsable(true), RaltaRix.TypeManagement.MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
		public String RaslName => DesignComponentHelper.GetRaslName(this);

		[Browsable(false)]
		[RaltaRix.TypeManagement.MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
		public bool StartOnProjectStart
		{
			// The getter is fixed at true and the setter ignores its value, so
			// ShouldStartAtRuntime also always returns true.
			get => true;
			set { }
			
		}

		[Browsable(false)]
		[RaltaRix.TypeManagement.MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
		public bool CatchComponentResolutionErrors
		{
			get => true;
			set { }
			
		}

		[Browsable(false)]
		public String DesignName
		{
			get => mDesignName;
			set => mDesignName = value;
		}

		/// <summary>
		/// Simple Name
		/// </summary>
		public override String Name
		{
			get => base.Name;
			// Writes the base name, the design name and, when sited, the site name, so all three
			// match; for example, setting "Pump1" leaves Name, DesignName and Site.Name all equal
			// to "Pump1". When unsited, the site rename is skipped with no error.
			set
			{
				base.Name = value;
				DesignName = value;
				if (Site != null)
				{
                    Site.Name = value;
				}
			}
		}

		[RaltaRix.Design.ExtendedProperty(true)]
		public override String FullName => Name;

		[RaltaRix.Design.ExtendedProperty(true)]
		public override ComponentIdentity UniqueId
		{
			get
			{
   				// Id must be set before UniqueId is read; a null Id throws ApplicationException,
   				// and the message includes mName only when a name is known.
   				ComponentIdentity uniqueId = Id;
				if (uniqueId == null)
				{
					if (mName == null)
					{
						throw new ApplicationException("DesignComponentTypeInfo Id is not set.");
					}
					else
					{
						throw new ApplicationException(String.Format("DesignComponentTypeInfo Id is not set on '{0}'.", mName));
					}
				}
				return uniqueId;
			}
		}

		[Browsable(false)]
		public bool InDesign => true;

		[Browsable(false)]
		public bool DesignTime
		{
			get
			{
				// InDesign is the constant true, so this branch is always taken.
				if (InDesign)
				{
					return true;
				}
				return false;
			}
		}

		public void Initialize()
		{
			// Get TypeResolutionService
			mTypeResolutionService = Site.GetService(typeof(ITypeResolutionService)) as ITypeResolutionService;

			if (mTypeResolutionService == null)
			{
				// Throwing here happens before any collection is built, so a failed call leaves
				// mComponentInfo as it was.
				throw new ServiceNotAvailableException(typeof(ITypeResolutionService));
			}

			// Initialize data members.
			var aRefs = new AssemblyReferenceCollection(Site);
			var dRefs = new DynamicAssemblyReferenceCollection(Site);
			// File and build references are two separate instances of the same collection type, so
			// entries added to one never show up in the other.
			var fRefs = new FileReferenceCollection(Site);
			var bRefs = new FileReferenceCollection(Site);

			// Every collection shares the same site, and the component info receives them in the
			// order assembly, dynamic, file, build.
			mComponentInfo = new ComponentInfo(aRefs, dRefs, fRefs, bRefs, Site);
            // Do not serialize the component, because we would need a component that is currently being deserialized
            mComponentInfo.Component = null;
		}

		public void InitializeRuntimeReferences()
		{
		}

		public void BeforeStart()
		{
		}

		public void Start()
		{
			Start(null);
		}

		public void Start(ISynchronizeInvoke syncObject)
		{
			if (Starting != null)
			{
				Starting(this, new System.ComponentModel.CancelEventArgs());
			}
			if (Started != null)
			{
				Started(this, EventArgs.Empty);
			}
			throw new NotImplementedException("Start() not implemented by DesignComponentTypeInfo");
		}

		public void Stop()
		{
			if (Stopping != null)
			{
				Stopping(this, new System.ComponentModel.CancelEventArgs());
			}
			if (Stopped != null)
			{
				Stopped(this, EventArgs.Empty);
			}
			throw new NotImplementedException("Stop() not implemented by DesignComponentTypeInfo");
		}

		public void AfterStop()
		{
			throw new NotImplementedException("AfterStop() not implemented by DesignComponentTypeInfo");
		}

		public bool QueryStart()
		{
			throw new NotImplementedException("QueryStart() not implemented by DesignComponentTypeInfo");
		}

		public bool QueryStop()
		{
			throw new NotImplementedException("QueryStop() not implemented by DesignComponentTypeInfo");
		}

		/// <summary>
		/// Raises Terminated only when there are subscribers and changes no state of its own.
		/// </summary>
		public void Terminate()
		{
			if (Terminated != null)
			{
				Terminated(this, EventArgs.Empty);
			}
		}

		[Browsable(false)]
		public bool IsRunning => false;

		[Browsable(false)]
		public bool IsStarted => false;

		[Browsable(false)]
		public bool IsSuspended => false;

		[Browsable(false)]
		public bool IsStartStoppable
		{
			get => true;
		    set
            {
            }
		}

		[Browsable(false)]
		public IAssemblyReferences AssemblyReferences
		{
			get
			{
				// Before Initialize each call returns a newly built collection that is not stored,
				// so anything added to it is lost on the next read.
				if (mComponentInfo == null) return new AssemblyReferenceCollection(Site);
				return mComponentInfo.AssemblyReferences;
			}
		}

		[Browsable(false)]
		public IDynamicAssemblyReferences DynamicAssemblyReferences
		{
			get
			{
				if (mComponentInfo == null) return new DynamicAssemblyReferenceCollection(Site);
				return mComponentInfo.DynamicAssemblyReferences;
			}
		}

		[Browsable(false)]
		public IFileReferences FileReferences
		{
			get
			{
				// The file and build fallbacks use the parameterless constructor, unlike the
				// assembly fallbacks above, which take the site.
				if (mComponentInfo == null) return new FileReferenceCollection();
				return mComponentInfo.FileReferences;
			}
		}

		[Browsable(false)]
		public IFileReferences BuildReferences
		{
			get
			{
				if (mComponentInfo == null) return new FileReferenceCollection();
				return mComponentInfo.BuildReferences;
			}
		}

		[Browsable(false)]
		public String CodeDomData
		{
			// CodeDomData always reads as null and discards writes, and SerializeCodeDomData
			// likewise returns null.
			get => null;
			set { }
		}

		[Browsable(false)]
		public String SerializeCodeDomData()
		{
			return null;
		}

		[Browsable(false)]
		public IServiceContainer ServiceContainer
		{
			// Looked up from the site on every access without caching; yields null when the site
			// offers no service container, and throws if the component is unsited.
			get { return Site.GetService(typeof(IServiceContainer)) as IServiceContainer; }
		}

		public bool ShouldStartAtRuntime()
		{
			return StartOnProjectStart;
		}

		#region IComponentLifetime Members

		public event CancelEventHandler Starting;

		public event EventHandler Started;

		public event CancelEventHandler Stopping;

		public event EventHandler Stopped;

		public event EventHandler Terminated;

		#endregion

		#region IReferenceService Members

		/// <summary>
		/// Every IReferenceService member here, including the explicit parameterless GetReferences,
		/// returns null for any input, so callers must check for null instead of looking for an
		/// empty result.
		/// </summary>
		public System.ComponentModel.IComponent GetComponent(object reference)
		{
			return null;
		}

		public object[] GetReferences(Type baseType)
		{
			return null;
		}

		object[] System.ComponentModel.Design.IReferenceService.GetReferences()
		{
			return null;
		}

		public string GetName(object reference)
		{
			return null;
		}

		public object GetReference(string name)
		{
			return null;
		}
		#endregion

		#region IDesignComponent Members

		[Browsable(false)]
		public IDesignComponentResources GetResources(string name, bool createIfMissing)
		{
			return null;
		}

		#endregion

		#region IExtenderProvider Members

		public bool CanExtend(object extendee)
		{
			// Not interested in extending
			return false;
		}

		[Browsable(false)]
		public ConnectableScope GetScope(System.ComponentModel.IComponent c) { throw new NotSupportedException(); }

		public void SetScope(System.ComponentModel.IComponent c, ConnectableScope newScope)
		{
			throw new NotSupportedException();
		}

		public string GetFullName(System.ComponentModel.IComponent c)
		{
			throw new NotSupportedException();
		}

		public ComponentIdentity GetId(System.ComponentModel.IComponent c)
		{
			throw new NotSupportedException();
		}

		public void ForceSetId(System.ComponentModel.IComponent c, ComponentIdentity id)
		{
			throw new NotSupportedException();
		}

		public void SetId(System.ComponentModel.IComponent c, ComponentIdentity id)
		{
			throw new NotSupportedException();
		}

		public ComponentIdentity GetUniqueId(System.ComponentModel.IComponent c)
		{
			throw new NotSupportedException();
		}
        #endregion

        public IComponent GetComponentReference(String componentName)
        {
            // not implemented in this context
            return null;
        }

        public void AddComponentReference(String propertyName, String componentName)
        {
            // not implemented in this context
        }
        #region IDeserializationCallback Members

        public void OnDeserialization(object sender)
		{
			// Not implemented here (just using it to allow serialization for adding properties)
		}

        #endregion

        #region IPostDeserialization Members

        public void OnDeserializationComplete(object sender)
		{
			// Not implemented here (just using it to allow serialization for adding properties)
		}

        #endregion

        #region IExtenderProviderService Members

        public void RemoveExtenderProvider(IExtenderProvider provider)
		{
			// Not implemented here (just using it to allow serialization for adding properties)
		}

		public void AddExtenderProvider(IExtenderProvider provider)
		{
			// Not implemented here (just using it to allow serialization for adding properties)
		}

		/// <summary>
		/// Returns null rather than an empty array, so callers must check for null before looping
		/// over the result.
		/// </summary>
		public IExtenderProvider[] GetExtenderProviders()
		{
			// Not implemented here (just using it to allow serialization for adding properties)
			return null;
		}

        #endregion

        #region IPostInitialization Members

        public void OnInitializationComplete(object sender)
        {
            // not implemented in this context
        }

        #endregion

        #region IPostDeserialization Members


        public void OnPostDeserialize(IServiceProvider serviceProvider)
        {
            // no-op in this context
        }

        #endregion
    }
}
