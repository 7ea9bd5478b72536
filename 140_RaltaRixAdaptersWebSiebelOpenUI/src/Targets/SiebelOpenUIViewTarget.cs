/*
 * Binds an automation target to a single Siebel view through its virtual interface, and keeps that
 * binding in step as views load and reload. Initialize subscribes to view-load notifications and
 * to the document's parent resolution, so HTML elements that the view reports as its own children
 * get this target as their parent. Attach records the view's unique identifier. Each later view
 * load is compared with it: loading a different view detaches the control, while a repeat load of
 * the same view raises ViewReloaded, whose args let handlers ask for detachment. Initialize must
 * run before the other members, because it sets up both subscriptions and the last-loaded name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

using RaltaRix.Design;
using RaltaRix.Diagnostics;
using Torrovio.Remoting;
using RaltaRix.Virtual.Web.Interfaces;
using RaltaRix.Virtual.Web.SiebelOpenUI.Interfaces;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Adapters.Virtual.VirtualTargets;
using RaltaRix.Adapters.Web.SiebelOpenUI.Controls;
using RaltaRix.Adapters.Web.WebBase;
using RaltaRix.Adapters.Web.WebBase.Controls;
using RaltaRix.Adapters.Web.WebBase.Targets;
using RaltaRix.Adapters.Windows;


namespace RaltaRix.Adapters.Web.SiebelOpenUI.Targets
{
	/// <summary>
	/// Represents a 'view' automation context for a Siebel Open UI application.
	/// </summary>
	/// <remarks>
	/// <para>The <c>SiebelOpenUIViewTarget</c> target is the primary target for accessing the Siebel application structure. It
	/// represents the logical unit of a single Siebel view and exposes access to the <seealso cref="SiebelList"/> and
	/// <seealso cref="SiebelNavControl"/> elements of a view.</para>
	/// </remarks>
	[Designer(@"RaltaRix.Adapters.Web.SiebelOpenUI.Design.SiebelOpenUIViewDesigner,RaltaRix.Adapters.Web.SiebelOpenUI.Design", @"RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
	public class SiebelOpenUIViewTarget : SiebelOpenUIHtmlTarget<IVirtualSiebelView>
	{
		#region Fields (3) 

		/// <summary>
		/// Identifies the <see cref="SiebelOpenUIViewTarget.ViewReloaded"/> event.
		/// </summary>
		protected static readonly object ViewReloadedEvent = new object();
		
		
		/// <summary>
		/// The name of the Siebel view matched by this target (for both view loaded / reloaded events).
		/// </summary>
		private string mMatchedViewName;

		/// <summary>
		/// The name of the siebel view that was last loaded (fired from event handler).
		/// </summary>
		private string mLastLoadedViewName;

		#endregion Fields 

		#region Public Members (7) 
		/// <summary>
		/// Overrides initialize to subscribe the ViewLoaded event on the virtual interface and the document's resolve parent handler.
		/// </summary>  
		public override void Initialize(IpcUri uri, object[] virtualControls, IVirtualControlContainer container)
		{
			base.Initialize(uri, virtualControls, container);
			
			// The handler stays subscribed for the target's lifetime, so load notifications arrive
			// whether the target is attached or detached.
			mVirtualInterface.ViewLoaded += OnViewLoaded;
			
			// hook into document resolve parent handler, to resolve element parents if we have a child HTML element target			
			Document.SubscribeResolveParent(ResolveParentHandler);
			
			// Starting from an empty string rather than null lets OnViewLoaded call Equals on this
			// field safely on the first load.
			mLastLoadedViewName = String.Empty;
		}
		/// <summary>
		/// Get the text associated with the objects "Name" property in Siebel.
		/// </summary>		
		public string GetSiebelName()
		{
			//no cache
			return mVirtualInterface.GetSiebelName(ref mObjectUri);
		}
		/// <summary>
		/// Get the "ViewTitle" property for this Siebel view.
		/// </summary>		
		public string GetViewTitle()
		{
			//no cache
			return mVirtualInterface.GetViewTitle(ref mObjectUri);
		}
		/// <summary>
		/// Gets a unique identifier for this view
		/// </summary>
		/// <returns>The unique identifier of this view.</returns>
		public string GetUniqueViewIdentifier()
		{
			//no cache
			return mVirtualInterface.GetUniqueViewIdentifier(ref mObjectUri);
		}
		
		/// <summary>
		/// Overridden IParent::GetTargets entry point; searches for child targets based on the specified control.
		/// </summary>
		/// <param name="control">The control to locate a target for.</param>
		/// <returns>The candidate targets for the control, or null if the control type is not supported.</returns>
		public override ICollection GetTargets(IControl control)
		{
			// Only list and nav controls are resolved through the view itself; each branch asks
			// the virtual interface for candidates scoped to the view that is currently loaded.
			if(control is SiebelList)
			{
				IVirtualHtmlCollection virtualHtmlCollection = mVirtualInterface.GetListTargetsForCurrentView(ref mObjectUri);
				return new VirtualHtmlCollection(virtualHtmlCollection, Document.Browser, false);
			}
			else if(control is SiebelNavControl)
			{
				IVirtualHtmlCollection virtualHtmlCollection = mVirtualInterface.GetNavTargetsForCurrentView(ref mObjectUri);
				return new VirtualHtmlCollection(virtualHtmlCollection, Document.Browser, false);
			}
			else if(control is WebControl)
			{
				//changed from Document/this to allow filtering for xray (XrayEnabled)
				return ((ITargetProvider)this.Document).GetTargets(control);
			}

			// Controls that are not list, nav or web controls get no candidates from this target.
			return null;
		}
		
		/// <summary>
		/// Attach this target; detaches the currently attached control first if this target is already attached.
		/// </summary>
		/// <param name="control">The control to attach.</param>
		public override void Attach(IControl control)
		{
			// A target holds one control at a time, so a second Attach takes the target away from
			// its earlier control instead of failing.
			if(IsAttached)
			{
				Diagnostic.TraceWarning(TraceCategory.WEB, Adapter, this, @"SiebelOpenUIViewTarget.Attach: Target is already attached to another control, detaching from original control.");
				Control.Detach(true);
			}

			// The view identifier is read after the base attach, and it is later compared with the
			// names passed to OnViewLoaded to tell a refresh from navigation.
			base.Attach(control);

			//set the matched view name
			mMatchedViewName = GetUniqueViewIdentifier();
		}

		/// <summary>
		/// Detach this target.
		/// </summary>
		public override void Detach()
		{
			// After this, mMatchedViewName is empty, so while detached no non-empty view name
			// counts as a refresh.
			base.Detach();

			//clear matched view name
			mMatchedViewName = String.Empty;
		}

		/// <summary>
		/// Occurs when the attached Siebel view has been reloaded.
		/// </summary>
		/// <remarks>
		/// <para>Handlers can set <see cref="SiebelOpenUIViewReloadedEventArgs.RematchOnReload"/> to have the attached control
		/// detached so that it can be re-matched to the reloaded view.</para>
		/// </remarks>
		public event SiebelOpenUIViewReloadedEventHandler ViewReloaded
		{
			// The first handler added puts the event key into SubscribedEvents; the Contains check
			// stops the key being listed twice.
			add
			{
				AddEventHandler(ViewReloadedEvent, value);

				if(!SubscribedEvents.Contains(ViewReloadedEvent))
				{
					SubscribedEvents.Add(ViewReloadedEvent);
				}
			}
			remove
			{
				RemoveEventHandler(ViewReloadedEvent, value);

				// The key is only dropped once no handlers remain, so removing one of several
				// handlers keeps the event subscribed.
				if(!IsEventHandlerRegister(ViewReloadedEvent) && SubscribedEvents.Contains(ViewReloadedEvent))
				{
					SubscribedEvents.Remove(ViewReloadedEvent);
				}
			}
		}

		#endregion Public Members 
		
		#region Non-Public Members (2) 
		/// <summary>
		/// Runs for each element whose parent the document is resolving; it claims the element only
		/// if the virtual interface confirms the element's native node lies inside this view.
		/// </summary>
		private void ResolveParentHandler(Object sender, WebBase.Targets.ResolveParentEventArgs args)
		{
			//if we are in Xray mode then we don't want to alter the normal parent <--> child relationship
			if(!Adapter.EnableXrayVision)
			{
				// A null target is ignored and leaves args.ParentTarget unchanged, so the
				// document's default parent stands.
				var elementTarget = args.Target;

				if(elementTarget != null && mVirtualInterface.IsElementViewChild(ref mObjectUri, elementTarget.NativeElement))
				{
					//if we have a valid html element then it is our child - resolve this target as it's parent
					args.ParentTarget = this;
				}
			}
		}

		/// <summary>
		/// Called by the virtual interface whenever a Siebel view loads; viewName is matched
		/// against the identifier recorded at Attach.
		/// </summary>
		private bool OnViewLoaded(String viewName)
		{
			if(viewName == null)
			{
				throw new ArgumentNullException(@"viewName");
			}

			//determine if we are refreshing the same view or have navigated to a new view
			bool isRefresh = viewName == mMatchedViewName;

			// The == test above is an exact, case-sensitive match, while the last-loaded check
			// below ignores case.
			Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, this, String.Format(@"SiebelOpenUIViewTarget.OnViewLoaded: Event fired on {0} [{1} {2} {3}] while control is currently {4}",
					isRefresh ? @"same view" : @"new view", viewName, isRefresh ? @"==" : @"!=", mMatchedViewName, IsAttached ? @"attached" : @"detached"));

			//handle send view reloaded event
			if(IsAttached)
			{
				// Example: attached with matched name "A". If "B" loads, the control is detached.
				// If "A" loads and the previous load was also "A", ViewReloaded fires. If "A"
				// loads but the previous load was "B", nothing happens to the control.
				if(!isRefresh)
				{
					//if this is not a refresh, we've navigated to a different view and this control should be detached
					//so that it can be (re)attached to a target of the correct view
					 Control.Detach(true);
				}
				//if a refresh, only handle rebind if the previously loaded view equals the new view; otherwise ignore the event
				else if(mLastLoadedViewName.Equals(viewName,StringComparison.InvariantCultureIgnoreCase))
				{
					//handle send reloaded event and respect the consumer result from that event
					var args = new SiebelOpenUIViewReloadedEventArgs(false);
					// Handlers run here with RematchOnReload false; the flag is read only after
					// FireEvent returns, so only values set during this call count.
					FireEvent(ViewReloadedEvent, args);

					//if required, disconnect the target so it can be re-bound
					if(args.RematchOnReload)
					{
						Control.Detach(true);
					}
				}

			}

			// The last-loaded name is updated on every load, attached or not, so the next refresh
			// check compares against the view that loaded most recently.
			mLastLoadedViewName = viewName;

			//fire subclassed event
			Document.HandleDocumentChange(HtmlDocumentPendingChangeType.ElementRemoved | HtmlDocumentPendingChangeType.ElementAdded, DateTime.Now);

			// Every load marks elements as both removed and added on the document, whichever
			// branch ran, and the method always reports true.
			return true;
		}
		#endregion Non-Public Members 
	}

	/// <summary>
	/// Used by SiebelOpenUIViewTarget to indicate whether the target should be detached after being reloaded.
	/// </summary>
	/// <remarks>
	/// <para>This event is fired when the attached view is reloaded. By default, where the <see cref="SiebelOpenUIViewReloadedEventArgs.RematchOnReload"/>
	/// property is False, the target stays attached; if the consumer sets it to True, the control is detached so it can be re-matched.</para>
	/// </remarks>
	public class SiebelOpenUIViewReloadedEventArgs : EventArgs
	{
		#region Constructors (1) 

		/// <summary>
		/// Initializes an instance of the <see cref="SiebelOpenUIViewReloadedEventArgs"/> type.
		/// </summary>
		public SiebelOpenUIViewReloadedEventArgs(bool rematchOnReload = false)
		{
			// The default of false keeps the target attached unless a handler opts in to
			// re-matching.
			RematchOnReload = rematchOnReload;
		}

		#endregion Constructors 

		#region Properties (1) 

		/// <summary>
		/// Gets or sets a value indicating whether the RaltaRix Target should be re-matched to the new Siebel view.
		/// </summary>
		/// <remarks>
		/// <para>By default this property is False and the existing target is retained.
		/// Setting it to True detaches the control so it can be re-matched.</para>
		/// </remarks>
		public bool RematchOnReload { get; set; }

		#endregion Properties 
	}
}
