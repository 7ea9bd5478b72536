/*
 * Presents a GroupBar control as a virtual toolbar, with the bar's items standing in for toolbar
 * buttons. Every operation resolves the ObjectUri through the broker in VerifyGroupBar, which
 * throws ArgumentNullException for an unknown id, and then reads the GroupBarItems list by
 * reflection. GetGroupCount reports the list's size, and PerformClick selects the item whose Text
 * matches the requested button text.
 */
using System;
using System.Collections;
using System.Globalization;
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
	using TraceLevel = Torrovio.Interop.TraceLevel;
	public class GroupBarTranslator : ToolBarTranslator
	{
		public GroupBarTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService)
			: base(virtualBroker, invokeManagementService)
		{
		}

		public override bool Supports(object o)
		{
			if (o == null) {
				ScoutInterop.Trace(TraceSource.External, TraceLevel.Warning, "GroupBarTranslator.Supports: Object is NULL");
				return false;
			}

			// Requires an exact full type-name match, ignoring case, so subclasses of GroupBar are
			// not accepted by this translator.
			if (o.GetType().ToString().Equals("Syncfusion.Windows.Forms.Tools.GroupBar", StringComparison.OrdinalIgnoreCase)) {
				ScoutInterop.Trace(TraceSource.External, TraceLevel.Info, "GroupBarTranslator.Supports: {0} is a 'GroupBar'", o.GetType().ToString());
				return true;
			}

			return false;
		}

		public override string VirtualInterfaceTypeName(object o)
		{
			if (Supports(o)) {
				return "RaltaRix.Virtual.Interfaces.IVirtualToolBar,RaltaRix.Virtual.Interfaces";
			}

			return string.Empty;
		}

		public override string TargetTypeName(object o)
		{
			if (Supports(o)) {
				return "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualToolBar, RaltaRix.Adapters.Virtual";
			}

			return string.Empty;
		}

		public override int GetGroupCount(ref ObjectUri o)
		{
			IList groupBarItems = GetGroupBarItems(ref o);
			if (groupBarItems == null) {
				ScoutInterop.Trace(TraceSource.External, TraceLevel.Verbose, "GroupBarTranslator.GetGroupCount: groupBarItems is null");
				// -1 separates an unreadable item list from a genuinely empty bar, which returns
				// 0.
				return -1;
			}
			return groupBarItems.Count;
		}

		public override void PerformClick(ref ObjectUri o, string buttonText)
		{
			ScoutInterop.Trace(TraceSource.External, TraceLevel.Info, "GroupBarTranslator.PerformClick on {0}", buttonText);
			object @object = VerifyGroupBar(o, "GetGroupBarItems");
			IList groupBarItems = GetGroupBarItems(ref o);
			if (groupBarItems == null) {
				ScoutInterop.Trace(TraceSource.External, TraceLevel.Verbose, "GroupBarTranslator.PerformClick: groupBarItems is null");
				return;
			}
			int iButtonIndex = -1;
			// iButtonIndex counts only items whose Text property could be read, so it equals the
			// list position only while every read succeeds; with items "Mail" and "Tasks", a
			// request for "tasks" sets SelectedItem to 1.
			foreach (object item in groupBarItems) {
				object text;
				if (Utilities.GetProperty(item, null, "Text", out text, BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance)) {
					iButtonIndex++;
					String sButtonText = text as string;
					if (sButtonText != null) {
						ScoutInterop.Trace(TraceSource.External, TraceLevel.Info, "GroupBarTranslator.PerformClick: Found Button {0}", sButtonText);
						// The comparison ignores case using the invariant culture; the first match
						// wins, and no trace is written when nothing matches.
						if (String.Compare(sButtonText, buttonText, true, CultureInfo.InvariantCulture) == 0) {
							// SelectedItem is assigned the integer index, not the item object.
							if (!Utilities.SetProperty(@object, iButtonIndex, null, "SelectedItem")) {
								ScoutInterop.Trace(TraceSource.External, TraceLevel.Verbose, "GroupBarTranslator.PerformClick: Failed to select item");
								return;
							} else {
								ScoutInterop.Trace(TraceSource.External, TraceLevel.Info, "GroupBarTranslator.PerformClick: Button {0} selected", sButtonText);
								return;
							}
						}
					}
				}
			}
		}

		public IList GetGroupBarItems(ref ObjectUri o)
		{

			object @object = VerifyGroupBar(o, "GetGroupBarItems");
			object groupBarItems;
			if (!Utilities.GetProperty(@object, null, "GroupBarItems", out groupBarItems, BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance)) {
				ScoutInterop.Trace(TraceSource.External, TraceLevel.Verbose, "GroupBarTranslator.GetGroupBarItems: Failed to get property GroupBarItems");
				return null;
			}
			// A GroupBarItems value that is not an IList is treated the same as a failed read.
			IList items = groupBarItems as IList;
			if (items == null) {
				ScoutInterop.Trace(TraceSource.External, TraceLevel.Info, "GroupBarTranslator.GetGroupBarItems: groupBarItems is null");
				return null;
			}
			ScoutInterop.Trace(TraceSource.External, TraceLevel.Info, "GroupBarTranslator.GetGroupBarItems: GroupBarItems: Count: {0}", items.Count);
			return items;
		}

		/// <summary>
		/// Unlike the grid translator's check, this one always throws for an unknown id, so callers
		/// never receive null.
		/// </summary>
		private object VerifyGroupBar(ObjectUri o, string methodName)
		{
			// Retrieve the Object from the Broker
			object @object = Broker.GetObjectFromId(o.Id);

			// Verify
			if (@object == null) {
				ScoutInterop.Trace(TraceSource.External, TraceLevel.Verbose, "GroupBarTranslator.{0}: Failed to get 'GroupBar' for Object ID: {1}", methodName, o.Id);
				throw new ArgumentNullException("o");
			}

			return @object;
		}
	}
}
