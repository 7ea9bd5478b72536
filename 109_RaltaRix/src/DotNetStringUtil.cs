/*
 * String helpers: an emptiness test treating null and empty alike, and StartsWith mapping a
 * DotNetStringComparison member to StringComparison by name.
 */
using System;
using RaltaRix;


namespace RaltaRix
{
	public struct DotNetStringUtil
	{
		public static bool IsNullOrEmpty(string s)
		{
			return (s == null || s == string.Empty);
		}

		public static bool StartsWith(string string1, string string2, DotNetStringComparison strComparison)
		{
			// Enum.Parse matches by member name, so any other member must share its name with a
			// StringComparison member or this throws.
			if(strComparison == DotNetStringComparison.None)
				return string1.StartsWith(string2);
			else
				return string1.StartsWith(string2, (StringComparison)Enum.Parse(typeof(StringComparison), strComparison.ToString()));
		}
	}
}
