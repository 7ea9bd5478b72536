/*
 * Extends the Label translator for LinkLabel controls, swapping in the ILinkLabel interface and a
 * target type from the DotNet adapters. Clicks travel both ways. PerformLinkClick finds links by
 * their visible text and raises the control's protected click routine through reflection.
 * OnLinkClicked, hooked by SubscribeToEvents, reports any click back as a named LinkClick event
 * carrying that text. Subscription chains to the base, so the Label and Control events stay wired
 * as well.
 */
using System;
using Torrovio.Remoting;
using System.Reflection;
using System.Windows.Forms;
using RaltaRix.Virtual.Interfaces;
using RaltaRix.Translators.DotNet.Virtual;
using RaltaRix.Adapters.DotNet.Interfaces;

namespace RaltaRix.Translators.DotNet.WindowsForms
{
    /// <summary>
    /// Translator for the Windows Forms LinkLabel control.
    /// </summary>
    /// <remarks>
    /// Inherits Label and Control
    /// Implements IVirtualLabel and IVirtualControl
    /// </remarks> 
    public class LinkLabelTranslator : LabelTranslator, ILinkLabel
    {
        #region constructor
        public LinkLabelTranslator(RaltaRix.Translators.DotNet.Virtual.CVirtualBroker virtualBroker, Torrovio.Remoting.IInvokeManagementService invokeManagementService)
            : base(virtualBroker, invokeManagementService)
        {
        }
        #endregion //constructor

        #region ITranslator overrides

        /// <summary>
        /// Narrower than LabelTranslator.Supports: a plain Label gives false here.
        /// </summary>
        public override bool Supports(object o)
        {
            if (o == null)
            {
                return false;
            }
            if (o is LinkLabel)
            {
                return true;
            }
            return false;
        }

        public override string VirtualInterfaceTypeName(object o)
        {
            if (Supports(o))
                return "RaltaRix.Adapters.DotNet.Interfaces.ILinkLabel,RaltaRix.Adapters.DotNet.Interfaces";
            return string.Empty;

        }

        public override string TargetTypeName(object o)
        {
            if (Supports(o))
                return @"RaltaRix.Adapters.DotNet.WindowsForms.LinkLabel, RaltaRix.Adapters.DotNet";
            return string.Empty;
        }

        #endregion // ITranslator overrides

        #region ILinkLabel interface implementation

        #region ILinkLabel methods

        // Follows the link labelled linkText
        public virtual void PerformLinkClick(ref ObjectUri o, string linkText)
        {
            // An id that does not resolve to a LinkLabel raises ArgumentNullException.
            LinkLabel ctrl = Broker.GetObjectFromId(o.Id) as LinkLabel;
            if (ctrl == null)
            {
                throw new ArgumentNullException("o");
            }
            string text = ctrl.Text;

            // Every link whose text matches is clicked, not only the first; with Text "Visit home
            // page" and a link at Start 6, Length 4, the link's text is "home", so linkText "home"
            // selects it.
            foreach (LinkLabel.Link l in ctrl.Links)
            {
                // CompareTo performs a culture-sensitive comparison, and only a result of zero
                // counts as a match.
                if (text.Substring(l.Start, l.Length).CompareTo(linkText) == 0)
                {
                    // Try to find the internal OnLinkClicked(LinkLabelLinkClickedEventArgs) method
                    MethodInfo mi = typeof(LinkLabel).GetMethod( "OnLinkClicked", BindingFlags.NonPublic | BindingFlags.Instance);
                    // If reflection cannot find the protected method, the loop ends and no click
                    // is raised.
                    if (mi == null)
                    {
                        break;
                    }
                    // Fire the click event
                    mi.Invoke(ctrl, new object[] { new LinkLabelLinkClickedEventArgs(l) });
                }
            }
        }
        #endregion // ILinkLabel methods

        #region ILinkLabel events

        /// <summary>
        /// Both accessors are empty, so handlers attached here are dropped; clicks reach clients
        /// only through OnLinkClicked.
        /// </summary>
        public virtual event LinkClickEventDelegate LinkClick
        {
            add { }
            remove { }
        }
        #endregion // ILinkLabel events

        #endregion // ILinkLabel interface implementation

        #region event subscription

        public override void SubscribeToEvents(object o)
        {
            base.SubscribeToEvents(o);

            LinkLabel ll = o as LinkLabel;
            if(ll != null)
            {
                ll.LinkClicked += new LinkLabelLinkClickedEventHandler(OnLinkClicked);
            }
        }

        public override void UnSubscribeToEvents(object o)
        {
            base.UnSubscribeToEvents(o);

            LinkLabel ll = o as LinkLabel;
            if(ll != null)
            {
                // Removal succeeds because a new delegate with the same target and method equals
                // the one added.
                ll.LinkClicked -= new LinkLabelLinkClickedEventHandler(OnLinkClicked);
            }
        }
        #endregion // event subscription
        
        #region event relaying

        // Catch the LinkClicked event and relay it to VirtualClients
        public void OnLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Any exception thrown while slicing the text or raising the event is swallowed by the
            // catch below.
            LinkLabel ctrl = sender as LinkLabel;
            if (ctrl != null)
            {
                try
                {
                    LinkLabel.Link link = e.Link;
                    // The clicked link's text is cut from the label text by its Start and Length,
                    // the same way PerformLinkClick identifies links.
                    string linkText = ctrl.Text.Substring(link.Start, link.Length);
                    
                    // Tell clients that this LinkClicked event was fired
                    if (linkText != null)
                    {
                        ThrowEvent(Broker.GetIdFromObject(ctrl), "LinkClick",linkText);
                    }
                }
                catch
                {
                    // Do nothing
                }
            }
        }
        #endregion // event relaying
    }
}
