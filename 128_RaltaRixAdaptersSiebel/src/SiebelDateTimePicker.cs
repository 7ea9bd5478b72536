using System;
using System.Globalization;
using RaltaRix.Design;
using RaltaRix.TypeManagement;
using Torrovio.Exceptions;

namespace RaltaRix.Adapters.Siebel
{
	/// <summary>
	/// Reads and writes a Siebel date field as a DateTime. Dates are formatted and parsed with .NET
	/// patterns, while the element's Format holds the Siebel tokens that SiebelDateHandler converts
	/// to and from.
	/// </summary>
	public class SiebelDateTimePicker : RaltaRix.Adapters.Siebel.SiebelControl
	{ 
		public SiebelDateTimePicker()
		{
		}

		[MemberVisibility(MemberVisibilityLevel.InstanceSpecific)]
		[MemberAlias("Siebel.SetDate")]
		public void SetDate(DateTime date)
		{	
			// Format is stored in Siebel tokens and is converted to .NET tokens before the
			// overload is called. The overload then converts it back when it writes Format again.
			string format = Format;
			if (format != null && format.Trim() != "")
			{
				format = SiebelDateHandler.GetDateTimeFormat(format);
				SetDate(date, format);
			}
			else
			{
				// Format string is missing
				throw new BaseApplicationException("Format string is null. Use SetDate(date, format) instead.");
			}
		}
	
		[MemberVisibility(MemberVisibilityLevel.InstanceSpecific)]
		[MemberAlias("Siebel.SetDate")]
		public void SetDate(DateTime date, string format)
		{ 	
			// If the current year is N, any year up to N − 255 is rejected before anything is
			// written.
			if (date.Year <= (DateTime.Now.Year - 255))
				throw new BaseApplicationException("Invalid date format.");

			if ( format == null || format.Trim() == "")
			{
				// Format string is missing
				throw new BaseApplicationException("Format string is null or empty. Use SetDate(date) instead.");
			}
			else
			{
				// Format is updated before Text, so the element's format already matches the text
				// that follows.
				Format = SiebelDateHandler.GetSiebelFormat(format);
			}
			
			// Uses the .NET pattern and the current culture. For example, "dd/MM/yyyy" writes 5
			// March as "05/03/" followed by the year.
			Text = date.ToString(format);
		}

		[MemberVisibility(MemberVisibilityLevel.InstanceSpecific)]
		[MemberAlias("Siebel.GetDate")]
		public bool GetDate(out DateTime date)
		{
			if (!IsNull)
			{
				string format = Format;
				if (format != null && format.Trim() != "")
					return DateTime.TryParseExact(Text, SiebelDateHandler.GetDateTimeFormat(format), CultureInfo.CurrentCulture, DateTimeStyles.None, out date);
				return DateTime.TryParse(Text, out date) ;
			}
			else
			{
				// On an empty field, date is set to Now but false is returned, so the value must
				// not be used.
				date = DateTime.Now;
				return false;
			}
		}

		[MemberVisibility(MemberVisibilityLevel.InstanceSpecific)]
		[MemberAlias("Siebel.ShowPopup")]
		public virtual void ShowPopup()
		{
			this.VerifyElement();
			SiebelControlElement.ShowPopup();
		}

		[MemberVisibility(MemberVisibilityLevel.InstanceSpecific)]
		[MemberAlias("Siebel.HidePopup")]
		public virtual void HidePopup()
		{
			this.VerifyElement();
			SiebelControlElement.HidePopup();
		}
	}
}
