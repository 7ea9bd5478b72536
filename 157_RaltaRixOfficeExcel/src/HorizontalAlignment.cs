/*
 * Horizontal alignment choices for a cell; General is zero, the default.
 */
namespace RaltaRix.Office.Excel
{
	public enum HorizontalAlignment
	{
		General = 0,
		Left,
		Right,
		Center,
		Justify,
		Fill,
		CenterAcross,
		Distributed
	}
}
