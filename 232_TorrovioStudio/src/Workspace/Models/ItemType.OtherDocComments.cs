namespace Torrovio.Studio.Workspace.Models
{
	/// <summary>Values that represent ItemType.</summary>
	public enum ItemType
	{
		/// <summary>An enum constant representing the directory option.</summary>
		Directory,

		/// <summary>An enum constant representing the file option.</summary>
		File,

		/// <summary>An enum constant representing the directory container host option.</summary>
		DirectoryContainerHost,

		/// <summary>An enum constant representing the file container option.</summary>
		FileContainer,
	}
}
