/*
 * Adds a writable Cancel flag to the standard rename event data so handlers can veto a pending
 * rename; NameExtenderProvider.OnComponentRenaming reads the flag after raising the event and
 * drops the rename when it is true.
 */
using System.ComponentModel.Design;

namespace RaltaRix.Design
{
	/// <summary>
	/// Provides additional information about a component that is renaming.
	/// </summary>
	public class ComponentRenamingEventArgs : ComponentRenameEventArgs
	{
		/// <summary>
		/// Initializes an instance of <see cref="ComponentRenamingEventArgs"/> using the specified component, current name and new name.
		/// </summary>
		/// <param name="component">The component being renamed.</param>
		/// <param name="oldName">The current name of the component.</param>
		/// <param name="newName">The new name of the component.</param>
		public ComponentRenamingEventArgs(object component, string oldName, string newName)
			: base(component, oldName, newName)
		{

		}
		/// <summary>
		/// Specifies whether to cancel the renaming of the component.
		/// </summary>
		public bool Cancel
		{
			get;
			set;
		}
	}
}
