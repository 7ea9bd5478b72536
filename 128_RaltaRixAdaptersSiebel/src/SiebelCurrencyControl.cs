/*
 * Reads and writes a Siebel currency field as a double, formatting it on write and parsing it with
 * currency number styles on read.
 */
using System;
using System.Globalization;
using RaltaRix.Design;
using RaltaRix.TypeManagement;

namespace RaltaRix.Adapters.Siebel
{

	public class SiebelCurrencyControl : RaltaRix.Adapters.Siebel.SiebelControl
	{
		public SiebelCurrencyControl()
		{
		}

		[MemberVisibility(MemberVisibilityLevel.InstanceAndOther)]
		[MemberAlias("Siebel.SetValue")]
		public void SetValue(double value)
		{		
			// A non-blank Format from the element is used for formatting. Otherwise the value is
			// written with the default ToString, for example 1234.5 becomes "1234.5".
			string format = Format;
			if (format != null && format.Trim() != "")
				SetValue(value, format);
			else
				Text = value.ToString();
		}

		[MemberVisibility(MemberVisibilityLevel.InstanceAndOther)]
		[MemberAlias("Siebel.SetValue")]
		public void SetValue(double value, string format)
		{ 
			if (format == null)
				throw new ArgumentNullException("format");

			// Formats with the current culture. For example, "C" turns 1234.5 into "$1,234.50"
			// under en-US.
			Text = value.ToString(format);
		}

		[MemberVisibility(MemberVisibilityLevel.InstanceAndOther)]
		[MemberAlias("Siebel.GetValue")]
		public bool GetValue(out double value)   
		{
			if (!IsNull)
			{	// The displayed value may carry a currency symbol, so it is parsed with currency styles.
				string val = Text.Trim();
				return Double.TryParse(val, NumberStyles.Currency, null, out value);
			}
			else
			{
				// An empty field yields false with the value set to 0.0, so callers must check the
				// return value and not the value alone.
				value = 0.0;
				return false;
			}
		}
		
		[MemberVisibility(MemberVisibilityLevel.InstanceAndOther)]
		[MemberAlias("Siebel.ShowPopup")]
		public virtual void ShowPopup()
		{
			this.VerifyElement();
			SiebelControlElement.ShowPopup();
		}

		[MemberVisibility(MemberVisibilityLevel.InstanceAndOther)]
		[MemberAlias("Siebel.HidePopup")]
		public virtual void HidePopup()
		{
			this.VerifyElement();
			SiebelControlElement.HidePopup();
		}
	}
}
