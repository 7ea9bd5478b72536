namespace Torrovio.Studio.UI.Controls
{
	/// <summary>List of available text ellipsis</summary>
	public enum EllipsisPosition
	{
		/// <summary>
		/// Dot '...' will be added at the start of the text
		/// </summary>
		Start,
		/// <summary>
		/// Dot '...' will be added at the middle of the text
		/// </summary>
		Middle,
		/// <summary>
		/// Dot '...' will be added at the end of the text
		/// </summary>
		End
	}
}
