/*
 * Holds the settings for loading and saving CSV workbooks and passes FileType.Csv to the base
 * class. Delimiter is the only stored separator value, and CsvType is computed from it, so setting
 * either one changes what the other reports.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace RaltaRix.Office.Excel
{
	public class CsvOptions : LoadSaveOptions
	{
		public CsvOptions() : base(FileType.Csv) {}

		[Description("Char delimiter for parsing CSV workbooks.")]
		[DefaultValue('\0')]
		public char Delimiter { get; set; }

		[Description("Delimiter type for parsing CSV workbooks.")]
		[DefaultValue(CsvType.None)]
		public CsvType CsvType {
			// Only comma, tab and semicolon map to a named type. Any other delimiter, including
			// '\0', reads back as None.
			get {
				switch(Delimiter) {
					case ',' :
						return CsvType.CommaDelimited;
					case '\t' :
						return CsvType.TabDelimited;
					case ';' :
						return CsvType.SemicolonDelimited;
					default :
						return CsvType.None;
				}
			}
			// Writing CsvType overwrites Delimiter. None and any unlisted enum value both clear it
			// to '\0'. For example, setting SemicolonDelimited stores ';', and reading CsvType
			// afterwards returns SemicolonDelimited again.
			set{ 
				switch (value) {
					case CsvType.None : 
						Delimiter = '\0';
						break;
					case CsvType.CommaDelimited :
						Delimiter = ',';
						break;
					case CsvType.SemicolonDelimited :
						Delimiter = ';';
						break;
					case CsvType.TabDelimited :
						Delimiter = '\t';
						break;
					default : 
						Delimiter = '\0';
						break;
				}
			}
		}


		[Description("Options for loading and saving CSV files with values in quotes.")]
		[DefaultValue(true)]
		public bool UseQuotedValues { get; set; }

		[Description("Parse numbers in CSV workbooks.")]
		[DefaultValue(true)]
		public bool ParseNumbers { get; set; }

		[Description("Indicates whether a new line character can be inside quotes")]
		[DefaultValue(true)]
		public bool AllowNewLineInQuotes { get; set; }

		[Description("Encoding of CSV workbook.")]
		[DefaultValue(CsvEncoding.Default)]
		public CsvEncoding Encoding { get; set; }

		[Description("Culture info of CSV workbook.")]
		[DefaultValue((string)null)]
		public CultureInfo CultureInfo { get; set; }
	}
}
