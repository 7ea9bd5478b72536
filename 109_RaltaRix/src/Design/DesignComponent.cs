#nullable disable
namespace RaltaRix.Design
{
  using RaltaRix.Serialization;
  using RaltaRix.Serialization.CodeDom;
  using RaltaRix.Services;
  using RaltaRix.TypeManagement;
  using System;
  using System.CodeDom;
  using System.ComponentModel;
  using System.ComponentModel.Design;
  using System.Runtime.Serialization;

    /// <summary>
    /// Implements IDesignComponent for providing
    /// standard implementation of IDesignComponent
    /// </summary>
    /// <remarks>
    /// All custom Raltarix design components should inherit from this class.
    /// </remarks>
    [ProvideProperty("Scope", typeof(IComponent))]
    [ProvideProperty("FullName", typeof(IComponent))]
    [ProvideProperty("Id", typeof(IComponent))]
    [ProvideProperty("UniqueId", typeof(IComponent))]
    [ProvideProperty("Sensitive", typeof(IComponent))]
    [Extension(".os", ExtensionType.Primary)]
    [Extension(".design", ExtensionType.DesignTime)]
    [DesignerCategory("Code")]
    [ToolboxItem(false)]
    [System.ComponentModel.Design.Serialization.DesignerSerializerAttribute(typeof(DesignComponentCodeDomSerializer), typeof(System.ComponentModel.Design.Serialization.CodeDomSerializer))]
    [Scope(ConnectableScope.Global, true)]
    [Runnable(true)]
    public class DesignComponent :
        System.ComponentModel.Component,
        IDesignComponent,
        IReferenceService,
        IExtenderProvider,
        IPostDeserialization,
        IPostInitialization,
        IDeserializationCallback,
        IPostRuntimeDeserialization,
        ICodeDomDataProvider,
        IExtenderProviderService,
        IDesignComponentErrorProvider
    {

        /// <summary>
        /// All state and behaviour is held by this object. It is set in the constructor and becomes
        /// null only after Dispose(true). Members either check for null and return a default, or
        /// assume it is present.
        /// </summary>
        protected DesignComponentCommon mCommon;

        private bool mIsDisposed = false;

        /// <summary>
        /// Default Constructor
        /// </summary>
        public DesignComponent()
        {
            this.InitializeComponent();
            // This is created after InitializeComponent. Anything added to InitializeComponent
            // must not use members that read mCommon.
            this.mCommon = new DesignComponentCommon(this);
        }

        /// <see cref="Component.Dispose"/>
        protected override void Dispose(bool disposing)
        {
            // A second Dispose returns here, so mCommon and the base component are released at
            // most once.
            if (this.mIsDisposed) return;

            // The flag is set before anything is released, so a call back into Dispose from within
            // mCommon.Dispose returns at once instead of releasing twice.
            this.mIsDisposed = true;

            // mCommon is only released on explicit disposal. On the finalizer path (disposing
            // false) it may already have been finalized and must not be touched.
            if (disposing && (this.mCommon != null))
            {
                this.mCommon.Dispose();
                // Clearing the field is what makes the null-checking members return defaults after
                // disposal (false, null, empty string or ComponentIdentity.Empty). Members without
                // that check throw NullReferenceException once it is null.
                this.mCommon = null;
            }

            // The base call runs last, after mCommon is gone. Component.Dispose(true) removes the
            // component from its site's container and raises Disposed.
            base.Dispose(disposing);
        }

        private void InitializeComponent() { }


        #region Properties

        /// <summary>
        /// Gets the components in the component container.
        /// </summary>
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public virtual IServiceContainer ServiceContainer
        {
            // There is no null check, so reading this after release throws.
            get { return this.mCommon.ServiceContainer; }
        }

        /// <summary>
        /// Gets or Sets component info for serialization
        /// </summary>
        [Browsable(false)]
        [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public IComponentInfo ComponentInfo
        {
            get
            {
                return this.mCommon.ComponentInfo;
            }
            set
            {
                this.mCommon.ComponentInfo = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether ComponentInfo is serialized.
        /// </summary>
        protected bool ShouldSerializeComponentInfo()
        {
            // ComponentInfo is written only when the component is sited and the site is not in
            // design mode. An unsited component, or one on a design surface, does not serialize
            // it.
            if (this.Site != null && !this.Site.DesignMode)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Returns the RaslName
        /// </summary>
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public string RaslName
        {
            get
            {
                return DesignComponentHelper.GetRaslName(this);
            }
        }

        /// <summary>
        /// Gets or Sets a value indicating to start this component when main project starts.
        /// </summary>
        /// <remarks>
        /// If set to true, component would be started at runtime, deployed code runtime
        /// or preview runtime.
        /// </remarks>
        [Browsable(true)]
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        [System.ComponentModel.Description("Gets or Sets a value indicating to start this component when main project starts.")]
        [DefaultValue(true)]
        public virtual bool StartOnProjectStart
        {
            get
            {
                // This reads false once mCommon is released. The DefaultValue of true is used only
                // by the designer's reset and serialization checks.
                return (this.mCommon?.StartOnProjectStart ?? false);
            }
            set
            {
                this.mCommon.StartOnProjectStart = value;
            }
        }

        /// <summary>
        /// Gets or sets if component resolution errors to be catched
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        [Browsable(false)]
        [System.ComponentModel.Description("Gets or Sets a value that indicates whether to catch component resolution errors.")]
        [DefaultValue(true)]
        public bool CatchComponentResolutionErrors
        {
            get
            {
                return this.mCommon.CatchComponentResolutionErrors;
            }
            set
            {
                this.mCommon.CatchComponentResolutionErrors = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the control.
        /// </summary>
        [Browsable(false)]
        [System.ComponentModel.Description("Gets or sets the name of the control.")]
        public virtual string Name
        {
            // Name never returns null.
            get
            {
                // If common has not been resolved yet.
                if (this.mCommon == null) return string.Empty;

                string name = this.mCommon.Name;

                // If the name is not initialized, try to read it from the site.
                if (string.IsNullOrEmpty(name))
                {
                    if (this.Site != null)
                        name = this.Site.Name;

                    if (name == null) name = string.Empty;
                }
                return name;
            }
            set
            {
                this.mCommon.Name = value;
            }
        }

        /// <summary>
        /// Gets the fully qualified name of the control.
        /// </summary>
        [Category("Design")]
        [ReadOnly(true)]
        [ExtendedPropertyAttribute(true)]
        [MergableProperty(false)]
        [System.ComponentModel.Description("Gets the fully qualified name of the control.")]
        [DesignOnly(false)]
        public virtual string FullName
        {
            get
            {
                // Unlike Name, this returns null after release rather than an empty string.
                return this.mCommon?.FullName;
            }
        }

        /// <summary>
        /// Gets System Generated Identifier.
        /// </summary>
        [Category("Design")]
        [ReadOnly(true)]
        [ExtendedPropertyAttribute(true)]
        [MergableProperty(false)]
        [Browsable(false)]
        [System.ComponentModel.Description("System Generated Identifier.")]
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [DesignOnly(false)]
        public ComponentIdentity Id
        {
            get
            {
                // This is ComponentIdentity.Empty after release. The setter has no such check and
                // throws.
                if (this.mCommon == null)
                    return ComponentIdentity.Empty;

                return this.mCommon.Id;
            }
            set
            {
                this.mCommon.Id = value;
            }
        }

        /// <summary>
        /// Gets System Generated Unique Identifier.
        /// </summary>
        [Category("Design")]
        [ReadOnly(true)]
        [ExtendedPropertyAttribute(true)]
        [MergableProperty(false)]
        [System.ComponentModel.Description("System Generated Unique Identifier.")]
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        [DesignOnly(false)]
        public ComponentIdentity UniqueId
        {
            get
            {
                // This is ComponentIdentity.Empty after release.
                if (this.mCommon != null)
                    return this.mCommon.UniqueId;

                return ComponentIdentity.Empty;
            }
        }

        /// <summary>
        /// Gets and sets, the context component is loaded in.
        /// </summary>
        [Category("Design")]
        [ReadOnly(true)]
        [ExtendedPropertyAttribute(true)]
        [System.ComponentModel.Description("Context component is loaded in.")]
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        [DesignOnly(false)]
        public virtual string Context
        {
            get
            {
                return mCommon.Context;
            }
            set
            {
                mCommon.Context = value;
            }
        }

        /// <summary>
        /// Gets Automation Accessibility
        /// </summary>
        [Category("Design")]
        [ReadOnly(false)]
        [ExtendedPropertyAttribute(true)]
        [MergableProperty(false)]
        [System.ComponentModel.Description("Automation Accessibility")]
        [Browsable(false)]
        [DefaultValue(ConnectableScope.Global)]
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        [DesignOnly(false)]
        public virtual ConnectableScope Scope
        {
            get { return ConnectableScope.Global; }
            set { this.mCommon.Scope = value; }
        }

        /// <summary>
        /// Gets the automation accessibility.
        /// </summary>
        [Category("Miscellaneous")]
        [ReadOnly(false)]
        [ExtendedPropertyAttribute(true)]
        [MergableProperty(false)]
        [Browsable(true)]
        [DefaultValue(false)]
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        [DesignOnly(false)]
        public virtual bool Sensitive
        {
            get { return this.mCommon.Sensitive; }
            set { this.mCommon.Sensitive = value; }
        }

        /// <summary>
        /// Gets a value indicating if the control is in design mode.
        /// </summary>
        [Browsable(false)]
        [System.ComponentModel.Description("Gets a value indicating if the control is in design mode.")]
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public virtual bool InDesign
        {
            get
            {
                return this.mCommon.InDesign;
            }
        }

        /// <summary>
        /// Gets a value indicating if the control is a design time control.
        /// </summary>
        [Browsable(false)]
        [System.ComponentModel.Description("Gets a value indicating if the control is a design time control.")]
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public virtual bool DesignTime
        {
            get
            {
                // This is false after release. InDesign above has no check and throws.
                return (this.mCommon != null) && this.mCommon.DesignTime;
            }
        }

        #endregion


        /// <summary>
        /// Initialize this instance of the control.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public virtual void Initialize()
        {
            this.mCommon.Initialize();
        }

        /// <summary>
        /// Called to initialize runtime references after deserialization.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public void InitializeRuntimeReferences()
        {
            this.mCommon.InitializeRuntimeReferences();
        }

        /// <summary>
        /// Called before a component is about to start.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public virtual void BeforeStart()
        {
            // mCommon prepares first, then Starting is raised. QueryStart raises the same Starting
            // event, so a handler can run twice in one start cycle when both are called.
            this.mCommon.BeforeStart();
            
            if (this.Starting != null)
                this.Starting(this, new CancelEventArgs());
        }


        /// <summary>
        /// Start the current component.
        /// </summary>
        [System.ComponentModel.Description("Start the current component.")]
        public virtual void Start()
        {
            // Started is raised only when mCommon reports the start succeeded. A start it declines
            // raises no event.
            bool started = this.mCommon.Start();

            if (started) this.OnStarted();
        }

        /// <summary>
        /// Start the current component to not cause cross thread exceptions.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        [System.ComponentModel.Description("Start the current component.")]
        public virtual void Start(ISynchronizeInvoke syncObject)
        {
            // This follows the same path as Start(), including the Started event.
            this.Start();
        }

        /// <summary>
        /// Event used for perform start on a method.
        /// </summary>
        protected event CancelEventHandler PerformStart
        {
            add
            {
                // Handlers are stored on mCommon, not on this object. Adding or removing one after
                // release throws.
                this.mCommon.PerformStart += value;
            }
            remove
            {
                this.mCommon.PerformStart -= value;
            }
        }

        /// <summary>
        /// Called to raise the Started event.
        /// </summary>
        [System.ComponentModel.Description("Raise the Started event.")]
        protected virtual void OnStarted()
        {
            // Started is raised only from Start, and only after a successful start.
            if (this.Started != null)
                this.Started(this, EventArgs.Empty);
        }


        /// <summary>
        /// Stop the current component.
        /// </summary>
        [System.ComponentModel.Description("Stop the current component.")]
        [MemberVisibility(MemberVisibilityLevel.DefaultOff)]
        public virtual void Stop()
        {
            // Stop does nothing after release. Otherwise Stopped is raised after mCommon.Stop
            // whether or not the component was running.
            if (this.mCommon == null) return;

            this.mCommon.Stop();

            // The event follows mCommon.Stop, so handlers see the stopped state.
            this.OnStopped();
        }

        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public virtual void AfterStop()
        {
            // There is no null check, so calling this after release throws.
            this.mCommon.AfterStop();
        }

        /// <summary>
        /// Called to raise the Stop event.
        /// </summary>
        [System.ComponentModel.Description("Raise the Stop event.")]
        protected virtual void OnStopped()
        {
            if (this.Stopped != null)
                this.Stopped(this, EventArgs.Empty);
        }

        /// <summary>
        /// Called just before a stop. It can cancel the stop.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public virtual bool QueryStop()
        {
            // mCommon is queried before the handlers. Only the Cancel flag left by the Stopping
            // handlers decides the result.
            this.mCommon.QueryStop();
            
            // Every Stopping handler gets this one args object, in subscription order. A later
            // handler can therefore clear a Cancel set by an earlier one.
            CancelEventArgs e = new CancelEventArgs(false);

            if (this.Stopping != null)
                this.Stopping(this, e);

            // With no handlers subscribed the stop is allowed.
            return (!e.Cancel);
        }

        /// <summary>
        /// Called just before a start. It can cancel the start.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public virtual bool QueryStart()
        {
            this.mCommon.QueryStart();

            // As in QueryStop, all Starting handlers share one args object, and the last value
            // written to Cancel wins.
            CancelEventArgs e = new CancelEventArgs(false);

            if (this.Starting != null)
                this.Starting(this, e);

            // With no handlers subscribed the start is allowed.
            return (!e.Cancel);
        }

        /// <summary>
        /// Called to terminate other components.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public virtual void Terminate()
        {
            // mCommon terminates first and Terminated follows. There is no null check, so calling
            // this after release throws.
            this.mCommon.Terminate();
            if (this.Terminated != null)
                this.Terminated(this, EventArgs.Empty);
        }

        /// <summary>
        /// Gets value indicating whether the component is currently running.
        /// </summary>
        [Browsable(false)]
        [System.ComponentModel.Description("Gets a value indicating whether the component is currently running.")]
        public virtual bool IsRunning
        {
            get
            {
                // This is false after release.
                if (this.mCommon == null)
                    return false;
                return this.mCommon.IsRunning;
            }
        }

        /// <summary>
        /// Gets value indicating whether the component is started.
        /// </summary>
        [Browsable(false)]
        [System.ComponentModel.Description("Gets a value indicating whether the component is started")]
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public virtual bool IsStarted
        {
            get
            {
                // This is false after release.
                if (this.mCommon == null)
                    return false;

                return this.mCommon.IsStarted;
            }
        }

        /// <summary>
        /// Gets value indicating whether the component execution has been suspended.
        /// </summary>
        [Browsable(false)]
        [System.ComponentModel.Description("Gets a value indicating whether the component execution's suspended.")]
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public virtual bool IsSuspended
        {
            get
            {
                // This is false after release.
                if (this.mCommon == null)
                    return false;

                return this.mCommon.IsSuspended;
            }
        }

        /// <summary>
        /// Gets or Sets a value indicating whether the component is able to restart.
        /// </summary>
        [Category("Start and stop")]
        [DefaultValue(true)]
        [System.ComponentModel.Description("Gets or Sets a value indicating whether the component is able to restart.")]
        public virtual bool IsStartStoppable
        {
            get
            {
                return this.mCommon.IsStartStoppable;
            }
            set
            {
                this.mCommon.IsStartStoppable = value;
            }
        }


        /// <summary>
        /// Gets the IAssemblyReferences.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public virtual IAssemblyReferences AssemblyReferences
        {
            get
            {
                // This is null after release, so callers must allow for a null reference set.
                if (this.mCommon == null)
                    return null;

                return this.mCommon.AssemblyReferences;
            }
        }

        /// <summary>
        /// Gets the IDynamicAssemblyReferences.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public IDynamicAssemblyReferences DynamicAssemblyReferences
        {
            get
            {
                // This is null after release.
                if (this.mCommon == null)
                    return null;

                return this.mCommon.DynamicAssemblyReferences;
            }
        }

        /// <summary>
        /// Gets the IFileReferences.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public IFileReferences FileReferences
        {
            get
            {
                // This is null after release.
                if (this.mCommon == null)
                    return null;

                return this.mCommon.FileReferences;
            }
        }

        /// <summary>
        /// Gets the IFileReferences for Build actions.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public IFileReferences BuildReferences
        {
            get
            {
                // This is null after release.
                if (this.mCommon == null)
                    return null;

                return this.mCommon.BuildReferences;
            }
        }

        /// <summary>
        /// Gets resources for this component.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IDesignComponentResources GetResources(string name, bool createIfMissing)
        {
            // When createIfMissing is false, what is returned for an unknown name is decided by
            // mCommon.
            return mCommon.GetResources(name, createIfMissing);
        }


        /// <summary>
        /// Returns true if allows the given scope.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public virtual bool AllowScope(ConnectableScope scope)
        {
            // Any scope that has the Local flag set is rejected, even when combined with other
            // flags. Every other value, including Global, is accepted.
            return (!scope.HasFlag(ConnectableScope.Local));
        }


        /// <summary>
        /// Returns true to start component at runtime.
        /// </summary>
        /// <returns></returns>
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public virtual bool ShouldStartAtRuntime()
        {
            return this.mCommon.ShouldStartAtRuntime();
        }

        /// <summary>
        /// Gets or sets the code dom data.
        /// </summary>
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string CodeDomData
        {
            get
            {
                // This is null after release.
                return this.mCommon?.CodeDomData;
            }
            set
            {
                // A value assigned after release is dropped without error.
                if (this.mCommon != null)
                    this.mCommon.CodeDomData = value;
            }
        }


        /// <summary>
        /// Returns custom data that needs to be serailized. 
        /// This data is serialized into CodeDom with a name identifier "CodeDomData"
        /// </summary>
        /// <returns></returns>
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public virtual string SerializeCodeDomData()
        {
            // The base implementation supplies no custom data. Derived classes override it to
            // supply their own.
            return null;
        }


        #region Events

        /// <summary>
        /// Occurs when component is starting.
        /// </summary>
        [System.ComponentModel.Description("Occurs when component is starting.")]
        public virtual event CancelEventHandler Starting;

        /// <summary>
        /// Occurs when component is started.
        /// </summary>
        [System.ComponentModel.Description("Occurs when component is started.")]
        public virtual event EventHandler Started;

        /// <summary>
        /// Occurs when component is stopping.
        /// </summary>
        [System.ComponentModel.Description("Occurs when component is stopping.")]
        public virtual event CancelEventHandler Stopping;

        /// <summary>
        /// Occurs when component is stopped.
        /// </summary>
        [System.ComponentModel.Description("Occurs when component is stopped.")]
        public virtual event EventHandler Stopped;

        /// <summary>
        /// Occurs when component is terminated.
        /// </summary>
        [System.ComponentModel.Description("Occurs when component is terminated.")]
        public virtual event EventHandler Terminated;

        #endregion

        #region Interface Implementations

        /// <summary>
        /// Gets a component from the reference obtained through GetReference.
        /// </summary>
        /// <param name="reference">
        /// Reference object returned by IReferenceService.GetReference
        /// </param>
        [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public virtual IComponent GetComponent(object reference)
        {
            return this.mCommon.GetComponent(reference);
        }


        /// <summary>
        /// Returns the full name of the component in the current context.
        /// </summary>
        /// <param name="reference">
        /// Reference object returned by IReferenceService.GetReference
        /// </param>
        [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public virtual string GetName(object reference)
        {
            return this.mCommon.GetName(reference);
        }

        /// <summary>
        /// Returns a cookie that serves as a key to this component for
        /// the duration of this interface's lifetime.
        /// </summary>
        /// <param name="name">The name of the component</param>
        [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public virtual object GetReference(string name)
        {
            return this.mCommon.GetReference(name);
        }

        /// <summary>
        /// Returns an array of cookies that can be used
        /// as keys into this interface implementation for
        /// obtaining nested components.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public virtual object[] GetReferences()
        {
            return this.mCommon.GetReferences();
        }

        /// <summary>
        /// Gets a list of references with base type.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public virtual object[] GetReferences(Type baseType)
        {
            return this.mCommon.GetReferences(baseType);
        }

        /// <summary>
        /// Gets reparenting manager.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public virtual IReparentingManager GetReparentingManager()
        {
            // This always returns null, so callers must handle the case of no reparenting manager.
            return null;
        }

        /// <summary>
        /// Used to query whether this property is available for set or get.
        /// The same object is queried for both the set and get.
        /// </summary>
        ///	<param name="o">The object to query.</param>
        /// <returns>
        /// True if the object can be extended, otherwise returns false
        /// </returns>
        [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public virtual bool CanExtend(object o)
        {
            // This is the IExtenderProvider gate. After release it answers false, so no extender
            // property is offered for any object.
            return ((this.mCommon != null) && this.mCommon.CanExtend(o));
        }

        /// <summary>
        /// Gets the Context application component lives in.
        /// </summary>
        /// <param name="c">
        /// An applicable component from which to obtain the Context.
        /// </param>
        /// <returns>
        /// Context component is loaded in.
        /// </returns>
        [Category("Design"),
          ReadOnly(true),
          Browsable(false),
          ParenthesizePropertyName(false),
          System.ComponentModel.Description("Context component is in."),
          ExtendedPropertyAttribute(true)]
        [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        [DesignOnly(false)]
        public virtual string GetContext(IComponent c)
        {
            return this.mCommon.GetContext(c);
        }

        /// <summary>
        /// Gets the Scope component.
        /// </summary>
        /// <param name="comp">
        /// An applicable component from which to obtain the Scope.
        /// </param>
        [Category("Design"),
          DefaultValue(ConnectableScope.Global),
          Browsable(false),
          MergableProperty(false),
          System.ComponentModel.Description("Scope of Component in context of its design container."),
          ExtendedPropertyAttribute(true)]
        [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        [DesignOnly(false)]
        public virtual ConnectableScope GetScope(System.ComponentModel.IComponent comp)
        {
            // The ProvideProperty attributes on the class bind by name to Get<Name>/Set<Name>
            // pairs: GetScope/SetScope, GetFullName, GetId/SetId, GetUniqueId and
            // GetSensitive/SetSensitive. Renaming or changing the signature of any of them
            // detaches that extender property.
            return this.mCommon.GetScope(comp);
        }

        /// <summary>
        /// Sets the Scope component.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public virtual void SetScope(IComponent comp, ConnectableScope newScope)
        {
            this.mCommon.SetScope(comp, newScope);
        }


        /// <summary>
        /// Gets the FullName for a Connectable Component
        /// </summary>
        /// <param name="c">
        /// An applicable component from which to obtain the FullName.
        /// </param>
        [Category("Design"),
          ReadOnly(true),
          Browsable(true),
          MergableProperty(false),
          System.ComponentModel.Description("Fully qualified name of component."),
          ExtendedPropertyAttribute(true)]
        [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        [DesignOnly(false)]
        public virtual string GetFullName(System.ComponentModel.IComponent c)
        {
            return this.mCommon.GetFullName(c);
        }

        /// <summary>
        /// Gets the Id for a Connectable Component
        /// </summary>
        /// <param name="c">
        /// An applicable component from which to obtain the Id.
        /// </param>
        [ReadOnly(true),
          Browsable(false),
          MergableProperty(false),
          System.ComponentModel.Description("Component Identifier of the component."),
          ExtendedPropertyAttribute(true),
          DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        [DesignOnly(false)]
        public virtual ComponentIdentity GetId(System.ComponentModel.IComponent c)
        {
            return this.mCommon.GetId(c);
        }

        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
        public void ForceSetId(System.ComponentModel.IComponent c, ComponentIdentity id)
        {
            // Unlike SetId, this is a silent no-op after release.
            if (this.mCommon != null)
                this.mCommon.ForceSetId(c, id);
        }


        /// <summary>
        /// Sets the Id for a Connectable Component.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public virtual void SetId(System.ComponentModel.IComponent c, ComponentIdentity id)
        {
            this.mCommon.SetId(c, id);
        }

        /// <summary>
        /// Gets the Unique id for a Connectable Component
        /// </summary>
        /// <param name="c">
        /// An applicable component from which to obtain the Unique Id.
        /// </param>
        [Category("Design"),
          ReadOnly(true),
          Browsable(true),
          MergableProperty(false),
          System.ComponentModel.Description("Fully qualified identity of the component."),
          ExtendedPropertyAttribute(true)]
        [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        [DesignOnly(false)]
        public virtual ComponentIdentity GetUniqueId(System.ComponentModel.IComponent c)
        {
            // This is ComponentIdentity.Empty after release. The other extender getters throw
            // instead.
            if (this.mCommon == null) return ComponentIdentity.Empty;

            return this.mCommon.GetUniqueId(c);
        }


        /// <summary>
        /// Gets the Automation Accessibility Type
        /// </summary>
        [Category("Miscellaneous"),
          ReadOnly(false),
          Browsable(true),
          MergableProperty(false),
          ExtendedPropertyAttribute(true)]
        [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        [DesignOnly(false)]
        public virtual bool GetSensitive(System.ComponentModel.IComponent component)
        {
            // A null component is rejected before mCommon is read, so the argument error comes
            // first even after release.
            if (component == null)
                throw new ArgumentNullException(nameof(component));

            return this.mCommon.GetSensitive(component);
        }


        /// <summary>
        /// Sets the Automation Accessibility Type
        /// </summary>
        [Category("Miscellaneous"),
          ReadOnly(false),
          Browsable(true),
          MergableProperty(false),
          ExtendedPropertyAttribute(true)]
        [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        [DesignOnly(false)]
        public void SetSensitive(System.ComponentModel.IComponent component, bool sensitive)
        {
            // A null component is rejected before mCommon is read, as in GetSensitive.
            if (component == null)
                throw new ArgumentNullException(nameof(component));

            this.mCommon.SetSensitive(component, sensitive);
        }


        /// <summary>
        /// Gets a component reference by component name 
        /// </summary>
        /// <remarks>
        /// Name can either be short name or full name.
        /// </remarks>
        [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public virtual IComponent GetComponentReference(string componentName)
        {
            return this.mCommon.GetComponentReference(componentName);
        }


        /// <summary>
        /// Adds a component reference to this component.
        /// </summary>
        /// <remarks>
        /// The propertyName must be a valid identifier.
        /// It can only have letters, digits and underscore
        /// and shuold begin with a letter.
        /// perfect example is "Library", "Project" etc.
        /// componentName has to be fullname of a component at runtime.
        /// </remarks>
        /// <param name="propertyName"></param>
        /// <param name="componentName"></param>
        [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public virtual void AddComponentReference(string propertyName, string componentName)
        {
            this.mCommon.AddComponentReference(propertyName, componentName);
        }

        /// <summary>
        /// Called to initialize this object with information after deserialization.
        /// </summary>
        /// <param name="sender">
        /// Object representing the Site under which deserialization is occurring.
        /// </param>
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public virtual void OnDeserialization(object sender)
        {
            // This is the IDeserializationCallback entry point. The sender is passed through
            // unchanged.
            this.mCommon.OnDeserialization(sender);
        }

        /// <summary>
        /// Called after deserialization is complete.
        /// </summary>
        /// <param name="sender">
        /// Object representing the Site under which deserialization is occurring.
        /// </param>
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public virtual void OnDeserializationComplete(object sender)
        {
            this.mCommon.OnDeserializationComplete(sender);
        }

        /// <summary>
        /// Called after initialize is complete.
        /// </summary>
        /// <param name="sender">
        /// Object representing the Site under which initialization is occurring.
        /// </param>
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public virtual void OnInitializationComplete(object sender)
        {
            this.mCommon.OnInitializationComplete(sender);
        }


        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public virtual void OnPostDeserialize(IServiceProvider serviceProvider)
        {
            // This runs after deserialization with the service provider of the host. It is passed
            // through to mCommon.
            this.mCommon.OnPostDeserialize(serviceProvider);
        }

        /// <summary>
        /// Use AddExtenderProvider to register additional extender
        /// providers into this service object.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public virtual void AddExtenderProvider(IExtenderProvider provider)
        {
            // Providers are registered on mCommon, so the registry is lost when it is released.
            this.mCommon.AddExtenderProvider(provider);
        }

        /// <summary>
        /// Use RemoveExtenderProvider to remove registered extender
        /// providers into this service object.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public virtual void RemoveExtenderProvider(IExtenderProvider provider)
        {
            this.mCommon.RemoveExtenderProvider(provider);
        }

        /// <summary>
        /// Returns an array of registered IExtenderProviders.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public IExtenderProvider[] GetExtenderProviders()
        {
            // The array comes from mCommon. After release this throws rather than returning an
            // empty array.
            return this.mCommon.GetExtenderProviders();
        }

        /// <summary>
        /// This function will show an error with this component.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public void AddComponentError(IComponent component, string errorMessage, string errorType)
        {
            // Errors can be recorded against a component instance or, in the overload below,
            // against its unique id.
            this.mCommon.AddComponentError(component, errorMessage, errorType);
        }

        /// <summary>
        /// This function will show an error with this component.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public void AddComponentError(ComponentIdentity uniqueId, string errorMessage, string errorType)
        {
            this.mCommon.AddComponentError(uniqueId, errorMessage, errorType);
        }

        /// <summary>
        /// Returns component errors.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public ComponentError[] GetComponentErrors()
        {
            return this.mCommon.GetComponentErrors();
        }

        /// <summary>
        /// Clears component errors.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public void ClearComponentErrors()
        {
            this.mCommon.ClearComponentErrors();
        }

        /// <summary>
        /// Removes component errors.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public void RemoveComponentErrors(ComponentIdentity uniqueId)
        {
            // Only errors recorded for the given unique id are removed. ClearComponentErrors
            // removes all of them.
            this.mCommon.RemoveComponentErrors(uniqueId);
        }

        #endregion
    }
}
