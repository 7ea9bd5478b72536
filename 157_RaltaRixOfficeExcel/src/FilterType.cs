/*
 * Filter match modes with fixed values, from Exact at zero to NotContains at five.
 */
namespace RaltaRix.Office.Excel
{
	public enum FilterType
	{
		Exact		= 0,
		RegEx		= 1,
		StartsWith	= 2,
		EndsWith	= 3,
		Contains	= 4,
		NotContains	= 5
	}
}
