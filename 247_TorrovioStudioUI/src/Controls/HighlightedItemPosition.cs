namespace Torrovio.Studio.UI.Controls
{
	/// <summary>
	/// The highlighted item position
	/// </summary>
	public enum HighlightedItemPosition
	{
		/// <summary>
		/// The highlighted item won't be on the view of the menu host
		/// </summary>
		None,
		/// <summary>
		/// The highlighted item will be on the top of the menu host
		/// </summary>
		Top,
		/// <summary>
		/// The highlighted item will be on the bottom of the menu host
		/// </summary>
		Bottom,
		/// <summary>
		/// The highlighted item will be on the center of the menu host
		/// </summary>
		Center
	}
}
