namespace Torrovio.Studio.UI.Controls
{
	/// <summary>List of possible way to hide a property, actually this applies to the whole category also</summary>
	public enum ItemHideMode
	{
		/// <summary>
		/// None
		/// </summary>
		None,
		/// <summary>
		/// Collapse
		/// </summary>
		Collapse,
		/// <summary>
		/// Disable
		/// </summary>
		Disable
	} 
}
