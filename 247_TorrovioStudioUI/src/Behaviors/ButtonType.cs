namespace Torrovio.Studio.UI.Behaviors
{
	/// <summary>List of possible scrolling button available</summary>
	public enum ButtonType
	{
		/// <summary>
		/// Left button
		/// </summary>
		Left,
		/// <summary>
		/// Right button
		/// </summary>
		Right,
		/// <summary>
		/// Both buttons
		/// </summary>
		Both,
	}
}
