/*
 * Lists the text encodings a CSV setting can name; Default is zero.
 */
namespace RaltaRix.Office.Excel
{
	public enum CsvEncoding
	{
		Default	= 0,
		UTF8,
		UTF16,
		UTF32,
		ASCII
	}
}
