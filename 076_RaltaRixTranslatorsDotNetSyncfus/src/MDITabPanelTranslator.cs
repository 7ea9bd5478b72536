/*
 * Presents an MDITabPanel as a virtual tab strip. Each method resolves the ObjectUri through
 * VerifyMDITabPanel, which throws ArgumentNullException for an unknown id, and then reads or
 * writes TabPages or SelectedIndex by reflection. Failed reads are traced and yield an empty array
 * or -1, while writes only trace their outcome.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Reflection;
using Torrovio.Interop;
using Torrovio.Remoting;
using RaltaRix.Virtual.Interfaces;
using Translators.DotNet.Common;
using RaltaRix.Translators.DotNet.Virtual;
using RaltaRix.Translators.DotNet.WindowsForms;


namespace RaltaRix.Translators.DotNet.Syncfusion
{
	public class MDITabPanelTranslator : TabControlTranslator
	{
		public MDITabPanelTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService)
			: base(virtualBroker, invokeManagementService)
		{
		}

		public override bool Supports(object o)
		{
			if (o == null) {
				ScoutInterop.Trace((TraceSource)int.MinValue, TraceLevel.Warning, "MDITabPanelTranslator.Supports: Object is NULL");
				return false;
			}

			// Requires an exact type-name match, ignoring case, so derived panel types are not
			// accepted.
			if (o.GetType().ToString().Equals("Syncfusion.Windows.Forms.Tools.MDITabPanel", StringComparison.OrdinalIgnoreCase)) {
				ScoutInterop.Trace((TraceSource)int.MinValue, TraceLevel.Info, "MDITabPanelTranslator.Supports: {0} is a 'MDITabPanel'", o.GetType().ToString());
				return true;
			}

			return false;
		}

		public override string VirtualInterfaceTypeName(object o)
		{
			if (Supports(o)) {
				return "RaltaRix.Virtual.Interfaces.IVirtualTabStrip,RaltaRix.Virtual.Interfaces";
			}

			return string.Empty;
		}

		public override string TargetTypeName(object o)
		{
			if (Supports(o)) {
				return "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualTabStrip, RaltaRix.Adapters.Virtual";
			}

			return string.Empty;
		}

		public override string[] GetTabs(ref ObjectUri o)
		{
			object @object = VerifyMDITabPanel(o, "GetTabs");

			// Starts as an empty array, so a failed TabPages read returns zero captions rather
			// than null.
			string[] tabPages = new string[] { };
			object tabPageCollection;
			if (Utilities.GetProperty(@object, null, "TabPages", out tabPageCollection, BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance)) {
				// The collection is cast directly to ArrayList, and each entry is taken as a Panel
				// whose Text becomes the caption.
				ArrayList pages = (ArrayList)tabPageCollection;
				tabPages = new String[pages.Count];
				for (int i = 0; i < pages.Count; i++) {
					Panel panel = pages[i] as Panel;
					// A null caption is stored as an empty string, so the array never contains
					// null.
					tabPages[i] = string.IsNullOrEmpty(panel.Text) == true ? string.Empty : panel.Text;
					ScoutInterop.Trace((TraceSource)int.MinValue, TraceLevel.Info, "MDITabPanelTranslator.TabPages: Tab[{0}].Text = {1}", i, panel.Text);
				}
			} else {
				ScoutInterop.Trace((TraceSource)int.MinValue, TraceLevel.Verbose, "MDITabPanelTranslator.GetTabs: Failed to get tab pages");
			}

			return tabPages;
		}

		public override int GetSelectedIndex(ref ObjectUri o)
		{
			object @object = VerifyMDITabPanel(o, "GetSelectedIndex");

			object selectedIndex;
			if (Utilities.GetProperty(@object, null, "SelectedIndex", out selectedIndex, BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance)) {
				// The boxed value is unboxed straight to int, so it must be an Int32.
				ScoutInterop.Trace((TraceSource)int.MinValue, TraceLevel.Info, "MDITabPanelTranslator.GetSelectedIndex: {0}", (int)selectedIndex);
				return (int)selectedIndex;
			} else {
				ScoutInterop.Trace((TraceSource)int.MinValue, TraceLevel.Verbose, "MDITabPanelTranslator.GetSelectedIndex: Failed to get selected index");
			}

			return -1;
		}

		public override void SetSelectedIndex(ref ObjectUri o, int value)
		{
			object @object = VerifyMDITabPanel(o, "SetSelectedIndex");

			// The value is written as given, with no range check here; success or failure is only
			// traced.
			if (!Utilities.SetProperty(@object, value, null, "SelectedIndex")) {
				ScoutInterop.Trace((TraceSource)int.MinValue, TraceLevel.Verbose, "MDITabPanelTranslator.SetSelectedIndex: Failed to set selected index");
			} else {
				ScoutInterop.Trace((TraceSource)int.MinValue, TraceLevel.Info, "MDITabPanelTranslator.SetSelectedIndex: {0}", value);
			}
		}

		private object VerifyMDITabPanel(ObjectUri o, string methodName)
		{
			// Retrieve the Object from the Broker
			object @object = Broker.GetObjectFromId(o.Id);

			// Verify
			if (@object == null) {
				ScoutInterop.Trace((TraceSource)int.MinValue, TraceLevel.Verbose, "MDITabPanelTranslator.{0}: Failed to get 'MDITabPanel' for Object ID: {1}", methodName, o.Id);
				throw new ArgumentNullException("o");
			}

			return @object;
		}
	}
}
