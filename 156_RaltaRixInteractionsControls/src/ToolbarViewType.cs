using RaltaRix;

namespace RaltaRix.Interactions.Controls
{
	#region Enumerations

	/// <summary>
	/// Defines the ToolbarValues used in the Toolbar control.
	/// 
	/// Normal: shows the buttons according to its width
	/// 
	/// Slim: show the toolbar in thin vertical width so that only icons are displayed (height depends on the Dock specified)
	/// 
	/// Minimized: all of the buttons are shown as icons.
	/// </summary>
	public enum ToolbarViewType
	{
		/// <summary>
		/// Shows the toolbar at full width.
		/// </summary>
		Normal,

		/// <summary>
		/// Shows the toolbar in a Slim (transparent) thin vertical  view that only icons are displayed (height depends on the Dock specified)
		/// </summary>
		Slim,
		
		/// <summary>
		/// Shows the toolbar as a Minimized width of main toolbar with buttons shown as icons.
		/// </summary>
		Minimized
	}

	#endregion
}
