/*
 * Presents an MDI tab panel as a virtual tab strip by reusing TabControlTranslator and overriding
 * only detection, the type names and tab access. Detection compares the runtime type's full name
 * as a string, so no assembly lookup is needed. Each tab method resolves the ObjectUri through the
 * broker, throwing ArgumentNullException when the id is unknown, and then reads or writes TabPages
 * or SelectedIndex by reflection.
 */
using RaltaRix.Translators.DotNet.WindowsForms;
using RaltaRix.Virtual.Interfaces;
using RaltaRix.Translators.DotNet.Virtual;
using Translators.DotNet.Common;
using Torrovio.Remoting;
using Torrovio.Interop;
using System;
using System.Windows.Forms;
using System.Reflection;
using System.Collections;

namespace RaltaRix.Translators.DotNet.Syncfusion
{
	using TraceLevel = Torrovio.Interop.TraceLevel;
	//MDITabPanel Translator inherits from TabControlTranslator.
	public class MDITabPanelTranslator : TabControlTranslator
  {
		public MDITabPanelTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService): base(virtualBroker, invokeManagementService)
		{
		}
		
		/// <summary>
		/// Matches only the exact full type name, ignoring case, so a subclass of the panel, whose
		/// type name differs, is not accepted.
		/// </summary>
		public override bool Supports(object o)
		{
			if (o == null)
			{
				ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "MDITabPanelTranslator.Supports: Object is NULL");
				return false;
			}
			else if (o.GetType().ToString().Equals("Syncfusion.Windows.Forms.Tools.MDITabPanel", StringComparison.OrdinalIgnoreCase))
			{
				ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "MDITabPanelTranslator.Supports: {0} is a 'MDITabPanel'", o.GetType().ToString());
				return true;
			}
			return false;
		}

		public override string VirtualInterfaceTypeName(object o)
		{
			if (Supports(o)) 
				return "RaltaRix.Virtual.Interfaces.IVirtualTabStrip,RaltaRix.Virtual.Interfaces";

			return String.Empty;
		}

		public override string TargetTypeName(object o)
		{
			if (Supports(o))
				return "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualTabStrip, RaltaRix.Adapters.Virtual";

			return String.Empty;
		}
		
		//Returns an string array of title of each tab in the tab control.
		public override string[] GetTabs(ref ObjectUri o) 
		{
			// Starts from an empty array so a failed TabPages read returns no tabs rather than
			// null; on success there is one entry per page in TabPages order, with a null Text
			// mapped to an empty string.
			object mdiTabCtrl = VerifyMDITabPanel(o, "GetTabs");
			string[] pTabs = new String[0];
			
			object TabPages;
			if (Utilities.GetProperty(mdiTabCtrl, null, "TabPages", out TabPages, BindingFlags.Public| BindingFlags.Static | BindingFlags.Instance, null))
			{
				// The cast requires TabPages to be an ArrayList, and each element is then read as
				// a Panel for its Text.
				ArrayList ChildForms = (ArrayList)TabPages;
				pTabs = new String[ChildForms.Count];
				for (int i=0; i<ChildForms.Count; i++)
				{
				   Panel TabPage = ChildForms[i] as Panel;
						pTabs[i] = (String.IsNullOrEmpty(TabPage.Text))? String.Empty : TabPage.Text;
				   ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "MDITabPanelTranslator.TabPages: Tab[{0}].Text = {1}", i, TabPage.Text);
				}
			}
			else
			{
				ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, "MDITabPanelTranslator.GetTabs: Failed to get tab pages");
			}
			
			return pTabs;
		}

		//Get the index of the selected tab.
		//Vitual analogy of MDITabPanel.SelectedIndex
		public override int GetSelectedIndex(ref ObjectUri o)
		{
			// The reflected value is unboxed directly as int; -1 is returned only when the
			// property cannot be read.
			object mdiTabCtrl = VerifyMDITabPanel(o, "GetSelectedIndex");
			object selectedIndex;
			if (Utilities.GetProperty(mdiTabCtrl, null, "SelectedIndex", out selectedIndex, BindingFlags.Public| BindingFlags.Static | BindingFlags.Instance, null))
			{
				ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "MDITabPanelTranslator.GetSelectedIndex: {0}", selectedIndex);
				return (int)selectedIndex;
			}
			
			ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, "MDITabPanelTranslator.GetSelectedIndex: Failed to get selected index");
			return -1;
		}
			
		//Set the selected index of the control
		//Virtual analogy of MDITabPanel.SelectedIndex
		public override void SetSelectedIndex(ref ObjectUri o, int value)
		{
			// Writes the value unchanged, with no range check here, so index validation is left to
			// the panel's own setter; a failed write is only traced.
			object mdiTabCtrl = VerifyMDITabPanel(o, "SetSelectedIndex");
			if (!Utilities.SetProperty(mdiTabCtrl, value, null, "SelectedIndex"))
			{
				ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, "MDITabPanelTranslator.SetSelectedIndex: Failed to set selected index");
				return;
			}
			
			ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "MDITabPanelTranslator.SetSelectedIndex: {0}", value);
		}
		
		/// <summary>
		/// Unlike the grid translator's helper, this one always throws when the id does not
		/// resolve, so every tab method fails fast.
		/// </summary>
		private object VerifyMDITabPanel(ObjectUri o, string methodName)
		{
			object mdiTab = Broker.GetObjectFromId(o.Id);
			if(mdiTab == null)
			{
				ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, "MDITabPanelTranslator.{0}: Failed to get 'MDITabPanel' for Object ID: {1}", methodName, o.Id);
				throw new ArgumentNullException("o");
			}
			
			return mdiTab;
		}
  }
}
