/*
 * Wraps a Siebel OpenUI navigation target as a web control and routes its child controls to it.
 * GetAllowedTargetType limits the element to SiebelOpenUINavTarget, which NavTarget and NavStyle
 * read back. On attach, SiebelNavItem children bind directly to this control's target, and other
 * children go through the matching service. GetTargets asks the current view's target for this
 * control's targets, or returns null when no view target is found.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using RaltaRix.Adapters;
using RaltaRix.Design;
using RaltaRix.Virtual;
using RaltaRix.TypeManagement;
using RaltaRix.Adapters.Virtual.VirtualTargets;
using RaltaRix.Adapters.Web.WebBase;
using RaltaRix.Adapters.Web.WebBase.Controls;
using RaltaRix.Adapters.Web.WebBase.Targets;
using RaltaRix.Adapters.Web.SiebelOpenUI.Targets;
using RaltaRix.Virtual.Web.SiebelOpenUI.Interfaces;

namespace RaltaRix.Adapters.Web.SiebelOpenUI.Controls
{
	[Designer("RaltaRix.Adapters.Web.SiebelOpenUI.Design.SiebelOpenUINavControlDesigner,RaltaRix.Adapters.Web.SiebelOpenUI.Design", typeof(System.ComponentModel.Design.IDesigner))]
	public class SiebelNavControl : WebControl, RaltaRix.Adapters.Web.WebBase.IWebTargetProvider
	{

		#region SiebelNavEventArgs class
		/// <summary>
		/// Passed to Navigating and Navigated handlers. Caption stays null when the one-argument
		/// constructor is used.
		/// </summary>
		public class SiebelNavEventArgs : CancelEventArgs
		{
			private string mData;
			private string mCaption;

			public SiebelNavEventArgs(string data)
			{
				mData = data;
			}

			public SiebelNavEventArgs(string data, string caption)
			{
				mData = data;
				mCaption = caption;
			}
		
			public string Data
			{
				get { return mData; }
			}

			public string Caption
			{
				get { return mCaption; }
			}
		}

		public delegate void SiebelNavEventHandler(object sender, SiebelNavEventArgs args);
		#endregion
		
		public SiebelOpenUINavTarget NavTarget
		{
			get { return Element as SiebelOpenUINavTarget; }
		}
		
		public override bool MatchInProcess(ITargetProvider provider)
		{
			return true;
		}

		protected override System.Type GetAllowedTargetType()
		{
			return typeof(SiebelOpenUINavTarget);
		}

		/// <summary>
		/// Calls VerifyElement before reading NavTarget, so it is not meant to be read while no
		/// element is attached.
		/// </summary>
		protected SiebelNavStyle NavStyle
		{
			get
			{
				this.VerifyElement();
				return this.NavTarget.NavStyle;
			}
		}

		protected override void AttachControls(ITarget target)
		{
			foreach(IControl c in Controls)
			{
				// Nav items bind to the control's own target instead of being matched. Other
				// children are matched only when the target is an ITargetProvider, and are left
				// unattached otherwise.
				if(c  is SiebelNavItem)
				{
					c.Attach(this.Target);
				}
				else if(Target is ITargetProvider)
				{
					this.MatchingService.MatchControl(c, (ITargetProvider)Target, false);
				}
			}
		}

		public System.Collections.ICollection GetTargets(VirtualHtmlDocumentTarget document)
		{
			System.Collections.ICollection targets = null;
			SiebelOpenUIViewTarget viewTarget = SiebelOpenUIHelper.GetTargetForCurrentView(document);
			if(viewTarget != null)
			{
				targets = viewTarget.GetTargets(this);
			}

			return targets;
		}
	}
}
