/*
 * Exposes two actions of a process tree target to automation scripts. Each public method writes a
 * trace line, gets the verified target cast to IVirtualVPProcessTreeViewTarget, forwards the call
 * and returns an empty string.
 */
using RaltaRix.Adapters;
using RaltaRix.Diagnostics;
using RaltaRix.Adapters.Controls;
using RaltaRix.Adapters.TeamCenterMockup.Controls;
using RaltaRix.Adapters.TeamCenterMockup.Interfaces;
using RaltaRix.Adapters.Targets;
using RaltaRix.TypeManagement;				// Needed for MemberVisibility attribute.


namespace RaltaRix.Adapters.TeamCenterMockup.Controls
{
	public class VPProcessTreeView : RaltaRix.Adapters.Controls.TreeView
	{
		/// <summary>
		/// The as cast gives null rather than an exception when the verified target does not
		/// implement IVirtualVPProcessTreeViewTarget.
		/// </summary>
		protected virtual IVirtualVPProcessTreeViewTarget VerifyVPProcessTarget()
		{
			return VerifyTarget() as IVirtualVPProcessTreeViewTarget;
		}

		[MemberVisibility(MemberVisibilityLevel.Advanced)]
		public string ExportProcessDocSummary()
		{
			Diagnostic.TraceInfo("VPProcessTreeView::ExportProcessDocSummary()");
			IVirtualVPProcessTreeViewTarget vtarget = VerifyVPProcessTarget();
			vtarget.ExportProcessDocSummary();
			return string.Empty;
		}

		[MemberVisibility(MemberVisibilityLevel.Advanced)]
		public string ShowProperties()
		{
			Diagnostic.TraceInfo("VPProcessTreeView::ShowProperties()");
			IVirtualVPProcessTreeViewTarget vtarget = VerifyVPProcessTarget();
			vtarget.ShowProperties();
			return string.Empty;
		}
	}
}
