using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;

using Newtonsoft.Json;


using RaltaRix.Adapters.Design;
using RaltaRix.Adapters.Controls;
using RaltaRix.Adapters.ExpressTranslators;
using RaltaRix.Adapters.Targets;
using RaltaRix.Adapters.Xray;
using RaltaRix.Adapters.Windows;
using RaltaRix.Automation;

using RaltaRix.CrossPlatform.Prototypes;
using RaltaRix.Design;
using RaltaRix.Diagnostics;
using RaltaRix.DynamicMembers;
using RaltaRix.Interop.External.Windows;
using RaltaRix.Virtual.Interfaces;

using Torrovio.Exceptions;
using Torrovio.RaltaRix.Models.Application;
using Torrovio.RaltaRix.Recording;
using Torrovio.Remoting;
using Torrovio.Remoting.ExpressTranslators;
using Torrovio.Xray;

namespace RaltaRix.Adapters.Virtual.VirtualTargets
{

    [global::System.Drawing.ToolboxBitmap( typeof( global::System.Windows.Forms.Panel ) )]
    [Designer( "RaltaRix.Adapters.Virtual.Design.VirtualControlDesigner,RaltaRix.Adapters.Virtual.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design" )]
    [DebuggerDisplay( "{Uri}" )]
    [TargetDescription( 0, "Location" )]
    [TargetDescription( 1, "NativeControlName" )]
    [TargetDescription( 2, "Text" )]
    [ToolboxItem ( false )]
    public class VirtualControl : VirtualObject,
                IControlTarget,
                IExpressVirtualControlTarget,
                IExpressTarget,
                IControlHighlightingTopLevel,
                IRecordableTarget
    {
        #region Constructor
        public VirtualControl()
        {
        }
        #endregion
        #region Constants

        private const string ClassName = "VirtualControl";

        #endregion
        #region Fields

        protected static readonly object DiscoveredEventFiredEvent = new object();
        protected static readonly object HierarchyModifiedEvent = new object();

        protected static readonly object ClickEvent = new object();
        protected static readonly object ClickingEvent = new object();
        protected static readonly object DoubleClickEvent = new object();
        protected static readonly object DoubleClickingEvent = new object();
        protected static readonly object EnabledChangedEvent = new object();
        protected static readonly object GotFocusEvent = new object();
        protected static readonly object LostFocusEvent = new object();
        protected static readonly object KeyUpEvent = new object();
        protected static readonly object KeyDownEvent = new object();
        protected static readonly object KeyPressEvent = new object();
        protected static readonly object MouseUpEvent = new object();
        protected static readonly object MouseDownEvent = new object();
        protected static readonly object RightClickEvent = new object();
        protected static readonly object RightClickingEvent = new object();
        protected static readonly object TextChangedEvent = new object();
        protected static readonly object VisibleChangedEvent = new object();
        protected static readonly object HiddenEvent = new object();
        protected static readonly object ShownEvent = new object();
        protected static readonly object CutEvent = new object();
        protected static readonly object CopyEvent = new object();
        protected static readonly object PasteEvent = new object();
        protected static readonly object UserModifiedEvent = new object();

        protected delegate void DetachControlDelegate( IControl control );

        protected IVirtualControl mVirtualControl;
        private bool mIdleHandlerAdded;

        private bool mSuppressIdleMatching;
        private bool mMatchOnIdle;

        private bool mEventsSubscribed = false;
        private readonly Dictionary<string, DynamicEventTrigger> mTriggerFromOutputName = new Dictionary<string, DynamicEventTrigger>();
        private bool mUicEventsSubscribed = false;
        private string mGotFocusValue = null;
        private IVirtualControlContainer mContainer = null;

        private bool mSupportsReflectionEvaluated = false;
        private bool mSupportsReflection = false;
        private bool? mNativeSupportsScreenRectangle = null;
        private bool? mSupportsDirectHighlighting = null;
        private bool? mSupportsGetControlAtPoint = null;
        private bool? mCanActivateTopLevelForm = null;
        private bool? mSupportsDynamicTargetDiscovery = null;
        private bool? mTorrovioIdValid = null;
        private bool? mXrayGuidSupported = null;
        private bool? mXrayInUse = null;
        private string mXrayTimeLastMatched = DateTime.MinValue.ToString();
        #endregion
        #region Properties

        public virtual Point ScreenRectangleOffset => ScreenRectangle.Location;

        [Browsable( false)]
        public bool SuppressIdleMatching
        {
            get
            {
                return mSuppressIdleMatching;
            }
            set
            {
                mSuppressIdleMatching = value;
                if( value )
                {
                    RemoveIdleHandler();
                }
            }
        }

        [Description( "Gets the name of the control that is assigned in its application." )]
        [DisplayName( "(NativeControlName)" )]
        [ReadOnly( true )]
        public virtual string NativeControlName
        {
            [DebuggerStepThrough]
            get
            {
                return mVirtualControl.GetName( ref mObjectId );
            }
        }

        [Description( "Gets the ID of the control that is assigned in its application." )]
        [DisplayName( "(ID)" )]
        [ReadOnly( true )]
        public string ID
        {
            [DebuggerStepThrough]
            get
            {
                return mVirtualControl.GetId( ref mObjectId );
            }
        }

        [Description( "Gets the virtual class name of the control." )]
        [ReadOnly( true )]
        public override string VirtualClassName
        {
            get
            {
                return mVirtualControl.GetVirtualClassName( ref mObjectId );
            }
        }

        public override ITarget Parent
        {
            get
            {
                return base.Parent;
            }

            set
            {
                base.Parent = value;
                // Setting the parent typically is done after the control has been initialized,
                // so the Shown event is probably not going to be fired. An idle match is required.

                if ( value != null && value.IsAttached )
                {
                    Diagnostic.TraceVerbose( TraceCategory.ADAPTERS, Adapter, this, $"{( object )this},Control.set_Parent,MatchOnIdle=true" );
                    MatchOnIdle = true;
                }
            }
        }

        protected bool MatchOnIdle
        {
            get
            {
                return !mSuppressIdleMatching && mMatchOnIdle;
            }
            set
            {
                if( mSuppressIdleMatching || ( value == mMatchOnIdle ) )
                {
                    return;
                }
                mMatchOnIdle = value;
                if( value )
                {
                    AddIdleHandler();
                }
                else
                {
                    RemoveIdleHandler();
                }
            }
        }

        protected string GotFocusValue
        {
            get
            {
                return mGotFocusValue;
            }
            set
            {
                mGotFocusValue = value;
            }
        }

        public override GenericEventsSupport GenericEventsSupport
        {
            get
            {
                return VirtualObject.GetGenericEventsSupport( mVirtualControl );
            }
        }

        public nint Handle
        {
            get
            {
                return GetHandle();
            }
        }

        public virtual bool SupportsDirectHighlighting
        {
            get
            {
                if( !mSupportsDirectHighlighting.HasValue )
                {
                    try
                    {
                        mSupportsDirectHighlighting = mVirtualControl.GetSupportsDirectHighlighting( ref mObjectId );
                    }
                    catch
                    {
                        mSupportsDirectHighlighting = false;
                    }
                }
                return mSupportsDirectHighlighting.Value;
            }
        }

        public virtual bool NativeSupportsScreenRectangle
        {
            get
            {
                if( !mNativeSupportsScreenRectangle.HasValue )
                {
                    try
                    {
                        mNativeSupportsScreenRectangle = mVirtualControl.GetNativeSupportsScreenRectangle( ref mObjectId );
                    }
                    catch
                    {
                        mNativeSupportsScreenRectangle = true;
                    }
                }
                return mNativeSupportsScreenRectangle.Value;
            }
        }

        public virtual bool CanActivateTopLevelForm
        {
            get
            {
                try
                {
                    mCanActivateTopLevelForm = mVirtualControl.GetCanActivateTopLevelForm( ref mObjectId );
                }
                catch
                {
                    mCanActivateTopLevelForm = true;
                }
                return mCanActivateTopLevelForm.Value;
            }
        }

        public virtual bool SupportsGetControlAtPoint
        {
            get
            {
                if( !mSupportsGetControlAtPoint.HasValue )
                {
                    try
                    {
                        mSupportsGetControlAtPoint = mVirtualControl.GetSupportsGetControlAtPoint( ref mObjectId );
                    }
                    catch
                    {
                        mSupportsGetControlAtPoint = false;
                    }
                }
                return mSupportsGetControlAtPoint.Value;
            }
        }

        public virtual bool SupportsDynamicTargetDiscovery
        {
            get
            {
                if( !mSupportsDynamicTargetDiscovery.HasValue )
                {
                    try
                    {
                        mSupportsDynamicTargetDiscovery = mVirtualControl.GetSupportsDynamicTargetDiscovery( ref mObjectId );
                    }
                    catch
                    {
                        mSupportsDynamicTargetDiscovery = false;
                    }
                }
                return mSupportsDynamicTargetDiscovery.Value;
            }
        }

        public override bool XrayInUse
        {
            get
            {
                if( !mXrayInUse.HasValue )
                {
                    try
                    {
                        mXrayInUse = mVirtualControl.GetXrayInUse( ref mObjectId );
                    }
                    catch
                    {
                        mXrayInUse = false;
                    }
                }
                return mXrayInUse.Value;
            }
        }

        public virtual string XrayContainerUniqueIdentifier
        {
            get
            {
                string identifier = string.Empty;
                if( XrayInUse )
                {
                    try
                    {
                        identifier = mVirtualControl.GetXrayContainerUniqueIdentifier( ref mObjectId );
                    }
                    catch
                    {
                    }
                }
                return identifier;
            }
        }

        public virtual string XrayContainerUniqueIdentifierNativePropertyName
        {
            get
            {
                string propertyName = string.Empty;
                if( XrayInUse )
                {
                    try
                    {
                        propertyName = mVirtualControl.GetXrayContainerUniqueIdentifierNativePropertyName( ref mObjectId );
                    }
                    catch
                    {
                    }
                }
                return propertyName;
            }
        }

        public virtual string XrayRelativePositions
        {
            get
            {
                string positions = string.Empty;
                if( XrayInUse )
                {
                    try
                    {
                        positions = mVirtualControl.GetXrayRelativePositions( ref mObjectId );
                    }
                    catch
                    {
                    }
                }
                return positions;
            }
        }

        public virtual string XrayAttributePath
        {
            get
            {
                string attributePath = string.Empty;
                if( XrayInUse )
                {
                    try
                    {
                        attributePath = mVirtualControl.GetXrayAttributePath( ref mObjectId );
                    }
                    catch
                    {
                    }
                }
                return attributePath;
            }
        }

        public virtual string XrayTimeLastMatched
        {
            get
            {
                return mXrayTimeLastMatched;
            }
            set
            {
                VirtualControlContainer container = mVirtualControlContainer as VirtualControlContainer;
                if( container != null && !container.ContainsWebControls )
                {
                    container.VirtualBroker.XraySetTimeLastMatched( ref mObjectId, value );
                }
                mXrayTimeLastMatched = value;
            }
        }
        #endregion
        #region Methods

        public virtual void ActivateTopLevelForm()
        {
            if( AlternateHighlightingContainer != null )
            {
                AlternateHighlightingContainer.Activate();
                return;
            }
            VirtualControlContainer.Activate();
        }

        protected static IVirtualControl GetIVirtualControl( object[] virtualControls )
        {
            foreach( object virtualInterface in virtualControls )
            {
                if( virtualInterface is IVirtualControl )
                {
                    return virtualInterface as IVirtualControl;
                }
            }
            throw new Exception( "Virtual Control Not Found" );
        }
        #endregion
        #region IExpressTarget Interface

        public object[] VirtualControls
        {
            get;
            set;
        }

        public void Initialize( VirtualControl control )
        {
            Initialize( control.Uri, control.VirtualControls, control.VirtualControlContainer );
        }

        public void Initialize( IExpressTarget target )
        {
            if( target == null )
            {
                throw new ArgumentNullException( "target" );
            }

            VirtualControl control = target as VirtualControl;
            if( control == null )
            {
                throw new ApplicationException( "target is expected to be of type VirtualControl" );
            }

            Initialize( control );
            Parent = control.Parent;
            IList<ITarget> matchedTargets = control.GetTargets();
            foreach( ITarget matchedTarget in matchedTargets )
            {
                AddTarget( matchedTarget );
            }
        }
        #endregion
        #region IVirtualObject interface

        public override void Initialize( IpcUri uri, object[] virtualControls, IVirtualControlContainer container )
        {
            base.Initialize( uri, virtualControls, container );
            mVirtualControl = GetIVirtualControl( virtualControls );
            VirtualControls = virtualControls;
            mContainer = container;

            AddIdleHandler();
            OnInitialized( EventArgs.Empty );
        }
        #endregion
        #region IControlTarget Interface

        public virtual void DiscoverTargets()
        {
            String MethodName = "VirtualControl.DiscoverTargets";
            if( SupportsDynamicTargetDiscovery )
            {
                IVirtualControl[] virtualControls = mVirtualControl.GetUntrackedChildControls( ref mObjectId );
                while( virtualControls != null )
                {
                    Diagnostic.TraceVerbose( TraceCategory.ADAPTERS, Adapter, null, $"{MethodName}: Got list of {virtualControls.Length} controls to process" );
                    foreach( IVirtualControl virtualControl in virtualControls )
                    {
                        try
                        {
                            VirtualObject target = GetOrCreateVirtualObjectForInterface( virtualControl );
                        }
                        catch( COMException comException )
                        {
                            // Handle the exception raised when the target was already destroyed
                            if( comException.HResult != -2147220991 )
                                throw;
                            IVirtualInterfaceMetadata virtualInterfaceMetadata = virtualControl as IVirtualInterfaceMetadata;
                            string uri = virtualControl is IVirtualInterfaceMetadata ? virtualInterfaceMetadata.Uri.ToString() : null;
                            Diagnostic.TraceVerbose( TraceCategory.ADAPTERS, Adapter, null, $"{MethodName}: {comException.GetType().Name} (UIA_E_ELEMENTNOTAVAILABLE - 0x{-2147220991:X}) occured while creating virtual objects. " +
                                $"This error will be ignored; Target : {uri}" );
                        }
                    }
                    virtualControls = mVirtualControl.GetUntrackedChildControls( ref mObjectId );
                }
            }
        }

        public virtual VirtualObject GetControlAtPoint( Point point )
        {
            if( !SupportsGetControlAtPoint )
                throw new BaseApplicationException( $"VirtualControl {Uri} does not support {nameof( GetControlAtPoint )}" );
            // Get the location to use when working with the target UI
            if( !AdjustPoint( ref point ) )
                return null;
            VirtualObject lastVirtualObject = null;
            if( mVirtualControl.GetSupportsDynamicTargetDiscovery( ref mObjectId ) )
            {
                try
                {
                    // Only pull back the tree until we match at least one ancestor
                    bool backOut = System.Windows.Forms.Control.ModifierKeys == Keys.Control;
                    IVirtualControl[] virtualControls = mVirtualControl.GetControlAtPointWithMissingAncestry( ref mObjectId, point.X, point.Y, backOut );
                    if( virtualControls != null )
                    {
                        if( virtualControls.Length > 1 )
                            Diagnostic.TraceVerbose( TraceCategory.ADAPTERS, Adapter, null, $"{ClassName}.{nameof( GetControlAtPoint )}: Got list of {virtualControls.Length} ancestor controls to process" );
                        foreach( IVirtualControl virtualControl in virtualControls )
                        {
                            lastVirtualObject = GetOrCreateVirtualObjectForInterface( virtualControl );
                        }
                    }
                }
                catch( Exception exception )
                {
                    Diagnostic.PublishException( exception );
                }
            }
            else
            {

                IVirtualControl virtualControl = mVirtualControl.GetControlAtPoint( ref mObjectId, point.X, point.Y );

                if( virtualControl != null )
                    lastVirtualObject = GetOrCreateVirtualObjectForInterface( virtualControl );
            }

            return lastVirtualObject;
        }

        public virtual IControlTarget ScreenRectangleOffsetProvider
        {
            get
            {
                IControlTarget provider = null;
                if( NativeSupportsScreenRectangle )
                {
                    provider = this;
                }
                else
                {
                    ITarget target = ParentTarget;
                    while( target != null )
                    {
                        if( target is VirtualControl )
                        {
                            if( ( target as VirtualControl ).NativeSupportsScreenRectangle )
                                break;
                            if( target.ParentTarget == null )
                            {
                                Diagnostic.TraceError( TraceCategory.ADAPTERS, Adapter, null, $"{ClassName}.{nameof( ScreenRectangleOffsetProvider )}: {nameof( ParentTarget )} returned null for control with URI {(target as VirtualControl).Uri}.  " +
                                    $"Can't calculate ScreenOffsetProvider" );
                                break;
                            }
                            target = target.ParentTarget;
                        }
                        else
                        {
                            if( target is IControlTarget )
                                break;
                            target = target.ParentTarget;
                        }
                    }

                    provider = target as IControlTarget;
                }

                return provider;
            }
        }

        public virtual IControlTarget ActivateTopLevelFormProvider
        {
            get
            {
                IControlTarget provider = null;
                if( CanActivateTopLevelForm )
                {
                    provider = this;
                }
                else
                {
                    ITarget target = ParentTarget;
                    while( target != null )
                    {
                        if( target is VirtualControl )
                        {
                            if( ( target as VirtualControl ).CanActivateTopLevelForm )
                                break;
                            if( target.ParentTarget == null )
                            {
                                Diagnostic.TraceError( TraceCategory.ADAPTERS, Adapter, null, $"{ClassName}.{nameof( ActivateTopLevelFormProvider )}: {nameof( ParentTarget )} returned null for control with URI {(target as VirtualControl).Uri}.  " +
                                    $"Can't find ActivateTopLevelFormProvider" );
                                break;
                            }
                            target = target.ParentTarget;
                        }
                        else
                        {
                            if( target is IControlTarget )
                                break;
                        }
                    }

                    provider = target as IControlTarget;
                }

                return provider;
            }
        }

        public virtual void Highlight()
        {
            mVirtualControl.Highlight( ref mObjectId );
        }

        public virtual void Highlight( bool unHighlightPrevious, string text = null )
        {
            mVirtualControl.Highlight( ref mObjectId );
        }

        public virtual void UnHighlight()
        {
            mVirtualControl.UnHighlight( ref mObjectId );
        }
        #endregion
        #region ITarget Interface

        public override nint GetHandle()
        {
            try
            {
                long windowId = mVirtualControl.GetWindowHandle( ref mObjectId );
                return new IntPtr( windowId );
            }
            catch
            {
                return IntPtr.Zero;
            }
        }

        public override void SubscribeToEvents()
        {
            if( !mEventsSubscribed )
            {
                this.Shown += new EventHandler( VirtualControl_Shown );
                this.Hidden += new EventHandler( VirtualControl_Hidden );

                this.TextChanged += new EventHandler( VirtualControl_TextChanged );
                mVirtualControl.TorrovioIdChanged += new VirtualTorrovioIdChangedEventDelegate( TorrovioIdChangedEventHandler );
                SubscribeToUicEvents();
            }
        }

        public override void SubscribeToUicEvents()
        {
            if( !mUicEventsSubscribed && !this.IsCreatingControls )
            {
                DiscoveredEventFired += new EventHandler<DiscoveredEventArgs>( VirtualControl_DiscoveredEventFired );
                mUicEventsSubscribed = true;
            }
            mEventsSubscribed = true;
        }

        public override string ToString()
        {
            return "VirtualControl:" + Uri.ToString();
        }

        public override ICollection GetTargets( IControl control )
        {
            // make sure we discover all targets when queried
            DiscoverTargets();

            return base.GetTargets( control );
        }

        public override void AddControlMetadata( ControlModel controlModel )
        {
            if( controlModel == null ) throw new ArgumentNullException( nameof( controlModel ) );

            base.AddControlMetadata( controlModel );
            controlModel.Metadata[ "BoundingRectangle" ] = ScreenRectangle;
            controlModel.Metadata[ "Enabled" ] = Enabled;

            // Get accessibilityname for the control
            var propertyvalues = mVirtualControl.GetPropertyValues( ref mObjectId );

            if( !String.IsNullOrEmpty( propertyvalues ) )
            {
                var propertyDictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>( propertyvalues );

                if( propertyDictionary.TryGetValue( "AccessibilityName", out object accessibilityName ) )
                {
                    controlModel.Metadata[ "AccessibilityName" ] = accessibilityName;
                }
            }
        }
        #endregion
        #region ITarget.IComponent Interface

        [Browsable( true )]
        public override string Name
        {
            get
            {
                return NativeControlName;
            }
        }
        #endregion
        #region ITarget Interface

        public override string NativeTypeName
        {
            get
            {
                return VirtualClassName;
            }
        }

        public override string ObjectId
        {
            get
            {
                return Uri.ToString();
            }
        }

        public override string ProcessObjectId
        {
            get
            {
                return ( ( ITarget )mContainer ).ProcessObjectId;
            }
        }

        public override string RootProcessObjectId
        {
            get
            {
                return ( ( ITarget )mContainer ).RootProcessObjectId;
            }
        }

        public override string RootWindowObjectId
        {
            get
            {
                return ( ( ITarget )mContainer ).RootWindowObjectId;
            }
        }
        #endregion
        #region VirtualObject Interface

        [Description( "Gets the distance, in pixels, between the bottom edge of the control and the top edge of its container's client area." )]
        public int Bottom
        {
            get
            {
                return mVirtualControl.GetBottom( ref mObjectId );
            }
        }

        [Browsable( false )]
        public virtual Rectangle Rectangle
        {
            get
            {
                return this.Bounds;
            }
        }

        [Description( "Gets or sets the size and location of the control including its nonclient elements, in pixels, relative to the parent control." )]
        public virtual Rectangle Bounds
        {
            get
            {
                return mVirtualControl.GetBounds( ref mObjectId );
            }
            set
            {
                mVirtualControl.SetBounds( ref mObjectId, ref value );
            }
        }

        [Description( "Gets the rectangle that represents the client area of the control." )]
        public Rectangle ClientRectangle
        {
            get
            {
                return mVirtualControl.GetClientRectangle( ref mObjectId );
            }
        }

        [Description( "Gets or sets a value indicating whether the control can respond to user interaction." )]
        public bool Enabled
        {
            get
            {
                return mVirtualControl.GetEnabled( ref mObjectId );
            }
            set
            {
                mVirtualControl.SetEnabled( ref mObjectId, value );
            }
        }

        [Description( "Gets a value indicating whether the control has input focus." )]
        public bool Focused
        {
            get
            {
                return mVirtualControl.GetFocused( ref mObjectId );
            }
        }

        [Description( "Gets or sets the height of the control." )]
        public virtual int Height
        {
            get
            {
                return mVirtualControl.GetHeight( ref mObjectId );
            }
            set
            {
                mVirtualControl.SetHeight( ref mObjectId, value );
            }
        }

        [Description( "Gets or sets the distance, in pixels, between the left edge of the control and the left edge of its container's client area. " )]
        public int Left
        {
            get
            {
                return mVirtualControl.GetLeft( ref mObjectId );
            }
            set
            {
                mVirtualControl.SetLeft( ref mObjectId, value );
            }
        }

        [Description( "Gets or sets the coordinates of the upper-left corner of the control relative to the upper-left corner of its container." )]
        public Point Location
        {
            get
            {
                return this.Bounds.Location;
            }
            set
            {
                Rectangle rectangle = this.Bounds;
                rectangle.Location = value;
                mVirtualControl.SetBounds( ref mObjectId, ref rectangle );
            }
        }

        [Description( "Gets the distance, in pixels, between the right edge of the control and the left edge of its container's client area." )]
        public int Right
        {
            get
            {
                return mVirtualControl.GetRight( ref mObjectId );
            }
        }

        [Description( "Gets the rectangle that represents the screen area of the control." )]
        public virtual Rectangle ScreenRectangle
        {
            get
            {
                IControlTarget screenRectangleOffsetProvider = ScreenRectangleOffsetProvider;
                Rectangle rectangle = mVirtualControl.GetScreenRectangle( ref mObjectId );
                if( screenRectangleOffsetProvider == this )
                {
                    return rectangle;
                }
                else
                {
                    Rectangle offsetProviderRectangle = screenRectangleOffsetProvider.ScreenRectangle;
                    rectangle.Offset( offsetProviderRectangle.X, offsetProviderRectangle.Y );
                    return rectangle;
                }
            }
        }

        [Description( "Gets or sets the height and width of the control." )]
        public Size Size
        {
            get
            {
                return this.Bounds.Size;
            }
            set
            {
                Rectangle rectangle = this.Bounds;
                rectangle.Size = value;
                mVirtualControl.SetBounds( ref mObjectId, ref rectangle );
            }
        }

        [Description( "Gets or sets the text for this control." )]
        public override string Text
        {
            get
            {
                string controlText = mVirtualControl.GetText( ref mObjectId );
                if( !string.IsNullOrEmpty( controlText ) )
                    controlText = controlText.Trim();
                return controlText;
            }
            set
            {
                if( value == null )
                {
                    value = "";
                }
                mVirtualControl.SetText( ref mObjectId, value );
            }
        }

        [Browsable( false)]
        [Description( "Gets the TorrovioId for this control." )]
        public override int TorrovioId
        {
            get
            {
                int torrovioId = TorrovioIdGenerator.InvalidId;
                if( !mTorrovioIdValid.HasValue || mTorrovioIdValid.GetValueOrDefault() )
                {
                    if( !mTorrovioIdValid.HasValue )
                        mTorrovioIdValid = false;
                    try
                    {
                        torrovioId = mVirtualControl.GetTorrovioId( ref mObjectId );
                        if( torrovioId == TorrovioIdGenerator.UnidentifiedId )
                            torrovioId = TorrovioIdGenerator.InvalidId;
                        mTorrovioIdValid = true;
                    }
                    catch
                    {
                        Diagnostic.TraceVerbose( TraceCategory.ADAPTERS, Adapter, null, $"{ClassName}.{nameof( TorrovioId )}: Not implemented for {Uri}.  Returning {TorrovioIdGenerator.InvalidId}" );
                        mTorrovioIdValid = false;
                    }
                }
                return torrovioId;
            }
        }

        [Description( "Gets the X-ray guid of this target." )]
        public override string XrayGuid
        {
            get
            {
                string xrayGuid = string.Empty;
                if( mXrayGuidSupported == null || mXrayGuidSupported.GetValueOrDefault() == true )
                {
                    try
                    {
                        xrayGuid = mVirtualControl.GetXrayGuid( ref mObjectId );
                        mXrayGuidSupported = true;
                    }
                    catch
                    {
                        Diagnostic.TraceVerbose( TraceCategory.ADAPTERS, Adapter, null, $"{ClassName}.{nameof( XrayGuid )}: Not implemented for {Uri}.  Returning empty string" );
                        mXrayGuidSupported = false;
                    }
                }
                return xrayGuid;
            }
        }

        [Description( "Gets if this target is an X-ray clone." )]
        public override bool IsXrayClone
        {
            get
            {
                bool xrayClone = false;
                if( Adapter.EnableXrayVision )
                {
                    try
                    {
                        xrayClone = mVirtualControl.GetIsXrayClone( ref mObjectId );
                    }
                    catch
                    {
                        Diagnostic.TraceVerbose( TraceCategory.ADAPTERS, Adapter, null, $"{ClassName}.{nameof( IsXrayClone )}: Not implemented for {Uri}.  Returning false" );
                    }
                }
                return xrayClone;
            }
        }

        public override string Value
        {
            get
            {
                return Text;
            }
            set
            {
                Text = value;
            }
        }

        [Description( "Gets or sets the distance, in pixels, between the top edge of the control and the top edge of its container's client area." )]
        public int Top
        {
            get
            {
                return mVirtualControl.GetTop( ref mObjectId );
            }
            set
            {
                mVirtualControl.SetTop( ref mObjectId, value );
            }
        }


        [Description( "Gets or sets whether the control is displayed." )]
        public virtual bool Visible
        {
            get
            {
                try
                {
                    return mVirtualControl.GetVisible( ref mObjectId );
                }
                catch( InvokeNotHandledException )
                {
                    return false;
                }
            }
            set
            {
                mVirtualControl.SetVisible( ref mObjectId, value );
            }
        }

        [Description( "Gets or sets the width of the control." )]
        public virtual int Width
        {
            get
            {
                return mVirtualControl.GetWidth( ref mObjectId );
            }
            set
            {
                mVirtualControl.SetWidth( ref mObjectId, value );
            }
        }
        #endregion
        #region Target

        [SuppressMessage( "Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "Null check done by base" )]
        public override void Attach( IControl control )
        {
            if( control == null )
            {
                throw new ArgumentNullException( "control" );
            }
            if( ( GetType() == typeof( VirtualControl ) ) && ( control.GetType() != typeof( RaltaRix.Adapters.Controls.Control ) ) )
            {
                throw new ApplicationException( string.Format( CultureInfo.CurrentCulture,
                    "Control: {0} is not attached to the correct target type. " +
                    "Is an {1} not loaded correctly? " +
                    "Type: {2} NativeControlType: {3} ", control.Name, ExpressTranslatorConsts.NAME_SINGULAR, control.GetType().FullName, NativeControlTypeName ) );
            }

            InvokeAttachMethod();
            base.Attach( control );
        }

        public override void Detach()
        {
            base.Detach();
        }
        #endregion
        #region Public Interface

        public VirtualControl[] GetLabels( VirtualControl control, LocationMode mode, int tolerance, bool searchLabelsOnly )
        {
            List<VirtualControl> matchingLabels = new List<VirtualControl>();
            IList<ITarget> parentControlList = GetVirtualContainerTargets( control.Parent );
            List<ObjectUri> uriList = new List<ObjectUri>();
            Dictionary<ObjectUri, VirtualControl> uriToControl = new Dictionary<ObjectUri, VirtualControl>();

            foreach( VirtualControl target in parentControlList )
            {
                // Skip ourselves.  Otherwise we would be a label for ourselves
                if( target == control )
                    continue;
                if( target is ILabelTarget || !searchLabelsOnly )
                {
                    ObjectUri objectUri = new ObjectUri( target.Uri.ObjectId );
                    uriList.Add( objectUri );
                    uriToControl.Add( objectUri, target );
                }
            }

            if( uriList.Count > 0 )
            {
                ObjectUri[] objectUriList = mVirtualControl.GetLabels( ref mObjectId, uriList.ToArray(), mode, tolerance );
                foreach( ObjectUri uri in objectUriList )
                {
                    if( uriToControl.ContainsKey( uri ) )
                    {
                        matchingLabels.Add( uriToControl[ uri ] );
                    }
                    else
                        Diagnostic.TraceError( TraceCategory.ADAPTERS, Adapter, null, string.Format( CultureInfo.CurrentCulture, "VirtualControl.GetLabels: Could not find uri 0x{0:X} in dictionary [control = {1}]", uri.Id, this ) );
                }
            }
            return matchingLabels.ToArray();
        }

        public void Activate()
        {
            mVirtualControl.Activate( ref mObjectId );
        }


        public void Focus()
        {
            mVirtualControl.Focus( ref mObjectId );
        }

        public virtual string GetText( int bufferSize )
        {
            return mVirtualControl.GetTextBuffer( ref mObjectId, bufferSize );
        }

        public virtual System.Drawing.Image GetScreenShot()
        {
            return this.GetScreenShot( true );
        }

        public virtual System.Drawing.Image GetScreenShot( bool drawRectangle )
        {
            IWindow window = VirtualControlContainer;
            if( window == null )
            {
                Diagnostic.TraceError( TraceCategory.ADAPTERS, Adapter, this, $"{ClassName}.{nameof( GetScreenShot )}: The TopLevelForm for control with URI: [{Uri}] is null." );
                return null;
            }
            nint containerHandle = VirtualControlContainer.GetHandle( this );
            Rectangle containerRectangle = VirtualControlContainer.GetScreenRectangle( this );
            return ScreenShotHelper.GetRaltaRixScreenShot( containerHandle, containerRectangle, this, drawRectangle );
        }

        public virtual Rectangle GetScreenRectangle()
        {
            Rectangle clientRectangle, parentsRectangle, rectangle;
            int clientRectangleOffset;
            bool isMultiMonitor;

            try
            {
                parentsRectangle = GetParentRectangle( this, out clientRectangle );
                rectangle = ScreenRectangle;

                // JIRA - SEV-1562 - sometimes in WPF the assessment that was being made to determine  if the screen shot would be 
                // taken from the window or screen (or from the "offscreen" from 0,0) was not correct. In these cases a bogus offset
                // would be made to the parent's top and left positions. In this case we assume (a) if this is a multi-mon site and 
                // the white is in the authoring window, and the screen is the same width as the client rectangle - (b) the window is
                // not maxmized (no black out the header) and - (c) we cannot see the desktop at the left or right - we assume that
                // the screen shot could/should have been taken from the window.
                clientRectangleOffset = ( ( parentsRectangle.Width - clientRectangle.Width ) / 2 );

                Rectangle monitorBounds = Screen.FromRectangle( parentsRectangle ).Bounds;
                isMultiMonitor = ( ( monitorBounds.Width - ( parentsRectangle.Width - ( clientRectangleOffset * 2 ) ) ) == 0 );

                if( isMultiMonitor )
                {
                    rectangle.X += clientRectangleOffset;
                    rectangle.Y += clientRectangleOffset;
                }

                // If this control is right of the main screen, assume we can see the border
                if( ( rectangle.X + rectangle.Width ) > ( parentsRectangle.X + parentsRectangle.Width ) )
                {
                    rectangle.Width = rectangle.Width - ( ( rectangle.X + rectangle.Width ) - ( parentsRectangle.X + parentsRectangle.Width ) ) - clientRectangleOffset;
                }
                else
                {
                    // If this control is left of the main screen, assume it starts at the client area (no borders)
                    if( rectangle.X < parentsRectangle.X )
                    {
                        rectangle.Width = rectangle.Width - ( parentsRectangle.X - rectangle.X ) - clientRectangleOffset;
                        rectangle.X = parentsRectangle.X + clientRectangleOffset;
                    }
                }

                // If this control is below the main screen, assume we can see the border
                if( ( rectangle.Y + rectangle.Height ) > ( parentsRectangle.Y + parentsRectangle.Height ) )
                {
                    rectangle.Height = rectangle.Height - ( ( rectangle.Y + rectangle.Height ) - ( parentsRectangle.Y + parentsRectangle.Height ) ) - clientRectangleOffset;
                }
                else
                {
                    // If this control is above the main screen, assume it starts at the client area - (double check for a neg height)
                    if( this.Bounds.Y < 0 )
                    {
                        rectangle.Height = rectangle.Height + this.Bounds.Y;
                        rectangle.Y = rectangle.Y - this.Bounds.Y;
                    }
                }

                return rectangle;
            }
            catch( Exception e )
            {
                Diagnostic.PublishException( e );
                return this.ScreenRectangle;
            }
        }

        public virtual string GetFileReferences()
        {
            return mVirtualControl.GetFileReferences( ref mObjectId );
        }

        public void Hide()
        {
            mVirtualControl.Hide( ref mObjectId );
        }

        public void PerformClick( int x, int y )
        {
            mVirtualControl.PerformClickXY( ref mObjectId, x, y );
        }

        public void PerformClick()
        {
            mVirtualControl.PerformClick( ref mObjectId );
        }

        public void PerformDoubleClick( int x, int y )
        {
            mVirtualControl.PerformDoubleClickXY( ref mObjectId, x, y );
        }

        public void PerformDoubleClick()
        {
            mVirtualControl.PerformDoubleClick( ref mObjectId );
        }

        public void PerformRightClick( int x, int y )
        {
            mVirtualControl.PerformRightClickXY( ref mObjectId, x, y );
        }

        public void PerformRightClick()
        {
            mVirtualControl.PerformRightClick( ref mObjectId );
        }

        public virtual bool PerformSynchronousClick( int x, int y, int timeout )
        {
            EventWaitHandle handle;
            string eventName = Guid.NewGuid().ToString();

            if( !GetEventWaitHandle( eventName, out handle ) )
            {
                throw new BaseApplicationException( "Unable to create event for synchronous click." );
            }

            bool ret;
            try
            {
                ret = mVirtualControl.PerformSynchronousClickXY( ref mObjectId, x, y, eventName );
                handle.WaitOne( timeout, false );
            }
            finally
            {
                handle.Close();
            }

            return ret;
        }

        public virtual bool PerformSynchronousClick( int timeout )
        {
            EventWaitHandle handle;
            string eventName = Guid.NewGuid().ToString();

            if( !GetEventWaitHandle( eventName, out handle ) )
            {
                throw new BaseApplicationException( "Unable to create event for synchronous click." );
            }

            bool ret;
            try
            {
                ret = mVirtualControl.PerformSynchronousClick( ref mObjectId, eventName );
                handle.WaitOne( timeout, false );
            }
            finally
            {
                handle.Close();
            }

            return ret;
        }

        public virtual bool PerformSynchronousClick( int x, int y )
        {
            return PerformSynchronousClick( x, y, Timeout.Infinite );
        }

        public virtual bool PerformSynchronousClick()
        {
            return PerformSynchronousClick( Timeout.Infinite );
        }

        public virtual bool PerformSynchronousDoubleClick( int x, int y, int timeout )
        {
            EventWaitHandle handle;
            string eventName = Guid.NewGuid().ToString();

            if( !GetEventWaitHandle( eventName, out handle ) )
            {
                throw new BaseApplicationException( "Unable to create event for synchronous double click." );
            }

            bool ret;
            try
            {
                ret = mVirtualControl.PerformSynchronousDoubleClickXY( ref mObjectId, x, y, eventName );
                handle.WaitOne( timeout, false );
            }
            finally
            {
                handle.Close();
            }

            return ret;
        }

        public virtual bool PerformSynchronousDoubleClick( int timeout )
        {
            EventWaitHandle handle;
            string eventName = Guid.NewGuid().ToString();

            if( !GetEventWaitHandle( eventName, out handle ) )
            {
                throw new BaseApplicationException( "Unable to create event for synchronous double click." );
            }

            bool ret;
            try
            {
                ret = mVirtualControl.PerformSynchronousDoubleClick( ref mObjectId, eventName );
                handle.WaitOne( timeout, false );
            }
            finally
            {
                handle.Close();
            }

            return ret;
        }

        public virtual bool PerformSynchronousDoubleClick( int x, int y )
        {
            return PerformSynchronousDoubleClick( x, y, Timeout.Infinite );
        }

        public virtual bool PerformSynchronousDoubleClick()
        {
            return PerformSynchronousDoubleClick( Timeout.Infinite );
        }

        public virtual bool PerformSynchronousRightClick( int x, int y, int timeout )
        {
            EventWaitHandle handle;
            string eventName = Guid.NewGuid().ToString();

            if( !GetEventWaitHandle( eventName, out handle ) )
            {
                throw new BaseApplicationException( "Unable to create event for synchronous right click." );
            }

            bool ret;
            try
            {
                ret = mVirtualControl.PerformSynchronousRightClickXY( ref mObjectId, x, y, eventName );
                handle.WaitOne( timeout, false );
            }
            finally
            {
                handle.Close();
            }

            return ret;
        }

        public virtual bool PerformSynchronousRightClick( int timeout )
        {
            EventWaitHandle handle;
            string eventName = Guid.NewGuid().ToString();

            if( !GetEventWaitHandle( eventName, out handle ) )
            {
                throw new BaseApplicationException( "Unable to create event for synchronous right click." );
            }

            bool ret;
            try
            {
                ret = mVirtualControl.PerformSynchronousRightClick( ref mObjectId, eventName );
                handle.WaitOne( timeout, false );
            }
            finally
            {
                handle.Close();
            }

            return ret;
        }

        public virtual bool PerformSynchronousRightClick( int x, int y )
        {
            return PerformSynchronousRightClick( x, y, Timeout.Infinite );
        }

        public virtual bool PerformSynchronousRightClick()
        {
            return PerformSynchronousRightClick( Timeout.Infinite );
        }

        public virtual void SendKeys( string keys, bool focus )
        {
            if( mVirtualControlContainer.SendKeysForControl( this, keys, focus ) )
                return;
            if( focus )
            {
                mVirtualControlContainer.SendKeys( keys, focus );
            }
            else
            {
                if( keys.Trim() != string.Empty )
                {
                    EventWaitHandle handle;
                    string eventName = Guid.NewGuid().ToString();

                    if( !GetEventWaitHandle( eventName, out handle ) )
                    {
                        throw new BaseApplicationException( "Unable to create event for synchronous SendKeys." );
                    }

                    try
                    {
                        mVirtualControl.SendKeys( ref mObjectId, keys, eventName );
                        handle.WaitOne( 10000, false );
                    }
                    finally
                    {
                        handle.Close();
                    }
                }
            }
        }

        public virtual void PerformEnter()
        {
            mVirtualControl.Focus( ref mObjectId );
            mVirtualControlContainer.SendKeys( "{ENTER}", true );
        }

        public void Show()
        {
            mVirtualControl.Show( ref mObjectId );
        }

        public void ShowContextMenu( int x, int y )
        {
            mVirtualControl.ShowContextMenuXY( ref mObjectId, x, y );
        }

        public virtual void ShowTooltip( string text, string title, ToolTipIcon icon, Color textColor, Color backgroundColor, ToolTipAnchorPosition anchorPosition, int maxWidth )
        {
            Point controlsScreenLocation = this.ScreenRectangle.Location;

            // Map the target's presumed screen location to a point relative to the parent window because the 
            // control may reside in a frame (like HTML controls).
            User.MapWindowPoints( IntPtr.Zero, VirtualControlContainer.Handle, ref controlsScreenLocation, 1 );
            Rectangle rectToPointNear = new Rectangle( controlsScreenLocation.X, controlsScreenLocation.Y, ( int )Width, ( int )Height );
            VirtualControlContainer.ShowTooltip( text, title, icon, textColor, backgroundColor, anchorPosition, maxWidth, rectToPointNear );
        }

        public virtual void HideTooltip()
        {
            VirtualControlContainer.HideTooltip();
        }

        public void DestroyTooltip()
        {
            VirtualControlContainer.DestroyTooltip();
        }

        public void ShowContextMenu()
        {
            mVirtualControl.ShowContextMenu( ref mObjectId );
        }

        public void ActivateAndBringToFront()
        {
            ActivateTopLevelForm();
        }
        #endregion
        #region VirtualControl Events

        //Click Event
        public event EventHandler Click
        {
#if DEBUG
            [DebuggerStepThrough]
#endif
            add
            {
                AddEventHandler( ClickEvent, value );
                if( !SubscribedEvents.Contains( ClickEvent ) )
                {
                    mVirtualControl.Click += new VirtualEventDelegate( ClickEventHandler );
                    SubscribedEvents.Add( ClickEvent );
                }
            }
#if DEBUG
            [DebuggerStepThrough]
#endif
            remove
            {
                RemoveEventHandler( ClickEvent, value );
                if( !IsEventHandlerRegister( ClickEvent ) && SubscribedEvents.Contains( ClickEvent ) )
                {
                    if( !mVirtualControlContainer.IsDestroying )
                    {
                        mVirtualControl.Click -= new VirtualEventDelegate( ClickEventHandler );
                    }
                    SubscribedEvents.Remove( ClickEvent );
                }
            }
        }

        //Clicking Event
        public event CancelEventHandler Clicking
        {
#if DEBUG
            [DebuggerStepThrough]
#endif
            add
            {
                AddEventHandler( ClickingEvent, value );
                if( !SubscribedEvents.Contains( ClickingEvent ) )
                {
                    mVirtualControl.Clicking += new VirtualEventDelegate( ClickingEventHandler );
                    SubscribedEvents.Add( ClickingEvent );
                }
            }
#if DEBUG
            [DebuggerStepThrough]
#endif
            remove
            {
                RemoveEventHandler( ClickingEvent, value );
                if( !IsEventHandlerRegister( ClickingEvent ) && SubscribedEvents.Contains( ClickingEvent ) )
                {
                    if( !mVirtualControlContainer.IsDestroying )
                    {
                        mVirtualControl.Clicking -= new VirtualEventDelegate( ClickingEventHandler );
                    }
                    SubscribedEvents.Remove( ClickingEvent );
                }
            }
        }

        //RightClick Event
        public event EventHandler RightClick
        {
#if DEBUG
            [DebuggerStepThrough]
#endif
            add
            {
                AddEventHandler( RightClickEvent, value );
                if( !SubscribedEvents.Contains( RightClickEvent ) )
                {
                    mVirtualControl.RightClick += new VirtualEventDelegate( RightClickEventHandler );
                    SubscribedEvents.Add( RightClickEvent );
                }
            }
#if DEBUG
            [DebuggerStepThrough]
#endif
            remove
            {
                RemoveEventHandler( RightClickEvent, value );
                if( !IsEventHandlerRegister( RightClickEvent ) && SubscribedEvents.Contains( RightClickEvent ) )
                {
                    if( !mVirtualControlContainer.IsDestroying )
                    {
                        mVirtualControl.RightClick -= new VirtualEventDelegate( RightClickEventHandler );
                    }
                    SubscribedEvents.Remove( RightClickEvent );
                }
            }
        }

        //RightClicking Event
        public event CancelEventHandler RightClicking
        {
#if DEBUG
            [DebuggerStepThrough]
#endif
            add
            {
                AddEventHandler( RightClickingEvent, value );
                if( !SubscribedEvents.Contains( RightClickingEvent ) )
                {
                    mVirtualControl.RightClicking += new VirtualEventDelegate( RightClickingEventHandler );
                    SubscribedEvents.Add( RightClickingEvent );
                }
            }
#if DEBUG
            [DebuggerStepThrough]
#endif
            remove
            {
                RemoveEventHandler( RightClickingEvent, value );
                if( !IsEventHandlerRegister( RightClickingEvent ) && SubscribedEvents.Contains( RightClickingEvent ) )
                {
                    if( !mVirtualControlContainer.IsDestroying )
                    {
                        mVirtualControl.RightClicking -= new VirtualEventDelegate( RightClickingEventHandler );
                    }
                    SubscribedEvents.Remove( RightClickingEvent );
                }
            }
        }

        //DoubleClick Event
        public event EventHandler DoubleClick
        {
#if DEBUG
            [DebuggerStepThrough]
#endif
            add
            {
                AddEventHandler( DoubleClickEvent, value );
                if( !SubscribedEvents.Contains( DoubleClickEvent ) )
                {
                    mVirtualControl.DoubleClick += new VirtualEventDelegate( DoubleClickEventHandler );
                    SubscribedEvents.Add( DoubleClickEvent );
                }
            }
#if DEBUG
            [DebuggerStepThrough]
#endif
            remove
            {
                RemoveEventHandler( DoubleClickEvent, value );
                if( !IsEventHandlerRegister( DoubleClickEvent ) && SubscribedEvents.Contains( DoubleClickEvent ) )
                {
                    if( !mVirtualControlContainer.IsDestroying )
                    {
                        mVirtualControl.DoubleClick -= new VirtualEventDelegate( DoubleClickEventHandler );
                    }
                    SubscribedEvents.Remove( DoubleClickEvent );
                }
            }
        }

        //DoubleClicking Event
        public event CancelEventHandler DoubleClicking
        {
#if DEBUG
            [DebuggerStepThrough]
#endif
            add
            {
                AddEventHandler( DoubleClickingEvent, value );
                if( !SubscribedEvents.Contains( DoubleClickingEvent ) )
                {
                    mVirtualControl.DoubleClicking += new VirtualEventDelegate( DoubleClickingEventHandler );
                    SubscribedEvents.Add( DoubleClickingEvent );
                }
            }
#if DEBUG
            [DebuggerStepThrough]
#endif
            remove
            {
                RemoveEventHandler( DoubleClickingEvent, value );
                if( !IsEventHandlerRegister( DoubleClickingEvent ) && SubscribedEvents.Contains( DoubleClickingEvent ) )
                {
                    if( !mVirtualControlContainer.IsDestroying )
                    {
                        mVirtualControl.DoubleClicking -= new VirtualEventDelegate( DoubleClickingEventHandler );
                    }
                    SubscribedEvents.Remove( DoubleClickingEvent );
                }
            }
        }

        //MouseDown Event
        public event MouseEventHandler MouseDown
        {
#if DEBUG
            [DebuggerStepThrough]
#endif
            add
            {
                AddEventHandler( MouseDownEvent, value );
                if( !SubscribedEvents.Contains( MouseDownEvent ) )
                {
                    mVirtualControl.MouseDown += new VirtualMouseEventDelegate( MouseDownEventHandler );
                    SubscribedEvents.Add( MouseDownEvent );
                }
            }
#if DEBUG
            [DebuggerStepThrough]
#endif
            remove
            {
                RemoveEventHandler( MouseDownEvent, value );
                if( !IsEventHandlerRegister( MouseDownEvent ) && SubscribedEvents.Contains( MouseDownEvent ) )
                {
                    if( !mVirtualControlContainer.IsDestroying )
                    {
                        mVirtualControl.MouseDown -= new VirtualMouseEventDelegate( MouseDownEventHandler );
                    }
                    SubscribedEvents.Remove( MouseDownEvent );
                }
            }
        }

        //MouseUp Event
        public event MouseEventHandler MouseUp
        {
#if DEBUG
            [DebuggerStepThrough]
#endif
            add
            {
                AddEventHandler( MouseUpEvent, value );
                if( !SubscribedEvents.Contains( MouseUpEvent ) )
                {
                    mVirtualControl.MouseUp += new VirtualMouseEventDelegate( MouseUpEventHandler );
                    SubscribedEvents.Add( MouseUpEvent );
                }
            }
#if DEBUG
            [DebuggerStepThrough]
#endif
            remove
            {
                RemoveEventHandler( MouseUpEvent, value );
                if( !IsEventHandlerRegister( MouseUpEvent ) && SubscribedEvents.Contains( MouseUpEvent ) )
                {
                    if( !mVirtualControlContainer.IsDestroying )
                    {
                        mVirtualControl.MouseUp -= new VirtualMouseEventDelegate( MouseUpEventHandler );
                    }
                    SubscribedEvents.Remove( MouseUpEvent );
                }
            }
        }

        //DiscoveredEventFired Event
        public event EventHandler<DiscoveredEventArgs> DiscoveredEventFired
        {
#if DEBUG
            [DebuggerStepThrough]
#endif
            add
            {
                AddEventHandler( DiscoveredEventFiredEvent, value );
                if( !SubscribedEvents.Contains( DiscoveredEventFiredEvent ) )
                {
                    mVirtualControl.DiscoveredEventFired += new VirtualDiscoveredEventDelegate( DiscoveredEventFiredEventHandler );
                    SubscribedEvents.Add( DiscoveredEventFiredEvent );
                }
            }
#if DEBUG
            [DebuggerStepThrough]
#endif
            remove
            {
                RemoveEventHandler( DiscoveredEventFiredEvent, value );
                if( !IsEventHandlerRegister( DiscoveredEventFiredEvent ) && SubscribedEvents.Contains( DiscoveredEventFiredEvent ) )
                {
                    if( !mVirtualControlContainer.IsDestroying )
                    {
                        mVirtualControl.DiscoveredEventFired -= new VirtualDiscoveredEventDelegate( DiscoveredEventFiredEventHandler );
                    }
                    SubscribedEvents.Remove( DiscoveredEventFiredEvent );
                }
            }
        }

        //HierarchyModified Event
        public event EventHandler HierarchyModified
        {
#if DEBUG
            [DebuggerStepThrough]
#endif
            add
            {
                AddEventHandler( HierarchyModifiedEvent, value );
                if( !SubscribedEvents.Contains( HierarchyModifiedEvent ) )
                {
                    mVirtualControl.HierarchyModified += new VirtualEventDelegate( HierarchyModifiedEventHandler );
                    SubscribedEvents.Add( HierarchyModifiedEvent );
                }
            }
#if DEBUG
            [DebuggerStepThrough]
#endif
            remove
            {
                RemoveEventHandler( HierarchyModifiedEvent, value );
                if( !IsEventHandlerRegister( HierarchyModifiedEvent ) && SubscribedEvents.Contains( HierarchyModifiedEvent ) )
                {
                    if( !mVirtualControlContainer.IsDestroying )
                    {
                        mVirtualControl.HierarchyModified -= new VirtualEventDelegate( HierarchyModifiedEventHandler );
                    }
                    SubscribedEvents.Remove( HierarchyModifiedEvent );
                }
            }
        }

        //KeyUp Event
        public event KeyEventHandler KeyUp
        {
#if DEBUG
            [DebuggerStepThrough]
#endif
            add
            {
                AddEventHandler( KeyUpEvent, value );
                if( !SubscribedEvents.Contains( KeyUpEvent ) )
                {
                    mVirtualControl.KeyUp += new VirtualKeyEventDelegate( KeyUpEventHandler );
                    SubscribedEvents.Add( KeyUpEvent );
                }
            }
#if DEBUG
            [DebuggerStepThrough]
#endif
            remove
            {
                RemoveEventHandler( KeyUpEvent, value );
                if( !IsEventHandlerRegister( KeyUpEvent ) && SubscribedEvents.Contains( KeyUpEvent ) )
                {
                    if( !mVirtualControlContainer.IsDestroying )
                    {
                        mVirtualControl.KeyUp -= new VirtualKeyEventDelegate( KeyUpEventHandler );
                    }
                    SubscribedEvents.Remove( KeyUpEvent );
                }
            }
        }

        //KeyDown Event
        public event KeyEventHandler KeyDown
        {
#if DEBUG
            [DebuggerStepThrough]
#endif
            add
            {
                AddEventHandler( KeyDownEvent, value );
                if( !SubscribedEvents.Contains( KeyDownEvent ) )
                {
                    mVirtualControl.KeyDown += new VirtualKeyEventDelegate( KeyDownEventHandler );
                    SubscribedEvents.Add( KeyDownEvent );
                }
            }
#if DEBUG
            [DebuggerStepThrough]
#endif
            remove
            {
                RemoveEventHandler( KeyDownEvent, value );
                if( !IsEventHandlerRegister( KeyDownEvent ) && SubscribedEvents.Contains( KeyDownEvent ) )
                {
                    if( !mVirtualControlContainer.IsDestroying )
                    {
                        mVirtualControl.KeyDown -= new VirtualKeyEventDelegate( KeyDownEventHandler );
                    }
                    SubscribedEvents.Remove( KeyDownEvent );
                }
            }
        }

        //KeyPress Event
        public event KeyPressEventHandler KeyPress
        {
#if DEBUG
            [DebuggerStepThrough]
#endif
            add
            {
                AddEventHandler( KeyPressEvent, value );
                if( !SubscribedEvents.Contains( KeyPressEvent ) )
                {
                    mVirtualControl.KeyPress += new VirtualKeyPressEventDelegate( KeyPressEventHandler );
                    SubscribedEvents.Add( KeyPressEvent );
                }
            }
#if DEBUG
            [DebuggerStepThrough]
#endif
            remove
            {
                RemoveEventHandler( KeyPressEvent, value );
                if( !IsEventHandlerRegister( KeyPressEvent ) && SubscribedEvents.Contains( KeyPressEvent ) )
                {
                    if( !mVirtualControlContainer.IsDestroying )
                    {
                        mVirtualControl.KeyPress -= new VirtualKeyPressEventDelegate( KeyPressEventHandler );
                    }
                    SubscribedEvents.Remove( KeyPressEvent );
                }
            }
        }

        //EnabledChanged Event
        public event EventHandler EnabledChanged
        {
#if DEBUG
            [DebuggerStepThrough]
#endif
            add
            {
                AddEventHandler( EnabledChangedEvent, value );
                if( !SubscribedEvents.Contains( EnabledChangedEvent ) )
                {
                    mVirtualControl.EnabledChanged += new VirtualEventDelegate( EnabledChangedEventHandler );
                    SubscribedEvents.Add( EnabledChangedEvent );
                }
            }
#if DEBUG
            [DebuggerStepThrough]
#endif
            remove
            {
                RemoveEventHandler( EnabledChangedEvent, value );
                if( !IsEventHandlerRegister( EnabledChangedEvent ) && SubscribedEvents.Contains( EnabledChangedEvent ) )
                {
                    if( !mVirtualControlContainer.IsDestroying )
                    {
                        mVirtualControl.EnabledChanged -= new VirtualEventDelegate( EnabledChangedEventHandler );
                    }
                    SubscribedEvents.Remove( EnabledChangedEvent );
                }
            }
        }

        //GotFocus Event
        public event EventHandler GotFocus
        {
#if DEBUG
            [DebuggerStepThrough]
#endif
            add
            {
                AddEventHandler( GotFocusEvent, value );
                if( !SubscribedEvents.Contains( GotFocusEvent ) )
                {
                    mVirtualControl.GotFocus += new VirtualEventDelegate( GotFocusEventHandler );
                    SubscribedEvents.Add( GotFocusEvent );
                }
            }
#if DEBUG
            [DebuggerStepThrough]
#endif
            remove
            {
                RemoveEventHandler( GotFocusEvent, value );
                if( !IsEventHandlerRegister( GotFocusEvent ) && SubscribedEvents.Contains( GotFocusEvent ) )
                {
                    if( !mVirtualControlContainer.IsDestroying )
                    {
                        mVirtualControl.GotFocus -= new VirtualEventDelegate( GotFocusEventHandler );
                    }
                    SubscribedEvents.Remove( GotFocusEvent );
                }
            }
        }

        //LostFocus Event
        public event EventHandler LostFocus
        {
#if DEBUG
            [DebuggerStepThrough]
#endif
            add
            {
                AddEventHandler( LostFocusEvent, value );
                if( !SubscribedEvents.Contains( LostFocusEvent ) )
                {
                    mVirtualControl.LostFocus += new VirtualEventDelegate( LostFocusEventHandler );
                    SubscribedEvents.Add( LostFocusEvent );
                }
            }
#if DEBUG
            [DebuggerStepThrough]
#endif
            remove
            {
                RemoveEventHandler( LostFocusEvent, value );
                if( !IsEventHandlerRegister( LostFocusEvent ) && SubscribedEvents.Contains( LostFocusEvent ) )
                {
                    if( !mVirtualControlContainer.IsDestroying )
                    {
                        mVirtualControl.LostFocus -= new VirtualEventDelegate( LostFocusEventHandler );
                    }
                    SubscribedEvents.Remove( LostFocusEvent );
                }
            }
        }

        //UserModified Event
        public event EventHandler UserModified
        {
#if DEBUG
            [DebuggerStepThrough]
#endif
            add
            {
                AddEventHandler( UserModifiedEvent, value );
                if( !SubscribedEvents.Contains( GotFocusEvent ) )
                {
                    mVirtualControl.GotFocus += new VirtualEventDelegate( GotFocusEventHandler );
                    SubscribedEvents.Add( GotFocusEvent );
                }
                if( !SubscribedEvents.Contains( LostFocusEvent ) )
                {
                    mVirtualControl.LostFocus += new VirtualEventDelegate( LostFocusEventHandler );
                    SubscribedEvents.Add( LostFocusEvent );
                }
            }
#if DEBUG
            [DebuggerStepThrough]
#endif
            remove
            {
                RemoveEventHandler( UserModifiedEvent, value );
                if( !IsEventHandlerRegister( UserModifiedEvent ) && !IsEventHandlerRegister( GotFocusEvent ) && SubscribedEvents.Contains( GotFocusEvent ) )
                {
                    if( !mVirtualControlContainer.IsDestroying )
                    {
                        mVirtualControl.GotFocus -= new VirtualEventDelegate( GotFocusEventHandler );
                    }
                    SubscribedEvents.Remove( GotFocusEvent );
                }
                if( !IsEventHandlerRegister( UserModifiedEvent ) && !IsEventHandlerRegister( LostFocusEvent ) && SubscribedEvents.Contains( LostFocusEvent ) )
                {
                    if( !mVirtualControlContainer.IsDestroying )
                    {
                        mVirtualControl.LostFocus -= new VirtualEventDelegate( LostFocusEventHandler );
                    }
                    SubscribedEvents.Remove( LostFocusEvent );
                }
            }
        }

        //TextChanged Event
        public event EventHandler TextChanged
        {
#if DEBUG
            [DebuggerStepThrough]
#endif
            add
            {
                AddEventHandler( TextChangedEvent, value );
                if( !SubscribedEvents.Contains( TextChangedEvent ) )
                {
                    mVirtualControl.TextChanged += new VirtualEventDelegate( TextChangedEventHandler );
                    SubscribedEvents.Add( TextChangedEvent );
                }
            }
#if DEBUG
            [DebuggerStepThrough]
#endif
            remove
            {
                RemoveEventHandler( TextChangedEvent, value );
                if( !IsEventHandlerRegister( TextChangedEvent ) && SubscribedEvents.Contains( TextChangedEvent ) )
                {
                    if( !mVirtualControlContainer.IsDestroying )
                    {
                        mVirtualControl.TextChanged -= new VirtualEventDelegate( TextChangedEventHandler );
                    }
                    SubscribedEvents.Remove( TextChangedEvent );
                }
            }
        }

        //VisibleChanged Event
        public event EventHandler VisibleChanged
        {
#if DEBUG
            [DebuggerStepThrough]
#endif
            add
            {
                AddEventHandler( VisibleChangedEvent, value );
                if( !SubscribedEvents.Contains( VisibleChangedEvent ) )
                {
                    mVirtualControl.VisibleChanged += new VirtualEventDelegate( VisibleChangedEventHandler );
                    SubscribedEvents.Add( VisibleChangedEvent );
                }
            }
#if DEBUG
            [DebuggerStepThrough]
#endif
            remove
            {
                RemoveEventHandler( VisibleChangedEvent, value );
                if( !IsEventHandlerRegister( VisibleChangedEvent ) && SubscribedEvents.Contains( VisibleChangedEvent ) )
                {
                    if( !mVirtualControlContainer.IsDestroying )
                    {
                        mVirtualControl.VisibleChanged -= new VirtualEventDelegate( VisibleChangedEventHandler );
                    }
                    SubscribedEvents.Remove( VisibleChangedEvent );
                }
            }
        }

        //Hidden Event
        public event EventHandler Hidden
        {
#if DEBUG
            [DebuggerStepThrough]
#endif
            add
            {
                AddEventHandler( HiddenEvent, value );
                if( !SubscribedEvents.Contains( HiddenEvent ) )
                {
                    mVirtualControl.Hidden += new VirtualEventDelegate( HiddenEventHandler );
                    SubscribedEvents.Add( HiddenEvent );
                }
            }
#if DEBUG
            [DebuggerStepThrough]
#endif
            remove
            {
                RemoveEventHandler( HiddenEvent, value );
                if( !IsEventHandlerRegister( HiddenEvent ) && SubscribedEvents.Contains( HiddenEvent ) )
                {
                    if( !mVirtualControlContainer.IsDestroying )
                    {
                        mVirtualControl.Hidden -= new VirtualEventDelegate( HiddenEventHandler );
                    }
                    SubscribedEvents.Remove( HiddenEvent );
                }
            }
        }

        //Shown Event
        public event EventHandler Shown
        {
#if DEBUG
            [DebuggerStepThrough]
#endif
            add
            {
                AddEventHandler( ShownEvent, value );
                if( !SubscribedEvents.Contains( ShownEvent ) )
                {
                    mVirtualControl.Shown += new VirtualEventDelegate( ShownEventHandler );
                    SubscribedEvents.Add( ShownEvent );
                }
            }
#if DEBUG
            [DebuggerStepThrough]
#endif
            remove
            {
                RemoveEventHandler( ShownEvent, value );
                if( !IsEventHandlerRegister( ShownEvent ) && SubscribedEvents.Contains( ShownEvent ) )
                {
                    if( !mVirtualControlContainer.IsDestroying )
                    {
                        mVirtualControl.Shown -= new VirtualEventDelegate( ShownEventHandler );
                    }
                    SubscribedEvents.Remove( ShownEvent );
                }
            }
        }

        //Cut Event
        public event EventHandler<CutCopyPasteEventArgs> Cut
        {
#if DEBUG
            [DebuggerStepThrough]
#endif
            add
            {
                AddEventHandler( CutEvent, value );
                if( !SubscribedEvents.Contains( CutEvent ) )
                {
                    mVirtualControl.Cut += new VirtualCutCopyPasteEventDelegate( CutEventHandler );
                    SubscribedEvents.Add( CutEvent );
                }
            }
#if DEBUG
            [DebuggerStepThrough]
#endif
            remove
            {
                RemoveEventHandler( CutEvent, value );
                if( !IsEventHandlerRegister( CutEvent ) && SubscribedEvents.Contains( CutEvent ) )
                {
                    if( !mVirtualControlContainer.IsDestroying )
                    {
                        mVirtualControl.Cut -= new VirtualCutCopyPasteEventDelegate( CutEventHandler );
                    }
                    SubscribedEvents.Remove( CutEvent );
                }
            }
        }

        //Copy Event
        public event EventHandler<CutCopyPasteEventArgs> Copy
        {
#if DEBUG
            [DebuggerStepThrough]
#endif
            add
            {
                AddEventHandler( CopyEvent, value );
                if( !SubscribedEvents.Contains( CopyEvent ) )
                {
                    mVirtualControl.Copy += new VirtualCutCopyPasteEventDelegate( CopyEventHandler );
                    SubscribedEvents.Add( CopyEvent );
                }
            }
#if DEBUG
            [DebuggerStepThrough]
#endif
            remove
            {
                RemoveEventHandler( CopyEvent, value );
                if( !IsEventHandlerRegister( CopyEvent ) && SubscribedEvents.Contains( CopyEvent ) )
                {
                    if( !mVirtualControlContainer.IsDestroying )
                    {
                        mVirtualControl.Copy -= new VirtualCutCopyPasteEventDelegate( CopyEventHandler );
                    }
                    SubscribedEvents.Remove( CopyEvent );
                }
            }
        }

        //Paste Event
        public event EventHandler<CutCopyPasteEventArgs> Paste
        {
#if DEBUG
            [DebuggerStepThrough]
#endif
            add
            {
                AddEventHandler( PasteEvent, value );
                if( !SubscribedEvents.Contains( PasteEvent ) )
                {
                    mVirtualControl.Paste += new VirtualCutCopyPasteEventDelegate( PasteEventHandler );
                    SubscribedEvents.Add( PasteEvent );
                }
            }
#if DEBUG
            [DebuggerStepThrough]
#endif
            remove
            {
                RemoveEventHandler( PasteEvent, value );
                if( !IsEventHandlerRegister( PasteEvent ) && SubscribedEvents.Contains( PasteEvent ) )
                {
                    if( !mVirtualControlContainer.IsDestroying )
                    {
                        mVirtualControl.Paste -= new VirtualCutCopyPasteEventDelegate( PasteEventHandler );
                    }
                    SubscribedEvents.Remove( PasteEvent );
                }
            }
        }

        protected void OnMatchRequest( object sender, EventArgs e )
        {
            try
            {
                lock( SyncRoot )
                {
                    if( IsDisposed || !MatchOnIdle || !Visible )
                    {
                        return;
                    }

                    ControlList controlList = null;
                    if( ( Parent != null ) && Parent.IsAttached )
                    {
                        controlList = Parent.Control.Controls;
                    }
                    else
                    {
                        if( Process.IsAttached )
                        {
                            controlList = Process.Control.Controls;
                        }
                    }
                    if( controlList != null )
                    {
                        MatchingService.MatchTarget( this, controlList );
                    }
                }
            }
            catch( Exception exception )
            {
                Exception ex = exception;
                while( ex.InnerException != null )
                {
                    ex = ex.InnerException;
                }
                Diagnostic.TraceError( TraceCategory.ADAPTERS, Adapter, null, string.Format( CultureInfo.CurrentCulture, "VirtualControl.OnMatchRequest: An exception was thrown while matching control 0x{0:X}: {1}.  Matching will continue for other targets", Uri.ObjectId, ex.Message ) );
                Diagnostic.PublishException( ex );
            }
            finally
            {
                if( IsAttached )
                {
                    MatchOnIdle = false;
                }
            }
        }

        protected virtual void OnIdle( object sender, EventArgs e )
        {
            OnMatchRequest( sender, e );
        }

        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                lock( SyncRoot )
                {
                    try
                    {
                        RemoveIdleHandler();
                    }
                    catch( Exception exception )
                    {
                        Diagnostic.TraceWarning( TraceCategory.ADAPTERS, Adapter, null, string.Format( CultureInfo.CurrentCulture, "VirtualControl({0}).Dispose - Exception trying to remove Idle Handler - {1}", this, exception.Message ) );
                    }
                    try
                    {
                        if( !mVirtualControlContainer.IsDestroying )
                        {
                            Shown -= new EventHandler( VirtualControl_Shown );
                            Hidden -= new EventHandler( VirtualControl_Hidden );
                            TextChanged -= new EventHandler( VirtualControl_TextChanged );
                            DiscoveredEventFired -= new EventHandler<DiscoveredEventArgs>( VirtualControl_DiscoveredEventFired );
                        }
                    }
                    catch
                    {
                    }
                }
            }
            base.Dispose( disposing );
        }

        protected virtual void InvokeAttachMethod()
        {
            mVirtualControl.Attach( ref mObjectId );
        }

        [Conditional( "DEBUG" )]
        protected void LogEvent( string eventName )
        {
        }

        [Conditional( "DEBUG" )]
        protected void LogEvent( string eventName, object[] details )
        {
            string controlName = string.Empty;
            if( Control != null )
            {
                controlName = Control.Site.Name;
            }

            string detailsList = string.Empty;
            if( ( details != null ) && ( details.Length > 0 ) )
            {
                detailsList = " (";
                for( int i = 0; i < details.Length; i++ )
                {
                    if( i > 0 )
                    {
                        detailsList = string.Concat( detailsList, "," );
                    }
                    detailsList = detailsList + " " + string.Format( CultureInfo.CurrentCulture, "{0}", details[ i ] );
                }
                detailsList += " )";
            }
        }
        #endregion
        #region Private Interface

        private bool AdjustPoint( ref Point point )
        {
            if( NativeSupportsScreenRectangle )
            {
                return true;
            }
            IControlTarget screenRectangleOffsetProvider = ScreenRectangleOffsetProvider;
            if( screenRectangleOffsetProvider == null )
            {
                return false;
            }
            if( screenRectangleOffsetProvider == this )
            {
                // If ScreenRectangleOffsetProvider returns itself after AdjustPoint returns false, 
                // at least the ScreenOffsetProvider was calculated, and will be handled correctly.
                Diagnostic.TraceWarning( TraceCategory.ADAPTERS, Adapter, null, $"{ClassName}.{nameof( AdjustPoint )}: Target {Uri} reported false for {nameof( NativeSupportsScreenRectangle )}" +
                    $" but returned itself as the {nameof( ScreenRectangleOffsetProvider )}. Skipping offset calculations" );
                return true;
            }
            Point rectangleOffsetLocation;
            if( screenRectangleOffsetProvider is VirtualControl )
            {
                rectangleOffsetLocation = ( ( VirtualControl )screenRectangleOffsetProvider ).ScreenRectangleOffset;
            }
            else
            {
                rectangleOffsetLocation = screenRectangleOffsetProvider.Location;
            }
            point.Offset( -rectangleOffsetLocation.X, -rectangleOffsetLocation.Y );
            return true;
        }

        protected virtual VirtualObject GetOrCreateVirtualObjectForInterface( IVirtualControl virtualInterface )
        {
            ITarget target = null;

            IVirtualInterfaceMetadata metadataProvider = virtualInterface as IVirtualInterfaceMetadata;
            if( metadataProvider != null )
            {
                target = mContainer.GetVirtualTargetForLocalVirtualInterface( virtualInterface, metadataProvider );
            }
            else
            {
                target = mContainer.GetVirtualTargetForVirtualInterface( virtualInterface, false );
            }

            VirtualObject virtualObject = target as VirtualObject;
            if( virtualObject != null )
            {
                if( AlternateHighlightingContainer != null )
                {
                    virtualObject.AlternateHighlightingContainer = AlternateHighlightingContainer;
                }
                return virtualObject;
            }
            throw new BaseApplicationException( $"Target returned is not {nameof( VirtualObject )}.  Type is {target.GetType()}" );

        }

        protected static bool GetEventWaitHandle( string eventName, out EventWaitHandle handle )
        {
            bool createdNew;
            EventWaitHandleSecurity eventWaitHandleSecurity = new EventWaitHandleSecurity();
            eventWaitHandleSecurity.AddAccessRule( new EventWaitHandleAccessRule( new SecurityIdentifier( WellKnownSidType.WorldSid, null ),
                    EventWaitHandleRights.Modify, AccessControlType.Allow ) );

            handle = EventWaitHandleAcl.Create( false, EventResetMode.ManualReset, eventName, out createdNew, eventWaitHandleSecurity );

            return createdNew;
        }

        private void AddIdleHandler()
        {
            if( !mIdleHandlerAdded && ( Process != null ) )
            {
                Process.Idle += new EventHandler<IdleEventArgs>( this.OnIdle );
                mIdleHandlerAdded = true;
            }
        }

        private void RemoveIdleHandler()
        {
            if( mIdleHandlerAdded )
            {
                if( Process != null )
                {
                    Process.Idle -= new EventHandler<IdleEventArgs>( this.OnIdle );
                }
                mIdleHandlerAdded = false;
            }
        }

        private void VirtualControl_Shown( object sender, EventArgs e )
        {
            if( !IsAttached && !MatchOnIdle )
            {
                MatchOnIdle = true;
            }
        }

        public void DetachControl( IControl control )
        {
            if( control != null )
            {
                control.Detach();
            }
        }

        private void VirtualControl_Hidden( object sender, EventArgs e )
        {
            if( IsAttached && ( Control != null ) && Control.UnmatchOnHidden )
            {
                // Postpone the detach to avoid a race condition.
                ( ( ISynchronizeInvoke )Process ).BeginInvoke( new DetachControlDelegate( DetachControl ), new object[] { Control } );
            }
        }

        private void VirtualControl_TextChanged( object sender, EventArgs e )
        {
            // If the text changed and we are not attached, attempt to match on idle.
            if( !IsAttached && !MatchOnIdle )
            {
                MatchOnIdle = true;
            }
        }

        private void VirtualControl_DiscoveredEventFired( object sender, DiscoveredEventArgs e )
        {
            // This is not currently used
        }

        private bool TorrovioIdChangedEventHandler( int newId )
        {
            bool ret = false;
            if( IsAttached )
            {
                MatchControl matchControl = Control as MatchControl;
                if( matchControl != null )
                {
                    foreach( IMatchRule rule in matchControl.MatchRules )
                    {
                        if( rule.GetType() == typeof( Adapters.Virtual.VirtualMatchRules.TorrovioIdMatchRule ) )
                        {
                            Adapters.Virtual.VirtualMatchRules.TorrovioIdMatchRule torrovioRule = rule as Adapters.Virtual.VirtualMatchRules.TorrovioIdMatchRule;

                            torrovioRule.TorrovioId = newId;
                            ret = true;
                        }
                    }
                }
            }

            return ret;
        }

        //Private Click Event Handler
        private bool ClickEventHandler()
        {
            FireEvent( ClickEvent, EventArgs.Empty );

            return false;
        }

        //Handle cancelable events
        private bool HandleCancelableEvent( object eventKey, string eventName )
        {
            try
            {
                CancelEventArgs cancelEventArgs = new CancelEventArgs();
                FireEvent( eventKey, cancelEventArgs );
                bool cancelRequested = cancelEventArgs.Cancel;
                return cancelRequested;
            }
            catch( Exception exception )
            {
                throw new BaseApplicationException( "Exception in HandleCancelableEvent", exception );
            }
        }

        //Private Clicking Event Handler
        private bool ClickingEventHandler()
        {
            return HandleCancelableEvent( ClickingEvent, "Clicking" );
        }

        //Private RightClick Event Handler
        private bool RightClickEventHandler()
        {
            FireEvent( RightClickEvent, EventArgs.Empty );

            return false;
        }

        //Private RightClicking Event Handler
        private bool RightClickingEventHandler()
        {
            return HandleCancelableEvent( RightClickingEvent, "RightClicking" );
        }

        //Private DoubleClick Event Handler
        private bool DoubleClickEventHandler()
        {
            FireEvent( DoubleClickEvent, EventArgs.Empty );

            return false;
        }

        //Private DoubleClicking Event Handler
        private bool DoubleClickingEventHandler()
        {
            return HandleCancelableEvent( DoubleClickingEvent, "DoubleClicking" );
        }

        //Private MouseDown Event Handler
        private bool MouseDownEventHandler( MouseButton button, int clickCount, int x, int y )
        {
            int delta = 0;
            MouseButtons mouseButton;

            switch( button )
            {
                case MouseButton.Left:
                    mouseButton = MouseButtons.Left;
                    break;
                case MouseButton.Right:
                    mouseButton = MouseButtons.Right;
                    break;
                case MouseButton.Middle:
                    mouseButton = MouseButtons.Middle;
                    break;
                default:
                    mouseButton = MouseButtons.None;
                    break;
            }

            MouseEventArgs args = new MouseEventArgs( mouseButton, clickCount, x, y, delta );

            FireEvent( MouseDownEvent, args );

            return false;
        }

        //Private MouseUp Event Handler
        private bool MouseUpEventHandler( MouseButton button, int clickCount, int x, int y )
        {
            int delta = 0;
            MouseButtons mouseButton;

            switch( button )
            {
                case MouseButton.Left:
                    mouseButton = MouseButtons.Left;
                    break;
                case MouseButton.Right:
                    mouseButton = MouseButtons.Right;
                    break;
                case MouseButton.Middle:
                    mouseButton = MouseButtons.Middle;
                    break;
                default:
                    mouseButton = MouseButtons.None;
                    break;
            }

            MouseEventArgs args = new MouseEventArgs( mouseButton, clickCount, x, y, delta );

            FireEvent( MouseUpEvent, args );

            return false;
        }

        //Private KeyUp Event Handler
        private bool KeyUpEventHandler( int key, bool shift, bool control, bool alt )
        {
            Keys keyData = ( Keys )key;
            if( shift )
            {
                keyData |= Keys.Shift;
            }
            if( control )
            {
                keyData |= Keys.Control;
            }
            if( alt )
            {
                keyData |= Keys.Alt;
            }

            KeyEventArgs args = new KeyEventArgs( keyData );

            FireEvent( KeyUpEvent, args );

            return args.Handled;
        }

        //Private KeyDown Event Handler
        private bool KeyDownEventHandler( int key, bool shift, bool control, bool alt )
        {
            Keys keyData = ( Keys )key;
            if( shift )
            {
                keyData |= Keys.Shift;
            }
            if( control )
            {
                keyData |= Keys.Control;
            }
            if( alt )
            {
                keyData |= Keys.Alt;
            }

            KeyEventArgs args = new KeyEventArgs( keyData );

            FireEvent( KeyDownEvent, args );

            return args.Handled;
        }

        //Private KeyPress Event Handler
        private bool KeyPressEventHandler( int key )
        {
            KeyPressEventArgs args = new KeyPressEventArgs( ( char )key );

            FireEvent( KeyPressEvent, args );

            return args.Handled;
        }

        //Private EnabledChanged Event Handler
        private bool EnabledChangedEventHandler()
        {
            FireEvent( EnabledChangedEvent, EventArgs.Empty );

            return false;
        }

        //Private GotFocus Event Handler
        private bool GotFocusEventHandler()
        {
            FireEvent( GotFocusEvent, EventArgs.Empty );

            return false;
        }

        //Private LostFocus Event Handler
        private bool LostFocusEventHandler()
        {
            FireEvent( LostFocusEvent, EventArgs.Empty );

            return false;
        }

        //Private TextChanged Event Handler
        private bool TextChangedEventHandler()
        {
            FireEvent( TextChangedEvent, EventArgs.Empty );

            return false;
        }

        //Private VisibleChanged Event Handler
        private bool VisibleChangedEventHandler()
        {
            FireEvent( VisibleChangedEvent, EventArgs.Empty );

            return false;
        }

        //Private Hidden Event Handler
        private bool HiddenEventHandler()
        {
            FireEvent( HiddenEvent, EventArgs.Empty );

            return false;
        }

        //Private Shown Event Handler
        private bool ShownEventHandler()
        {
            FireEvent( ShownEvent, EventArgs.Empty );

            return false;
        }

        //Private Cut Event Handler
        private bool CutEventHandler( string text )
        {
            FireEvent( CutEvent, new CutCopyPasteEventArgs( text ) );

            return false;
        }

        //Private Copy Event Handler
        private bool CopyEventHandler( string text )
        {
            FireEvent( CopyEvent, new CutCopyPasteEventArgs( text ) );

            return false;
        }

        //Private Paste Event Handler
        private bool PasteEventHandler( string text )
        {
            FireEvent( PasteEvent, new CutCopyPasteEventArgs( text ) );

            return false;
        }

        protected virtual void OnUserModified( EventArgs args )
        {
            FireEvent( UserModifiedEvent, args );
        }

        internal void RaiseUserModified( EventArgs args )
        {
            OnUserModified( args );
        }

        private IList<ITarget> GetVirtualContainerTargets( ITarget control )
        {
            IList<ITarget> targets = new List<ITarget>();
            if( control is VirtualControl )
            {
                VirtualControl virtualControl = control as VirtualControl;
                virtualControl.DiscoverTargets();
                targets = virtualControl.GetTargets();
            }
            else if( control is VirtualControlContainer )
            {
                targets = ( control as VirtualControlContainer ).VirtualTargets;
            }
            return targets;
        }

        private Rectangle GetParentRectangle( ITarget target, out Rectangle clientRectangle )
        {
            if( target == null )
            {
                clientRectangle = ClientRectangle;
                return ScreenRectangle;
            }

            VirtualMdiChild mdiChild = target as VirtualMdiChild;
            if( mdiChild != null )
            {
                clientRectangle = mdiChild.ClientRectangle;
                return mdiChild.ScreenRectangle;
            }

            Window window = target as Window;
            if( window != null )
            {
                clientRectangle = window.ClientRectangle;
                return window.ScreenRectangle;
            }

            return GetParentRectangle( target.ParentTarget, out clientRectangle );
        }

        #endregion

        #region IExpressVirtualControlTarget Interface
        public event EventHandler<ExpressEventArgs> DynamicEventFired;

        public IExpressContainer ExpressContainer
        {
            get
            {
                return mContainer as IExpressContainer;
            }
        }

        public void DereferenceObject( ulong handle )
        {
            mVirtualControl.DereferenceObject( ref mObjectId, handle );
        }

        public ReturnInfo GetProperty( ulong handle, string propertyName )
        {
            Diagnostic.TraceVerbose( TraceCategory.EXPRESS_TRANSLATORS, $"{ClassName}.{nameof( GetProperty )}() - Invoking Uri: {mUri} Property: {propertyName} Handle: {handle}" );
            string result = mVirtualControl.GetProperty( ref mObjectId, handle, propertyName );
            Diagnostic.TraceVerbose( TraceCategory.EXPRESS_TRANSLATORS, $"{ClassName}.{nameof( GetProperty )}() - Invoked Uri: {mUri} Property: {propertyName} Handle: {handle}" );
            return JsonConvert.DeserializeObject<ReturnInfo>( result );
        }

        public ReturnInfo GetStaticProperty( string typeName, string propertyName )
        {
            Diagnostic.TraceVerbose( TraceCategory.EXPRESS_TRANSLATORS, $"{ClassName}.{nameof( GetStaticProperty )}() - Invoking Uri: {mUri} TypeName: {typeName} Property: {propertyName}" );
            string result = mVirtualControl.GetStaticProperty( ref mObjectId, typeName, propertyName );
            Diagnostic.TraceVerbose( TraceCategory.EXPRESS_TRANSLATORS, $"{ClassName}.{nameof( GetStaticProperty )}() - Invoked Uri: {mUri} TypeName: {typeName} Property: {propertyName}" );
            return JsonConvert.DeserializeObject<ReturnInfo>( result );
        }

        public ReturnInfo SetProperty( ulong handle, string propertyName, ObjectInfo objectInfo )
        {
            string json = JsonConvert.SerializeObject( objectInfo );
            Diagnostic.TraceVerbose( TraceCategory.EXPRESS_TRANSLATORS, $"{ClassName}.{nameof( SetProperty )}() - Invoking Uri: {mUri} Property: {propertyName} Handle: {handle}" );
            string result = mVirtualControl.SetProperty( ref mObjectId, handle, propertyName, json );
            Diagnostic.TraceVerbose( TraceCategory.EXPRESS_TRANSLATORS, $"{ClassName}.{nameof( SetProperty )}() - Invoked Uri: {mUri} Property: {propertyName} Handle: {handle}" );
            return JsonConvert.DeserializeObject<ReturnInfo>( result );
        }

        public ReturnInfo SetStaticProperty( string typeName, string propertyName, ObjectInfo objectInfo )
        {
            string json = JsonConvert.SerializeObject( objectInfo );
            Diagnostic.TraceVerbose( TraceCategory.EXPRESS_TRANSLATORS, $"{ClassName}.{nameof( SetStaticProperty )}() - Invoking Uri: {mUri} TypeName: {typeName} Property: {propertyName}" );
            string result = mVirtualControl.SetStaticProperty( ref mObjectId, typeName, propertyName, json );
            Diagnostic.TraceVerbose( TraceCategory.EXPRESS_TRANSLATORS, $"{ClassName}.{nameof( SetStaticProperty )}() - Invoked Uri: {mUri} TypeName: {typeName} Property: {propertyName}" );
            return JsonConvert.DeserializeObject<ReturnInfo>( result );
        }

        public ReturnInfo InvokeMethod( ulong handle, string methodName, IEnumerable<ObjectInfo> objectInfoParams )
        {
            string json = JsonConvert.SerializeObject( objectInfoParams );
            Diagnostic.TraceVerbose( TraceCategory.EXPRESS_TRANSLATORS, $"{ClassName}.{nameof( InvokeMethod )}() - Invoking Uri: {mUri} Method: {methodName} Handle: {handle}" );
            string result = mVirtualControl.InvokeMethod( ref mObjectId, handle, methodName, json );
            Diagnostic.TraceVerbose( TraceCategory.EXPRESS_TRANSLATORS, $"{ClassName}.{nameof( InvokeMethod )}() - Invoked Uri: {mUri} Method: {methodName} Handle: {handle}" );
            return JsonConvert.DeserializeObject<ReturnInfo>( result );
        }

        public ReturnInfo InvokeStaticMethod( string typeName, string methodName, IEnumerable<ObjectInfo> objectInfoParams )
        {
            string json = JsonConvert.SerializeObject( objectInfoParams );
            Diagnostic.TraceVerbose( TraceCategory.EXPRESS_TRANSLATORS, $"{ClassName}.{nameof( InvokeStaticMethod )}() - Invoking Uri: {mUri} TypeName: {typeName} Method: {methodName}" );
            string result = mVirtualControl.InvokeStaticMethod( ref mObjectId, typeName, methodName, json );
            Diagnostic.TraceVerbose( TraceCategory.EXPRESS_TRANSLATORS, $"{ClassName}.{nameof( InvokeStaticMethod )}() - Invoked Uri: {mUri} TypeName: {typeName} Method: {methodName}" );
            return JsonConvert.DeserializeObject<ReturnInfo>( result );
        }

        public virtual ReturnInfo CreateRemoteInstance( string typeName, IEnumerable<ObjectInfo> objectInfoParams )
        {
            string json = JsonConvert.SerializeObject( objectInfoParams );
            Diagnostic.TraceVerbose( TraceCategory.EXPRESS_TRANSLATORS, $"{ClassName}.{nameof( InvokeMethod )}() - Creating Uri: {mUri} Type: {typeName}" );
            string result = mVirtualControl.CreateRemoteInstance( ref mObjectId, typeName, json );
            Diagnostic.TraceVerbose( TraceCategory.EXPRESS_TRANSLATORS, $"{ClassName}.{nameof( InvokeMethod )}() - Created Uri: {mUri} Type: {typeName}" );
            return JsonConvert.DeserializeObject<ReturnInfo>( result );
        }

        public ReturnInfo GetIndexValue( ulong handle, IEnumerable<ObjectInfo> objectInfoParams )
        {
            string json = JsonConvert.SerializeObject( objectInfoParams );
            Diagnostic.TraceVerbose( TraceCategory.EXPRESS_TRANSLATORS, $"{ClassName}.{nameof( GetIndexValue )}() - Invoking Uri: {mUri} Handle: {handle}" );
            string result = mVirtualControl.GetIndexValue( ref mObjectId, handle, json );
            Diagnostic.TraceVerbose( TraceCategory.EXPRESS_TRANSLATORS, $"{ClassName}.{nameof( GetIndexValue )}() - Invoked Uri: {mUri} Handle: {handle}" );
            return JsonConvert.DeserializeObject<ReturnInfo>( result );
        }

        public void SubscribeToEvent( ulong handle, string eventName )
        {
            Diagnostic.TraceVerbose( TraceCategory.EXPRESS_TRANSLATORS, $"{ClassName}.{nameof( SubscribeToEvent )}() - Subscribing Event: {eventName} Uri: {mUri} Handle: {handle}" );
            mVirtualControl.SubscribeToEvent( ref mObjectId, handle, eventName );
            Diagnostic.TraceVerbose( TraceCategory.EXPRESS_TRANSLATORS, $"{ClassName}.{nameof( SubscribeToEvent )}() - Subscribed Event: {eventName} Uri: {mUri} Handle: {handle}" );
        }

        public void UnsubscribeFromEvent( ulong handle, string eventName )
        {
            Diagnostic.TraceVerbose( TraceCategory.EXPRESS_TRANSLATORS, $"{ClassName}.{nameof( UnsubscribeFromEvent )}() - Unsubscribing Event: {eventName} Uri: {mUri} Handle: {handle}" );
            mVirtualControl.UnsubscribeFromEvent( ref mObjectId, handle, eventName );
            Diagnostic.TraceVerbose( TraceCategory.EXPRESS_TRANSLATORS, $"{ClassName}.{nameof( UnsubscribeFromEvent )}() - Unsubscribed Event: {eventName} Uri: {mUri} Handle: {handle}" );
        }

        public void DisposeObject( ulong handle )
        {
            mVirtualControl.DereferenceObject( ref mObjectId, handle );
        }


        private bool DiscoveredEventFiredEventHandler( string argsJson )
        {
            ExpressEventArgs args = JsonConvert.DeserializeObject<ExpressEventArgs>( argsJson );

            lock( mTriggerFromOutputName )
            {
                if( mTriggerFromOutputName.TryGetValue( args.EventName, out DynamicEventTrigger eventTrigger ) )
                {
                    eventTrigger.Fire( EventArgs.Empty );
                }
                else
                {
                    Diagnostic.TraceWarning( TraceCategory.ADAPTERS, Adapter, null, string.Format( $"{ClassName}.{nameof( DiscoveredEventFiredEventHandler )} - Received event: '{args.EventName}' but do not have matching DynamicEvent" ) );
                }
            }

            DynamicEventFired?.Invoke( this, args );
            return false;
        }

        private bool HierarchyModifiedEventHandler()
        {
            FireEvent( HierarchyModifiedEvent, EventArgs.Empty );
            return false;
        }
        #endregion

        #region IExpressVirtualControl Interface

        public virtual bool ReflectionSupported
        {
            get
            {
                if( mSupportsReflectionEvaluated )
                {
                    return mSupportsReflection;
                }

                try
                {
                    GetMembers( false, false, false );
                    mSupportsReflection = true;
                }
                catch
                {
                    mSupportsReflection = false;
                }

                mSupportsReflectionEvaluated = true;

                return mSupportsReflection;
            }
        }

        public virtual bool IsBaseControl => GetType() == typeof( VirtualControl );

        public virtual Type ExpressTargetBaseInterfaceType
        {
            get
            {
                return typeof( IControlTarget );
            }
        }

        public virtual string ExpressTargetBaseType
        {
            get
            {
                return "RaltaRix.ExpressTranslators.ExpressTargetBase, RaltaRix.ExpressTranslators";
            }
        }

        public virtual string ExpressTargetTypesAssembly
        {
            get
            {
                return "RaltaRix.Adapters";
            }
        }

        public TypePrototypeSlim GetMembers( bool properties, bool methods, bool events )
        {
            var membersJson = mVirtualControl.GetMembersJson( ref mObjectId, properties, methods, events );
            return JsonConvert.DeserializeObject<TypePrototypeSlim>( membersJson );
        }

        public TypePrototypeSlim GetMembers( string typeName, bool properties, bool methods, bool events )
        {
            var membersJson = mVirtualControl.GetMembersJsonByType( ref mObjectId, typeName, properties, methods, events );
            return JsonConvert.DeserializeObject<TypePrototypeSlim>( membersJson );
        }

        public void GetInitialServicingEvent( string name, out object instance, out EventInfo eventInfo, string source )
        {
            lock( mTriggerFromOutputName )
            {
                if( !mTriggerFromOutputName.TryGetValue( name, out DynamicEventTrigger trigger ) )
                {
                    trigger = new DynamicEventTrigger( this );
                    mTriggerFromOutputName.Add( name, trigger );
                }

                instance = trigger;
                eventInfo = typeof( DynamicEventTrigger ).GetEvent( "Fired" );

                SubscribeToEvent( name );
            }
        }

        public virtual object SimpleGetProperty( string propertyName )
        {
            ReturnInfo response = GetProperty( Uri.ObjectId, propertyName );
            ObjectInfo propertyValue = ReturnInfo.Validate( response );
            return ObjectInfoHelper.ConvertToActualObject( propertyValue );
        }

        public virtual void SimpleSetProperty( string propertyName, object propertyValue )
        {
            SetProperty( Uri.ObjectId, propertyName, ObjectInfoHelper.CreateObjectInfo( propertyValue ) );
        }

        public virtual object SimpleInvokeMethod( string methodName, object[] parameters )
        {
            var paramList = new List<ObjectInfo>();

            if( parameters != null && parameters.Length > 0 )
            {
                foreach( var param in parameters )
                {
                    paramList.Add( ObjectInfoHelper.CreateObjectInfo( param ) );
                }
            }

            var response = InvokeMethod( Uri.ObjectId, methodName, paramList );
            var returnInfo = ReturnInfo.Validate( response );

            return ObjectInfoHelper.ConvertToActualObject( returnInfo );
        }

        public void SubscribeToEvent( string eventName )
        {
            SubscribeToEvent( Uri.ObjectId, eventName );
        }

        public void UnsubscribeFromEvent( string eventName )
        {
            UnsubscribeFromEvent( Uri.ObjectId, eventName );
        }

        #endregion
    }
}
