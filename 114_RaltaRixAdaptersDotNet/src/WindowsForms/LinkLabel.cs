/*
 * Implements ILinkLabelTarget over a virtual label. Initialize picks the ILinkLabel out of the
 * supplied virtual controls, and it must run before LinkClick is subscribed or PerformLinkClick is
 * called, because mLinkLabelControl is unset until then. The control's LinkClick is hooked once,
 * when the first local handler is added, and each click it reports reaches local handlers as
 * LinkClickEventArgs.
 */
namespace RaltaRix.Adapters.DotNet.WindowsForms
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;

	using RaltaRix;
	using RaltaRix.Adapters.Virtual;
	using RaltaRix.Adapters.Virtual.VirtualTargets;
	using RaltaRix.Adapters.Windows;
	using RaltaRix.Adapters.Windows.WindowsTargets;
	using RaltaRix.Adapters.DotNet.Interfaces;
	using RaltaRix.Design;
	using RaltaRix.Diagnostics;
	using RaltaRix.TypeManagement;

	using Torrovio.Remoting;

	[Designer("RaltaRix.Adapters.DotNet.WindowsForms.Design.LinkLabelDesigner,RaltaRix.Adapters.DotNet.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
	[ToolboxBitmapAttribute(typeof(System.Windows.Forms.LinkLabel))]
	public class LinkLabel : VirtualLabel, ILinkLabelTarget
	{
		#region Fields
		protected ILinkLabel mLinkLabelControl;
		protected static readonly object LinkClickEvent = new object();
		#endregion
		#region Required
		public override void Initialize(IpcUri uri, object[] virtualControls, IVirtualControlContainer container)
		{
			base.Initialize(uri, virtualControls, container);
			this.mLinkLabelControl = (ILinkLabel)VirtualControl.GetIVirtualControl(virtualControls);
		}
		#endregion

		[Description(@"Occurs when a link is clicked.")]
		public event LinkLabelTargetEventHandler LinkClick
			{
				add
					{
						AddEventHandler(LinkClickEvent, value);
						// SubscribedEvents ensures the control's event is hooked only once,
						// however many local handlers are added.
						if(!SubscribedEvents.Contains(LinkClickEvent))
							{
								mLinkLabelControl.LinkClick += new LinkClickEventDelegate(LinkLabelClickEventHandler);
								SubscribedEvents.Add(LinkClickEvent);
							}
					}

				remove
					{
						RemoveEventHandler(LinkClickEvent, value);
						if(!IsEventHandlerRegister(LinkClickEvent) && SubscribedEvents.Contains(LinkClickEvent))
							{
								// While the container is being destroyed, the unhook from the
								// control is skipped, but the key is still removed from
								// SubscribedEvents.
								if(!mVirtualControlContainer.IsDestroying)
									mLinkLabelControl.LinkClick -= new LinkClickEventDelegate(LinkLabelClickEventHandler);
								SubscribedEvents.Remove(LinkClickEvent);
							}
					}
			}

		protected virtual bool LinkLabelClickEventHandler(string link)
			{
				FireEvent(LinkClickEvent, new LinkClickEventArgs(link));
				// Always returns false after the event has been fired.
				return false;
			}

		public void PerformLinkClick(string link)
			{
				// Passes mObjectId by reference, together with the link text.
				mLinkLabelControl.PerformLinkClick(ref mObjectId, link);
			}
	}
}
