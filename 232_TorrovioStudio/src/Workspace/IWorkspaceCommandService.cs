using Torrovio.Core.Shared;
using Torrovio.Studio.Workspace.Models;

namespace Torrovio.Studio.Workspace
{
	/// <summary>
	/// Represents the workspace command service.
	/// </summary>
	public interface IWorkspaceCommandService
	{
		/// <summary>Query if this object can open the specified item.</summary>
		/// <param name="item">The item.</param>
		/// <returns>true if it succeeds, false if it fails.</returns>
		bool CanOpen(IWorkspaceItem item);

		/// <summary>Query if this object can open.</summary>
		/// <returns>true if it succeeds, false if it fails.</returns>
		bool CanOpen();

		/// <summary>Query if this object can rename.</summary>
		/// <returns>true if it succeeds, false if it fails.</returns>
		bool CanRename();

		/// <summary>Query if this object can delete.</summary>
		/// <returns>true if it succeeds, false if it fails.</returns>
		bool CanDelete();

		/// <summary>Opens the given item.</summary>
		/// <param name="item">The item.</param>
		/// <returns>true if it succeeds, false if it fails.</returns>
		bool Open(IWorkspaceItem item);

		/// <summary>Opens this object.</summary>
		/// <returns>true if it succeeds, false if it fails.</returns>
		bool Open();

		/// <summary>Renames this object.</summary>
		/// <returns>true if it succeeds, false if it fails.</returns>
		bool Rename();

		/// <summary>Deletes this object.</summary>
		/// <returns>true if it succeeds, false if it fails.</returns>
		bool Delete();
	}
}
