/*
 * Declares the two actions that VPProcessTreeView forwards to its verified target.
 */
using RaltaRix.Adapters.Targets;

namespace RaltaRix.Adapters.TeamCenterMockup.Interfaces
{
	public interface IVirtualVPProcessTreeViewTarget
	{
		void ExportProcessDocSummary();
		void ShowProperties();
	}
}
