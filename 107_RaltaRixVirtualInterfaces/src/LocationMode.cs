/*
 * Four location values, numbered implicitly as Left 0, Above 1, Below 2 and Right 3.
 */
namespace RaltaRix.Virtual.Interfaces
{
    using System.Runtime.InteropServices;

	[GuidAttribute("C73E046E-6C8C-4294-B120-3D1AA351D449")]
	public enum LocationMode
	{
		Left,
		Above,
		Below,
		Right
	}
}
