/*
 * Designer for a VirtualControlContainer that hosts its virtual child targets at design time.
 * Initialize binds the container and subscribes to its target-created and target-destroyed events,
 * so window targets gain and lose VirtualControlWindowDesigner substitutes. It then makes sure a
 * running-container list service exists on the adapter's top service container and registers that
 * list with Xray when Xray vision is on, before adding a Rectangles tab. Hit testing picks the
 * smallest visible child whose screen rectangle holds the point and hands off to that child's
 * designer. Match rule creation tries a virtual TorrovioId rule first and falls back to a chain of
 * window-level rules.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Windows.Forms.Design;

using RaltaRix.Adapters;
using RaltaRix.Adapters.Controls;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters.Targets;
using RaltaRix.Adapters.Windows;
using RaltaRix.Adapters.Windows.Design;
using RaltaRix.Adapters.Xray;
using RaltaRix.Diagnostics;
using RaltaRix.Extensions;
using RaltaRix.Services;
using RaltaRix.Utils.Extensions;

using Torrovio.Exceptions;
using Torrovio.Shared;
using Torrovio.Xray;
using Torrovio.Xray.Service;

namespace RaltaRix.Adapters.Virtual.Design
{
	/// <summary>
	/// Designer for the VirtualControlContainer adapter.
	/// </summary>
	public class VirtualControlContainerWindowDesigner : FormDesigner
	{
		/// <summary>
		/// Prefix for the trace messages written by InitializeXray.
		/// </summary>
		private const string ClassName = "VirtualControlContainerWindowDesigner";
		/// <summary>
		/// Container being designed. It is set once in Initialize and read by GetControlTargets for
		/// the child target list.
		/// </summary>
		private VirtualControlContainer mVirtualControlContainer;

		/// <inheritdoc />

		public override void Initialize( IComponent component )
		{
			// A component that is not a VirtualControlContainer is rejected before base.Initialize
			// runs or any event is subscribed, so a failed cast leaves no handlers attached.
			mVirtualControlContainer = component as VirtualControlContainer;

			if ( mVirtualControlContainer == null )
			{
				throw new BaseApplicationException( "Component is not a VirtualControlContainer" );
			}

			base.Initialize( component );

			// From here on, window targets created or destroyed inside the container have their
			// designer substitutes added or removed.
			mVirtualControlContainer.TargetCreated += OnTargetCreated;
			mVirtualControlContainer.TargetDestroyed += OnTargetDestroyed;

			// create the running VirtualControlContainer list service

			if ( RunningVirtualControlContainerListService == null )
			{
				// The list service must exist before InitializeXray, which hands
				// RunningVirtualControlContainerListService to the Xray provider, and before
				// AddTarget below. It is created only when the lookup finds none.
				CreateRunningVirtualControlContainerService();
			}

			// Add the running VirtualControlContainer to the Xray service
			// whereever it might be

			if ( ( ( IXrayHost )Adapter ).EnableXrayVision )
			{
				InitializeXray();
			}

			// Add the VirtualControlContainer window to the running list service

			RunningVirtualControlContainerListService.AddTarget( mVirtualControlContainer );

			// add our tabs

			AddTabPages();
		}

		/// <summary>
		/// Called when the target is destroyed.
		/// </summary>
		/// <param name="sender">The object that raised the event.</param>
		/// <param name="e">The event arguments.</param>
		protected virtual void OnTargetDestroyed( object sender, GeneralVirtualTargetEventArgs e )
		{
			// Remove the designer substitute of a destroyed window.

			ITarget target = e.Target as ITarget;

			// Only window targets get substitutes. A target that is already disposed is skipped,
			// so no removal is attempted for it.
			if ( ( target as IWindow != null ) &&
				 !target.IsDisposed )
			{
				TargetDesignerContainer.RemoveDesignerSubstitute( target );
			}
		}

		/// <summary>
		/// Called when the target is created.
		/// </summary>
		/// <param name="sender">The object that raised the event.</param>
		/// <param name="e">The event arguments.</param>
		protected virtual void OnTargetCreated( object sender, GeneralVirtualTargetEventArgs e )
		{
			// if a form window is created, substitute a window designer for it.

			ITarget target = e.Target as ITarget;
			// This is null when e.Parent is not an ITarget, and it is passed on as null to the
			// window designer.
			ITarget parentTarget = e.Parent as ITarget;

			if ( ( target as IWindow != null ) )
			{
				// The substitute is initialized with the target before it is registered, so it is
				// ready when the container hands it out.
				VirtualControlWindowDesigner windowDesigner = new VirtualControlWindowDesigner( parentTarget );
				windowDesigner.Initialize( ( IComponent )target );
				TargetDesignerContainer.AddDesignerSubstitute( target, windowDesigner );
			}
		}

		/// <summary>
		/// Returns Control Type for VirtualControlContainerWindowDesigner
		/// </summary>
		/// <returns>Type of the VirtualControlContainer Control served by this designer</returns>
		public override Type GetControlType()
		{
			return typeof( Form );
		}

		/// <summary>
		/// Indicates whether a new match rule has been created successfully.
		/// </summary>
		/// <param name="control">The control from which to create a match rule.</param>
		/// <param name="provider">The provider to validate the match rule.</param>
		/// <param name="matchRuleOption">Indicate the type of match rule to create.</param>
		/// <returns>true if the match rule is created and validated; otherwise false.</returns>
		public override bool CreateControlMatchRules( IMatchControl control,
												ITargetProvider provider, MatchRuleOption matchRuleOption )
		{
			bool created = false;

			// if Xray is enabled then create a TorrovioId match rule

			if ( ( ( IXrayHost )Adapter ).EnableXrayVision &&
					matchRuleOption != MatchRuleOption.Class &&
					!IsChildOfCloneOrLegacyControl( control as IControl ) )
			{
				// This is reached only when Xray vision is on, the option is not Class, and the
				// control is not a child of a clone or legacy control. The override below makes
				// this a VirtualMatchRules.TorrovioIdMatchRule.
				created = CreateTorrovioIdMatchRule( control, provider );
			}

			// if we could not create a match rule off the top level VirtualControlContainer window, create the VirtualControlContainerWindowTextMatchRule as a fallback

			if ( !created )
			{
				created = CreateWindowTextMatchRule( control, provider );

				if ( !created && ( ( IXrayHost )Adapter ).EnableXrayVision )
				{
					// This runs whenever the window text rule fails with Xray vision on, including
					// when the TorrovioId rule was skipped because of a Class option or a clone or
					// legacy parent.
					AddXrayFallbackError( control as IControl );
				}

				// |= always evaluates its right side, so this chain runs even after the window
				// text rule succeeded, and || stops it at the first success. Example: window text
				// true, .NET name false and class name true give created true, and neither the
				// base class name rule nor the window type rule is tried.
				created |= CreateDotNetControlNameMatchRule( control, provider ) ||
					CreateClassNameMatchRule( control, provider ) ||
					CreateBaseClassNameMatchRule( control, provider ) ||
					CreateWindowTypeMatchRule( control, provider );
			}

			// This is false only when every rule that was attempted failed.
			return created;
		}

		/// <summary>
		/// Override to obtain the actual interrogation target designer at the specified
		/// point if we contain a child virtual control.
		/// </summary>
		/// <param name="point">The screen point to hit test.</param>
		/// <param name="mode">Current interrogation mode (Selection, Highlight, or
		/// InterrogationPage)</param>
		/// <returns> the actual interrogation target designer object
		/// (this if no sub items)</returns>
		public override IInterrogationTargetDesigner GetDesignerAtPoint( Point point, string mode )
		{
			try
			{
				IInterrogationTargetDesigner childDesigner = GetChildDesignerAtPoint( point );

				if ( childDesigner != null )
				{
					// The call recurses into the child, so nested virtual controls resolve to the
					// innermost designer under the point.
					childDesigner = childDesigner.GetDesignerAtPoint( point, mode );
				}
				else
				{
					// No child contains the point, so the container itself is the target.
					childDesigner = this;
				}

				return childDesigner;
			}
			catch ( Exception ex )
			{
				// Any failure, including a null child entry in GetChildDesignerAtPoint, is
				// published and returned as null rather than thrown to the caller.
				Diagnostic.PublishException( ex );
				return null;
			}
		}

		/// <summary>
		/// Returns all targets that are child objects of the virtual control container
		/// and are virtual control targets.
		/// </summary>
		protected virtual IList<IBasicControlTarget> GetControlTargets()
		{
			// The list is built fresh on each call, keeps the VirtualTargets order and drops
			// targets that are not IBasicControlTarget.
			IList<IBasicControlTarget> controls = new List<IBasicControlTarget>();
			foreach ( ITarget target in mVirtualControlContainer.VirtualTargets )
			{
				if ( target as IBasicControlTarget != null )
				{
					controls.Add( target as IBasicControlTarget );
				}
			}
			return controls;
		}

		/// <summary>
		/// Overridden to get the child virtual control designer at the specified point.
		/// </summary>
		/// <param name="point">Hit test point</param>
		/// <returns>designer at point or null if none.</returns>
		protected override IInterrogationTargetDesigner GetChildDesignerAtPoint( Point point )
		{
			IList<IBasicControlTarget> virtualControls = GetControlTargets();

			lock ( ( ( ICollection )virtualControls ).SyncRoot )
			{
				// Iterate through subControls to find target to return

				ITarget foundTarget = null;
				// Area of the current best match; it has meaning only once foundTarget is set.
				int foundArea = 0;
				foreach ( IBasicControlTarget target in virtualControls )
				{
					if ( target == null )
					{
						// When reached through GetDesignerAtPoint, this exception ends the whole
						// hit test and yields null there.
						throw new InvalidCastException( "Child in virtual control list is null!" );
					}

					Rectangle screenRectangle;
					bool visible;

					// Tracks which getter is running, so the warning names the one that threw.
					string methodName = "get_ScreenRectangle";

					try
					{
						screenRectangle = target.ScreenRectangle;
						methodName = "get_Visible";
						visible = target.Visible;
					}
					catch ( Exception ex )
					{
						Exception e = ex;

						// Walks to the innermost exception, so the trace shows the root message
						// rather than a wrapper's.
						while ( e.InnerException != null )
						{
							e = e.InnerException;
						}

						// VirtualObject targets add their object id in hex to the warning, so the
						// failing control can be told apart from the others.
						if ( target is VirtualTargets.VirtualObject )
						{
							VirtualTargets.VirtualObject vo = target as VirtualTargets.VirtualObject;

							Diagnostic.TraceWarning( TraceCategory.ADAPTERS,
								Adapter,
								null,
								String.Format( "VirtualControlContainerWindowDesigner.GetChildDesignerAtPoint: {0} threw an exception for virtual control 0x{1:X}: {2}",
								methodName, vo.Uri.ObjectId, e.Message ) );
						}
						else
						{
							Diagnostic.TraceWarning( TraceCategory.ADAPTERS,
								Adapter,
								null,
								String.Format( "VirtualControlContainerWindowDesigner.GetChildDesignerAtPoint: {0} threw an exception: {1}",
								methodName, e.Message ) );
						}

						// A target whose rectangle or visibility cannot be read is skipped, and
						// the hit test goes on with the rest.
						continue;
					}

					if ( screenRectangle.Contains( point ) )
					{
						// The smallest containing area wins, so a child drawn inside a larger one
						// is chosen. Example: rectangles of 200x100 (area 20000) and 50x20 (area
						// 1000) both hold the point, and the 50x20 target is kept whichever comes
						// first.
						int area = screenRectangle.Width * screenRectangle.Height;
						// An invisible target is never chosen. With equal areas, the strict
						// less-than keeps the earlier target.
						if ( ( foundTarget == null || area < foundArea ) && visible )
						{
							foundTarget = target;
							foundArea = area;
						}
					}
				}

				if ( foundTarget != null )
				{
					// The as cast gives null when the designer found is not an
					// IInterrogationTargetDesigner.
					return TargetDesignerContainer.GetDesigner( foundTarget ) as IInterrogationTargetDesigner;
				}
			}
			return null;
		}

		/// <summary>
		/// Add the tabs, if any, that are supported by a designer
		/// </summary>
		protected virtual void AddTabPages()
		{
			// The tab controller is resolved through the adapter's site, not through this
			// designer's own service lookup.
			IDynamicTabController dynamicTabController =
				( ( IComponent )Adapter ).Site.GetService<IDynamicTabController>( true );

			// need to add new rectangle tab type for virtual system because they are not
			// real IControl objects and therefore not handled by VirtualControlContainerDesigner
			// as rectangles.

			dynamicTabController.AddDesignerTab( DynamicDesignerTabType.Rectangles );
		}

		/// <inheritdoc />

		protected override bool CreateTorrovioIdMatchRule( IMatchControl control, ITargetProvider provider )
		{
			// This puts the virtual-specific TorrovioId rule in place, and CreateControlMatchRules
			// tries it first when Xray vision is on.
			return CreateAndValidateMatchRule( typeof( VirtualMatchRules.TorrovioIdMatchRule ), control, provider );
		}

		#region Xray

		private void InitializeXray()
		{
			// if the application provider for director applications is not already added onto the
			// Xray applications service, then create if needed and add it

			RaltaRix.Services.IXrayApplicationsService xrayApplicationsService =
				GetService( typeof( RaltaRix.Services.IXrayApplicationsService ) ) as RaltaRix.Services.IXrayApplicationsService;

			// The applications service is created only when the lookup finds none, and the new one
			// is registered on the top service container for later lookups.
			if ( xrayApplicationsService == null )
			{
				xrayApplicationsService = new XrayApplicationsService();
				TopServiceContainer.AddService( typeof( RaltaRix.Services.IXrayApplicationsService ), xrayApplicationsService );
				Diagnostic.TraceInfo( TraceCategory.XRAY,
					Adapter, null,
					ClassName + ".InitializeXray: Added XrayApplicationsService service to Adapter's Service Container" );
			}

			VirtualXrayApplicationProvider virtualXrayApplicationProvider =
				xrayApplicationsService.GetApplicationProvider( typeof( VirtualXrayApplicationProvider ) ) as VirtualXrayApplicationProvider;

			// The virtual provider is likewise created only when missing. Either way, the running
			// list service is then attached to the provider.
			if ( virtualXrayApplicationProvider == null )
			{
				virtualXrayApplicationProvider = new VirtualXrayApplicationProvider();
				xrayApplicationsService.AddApplicationProvider( virtualXrayApplicationProvider );
				Diagnostic.TraceInfo( TraceCategory.XRAY,
					Adapter, null,
					ClassName + ".InitializeXray: Added VirtualXrayApplicationProvider to X-ray Applications Service" );
			}

			// add the VirtualControlContainers running service into the provider

			virtualXrayApplicationProvider.AddContainerListService( RunningVirtualControlContainerListService );
		}

		#endregion Xray

		#region CreateMatchRules

		/// <summary>
		/// If the target VirtualControlContainer contains a non-null and non-empty NativeWindowName
		/// attribute property, then add a new VirtualMatchRules.VirtualControlContainerNativeWindowNameMatchRule object onto the Control's MatchRules.
		/// </summary>
		/// <param name="control">control to create match rule</param>
		/// <param name="provider">provider to create match rule</param>
		/// <returns>true if a valid match rule was created</returns>
		private bool CreateVirtualControlContainerNativeWindowNameMatchRule( IMatchControl control, ITargetProvider provider )
		{
			bool created = false;

			IVirtualControlContainer virtualControlContainer = ( ( control as IControl ).Target as IVirtualControlContainer );

			if ( virtualControlContainer != null )
			{
				string nativeWindowName = virtualControlContainer.NativeWindowName;

				if ( ( nativeWindowName != null ) &&
					( nativeWindowName.Trim() != "" ) )
				{
					created = CreateAndValidateMatchRule( typeof( VirtualMatchRules.VirtualControlContainerNativeWindowNameMatchRule ), control, provider );
				}
			}

			return created;
		}

		#endregion CreateMatchRules

		/// <summary>
		/// Create the running VirtualControlContainer list service on the Adapter service container
		/// </summary>
		private void CreateRunningVirtualControlContainerService()
		{
			// A new list service is registered under the closed generic interface type, the same
			// key that RunningVirtualControlContainerListService looks up.
			Adapters.Design.IRunningTargetListService<VirtualControlContainer> virtualControlContainerListService =
				new RaltaRix.Adapters.Design.RunningTargetListService<VirtualControlContainer>();

			// Add the running VirtualControlContainer list service to the Adapter's service container
			TopServiceContainer.AddService( typeof( RaltaRix.Adapters.Design.IRunningTargetListService<VirtualControlContainer> ),
				virtualControlContainerListService );
		}
		#region Private properties

		/// <summary>
		/// Private IServiceContainer property
		/// </summary>
		private IServiceContainer TopServiceContainer
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				// The container is looked up from the adapter's site on each access. If it is
				// missing, ServiceNotAvailableException is thrown instead of returning null.
				System.ComponentModel.Design.IServiceContainer serviceContainer =
					( ( IComponent )Adapter ).Site.GetService( typeof( IServiceContainer ) ) as IServiceContainer;

				if ( serviceContainer == null )
				{
					throw new ServiceNotAvailableException( typeof( System.ComponentModel.Design.IServiceContainer ) );
				}

				return serviceContainer;
			}
		}

		/// <summary>
		/// Private property for the running VirtualControlContainer list service object
		/// </summary>
		private RaltaRix.Adapters.Design.IRunningTargetListService<VirtualControlContainer>
					RunningVirtualControlContainerListService
		{
			get
			{
				// This is null until a list service is registered, and Initialize relies on that
				// to decide whether to create one.
				return GetService( typeof( RaltaRix.Adapters.Design.IRunningTargetListService<VirtualControlContainer> ) )
					as RaltaRix.Adapters.Design.IRunningTargetListService<VirtualControlContainer>;
			}
		}

		#endregion Private properties
	}
}
