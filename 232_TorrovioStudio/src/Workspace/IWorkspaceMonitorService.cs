using Torrovio.Core.Shared;

namespace Torrovio.Studio.Workspace
{
	/// <summary>Represents the workspace monitor service.</summary>
	public interface IWorkspaceMonitorService
	{
		/// <summary>Event queue for all listeners interested in WorkspaceFileChanged events.</summary>
		event WorkspaceChangeEventHandler WorkspaceFileChanged;

		/// <summary>Begins a monitoring.</summary>
		/// <param name="workspaceDirectory">Pathname of the workspace directory.</param>
		void BeginMonitoring(string workspaceDirectory);

		/// <summary>Ends a monitoring.</summary>
		void EndMonitoring();

		/// <summary>Suspend Watcher service for the current Workspace</summary>
		void SuspendMonitoring();

		/// <summary>Resume the winatch service for Current Workspace</summary>
		void ResumeMonitoring();
	}
}
