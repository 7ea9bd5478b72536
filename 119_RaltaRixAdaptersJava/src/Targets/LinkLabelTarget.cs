/*
 * Exposes a link label as a label target that can click a link and raise LinkClick events. The
 * link label interface comes from GetIVirtualControl after base initialization. Clicks are
 * forwarded with mObjectId by reference. The LinkClick event subscribes to the remote control on
 * the first handler and unsubscribes when the last handler leaves. Each remote click is re-raised
 * as a LinkClickEventArgs holding the link.
 */
using System;
using RaltaRix.Adapters.Targets;
using RaltaRix.Adapters.Windows.Targets;
using Torrovio.Remoting;
using RaltaRix.Adapters.Virtual;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing.Design;
using RaltaRix.Design;
using RaltaRix.Interop;

using RaltaRix.Adapters.Windows;
using RaltaRix.Interop.External;
using RaltaRix.Interop.External.Windows;

using Torrovio.Interop;
using RaltaRix.Adapters.Virtual.VirtualTargets;


using System.Collections.Generic;
using RaltaRix.Adapters.Java.Interfaces;
using Label = System.Windows.Forms.Label;

namespace RaltaRix.Adapters.Java.Targets
{
    [Designer("RaltaRix.Adapters.Java.Design.LinkLabelDesigner,RaltaRix.Adapters.Java.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]

    [ToolboxBitmap(typeof(System.Windows.Forms.LinkLabel))]
    public class LinkLabelTarget : VirtualLabel, ILinkLabelTarget
    {
        protected IVirtualLinkLabel mLinkLabelControl;
        protected static readonly object LinkClickEvent = new object();

        public override void Initialize(IpcUri uri, object[] virtualControls, IVirtualControlContainer container)
        {
            // Base initialization runs first here, before the link label control is taken from the
            // list.
            base.Initialize(uri, virtualControls, container);
            // The cast throws if GetIVirtualControl returns an object that is not an
            // IVirtualLinkLabel.
            mLinkLabelControl = (IVirtualLinkLabel)GetIVirtualControl(virtualControls);
        }

        public void PerformLinkClick(string link)
        {
            mLinkLabelControl.PerformLinkClick(ref mObjectId, link);
        }

        [Description("Occurs when a link is clicked.")]
        public event LinkLabelTargetEventHandler LinkClick
        {
            add
            {
                AddEventHandler(LinkClickEvent, value);
                // Only the first handler subscribes to the remote control. SubscribedEvents
                // records that this was done.
                if (SubscribedEvents.Contains(LinkClickEvent) == false)
                {
                    mLinkLabelControl.LinkClick += new LinkClickEventDelegate(LinkLabelClickEventHandler);
                    this.SubscribedEvents.Add(LinkClickEvent);
                }
            }
            remove
            {
                RemoveEventHandler(LinkClickEvent, value);
                // Only when the last handler has gone is the remote subscription dropped. While
                // the container is being destroyed, the remote call is skipped but the bookkeeping
                // is still cleared.
                if (!IsEventHandlerRegister(LinkClickEvent) && SubscribedEvents.Contains(LinkClickEvent) == true)
                {
                    if (!mVirtualControlContainer.IsDestroying)
                    {
                        mLinkLabelControl.LinkClick -= new LinkClickEventDelegate(LinkLabelClickEventHandler);
                    }
                    SubscribedEvents.Remove(LinkClickEvent);
                }
            }
        }

        /// <summary>
        /// Can be overridden. It always returns false to the remote side after raising the event.
        /// </summary>
        protected virtual bool LinkLabelClickEventHandler(String link)
        {
            FireEvent(LinkClickEvent, new LinkClickEventArgs(link));
            return false;
        }
    }
}
