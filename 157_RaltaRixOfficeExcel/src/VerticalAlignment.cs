/*
 * Vertical alignment choices for a cell; Bottom is zero, the default.
 */
namespace RaltaRix.Office.Excel
{
	public enum VerticalAlignment
	{
		Bottom = 0,
		Top,
		Center,
		Justify,
		Distributed
	}
}
