/*
 * Mouse buttons numbered in declaration order from Left as 0, with None last as 5.
 */
namespace RaltaRix.Virtual.Interfaces
{
    using System.Runtime.InteropServices;

	[GuidAttribute("965899F7-3CCA-49f2-BDAB-BB3B25CD1E6B")]
	public enum MouseButton
	{
		Left,
		Middle,
		Right,
		XButton1,
		XButton2,
		None
	}
}
