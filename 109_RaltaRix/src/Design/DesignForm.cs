using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Torrovio.RaltaRix;
using RaltaRix.Serialization;
using RaltaRix.Serialization.CodeDom;
using RaltaRix.Diagnostics;
using RaltaRix.TypeManagement;
using Torrovio.RaltaRix.Services;
using System.ComponentModel.Design;
using DesignResources = RaltaRix.Properties.Resources;
using Torrovio.Interop;

using RaltaRix.Controls.Design;
using RaltaRix.Runtime;
using RaltaRix.Utils;
using RaltaRix.Utils.Extensions;
using RaltaRix.Utils.Extensions.Reflection;
using Torrovio.Exceptions;
using System.Windows.Forms.PropertyGridInternal;
using System.Resources;
using System.Drawing.Design;
using MethodInvoker = System.Windows.Forms.MethodInvoker;

namespace RaltaRix.Design
{
    /// <summary>
    /// Form component that the runtime drives through Initialize, QueryStart, BeforeStart, Start,
    /// QueryStop, Stop, AfterStop and Terminate. It also acts as the extender provider for Scope,
    /// FullName, Id, UniqueId and Sensitive on sited components. Most of the state and extender
    /// work is delegated to mCommon. The form is hidden rather than closed unless it is modal or
    /// being terminated.
    /// </summary>
    [ProvideProperty("Scope", typeof(IComponent))]
    [ProvideProperty("FullName", typeof(IComponent))]
    [ProvideProperty("Id", typeof(IComponent))]
    [ProvideProperty("UniqueId", typeof(IComponent))]
    [ProvideProperty("Sensitive", typeof(IComponent))]
    [Extension(".os", ExtensionType.Primary)]
    [DesignerCategory("Code")]
    [DesignerSerializer(typeof(DesignComponentCodeDomSerializer), typeof(CodeDomSerializer))]
    [ToolboxBitmap(typeof(Form))]
    [ToolboxItem(false)]
    [ToolboxItemFilter("RaltaRix.Automation.Automator", ToolboxItemFilterType.Prevent)]
    [ToolboxCategory(0)]
    [DesignTimeVisible(false)]
    [DesignerHelper("RaltaRix.Design.DesignFormDesignerHelper, RaltaRix.Design")]
    [DesignComponentInfo(DesignComponentKind.Form)]
    [ResetStateExcludeProperties("WindowTarget", "Visible", "Parent", "BindingContext")]
    public class DesignForm : System.Windows.Forms.Form, IDesignComponent, IComponentResetExcludeProvider
    {
        #region Constructors

        private System.ComponentModel.Container components = null;

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.Size = new System.Drawing.Size(300, 300);
            this.Text = "Design Form";
            this.Icon = DesignResources.TorrovioIcon;
        }

        /// <summary>
        /// Win32 message and hit-test codes passed to SendMessage in OnMouseDown.
        /// </summary>
        private const int WM_NCLBUTTONDOWN = 0xA1;
        private const int HT_CAPTION = 0x2;

        protected DesignComponentCommon mCommon = null;
        private bool mTerminating = false;
        private bool mCanMoveWhenBorderless = false;
        private bool mWinFormsInteropEnabled = false;
        private bool mShowOnStartup = true;
        /// <summary>
        /// Starts as an empty collection. Only the ResetExcludeList setter can replace it, and that
        /// setter accepts null.
        /// </summary>
        private ComponentIdentityCollection mResetExcludeList = new ComponentIdentityCollection();

        /// <summary>
        /// Initialize a new instance of the DesignForm class.
        /// </summary>
        public DesignForm()
        {
            // InitializeComponent runs before mCommon exists, so nothing it sets may reach
            // mCommon.
            this.InitializeComponent();
            // Double buffering with painting done in WM_PAINT avoids flicker when the form is
            // redrawn.
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer,
                true);

