/*
 * File kinds with fixed values: None is zero, Csv is one.
 */
namespace RaltaRix.Office.Excel
{
	public enum FileType
	{
		None				= 0,
		Csv					= 1
	}
}
