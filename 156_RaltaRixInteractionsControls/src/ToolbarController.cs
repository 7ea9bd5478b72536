/*
 * Switches the client toolbar between its view types by starting a reserved task on the
 * interaction host. OnDeserializationComplete fetches the host from the site and skips that in
 * design or build mode, so SetViewType only works on a runtime-sited instance after
 * deserialization; otherwise it throws.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using RaltaRix;
using RaltaRix.Configuration;
using RaltaRix.Diagnostics;
using RaltaRix.Serialization;
using RaltaRix.TypeManagement;
using RaltaRix.Automation;

using System.Drawing;
using RaltaRix.Design;

namespace RaltaRix.Interactions.Controls
{
	/// <summary>
	/// Exposes actions on the Toolbar that are are available to be performd on the client Toolbar control in an interaction.
	/// Currently this control only has the ability to call SetViewType().
	/// </summary>
	[ToolboxBitmapAttribute(typeof(RaltaRix.Interactions.Controls.ToolbarController), "ToolbarController.bmp")]
	public class ToolbarController : Component, IPostDeserialization
	{
		private const string NO_INTERACTION_HOST_ERROR = "Do not have a reference to InteractionHost";

		protected IInteractionHost mInteractionHost;

		/// <summary>
		/// Invoked on the toolbar control to implement switching between Toolbar's pre-defined ToolbarViewTypes.
		/// </summary>
		[MemberVisibility(MemberVisibilityLevel.PUBLIC)]
		public void SetViewType(ToolbarViewType viewType)
		{
			if (mInteractionHost == null)
			{
				throw new ApplicationException(NO_INTERACTION_HOST_ERROR);
			}

			// The view type is sent by its enum name under the key ViewType; for example
			// ToolbarViewType.Slim becomes "Slim".
			System.Collections.Generic.Dictionary<string, object> parameters =
				new Dictionary<string, object>() { { "ViewType", viewType.ToString() } };

			//raise the client physical task __SetViewType which the Toolbar control understands
			mInteractionHost.StartTask("__SetViewType", parameters);
		}

		/// <summary>
		/// Implements IPostDeserialization.OnDeserializationComplete()
		/// </summary>
		[MemberVisibility(MemberVisibilityLevel.PROTECTED)]
		public virtual void OnDeserializationComplete(object sender)
		{
			// An unsited instance throws even at design time, since the design-mode check itself
			// needs Site.
			if (Site == null) throw new ApplicationException("Component is not sited");

			//skip further setup if we are in design mode
			if (Site.DesignMode || ComponentSite.InBuildMode(this)) return;

			// The host is fetched once here and kept for every later SetViewType call.
			mInteractionHost = Site.GetService(typeof(IInteractionHost)) as IInteractionHost;

			if (mInteractionHost == null)
			{
				throw new ApplicationException("Could not get IInteractionHost");
			}
		}
	}
}