            // mCommon must exist before any property below that reads it. It stays non-null until
            // Dispose.
            mCommon = new DesignComponentCommon(this);
            this.AllowDrop = true;
            // Font scaling relies on AutoScaleDimensions being serialized, which is why that
            // property stays serializable while hidden from the grid.
            this.AutoScaleMode = AutoScaleMode.Font;
        }



        /// <summary>
        /// Standard implementation of <see cref="System.ComponentModel.Component.Dispose"/> method.
        /// </summary>
        /// <param name="disposing">Value indicating whether component is disposing.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // mCommon is set to null after disposal. That is why IsSuspended, FullName,
                // CanExtend and ForceSetId check for null and return defaults afterwards.
                if (mCommon != null)
                {
                    mCommon.Dispose();
                    mCommon = null;
                }
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #endregion
        
        #region Method(s) ----------------------------------------------
        /// <summary>
        /// Method Name:  TryInvoke
        /// Description:  Simple wrapper to try and Invoke
        /// </summary>
        /// <param name="methodDelegate">Method delegate to use</param>
        private void TryInvoke(Delegate methodDelegate)
        {
            // Invoke blocks until the delegate has run on the UI thread. Only a
            // NullReferenceException is caught and traced; every other exception propagates.
            try
            {
                this.Invoke(methodDelegate);
            }
            catch (NullReferenceException ex)
            {
                Diagnostic.TraceError(Diagnostic.ExceptionReport(ex));
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public void ForceActivate()
        {
            bool lSuccess = false;
            // Throws when the interop call reports failure, so callers never have to check a
            // return value.
            if (!ScoutInterop.ExecuteSetForegroundWindow(Handle, ref lSuccess))
            {
                throw new BaseApplicationException("ExecuteSetForegroundWindow failed. Refer to SuperTrace log for details.");
            }
        }

        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public new void Show()
        {
            // All showing happens on the form's UI thread. Invoke blocks the caller until the
            // marshalled call returns.
            if (this.InvokeRequired)
            {
                Invoke(new MethodInvoker(this.Show));
                return;
            }
            // Show is idempotent. A form that is already visible is not re-owned or re-shown.
            if (Visible)
            {
                return;
            }

            // This method hides Form.Show. A call made through a Form or Control reference runs
            // base.Show and skips the owner and interop handling below.
            IRuntimeWindowService lRuntimeWindowService = Site.GetService<IRuntimeWindowService>(false);
            IWin32Window lParentWin32Window = lRuntimeWindowService?.GetMainWin32Window();
            // Done once per instance. EnableWindowsFormsInterop lets a modeless WinForms form
            // receive keyboard input while WPF runs the message loop.
            if (!mWinFormsInteropEnabled)
            {
                System.Windows.Forms.Integration.WindowsFormsHost.EnableWindowsFormsInterop();
                mWinFormsInteropEnabled = true;
            }

            // When the runtime window service provides a main window, the form is shown owned by
            // it. Otherwise it is shown without an owner.
            if (lParentWin32Window != null)
            {
                Show(lParentWin32Window);
                return;
            }

            base.Show();
        }
        #endregion

        #region Properties --------------------------------------------

        /// <summary>
        /// Get or Set a value indicating whether the form can accept drag drop.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override bool AllowDrop
        {
            get
            {
                // AllowDrop reads false for a sited form outside design mode, whatever was set. An
                // unsited form and the designer see the stored value, which the constructor sets
                // to true.
                if (Site != null && !Site.DesignMode)
                {
                    return false;
                }
                return base.AllowDrop;
            }
            set
            {
                base.AllowDrop = value;
            }
        }

        /// <summary>
        /// Gets or sets the starting position of the form at run time.
        /// </summary>
        // Note code below for update of location when property changed
        public new FormStartPosition StartPosition
        {
            get
            {
                return base.StartPosition;
            }
            set
            {
                // The base class applies StartPosition only when the form is first shown. While
                // running, the form is re-centred at once for CenterScreen or CenterParent. Other
                // values leave the current location. Setting the property through a Form reference
                // bypasses this.
                base.StartPosition = value;
                if (IsRunning)
                {
                    switch (base.StartPosition)
                    {
                        case FormStartPosition.CenterScreen:
                            base.CenterToScreen();
                            break;
                        case FormStartPosition.CenterParent:
                            base.CenterToParent();
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Hidden from the property grid but still serialized, because AutoScaleMode.Font needs the
        /// stored dimensions at load time to scale the form.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public new SizeF AutoScaleDimensions
        {
            get
            {
                return base.AutoScaleDimensions;
            }
            set
            {
                base.AutoScaleDimensions = value;
            }
        }

        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public new AutoScaleMode AutoScaleMode
        {
            get
            {
                return base.AutoScaleMode;
            }
            set
            {
                base.AutoScaleMode = value;
            }
        }

        /// <summary>
        /// Get or Set a value indicating whether a borderless form can be dragged.
        /// </summary>
        [Category("Behavior")]
        [Description("Allows dragging of a borderless form.")]
        [DefaultValue(false)]
        public bool CanMoveWhenBorderless
        {
            get
            {
                return mCanMoveWhenBorderless;
            }
            set
            {
                mCanMoveWhenBorderless = value;
            }
        }

        /// <summary>
        /// Get or Set a value indicating whether to show this form at startup.
        /// </summary>
        [Category("Behavior")]
        [Description("Show this form at run-time.")]
        [DefaultValue(true)]
        public bool ShowOnStartup
        {
            get
            {
                return mShowOnStartup;
            }
            set
            {
                mShowOnStartup = value;
            }
        }

        /// <summary>
        /// Value indicates weather the form is visible or not.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new bool Visible
        {
            // Hidden from the grid and not serialized. Whether the form appears at run time is
            // governed by ShowOnStartup and Start.
            get
            {
                return base.Visible;
            }
            set
            {
                base.Visible = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the component is running.
        /// </summary>
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public virtual bool IsRunning
        {
            get
            {
                return mCommon.IsRunning;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the component has been started.
        /// </summary>
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public virtual bool IsStarted
        {
            get
            {
                return mCommon.IsStarted;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the component execution is suspended.
        /// </summary>
        [Browsable(false)]
        [Description("Gets a value indicating whether the component execution's suspended.")]
        public virtual bool IsSuspended
        {
            get
            {
                // Returns false once Dispose has released mCommon.
                if (mCommon == null)
                {
                    return false;
                }
                return mCommon.IsSuspended;
            }
        }

        /// <summary>
        /// Gets or Sets a value indicating whether the component is able to restart.
        /// </summary>
        [Description("Gets or Sets a value indicating whether the component is able to restart.")]
        [DefaultValue(true)]
        public virtual bool IsStartStoppable
        {
            get
            {
                return mCommon.IsStartStoppable;
            }
            set
            {
                mCommon.IsStartStoppable = value;
            }
        }

        #endregion 

        #region IDesignComponent Members (Common)

        /// <summary>
        /// Gets a value indicating whether the specified scope is allowed for the component.
        /// </summary>
        /// <param name="scope">The scope under consideration.</param>
        /// <returns><see langword="true"/> if the scope is allowed; otherwise <see langword="false"/>.</returns>
        public virtual bool AllowScope(ConnectableScope scope)
        {
            // Rejects any scope value that includes the Local flag, alone or combined with others.
            return scope.HasFlag(ConnectableScope.Local) == false;
        }

        /// <summary>
        /// Gets the service container.
        /// </summary>
        [Browsable(false), MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public IServiceContainer ServiceContainer
        {
            get { return mCommon.ServiceContainer; }
        }

        /// <summary>
        /// Gets or Sets component execution information.
        /// </summary>
        /// <remarks>
        /// Set by the <see cref="IRuntimeComponentHost"/> immediately after deserailization, and prior
        /// to any other interface methods being called on the component instance.
        /// </remarks>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public IComponentInfo ComponentInfo
        {
            get { return mCommon.ComponentInfo; }
            set { mCommon.ComponentInfo = value; }
        }

        /// <summary>
        /// Gets the RASL name. 
        /// </summary>
        [Browsable(true)]
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public string RaslName
        {
            get
            {
                return DesignComponentHelper.GetRaslName(this);
            }
        }

        [Browsable(false)]
        [DefaultValue(true)]
        [Description("Gets or Sets a value indicating to start this component when main project starts.")]
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public bool StartOnProjectStart
        {
            get
            {
                // Always reports true. Assigned values are ignored, so serialized values have no
                // effect.
                return true;
            }
            set
            {
                // no-op
            }
        }

        /// <summary>
        /// Gets or Sets a value that indicates whether to catch component resolution errors.
        /// </summary>
        [Browsable(false)]
        [Description("Gets or Sets a value that indicates whether to catch component resolution errors.")]
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        [DefaultValue(true)]
        public bool CatchComponentResolutionErrors
        {
            get
            {
                return mCommon.CatchComponentResolutionErrors;
            }
            set
            {
                mCommon.CatchComponentResolutionErrors = value;
            }
        }


        /// <summary>
        /// Gets the fully qualified name.
        /// </summary>
        [DesignOnly(false)]
        [Category("Design")]
        [ReadOnly(true)]
        [ExtendedProperty(true)]
        [MergableProperty(false)]
        [Description("Fully qualified name.")]
        public virtual string FullName
        {
            // Null once Dispose has released mCommon.
            get { return mCommon?.FullName; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [ExtendedProperty(true)]
        public ComponentIdentity Id
        {
            get { return mCommon.Id; }
            set { mCommon.Id = value; }
        }

        /// <summary>
        /// Gets the system generated unique identifier.
        /// </summary>
        [DesignOnly(false)]
        [Category("Design")]
        [ReadOnly(true)]
        [ExtendedProperty(true)]
        [MergableProperty(false)]
        [Description("System Generated Unique Identifier.")]
        public ComponentIdentity UniqueId
        {
            [ExtendedProperty(true)]
            get { return mCommon.UniqueId; }
        }

        /// <summary>
        /// Context component is loaded in.
        /// </summary>
        [Browsable(false)]
        [DesignOnly(false)]
        [Category("Design")]
        [ReadOnly(true)]
        [ExtendedProperty(true)]
        [MergableProperty(false)]
        [Description("Context component is loaded in.")]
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
        /// Get or Set the scope in which object is available.
        /// </summary>
        [DesignOnly(false)]
        [Category("Design")]
        [ReadOnly(false)]
        [ExtendedProperty(true)]
        [MergableProperty(false)]
        [Description("Automation Accessibility.")]
        [DefaultValue(ConnectableScope.Global)]
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public virtual ConnectableScope Scope
        {
            // The getter always reports Global. The value given to the setter is stored in mCommon
            // but never returned here.
            get { return ConnectableScope.Global; }
            set { mCommon.Scope = value; }
        }

        /// <summary>
        /// Get or Set a value indicating whether object is sensitive or not.
        /// </summary>
        [DesignOnly(false)]
        [Category("Miscellaneous")]
        [ReadOnly(false)]
        [ExtendedProperty(true)]
        [MergableProperty(false)]
        [Browsable(true)]
        [DefaultValue(false)]
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public virtual bool Sensitive
        {
            get { return mCommon.Sensitive; }
            set { mCommon.Sensitive = value; }
        }

        [Browsable(false)]
        public bool InDesign
        {
            get { return mCommon.InDesign; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is in design.
        /// </summary>
        /// <remarks>
        /// Returns true whenever component instance is sitted.
        /// </remarks>
        [Browsable(false)]
        public bool DesignTime
        {
            get
            {
                return mCommon.DesignTime;
            }
        }

        #endregion

        #region IPostRuntimeDeserialization Members (Common)

        /// <summary>
        /// Gets or Sets the code dom serialized data.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public string CodeDomData
        {
            get
            {
                // The form carries no extra CodeDom data. It always reports null and ignores
                // assignments.
                return null;
            }
            set
            {
                // no-op
            }
        }

        /// <summary>
        /// Serializes information in CodeDom DOM.
        /// </summary>
        /// <returns>
        /// Serialized information in CodeDom DOM.
        /// </returns>
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public string SerializeCodeDomData()
        {
            // Always null, matching CodeDomData.
            return null;
        }

        #endregion 

        #region IDesignComponent Members --------------------

        /// <summary>
        /// Initialize component for execution.
        /// </summary>
        /// <remarks>
        /// <para>
        /// Performs
        /// </para>
        /// <list type="bullet">
        /// <item>
        /// <description>
        /// any initialization required after deserialization and prior
        /// to execution.
        /// </description>
        /// </item>
        /// <item>
        /// <description>
        /// Adding of services to the ServiceContainer mapping to this component.
        /// </description>
        /// </item>
        /// </list>
        /// <para>
        /// Must not start any background processes, such as IConnectableMaster.Connections.IConnectableSlaveCollection.Links.IConnection.EndpointCollection.Endpoints.IConnectableEndpoint.Register.
        /// </para>
        /// </remarks>
        /// <seealso cref="Start()"/>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public void Initialize()
        {
            // mCommon is initialized before the service check. A sited form must be able to reach
            // IExtenderProviderService or initialization fails with ServiceNotAvailableException.
            // An unsited form skips the check.
            mCommon.Initialize();
            if (Site != null)
            {
                IExtenderProviderService lExtenderProviderService = Site.GetService(typeof(IExtenderProviderService)) as IExtenderProviderService;
                if (lExtenderProviderService == null)
                {
                    throw new ServiceNotAvailableException(typeof(IExtenderProviderService));
                }
            }
        }

        /// <summary>
        /// Initialize component's runtime references.
        /// </summary>
        /// <remarks>
        /// References to other components outside of their inbound connections should
        /// be defined here (such as event subscriptions, etc.)
        /// </remarks>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public void InitializeRuntimeReferences()
        {
            mCommon.InitializeRuntimeReferences();
        }

        /// <summary>
        /// Prepare component for start.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public virtual void BeforeStart()
        {
            // Unlike Stop, this marshals with Invoke directly, so every exception from
            // mCommon.BeforeStart propagates to the caller.
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(this.BeforeStart));
                return;
            }
            mCommon.BeforeStart();
        }

        /// <summary>
        /// Start the current component.
        /// </summary>
        /// <remarks>
        /// The default implementation simply calls <see cref="Show"/>
        /// if and only if property <see cref="ShowOnStartup"/> resolves to true.  
        /// </remarks> 
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public virtual void Start()
        {
            this.Start(null);
        }

        /// <summary>
        /// Start the current component.
        /// </summary>
        [Description("Start the current component.")]
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public virtual void Start(ISynchronizeInvoke syncObject)
        {
            // The marshalled call goes through the parameterless Start(), which passes null. The
            // body does not read syncObject.
            if (this.InvokeRequired)
            {
                Invoke(new MethodInvoker(this.Start), new object[] { syncObject });
                return;
            }
            // Order: the form is shown first, then mCommon is started, then Started is raised.
            // Handlers of Started can rely on the window already being visible when ShowOnStartup
            // is true.
            if (this.mShowOnStartup)
            {
                this.Show();
            }
            mCommon.Start();
            if (Started != null)
            {
                Started(this, EventArgs.Empty);
            }
        }

        /// <summary>
        ///     Stop the current component.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public virtual void Stop()
        {
            // Stop, AfterStop and Terminate marshal through TryInvoke. That call logs and swallows
            // only a NullReferenceException. Any other exception from Invoke or from the
            // marshalled method reaches the caller.
            if (this.InvokeRequired)
            {
                this.TryInvoke(new MethodInvoker(this.Stop));
                return;
            }
            else
            {
                // mCommon is stopped before the window is hidden.
                mCommon.Stop();
                this.Hide();
            }
            if (Stopped != null)
            {
                Stopped(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Prepare component for stop.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public virtual void AfterStop()
        {
            if (this.InvokeRequired)
            {
                this.TryInvoke(new MethodInvoker(this.AfterStop));
            }
            else
            {
                mCommon.AfterStop();
            }
        }

        /// <summary>
        /// Checks whether the current component can start.
        /// </summary>
        /// <remarks>
        /// This method is to used to pre-determine whether the Start() method can complete, and
        /// if not, throw an exception (if appropriate).  
        /// </remarks>
        /// <returns>
        /// True if the current component is ready to Start, false otherwise. The return value 
        /// from this method should not be used to turn off the next call to Start().	
        /// </returns>
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public virtual bool QueryStart()
        {
            mCommon.QueryStart();
            // Cancel starts false, so with no Starting handlers the result is true. Every handler
            // gets the same arguments and may overwrite Cancel, so the last handler to set it
            // decides.
            CancelEventArgs lCancelEventArgs = new CancelEventArgs(false);
            if (this.Starting != null)
            {
                this.Starting(this, lCancelEventArgs);
            }
            return !lCancelEventArgs.Cancel;
        }

        /// <summary>
        /// Checks whether the current component can stop.
        /// </summary>
        /// <returns>
        /// True if the current component is ready to Stop, false otherwise.	
        /// </returns>
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public virtual bool QueryStop()
        {
            mCommon.QueryStop();
            // Same veto rule as QueryStart, applied to Stopping handlers.
            CancelEventArgs e = new CancelEventArgs(false);
            if (this.Stopping != null)
            {
                this.Stopping(this, e);
            }
            return !e.Cancel;
        }

        /// <summary>
        /// Terminate component processing.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public virtual void Terminate()
        {
            // Set before marshalling so the flag is already true when OnClosing runs. Without it,
            // Close would be cancelled and turned into Hide for a non-modal form. The flag is
            // never cleared, so after Terminate every later close really closes the form.
            this.mTerminating = true;

            if (this.InvokeRequired)
            {
                this.TryInvoke(new MethodInvoker(this.Terminate));
            }
            else
            {
                mCommon.Terminate();
                // mCommon is terminated before Close, so OnClosed stops an already terminated
                // mCommon and then raises Terminated.
                Close();
            }
        }

        #endregion

        #region Form overrides

        [Obsolete]
        protected override void OnClosing(CancelEventArgs e)
        {
            // base.OnClosing raises the Closing event. A throwing handler is traced and published,
            // not rethrown, so the hide-and-stop logic below still runs.
            try
            {
                base.OnClosing(e);
            }
            catch (Exception ex)
            {
                Diagnostic.TraceError("Exception shutting down.");
                Diagnostic.PublishException(ex, (NameValueCollection)null);
            }
            // Closing is turned into hiding unless Terminate set mTerminating first or a Closing
            // handler already cancelled. For a non-modal form the close is cancelled and the
            // window hidden, so it can be shown again on the next Start. A modal form is left to
            // close because cancelling would keep ShowDialog from returning. In both cases mCommon
            // is stopped.
            if (!mTerminating && !e.Cancel)
            {
                if (!this.Modal)
                {
                    e.Cancel = true;
                    this.Hide();
                }
                mCommon.Stop();
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            // Handles the form's own "Locked" property. Child controls are handled as they are
            // added in OnControlAdded.
            EnablePropertySerialization(this, "Locked");
            base.OnLoad(e);
        }

        protected override void OnControlAdded(ControlEventArgs e)
        {
            // Only controls added directly to the form's Controls collection pass through here.
            // Controls nested inside containers are not handled.
            EnablePropertySerialization(e.Control, "Locked");
            base.OnControlAdded(e);
        }

        [Obsolete]
        protected override void OnClosed(EventArgs e)
        {
            // After Dispose, mCommon is null. This guard keeps mCommon.Stop from running on a
            // disposed form.
            if (this.IsDisposed)
            {
                return;
            }
            mCommon.Stop();
            // Terminated is raised only when a close was not cancelled: after Terminate, or when
            // the form was shown modally. Ordinary closes of a non-modal form are cancelled in
            // OnClosing and never get here. The handlers run before base.OnClosed raises Closed.
            if (Terminated != null)
            {
                Terminated(this, EventArgs.Empty);
            }
            base.OnClosed(e);
        }

        #endregion

        #region Events In/Out -------------------------------------------

        /// <summary>
        /// Occurs when the runtime engine tells the Component to start.
        /// </summary>
        /// <remarks>
        /// Handle this event to perform stuff that you need for operation
        /// respond to this event.  Perform additional initialization here.
        /// </remarks>
        public event CancelEventHandler Starting;


        /// <summary>
        /// Occurs after the runtime engine tells the Component to start.
        /// </summary>
        public event EventHandler Started;

        /// <summary>
        /// Occurs when the runtime engine tells the Component to stop.
        /// </summary>
        /// <remarks>
        /// Handle this event to clean up (or whatever).
        /// </remarks>
        public event CancelEventHandler Stopping;

        /// <summary>
        /// Occurs after the runtime engine tells the Component to stop.
        /// </summary>
        public event EventHandler Stopped;

        /// <summary>
        /// Occurs when the runtime engine is terminating the component.
        /// </summary>
        /// <remarks>
        /// Handle this event to clean up (or whatever).  NOTE TO RUNTIME ENGINE DEVELOPERS:  the 
        /// Component will (in normal circumstances) always fire this event when it is ready to 
        /// begin termination.  The runtime engine should never dispose a component until the
        /// reference to that Component has been explicitly released.
        /// </remarks>
        public event EventHandler Terminated;

        #endregion 

        #region IDesignComponent Members (Connectible)

        /// <summary>
        /// Get component (connectible) given name reference.
        /// </summary>
        /// <param name="reference">
        /// Reference provided by another component.
        /// </param>
        /// <returns>
        /// A component instance or <see langword="null"/> if not available.
        /// </returns>
        /// <remarks>
        /// Named references will be synchrnoized throughout project.
        /// </remarks>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public virtual IComponent GetComponent(object reference)
        {
            return null;
        }

        /// <summary>
        /// Get names of all available component (this) references that are valid.
        /// </summary>
        /// <param name="reference">
        /// Component being requested.
        /// </param>
        /// <returns>
        /// Reference name or <see langword="null"/> if not supported.
        /// </returns>
        /// <remarks>
        /// Named references will be synchrnoized throughout project.
        /// </remarks>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public virtual string GetName(object reference)
        {
            return null;
        }

        /// <summary>
        /// Get component (connectible) given name reference.
        /// </summary>
        /// <param name="name">
        /// Name that references a connectible component.
        /// </param>
        /// <returns>
        /// A component instance or <see langword="null"/> if not available.
        /// </returns>
        /// <remarks>
        /// Named references will be synchrnoized throughout project.
        /// </remarks>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public virtual object GetReference(string name)
        {
            return mCommon.GetReference(name);
        }

        /// <summary>
        /// Get names of all available component (connectible) references that are valid.
        /// </summary>
        /// <returns>
        /// References being provided by a connectible component or <see langword="null"/> 
        /// if not supported.
        /// </returns>
        /// <remarks>
        /// Named references will be synchrnoized throughout project.
        /// </remarks>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public virtual object[] GetReferences()
        {
            return null;
        }

        /// <summary>
        /// Get available references.
        /// </summary>
        /// <param name="baseType">Base type of references requested.</param>
        /// <returns>An object[] object representing supported references.</returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public virtual object[] GetReferences(Type baseType)
        {
            return null;
        }

        #endregion

        #region IExtenderProvider Members

        /// <summary>
        /// Supports of extender properties.
        /// </summary>
        /// <param name="o">
        /// The component under consideration.
        /// </param>
        /// <returns>
        /// <see langword="true"/> if the component may be extended; otherwise <see langword="false"/>.
        /// </returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public virtual bool CanExtend(object o)
        {
            // Returns false after Dispose, so no further components are extended.
            return mCommon != null && mCommon.CanExtend(o);
        }

        /// <summary>
        /// Get or Set context component is loaded in.
        /// </summary>
        [Browsable(false)]
        [DesignOnly(false)]
        [Category("Design")]
        [ReadOnly(true)]
        [ParenthesizePropertyName(false)]
        [Description("Context component is in.")]
        [ExtendedProperty(true)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public virtual string GetContext(IComponent c)
        {
            return mCommon.GetContext(c);
        }

        [DesignOnly(false)]
        [Category("Design")]
        [ParenthesizePropertyName(false)]
        [DefaultValue(ConnectableScope.Global)]
        [Description("Scope of Component in context of its design container.")]
        [MergableProperty(false)]
        [ExtendedProperty(true)]
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public virtual ConnectableScope GetScope(IComponent c)
        {
            return mCommon.GetScope(c);
        }

        /// <summary>
        /// Set component scope. 
        /// </summary>
        /// <param name="c">Component to be set</param>
        /// <param name="newScope">New scope to be set</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public void SetScope(IComponent c, ConnectableScope newScope)
        {
            mCommon.SetScope(c, newScope);
        }

        /// <summary>
        /// Gets the fully qualified name of the component.
        /// </summary>
        [DesignOnly(false)]
        [Category("Design")]
        [ReadOnly(true)]
        [Browsable(true)]
        [MergableProperty(false)]
        [Description("Fully qualified name of component.")]
        [ExtendedProperty(true)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public virtual string GetFullName(IComponent c)
        {
            return mCommon.GetFullName(c);
        }

        /// <summary>
        /// Gets the identifier of the component.
        /// </summary>
        [Browsable(false)]
        [DesignOnly(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Description("Component Identifier of the component.")]
        [ExtendedProperty(true)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public virtual ComponentIdentity GetId(IComponent c)
        {
            return mCommon.GetId(c);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public void ForceSetId(IComponent c, ComponentIdentity id)
        {
            // Does nothing after Dispose.
            mCommon?.ForceSetId(c, id);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public virtual void SetId(IComponent c, ComponentIdentity id)
        {
            mCommon.SetId(c, id);
        }

        /// <summary>
        /// Gets the fully qualified identity of the component.
        /// </summary>
        [DesignOnly(false)]
        [Category("Design")]
        [ReadOnly(true)]
        [MergableProperty(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Description("Fully qualified identity of the component.")]
        [ExtendedProperty(true)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public virtual ComponentIdentity GetUniqueId(IComponent c)
        {
            return mCommon.GetUniqueId(c);
        }

        /// <summary>
        /// Get or Set a value indicating whether object is sensitive or not.
        /// </summary>
        /// <param name="component">component to be checked</param>
        /// <returns>True,if sens remove it is set else false</returns>
        [DesignOnly(false)]
        [Category("Miscellaneous")]
        [ReadOnly(false)]
        [ExtendedProperty(true)]
        [MergableProperty(false)]
        [Browsable(true)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public virtual bool GetSensitive(IComponent component)
        {
            // The null check runs before the call reaches mCommon, so a null component always
            // fails with ArgumentNullException.
            if (component == null)
            {
                throw new ArgumentNullException("component");
            }
            return mCommon.GetSensitive(component);
        }

        /// <summary>
        /// Get or Set a value indicating whether object is sensitive or not.
        /// </summary>
        /// <param name="component">component to be checked</param>
        /// <param name="sensitive">true,if sens remove it is set else false</param>
        [DesignOnly(false)]
        [Category("Miscellaneous")]
        [ReadOnly(false)]
        [ExtendedProperty(true)]
        [MergableProperty(false)]
        [Browsable(true)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public void SetSensitive(IComponent component, bool sensitive)
        {
            // The null check runs before the call reaches mCommon, so a null component always
            // fails with ArgumentNullException.
            if (component == null)
            {
                throw new ArgumentNullException("component");
            }

            mCommon.SetSensitive(component, sensitive);
        }

        #endregion

        #region IReferenceService members

        [EditorBrowsable(EditorBrowsableState.Never)]
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public IComponent GetComponentReference(string componentName)
        {
            return mCommon.GetComponentReference(componentName);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public void AddComponentReference(string propertyName, string componentName)
        {
            mCommon.AddComponentReference(propertyName, componentName);
        }

        #endregion

        #region IDeserializationCallback Members

        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public void OnDeserialization(object sender)
        {
            mCommon.OnDeserialization(sender);
        }

        /// <summary>
        /// Called when final deserialization has beeen performed.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public virtual void OnDeserializationComplete(object sender)
        {
            // At run time the window handle must exist before other threads use InvokeRequired or
            // Invoke. Without a handle, InvokeRequired reports false and marshalled calls such as
            // Start or Stop would run on the caller's thread.
            if (!DesignMode && Handle == IntPtr.Zero)
            {
                CreateHandle();
            }
            mCommon.OnDeserializationComplete(sender);
        }

        #endregion

        #region IPostInitialization Members

        /// <summary>
        /// Called when component is already initilaized, but before any component methods are called.
        /// </summary>
        /// <remarks>
        /// Called on all components in a container just before they normally call Initialize(). This is 
        /// your very last chance to get in there and override something (multiple OnInitialization calls
        /// might be placed throughout N-Tier runtimes to reset data that now has layries stratified out of 
        /// the tree, for example.)
        /// </remarks>
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public void OnInitializationComplete(object sender)
        {
            mCommon.OnInitializationComplete(sender);
        }

        /// <summary>
        /// Called on all components at the end of deserialization.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public void OnPostDeserialize(IServiceProvider serviceProvider)
        {
            mCommon.OnPostDeserialize(serviceProvider);
        }

        #endregion

        #region IExtenderProviderService Members

        /// <summary>
        /// Adds an extender.
        /// </summary>
        /// <param name="provider">
        /// Extender to be added.
        /// </param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public virtual void AddExtenderProvider(IExtenderProvider provider)
        {
            mCommon.AddExtenderProvider(provider);
        }

        /// <summary>
        /// Removes an extender.
        /// </summary>
        /// <param name="provider">
        /// Extender to be removed.
        /// </param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public virtual void RemoveExtenderProvider(IExtenderProvider provider)
        {
            mCommon.RemoveExtenderProvider(provider);
        }

        /// <summary>
        /// Gets all extender providers associated with this service.
        /// </summary>
        /// <returns>
        /// An array of providers.
        /// </returns>
        /// <remarks>
        /// Run-time classes may request a list of registered extender providers.
        /// </remarks>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public IExtenderProvider[] GetExtenderProviders()
        {
            return mCommon.GetExtenderProviders();
        }

        #endregion

        #region IComponentResetExcludeProvider Members

        /// <summary>
        /// Gets or Sets a list of excluded components not reset when form's ResetState method is executed.
        /// </summary>
        [DesignOnly(false)]
        [Category("Behavior")]
        [ReadOnly(false)]
        [ExtendedProperty(true)]
        [Description("List of excluded components not reset when form's ResetState method is executed.")]
        [Editor("RaltaRix.Controls.Design.ResetStateExcludeListEditor, RaltaRix.Controls.Design", typeof(UITypeEditor))]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public ComponentIdentityCollection ResetExcludeList
        {
            get
            {
                return mResetExcludeList;
            }
            set
            {
                // Replaces the whole collection, and null is accepted. The designer fills the
                // existing instance in place because serialization is set to Content.
                mResetExcludeList = value;
            }
        }

        #endregion
        
        /// <summary>
        /// Enable serialization of a property for this form.
        /// </summary>
        /// <param name="control">Parent control of the property.</param>
        /// <param name="property">Property to be serialized.</param>
        private void EnablePropertySerialization(Control control, string property)
        {

            // Skips only a sited form outside design mode. For an unsited form, Site?.DesignMode
            // is null, null == false is false, and the method goes on.
            if (Site?.DesignMode == false)
            {
                return;
            }

            // The filter returns only properties that are currently design-only. Once "Locked" has
            // been switched, it no longer matches, so repeated calls for the same control do
            // nothing.
            PropertyDescriptorCollection propertyDescriptors = TypeDescriptor.GetProperties(control, new Attribute[] { new DesignOnlyAttribute(true) });
            if (propertyDescriptors.Count == 0)
            {
                return;
            }

            PropertyDescriptor propertyDescriptor = propertyDescriptors[property];
            if (propertyDescriptor == null)
            {
                return;
            }
            DesignOnlyAttribute designOnlyAttribute = (DesignOnlyAttribute)propertyDescriptor.Attributes[typeof(DesignOnlyAttribute)];
            if (designOnlyAttribute == null)
            {
                return;
            }

            // Clears the private flag on the attribute instance, so the designer treats "Locked"
            // as an ordinary property and serializes it. If the field does not exist, GetField
            // returns null and nothing is changed.
            FieldInfo isDesignOnly = designOnlyAttribute.GetType().GetField("isDesignOnly", BindingFlags.Instance | BindingFlags.NonPublic);
            isDesignOnly?.SetValue(designOnlyAttribute, false);            
        }

        /// <summary>
        /// Explicit implementation that forwards to Control.Name, so the designer name and the
        /// component name are the same value.
        /// </summary>
        string IDesignComponent.Name { get => base.Name; set => base.Name = value; }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Lets a borderless form be dragged by its client area. The capture taken by the
            // mouse-down is released. The press is then sent back as a left-button press on the
            // caption (WM_NCLBUTTONDOWN with HT_CAPTION), so Windows runs its own move loop. This
            // applies only to the left button, only with FormBorderStyle.None, and only when
            // CanMoveWhenBorderless is set.
            if (mCanMoveWhenBorderless && e.Button == MouseButtons.Left && this.FormBorderStyle == FormBorderStyle.None)
            {
                RaltaRix.Interop.External.Windows.User.ReleaseCapture();
                RaltaRix.Interop.External.Windows.User.SendMessage(this.Handle, WM_NCLBUTTONDOWN, HT_CAPTION, 0);
            }
            base.OnMouseDown(e);
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            // When unsited, the base handler runs and the VisibleChanged event is raised as usual.
            if (Site != null)
            {
                IRuntimeBehavior runtimeBehavior = Site.GetService(typeof(IRuntimeBehavior)) as IRuntimeBehavior;
                if (runtimeBehavior?.DisableWinforms == true)
                {
                    // When the runtime disables WinForms, any attempt to show the form is reversed
                    // and reported. Setting Visible to false re-enters this method with Visible
                    // false, which does nothing more. The VisibleChanged event is not raised in
                    // this mode.
                    if (Visible)
                    {
                        Visible = false;
                        MessageBox.Show("The capability to display WinForms has been disabled.", Site.Name);
                    }
                }
                else
                {
                    base.OnVisibleChanged(e);
                }
            }
            else
            {
                base.OnVisibleChanged(e);
            }
        }

        #region References and Resources
        [Browsable(false), MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IAssemblyReferences AssemblyReferences => mCommon.AssemblyReferences;

        [Browsable(false), MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IDynamicAssemblyReferences DynamicAssemblyReferences => mCommon.DynamicAssemblyReferences;

        [Browsable(false), MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IFileReferences FileReferences => mCommon.FileReferences;

        [Browsable(false), MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IFileReferences BuildReferences => mCommon.BuildReferences;

        [Browsable(false), MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IDesignComponentResources GetResources(string name, bool createIfMissing)
        {
            return mCommon.GetResources(name, createIfMissing);
        }

        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public bool ShouldStartAtRuntime()
        {
            // Whether the runtime starts this form follows ShowOnStartup alone.
            return ShowOnStartup;
        }

        #endregion

    }//eof DesignForm
}
