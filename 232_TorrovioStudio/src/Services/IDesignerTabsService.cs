namespace Torrovio.Studio.Services
{
	/// <summary>
	/// Provides methods for interacting with the tabs in a designer window.
	/// </summary>
	public interface IDesignerTabsService
	{
		/// <summary>
		/// Gets whether or not a designer window is the active foreground window.
		/// </summary>
		bool IsDesignerActive { get; }

		/// <summary>
		/// Determines if the specified file path has a dirty designer.
		/// </summary>
		/// <param name="path">The path of the file to check.</param>
		/// <returns>True if the designer is dirty, false otherwise.</returns>
		bool IsDesignerDirty(string path);

		/// <summary>
		/// Clears the dirty status of the specified file path's designer (if any).
		/// </summary>
		/// <param name="path">The path of the file to clear the dirty status.</param>
		void ClearDesignerDirty(string path);

		/// <summary>
		/// Gets the text associated with the designer window for the specified file path.
		/// </summary>
		/// <param name="path">The path of the file to check.</param>
		/// <returns>The tab caption text.</returns>
		string GetDesignerCaption(string path);

		/// <summary>
		/// Updates the designer's caption associated with the specified file path (if any).
		/// </summary>
		/// <param name="path">The path of the file to update.</param>
		/// <param name="caption">The new caption.</param>
		void UpdateDesignerCaption(string path, string caption);
	}
}
