using Torrovio.Studio.Shared.Collections;

namespace Torrovio.Studio.Workspace.Models
{
	/// <summary>Represents workspace item methods.</summary>
	public interface IWorkspaceItem
	{
		/// <summary>Gets the parent.</summary>
		/// <value>The parent.</value>
		IWorkspaceItem Parent { get; }

		/// <summary>Gets the name.</summary>
		/// <value>The name.</value>
		string Name { get; }

		/// <summary>Gets the immutable type of the item.</summary>
		/// <value>The type of the immutable item.</value>
		ItemType ImmutableItemType { get; }

		/// <summary>Gets the type of the item.</summary>
		/// <value>The type of the item.</value>
		ItemType ItemType { get; }

		/// <summary>Gets the type of the file.</summary>
		/// <value>The type of the file.</value>
		int FileType { get; }

		/// <summary>Gets a value indicating whether this object is container.</summary>
		/// <value>true if this object is container, false if not.</value>
		bool IsContainer { get; }

		/// <summary>Gets a value indicating whether this object is host container.</summary>
		/// <value>true if this object is host container, false if not.</value>
		bool IsHostContainer { get; }

		/// <summary>Gets a value indicating whether this object is file.</summary>
		/// <value>true if this object is file, false if not.</value>
		bool IsFile { get; }

		/// <summary>Gets the full pathname of the immutable file.</summary>
		/// <value>The full pathname of the immutable file.</value>
		string ImmutablePath { get; }

		/// <summary>Gets the full pathname of the file.</summary>
		/// <value>The full pathname of the file.</value>
		string Path { get; }

		/// <summary>Gets or sets a value indicating whether we can add.</summary>
		/// <value>true if we can add, false if not.</value>
		bool CanAdd { get; set; }

		/// <summary>Gets the items.</summary>
		/// <value>The items.</value>
		SortedObservableCollection<WorkspaceItemModel> Items { get; }

		/// <summary>Adds a file.</summary>
		/// <param name="item">The item.</param>
		void AddItem(WorkspaceItemModel item);

		/// <summary>Sets a container metadata.</summary>
		/// <param name="item">The item.</param>
		void SetContainerMetadata(WorkspaceItemModel item);

		/// <summary>Clears the contaier metadata.</summary>
		void ClearContaierMetadata();

		/// <summary>Updates the container metadata.</summary>
		void UpdateContainerMetadata();

		/// <summary>Gets the hosted item.</summary>
		/// <returns>The hosted item.</returns>
		WorkspaceItemModel GetHostedItem();

		/// <summary>Gets the root path.</summary>
		/// <returns>The root path.</returns>
		string GetRootPath();
	}
}
