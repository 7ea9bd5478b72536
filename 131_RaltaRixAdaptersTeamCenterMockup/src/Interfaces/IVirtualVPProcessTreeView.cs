using System.Runtime.InteropServices;
using RaltaRix.Virtual.Interfaces;

namespace RaltaRix.Adapters.TeamCenterMockup.Interfaces
{
	/// <summary>
	/// The Teamcenter process tree (VPProcessDef) as the TeamCenterMockup translator serves it, beside its tree view
	/// interface: the two commands VPProcessTreeCtrlTarget passes on to it.
	/// </summary>
	[ComVisible(true)]
	public interface IVirtualVPProcessTreeView
	{
		void ExportProcessDocSummary(ref ObjectUri o);
		void ShowProperties(ref ObjectUri o);
	}
}
