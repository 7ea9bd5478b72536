/*
 * Exposes a Siebel OpenUI view as a web control and relays its reload notifications. GetTargets
 * resolves the target for the document's current view and offers it as the only candidate. When no
 * view target exists, it traces the fact and returns null. On attach, a SiebelOpenUIViewTarget's
 * ViewReloaded event is hooked to OnViewReloaded, which re-fires the same args as this control's
 * ViewReloaded. Detach removes that hook before the base detach runs.
 */
using System.Drawing.Design;
using System.ComponentModel;
using RaltaRix.TypeManagement;
using RaltaRix.Design;
using RaltaRix.Diagnostics;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Web.WebBase;
using RaltaRix.Adapters.Web.WebBase.Controls;
using RaltaRix.Adapters.Web.WebBase.Targets;
using RaltaRix.Adapters.Web.SiebelOpenUI.Targets;

namespace RaltaRix.Adapters.Web.SiebelOpenUI.Controls
{
	public class SiebelOpenUIViewControl : RaltaRix.Adapters.Web.WebBase.Controls.WebControl, RaltaRix.Adapters.Web.WebBase.IWebTargetProvider
	{


		#region events
		private static readonly object ViewReloadedEvent = new object();

		[MemberAlias("Siebel.ViewReloaded"),
		Description("Occurs when a Siebel OpenUI view is reloaded."),
		MemberVisibility( MemberVisibilityLevel.LocalComputer )]
		public event SiebelOpenUIViewReloadedEventHandler ViewReloaded
		{
			add
			{
				this.Events.AddHandler(ViewReloadedEvent, value);
			}
			remove
			{
				this.Events.RemoveHandler(ViewReloadedEvent, value);
			}
		}
		#endregion

		#region Control Implementation

		public System.Collections.ICollection GetTargets(VirtualHtmlDocumentTarget document)
		{
			SiebelOpenUIViewTarget viewTarget = SiebelOpenUIHelper.GetTargetForCurrentView(document);
			if(viewTarget != null)
			{
				// target for wrappers of SiebelOpenUI
				return new VirtualHtmlElementTarget[]{viewTarget};
			}

			// Null tells the caller there is nothing to match against, and the trace records why.
			Diagnostic.TraceInfo( TraceCategory.WEB, this.Adapter, null, "NO target found for current view" );
			return null;
		}

		public override bool MatchInProcess(ITargetProvider provider)
		{
			return true;
		}

		#endregion

		/// <summary>
		/// Forwards the target's args unchanged, so subscribers to this control receive the same
		/// object the view target raised.
		/// </summary>
		protected void OnViewReloaded(object sender, SiebelOpenUIViewReloadedEventArgs args)
		{
			FireEvent(ViewReloadedEvent, args);
		}

		protected override void AttachTarget(ITarget target)
		{
			// Other target types are still attached through the base call but get no reload relay.
			SiebelOpenUIViewTarget siebelTarget = target as SiebelOpenUIViewTarget;
			if(siebelTarget != null)
			{
				siebelTarget.ViewReloaded += new SiebelOpenUIViewReloadedEventHandler(OnViewReloaded);
			}

			base.AttachTarget (target);
		}

		protected override void DetachTarget()
		{
			// Unhooking happens before the base detach, mirroring the attach order in reverse.
			SiebelOpenUIViewTarget siebelTarget = this.Target as SiebelOpenUIViewTarget;
			if(siebelTarget != null)
			{
				siebelTarget.ViewReloaded -= new SiebelOpenUIViewReloadedEventHandler(OnViewReloaded);
			}

			base.DetachTarget ();
		}
	}
}

namespace RaltaRix.Adapters.Web.SiebelOpenUI.Targets
{
	public delegate void SiebelOpenUIViewReloadedEventHandler(object sender, SiebelOpenUIViewReloadedEventArgs args);
}
