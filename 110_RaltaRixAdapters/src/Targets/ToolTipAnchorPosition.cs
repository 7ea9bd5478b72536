/*
 * Lists the corners of a component where a tooltip's origin anchor can sit.
 */
namespace RaltaRix.Adapters.Targets
{
	/// <summary>
	/// The position of the 'origin' anchor relative to the actual component.
	/// </summary>
	public enum ToolTipAnchorPosition
	{
		TopRight, 

		BottomLeft, 

		BottomRight
	}
}
