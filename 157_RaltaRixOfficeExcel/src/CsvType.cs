/*
 * Lists CSV delimiter choices; None is zero, so an unset value is None.
 */
namespace RaltaRix.Office.Excel
{
	public enum CsvType
	{
		None				= 0,
		CommaDelimited,
		TabDelimited,
		SemicolonDelimited
	}
}
