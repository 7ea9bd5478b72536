/*
 * Converts date format strings between .NET and Siebel tokens. GetSiebelFormat turns "dd/MM/yyyy
 * hh:mm tt" into "DD/MM/YYYY hh:mm p", and GetDateTimeFormat turns it back. Only Day, Year and
 * AM/PM differ between the two token sets, so only those are swapped. The format argument must not
 * be null.
 */
using System;

namespace RaltaRix.Adapters.Siebel
{
	/// <summary>
	/// Siebel uses different date formats than the .NET base class library. 
	/// </summary>
	public static class SiebelDateHandler
	{	
		public static string GetSiebelFormat(string format)
		{
			format = format.Replace ('d', SiebelDateFormat.Day);
			format = format.Replace ('y', SiebelDateFormat.Year);
			format = format.Replace ( DateTimeFormat.AMPM, SiebelDateFormat. AMPM);
			return format;
		}
		
		public static string GetDateTimeFormat(string format)
		{
			format = format.Replace ( SiebelDateFormat.Day, DateTimeFormat.Day);
			format = format.Replace ( SiebelDateFormat.Year, DateTimeFormat.Year);
			format = format.Replace ( SiebelDateFormat.AMPM, DateTimeFormat.AMPM);			
			return format;			
		}

		private struct DateTimeFormat
		{
			public const char Hour = 'h';
			public const char Hour24 = 'H';
			public const char Minute = 'm';
			public const char Second = 's';

			public const char Month = 'M';
			public const char Day = 'd';
			
			public const char Year = 'y';

			public const string AMPM = "tt";
		}

		private struct SiebelDateFormat
		{
			public const char Hour = 'h';
			public const char Hour24 = 'H';
			public const char Minute = 'm';
			public const char Second = 's';

			public const char Month = 'M';
			public const char Day = 'D';			
			public const char Year = 'Y';
			
			public const string AMPM = "p";
		}
	}
}
