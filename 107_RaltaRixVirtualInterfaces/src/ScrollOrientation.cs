/*
 * Two scroll directions, where Vertical is 0 and Horizontal is 1.
 */
namespace RaltaRix.Virtual.Interfaces
{
    using System.Runtime.InteropServices;

	[GuidAttribute("ECA51C77-D3BA-4A6F-9A1C-97CC49560472")]
	public enum ScrollOrientation
	{
		Vertical,
		Horizontal
	}
}
