namespace Torrovio.Studio.UI.Controls
{
	/// <summary>
	/// Property grid control view type.
	/// </summary>
	public enum PropertyGridViewType
	{
		/// <summary>Advanced property grid control</summary>
		Advanced,
		/// <summary>Standard property grid control</summary>
		Standard
	}
}
