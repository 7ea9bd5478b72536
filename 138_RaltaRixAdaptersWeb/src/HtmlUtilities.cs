/*
 * Converts between the strings MSHTML keeps in alignment and size attributes and the adapter's
 * enum values, falling back to defaults instead of throwing on bad input.
 */
using System;
using Microsoft.Win32;
using mshtml;
using RaltaRix.Adapters.Windows;
using RaltaRix.Diagnostics;
using RaltaRix.Adapters.Web.WebBase;

namespace RaltaRix.Adapters.Web
{
	public class HtmlUtilities
	{
		/// <summary>
		/// Parses the trimmed string as a HorizontalAlignment name, ignoring case; null or unknown
		/// strings give Left.
		/// </summary>
		public static HorizontalAlignment StringToHorizontalAlignment(string s)
		{
			HorizontalAlignment result = HorizontalAlignment.Left;
			if(s != null)
			{
				try
				{
					result = (HorizontalAlignment)Enum.Parse(typeof(HorizontalAlignment), s.Trim(), true);
				}
				catch{}
			}
			return result;
		}
		public static string HorizontalAlignmentToString(HorizontalAlignment h)
		{
			return h.ToString();
		}
		
		/// <summary>
		/// Same parse as the horizontal version, but null or unknown strings give Middle.
		/// </summary>
		public static VerticalAlignment StringToVerticalAlignment(string s)
		{
			VerticalAlignment result = VerticalAlignment.Middle;
			if(s != null)
			{
				try
				{
					result = (VerticalAlignment)Enum.Parse(typeof(VerticalAlignment), s.Trim(), true);
				}
				catch{}
			}
			return result;
		}
		public static string VerticalAlignmentToString(VerticalAlignment v)
		{
			return v.ToString();
		}
		
		/// <summary>
		/// (75, Percentage) gives "75%", and any other unit gives "75", since a null format
		/// argument prints as nothing.
		/// </summary>
		public static string SizeUnitToString(SizeUnit unit, int value)
		{
			return string.Format("{0}{1}", value, (unit == SizeUnit.Percentage) ? "%" : null);
		}
		/// <summary>
		/// A trailing percent sign sets Percentage and is removed before parsing, so " 40% " gives
		/// 40 and Percentage. "10px" fails int.Parse, leaving value 0 with the unit Pixel.
		/// </summary>
		public static SizeUnit StringToSizeUnit(string s, out int value)
		{
			SizeUnit result = SizeUnit.Pixel;
			value = 0;
			if(s != null)
			{
				s = s.Trim();
				if(s.EndsWith("%"))
				{
					result = SizeUnit.Percentage;
					s = s.Substring(0, s.Length -1);
				}
				try
				{
					value = int.Parse(s);
				}
				catch{}
			}
			return result;
		}
		/// <summary>
		/// Returns only the unit, decided by a trailing percent sign after trimming; null gives
		/// Pixel.
		/// </summary>
		public static SizeUnit StringToSizeUnit(string s)
		{
			SizeUnit result = SizeUnit.Pixel;
			if(s != null)
			{
				s = s.Trim();
				if(s.EndsWith("%"))
				{
					result = SizeUnit.Percentage;
				}
			}
			return result;
		}
	}
}
