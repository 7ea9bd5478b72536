/*
 * Extends the label translator for LinkLabel controls by narrowing Supports and the type names to
 * link labels. Callers can click a link by its visible text, and real link clicks are forwarded
 * back as "LinkClick" events that carry that text. PerformLinkClick finds a link by slicing the
 * control's Text with each Link's Start and Length, then fires the control's protected
 * OnLinkClicked through reflection. The resulting LinkClicked event reaches OnLinkClicked here
 * once SubscribeToEvents has run.
 */
using System;
using System.Windows.Forms;
using System.Reflection;

using Torrovio.Interop;
using Torrovio.Remoting;

using RaltaRix.Adapters.DotNet.Interfaces;
using RaltaRix.Virtual.Interfaces;
using RaltaRix.Translators.DotNet.Virtual;

namespace RaltaRix.Translators.DotNet.WindowsForms {
	public class LinkLabelTranslator : LabelTranslator, ILinkLabel {
		public LinkLabelTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService) : base(virtualBroker, invokeManagementService) { }

		public override bool Supports(object o) {
			if (o == null) return false;

			if (o is LinkLabel) return true;

			return false;
		}

		public override string VirtualInterfaceTypeName(object o) { if (Supports(o)) return "RaltaRix.Adapters.DotNet.Interfaces.ILinkLabel,RaltaRix.Adapters.DotNet.Interfaces";
		return string.Empty; }

		public override string TargetTypeName(object o) {
			if (Supports(o)) return "RaltaRix.Adapters.DotNet.WindowsForms.LinkLabel, RaltaRix.Adapters.DotNet";
			return string.Empty;
		}

		#region ILinkLabel Members
		public virtual void PerformLinkClick(ref ObjectUri o, string linkText) {            
			LinkLabel me = Broker.GetObjectFromId(o.Id) as LinkLabel;
			if (me == null) throw new ArgumentNullException("o");

			string text = me.Text;            
			foreach (LinkLabel.Link link in me.Links) {
				// Texts are compared with CompareTo, so case matters; for Text "Visit home or
				// help" with a link at Start 6 and Length 4, only linkText "home" matches. Every
				// matching link is clicked, not just the first.
				if (text.Substring(link.Start, link.Length).CompareTo(linkText) != 0) continue;

				// The LinkClicked event cannot be raised from outside the control, so call the method
				MethodInfo mi = typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.NonPublic | BindingFlags.Instance);
				// If the method cannot be found, the loop stops and no link is clicked.
				if (mi == null) break;
								
				mi.Invoke(me, new object[] { new LinkLabelLinkClickedEventArgs (link) });
			}
		}

		public virtual event LinkClickEventDelegate LinkClick { add { } remove { } }
		#endregion

		public override void SubscribeToEvents(object o) {
			base.SubscribeToEvents(o);

			LinkLabel ctrl = o as LinkLabel;
			if (ctrl != null) {
				ctrl.LinkClicked += new LinkLabelLinkClickedEventHandler(OnLinkClicked);
			}
		}

		public override void UnSubscribeToEvents(object o) {
			base.UnSubscribeToEvents(o);

			LinkLabel ctrl = o as LinkLabel;
			if (ctrl != null) {
				ctrl.LinkClicked -= new LinkLabelLinkClickedEventHandler(OnLinkClicked);
			}
		}

		public void OnLinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e) {
			LinkLabel c = sender as LinkLabel;
			if (c != null) {
				try {
					LinkLabel.Link link = e.Link;
					// Any exception here, such as a link range lying outside the current text, is
					// discarded and no event is raised.
					string linkText = c.Text.Substring(link.Start, link.Length);
					
					if (linkText != null) ThrowEvent(Broker.GetIdFromObject(c), "LinkClick", linkText);
				}
				catch {}
			}
		}
	}
}
