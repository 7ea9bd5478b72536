using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;

namespace RaltaRix.Adapters.Windows.Models
{
	/// <summary>
	/// Offers the code pages this machine knows, shown as "number - name"; 0 (none) is shown empty. A typed value is
	/// read by its leading number.
	/// </summary>
	public class CodePageConverter : Int32Converter
	{
		public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
		{
			return true;
		}

		public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
		{
			List<int> codePages = new List<int> { 0 };
			codePages.AddRange(Encoding.GetEncodings().Select(e => e.CodePage).OrderBy(cp => cp));
			return new StandardValuesCollection(codePages);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType == typeof(string) && value is int codePage)
			{
				if (codePage == 0)
					return string.Empty;

				EncodingInfo info = Encoding.GetEncodings().FirstOrDefault(e => e.CodePage == codePage);
				return info != null ? $"{codePage} - {info.DisplayName}" : codePage.ToString(CultureInfo.InvariantCulture);
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			if (value is string text)
			{
				text = text.Trim();
				if (text.Length == 0)
					return 0;

				int end = 0;
				while (end < text.Length && char.IsDigit(text[end]))
					end++;

				if (end > 0)
					return int.Parse(text.Substring(0, end), CultureInfo.InvariantCulture);
			}
			return base.ConvertFrom(context, culture, value);
		}
	}
}
