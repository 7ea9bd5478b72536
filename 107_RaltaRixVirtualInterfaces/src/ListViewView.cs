/*
 * List view display modes, numbered implicitly from Details as 0 to Tile as 4.
 */
namespace RaltaRix.Virtual.Interfaces
{
	using System.Runtime.InteropServices;

	[GuidAttribute("47472827-4CC3-4a93-BAE7-2F6F0DEF9457")]
	public enum ListViewView
	{
		Details,
		LargeIcon,
		List,
		SmallIcon,
		Tile
	}
}
